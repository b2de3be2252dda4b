/*
 * An attack effect that takes its origin node from context.Origin.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class OrientedAttackEffect : AttackEffect
    {
        protected override Node GetOrigin(SAContext context) => context.Origin;
    }
}
