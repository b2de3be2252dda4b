namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>An effect that attacks: an action with one counts as an attack.</summary>
    public interface IAttackEffect
    {
    }
}
