namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The event that uses up one charge of a charged modifier; None never does.</summary>
    public enum EChargeType
    {
        None,
        /// <summary>A new turn of the unit's starts.</summary>
        Duration,
        /// <summary>The unit ends a movement.</summary>
        EndMovement,
        AttackReceived,
        AttackPerformed,
    }
}
