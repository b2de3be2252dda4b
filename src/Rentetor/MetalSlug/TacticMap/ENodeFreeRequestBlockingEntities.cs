using System;
using Rentetor.MetalSlug.TacticMap.Attack;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The kinds of entity that make a tile not free in <see cref="TacticMapGraph.IsNodeFree"/>:
    /// one flag for each <see cref="ETargetType"/>.
    /// </summary>
    [Flags]
    public enum ENodeFreeRequestBlockingEntities
    {
        None = 0,
        Characters = 1 << ETargetType.CHARACTER,
        Bosses = 1 << ETargetType.BOSS,
        Vehicles = 1 << ETargetType.VEHICLE,
        Props = 1 << ETargetType.PROP,
        All = ~0,
    }
}
