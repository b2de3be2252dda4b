namespace Rentetor.MetalSlug.TacticMap.Heal
{
    /// <summary>One repair of an action: the vehicle repaired and the armor it gets back.</summary>
    public class RepairContext
    {
        public VehicleInstance Target { get; private set; }
        public int RepairAmount { get; private set; }

        /// <summary>Empties the repair: no target, nothing to repair.</summary>
        public void Reset() => Reset(null, 0);

        public void Reset(VehicleInstance target, int repairAmount)
        {
            Target = target;
            RepairAmount = repairAmount;
        }
    }
}
