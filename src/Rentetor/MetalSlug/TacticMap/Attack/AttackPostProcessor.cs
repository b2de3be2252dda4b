using System.Collections;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>A rule applied after an attack has run (a prop reacting, a unit's death...).</summary>
    public abstract class AttackPostProcessor : RentetorScriptableObject
    {
        public abstract IEnumerator PostProcess(AttackContext attack);
    }
}
