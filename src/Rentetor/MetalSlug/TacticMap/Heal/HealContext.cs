namespace Rentetor.MetalSlug.TacticMap.Heal
{
    /// <summary>One heal of an action: the unit healed and the health it gets back.</summary>
    public class HealContext
    {
        public CharacterInstance Target { get; private set; }
        public int HealAmount { get; private set; }

        /// <summary>Empties the heal: no target, nothing to heal.</summary>
        public void Reset() => Reset(null, 0);

        public void Reset(CharacterInstance target, int healAmount)
        {
            Target = target;
            HealAmount = healAmount;
        }
    }
}
