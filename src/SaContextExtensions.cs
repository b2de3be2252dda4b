/*
 * Builds special-action attacks through an AttackFactory from the context's map and user. When no
 * origin is given, the user's current node is used. The attack is flagged as a path-and-attack
 * action when the selected special action reports a path effect.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    public static class SaContextExtensions
    {
        public static AttackContext CreateAttack(this SAContext context, Node target, AttackFactory attackFactory)
        {
            return context.CreateAttack(context.user.CurrentNode, target, attackFactory);
        }

        public static AttackContext CreateAttack(this SAContext context, Node origin, Node target,
                                                 AttackFactory attackFactory)
        {
            AttackContext ac =
                attackFactory.CreateSpecialActionAttack(context.tacticMap, context.user, origin, target);
            // The flag is set only when the selected action is a SpecialAction and HasPathEffect
            // returns true. Any other kind of action leaves the flag at whatever the factory gave
            // it.
            if (context.selectedSpecialAction is SpecialAction sa && sa.HasPathEffect())
            {
                ac.IsPathAndAttackSpecialAction = true;
            }

            return ac;
        }
    }
}
