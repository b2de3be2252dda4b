// Stand-in for the studio's toolkit (Rentetor): the base of the game's assets.
namespace Rentetor
{
    public abstract class RentetorScriptableObject : UnityEngine.ScriptableObject
    {
    }
}
