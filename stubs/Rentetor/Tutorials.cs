// Stand-in for the studio's toolkit (Rentetor.Tools.Tutorials): a tutorial step's condition, an
// asset that the tutorial asks whether it is met.
namespace Rentetor.Tools.Tutorials
{
    public abstract class TutorialCondition : RentetorScriptableObject
    {
        protected abstract bool Compute();

        public bool IsMet() => Compute();
    }
}
