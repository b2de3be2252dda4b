/*
 * Allows a node to be targetted when it lies inside the area of effect of an electric mine whose
 * owner is a player. Validation then requires the node to be free, to have neither a virtual nor a
 * level-design hole, and not to be an extended node.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "MagneticRiftTargetting", menuName = "MetalSlug/SpecialActions/Targetting/MagneticRiftTargetting")]
    class MagneticRiftTargetting : SpecialActionTargetting
    {
        [SerializeField] AoeComputer _aoeComputer;
        
        public override bool IsInRange(SAContext context, Node target)
        {
            using (context.tacticMap.PoolPropModules<ElectricMine>(out var mines))
            {
                foreach (var mine in mines)
                {
                    // Mines whose owner can't be resolved, or whose owner isn't a player, are
                    // skipped.
                    if (!mine.TryGetOwner(context.tacticMap, out var owner) || !owner.IsPlayer())
                        continue;
                
                    // Each mine's AoE nodes are pooled and released per mine, and the search stops
                    // at the first mine whose area contains the target.
                    using (mine.PoolAoeNodes(context.tacticMap, _aoeComputer, out var aoeNodes))
                    {
                        if (aoeNodes.Contains(target))
                            return true;
                    }
                }
            }

            return false;
        }
        
        public override bool CanValidate(SAContext context, Node target)
        {
            return context.tacticMap.IsNodeFree(target) 
                   && !context.tacticMap.HasVirtualHole(target) 
                   && !context.tacticMap.HasLevelDesignHole(target)
                   && !context.tacticMap.IsExtendedNode(target);
        }
    }
}
