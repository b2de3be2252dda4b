/*
 * Builds one combined attack that hits every enemy among the special action's character targets,
 * and offers it only to users who have the configured ability. While the action runs, target
 * positions come from the enemies' current nodes. During preview they come from the selected
 * action's node-permutation effect. CreateAttack merges one attack per enemy, each aimed at that
 * enemy's own node, into a context rooted at the origin.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.DefaultData;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "GermiStyleEffect", menuName = "MetalSlug/SpecialActions/Effects/GermiStyleEffect")]
    class GermiStyleEffect : AttackEffect
    {
        [SerializeField, Header("Germi Style"), Space(10)] private Ability _germiStyle;

        protected override Node GetTarget(SAContext context)
        {
            // No target is offered without the ability or when there are no target positions.
            if(!context.user.HasAbility(_germiStyle))
                return null;
            
            using (PoolTargets(context, out var targetsPositions))
            {
                if(targetsPositions.IsNullOrEmpty())
                    return null;   
            }

            return base.GetTarget(context);
        }

        protected override AttackContext CreateAttack(SAContext context, Node origin, Node targetNode)
        {
            using (PoolTargets(context, out var targetsPositions))
            {
                // The returned context is not disposed here; it leaves the using block and belongs
                // to the caller.
                var ctx = StaticPooler<AttackContext>.Get();
                ctx.TryReset(context.tacticMap, context.user, context.Origin, context.Origin);
                ctx.IsSpecialAction = true;
                ctx.SetIsDummy(false, false);
                ctx.RangeContext.Nodes.Add(context.Origin);
                // Only the characters are used; the nodes stored in the dictionary are not read
                // here.
                foreach(var kv in targetsPositions)
                {
                    using (AttackContext cc = GetAttack(context, kv.Key))
                        ctx.Merge(cc);
                }
                
                return ctx;
            }
        }

        private PoolableDictionary<CharacterInstance, Node> PoolTargets(SAContext context, out Dictionary<CharacterInstance, Node> targetsPositions)
        {
            using (context.PoolCharacterTargets(out var charactersTargets))
            using (charactersTargets.PoolEnemies(out var enemies))
            {
                var lease = PoolableDictionary<CharacterInstance, Node>.Pool(out targetsPositions);
                // While running, each enemy is mapped to its current node. Otherwise the first
                // CharactersNodesPermutationEffect of the selected action fills the dictionary
                // through PreviewPositions.
                if (context.isRunning)
                {
                    foreach (var enemy in enemies)
                        targetsPositions[enemy] = enemy.CurrentNode;
                }
                else
                {
                    if (context.selectedSpecialAction.TryGetFirstEffect(out CharactersNodesPermutationEffect fx))
                    {
                        fx.PreviewPositions(context, targetsPositions);
                    }
                }
            
                return lease;   
            }
        }

        private AttackContext GetAttack(SAContext context, CharacterInstance target)
        {
            // Each enemy's attack is credited to the user, and its AoE, range and targets are
            // limited to that enemy and its node.
            AttackContext ctx = target.GetAttackOnEntity(context.tacticMap, 0);
            ctx.SetAttacker(context.user);
            ctx.IsSpecialAction = true;
            ctx.SetIsDummy(false, false);
            ctx.AoeContext.Nodes.Add(target.CurrentNode);
            ctx.RangeContext.Nodes.Add(target.CurrentNode);
            ctx.TargetsContext.Add(target);
            return ctx;   
        }
    }
}
