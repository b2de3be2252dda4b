using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Queries on entities.</summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// An attack aimed at the entity's tile, with no attacker and no target yet. A unit is its
        /// target, with that fixed damage, when a damage above zero is given.
        /// </summary>
        public static AttackContext GetAttackOnEntity(this IEntity entity, TacticMapGraph tacticMap, int damage = int.MinValue)
        {
            var node = entity is CharacterInstance unit ? unit.CurrentNode : FindNode(tacticMap, entity);
            var attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(tacticMap, null, node, node);
            if (damage > 0 && entity is CharacterInstance character) attack.TargetsContext.Add(character, damage);
            return attack;
        }

        private static Node FindNode(TacticMapGraph tacticMap, IEntity entity)
        {
            foreach (var node in tacticMap.Nodes)
                if (entity.IsOnNode(node)) return node;
            return null;
        }

        public static bool AnyIsOnNode<T>(this IEnumerable<T> entities, Node node) where T : IEntity
        {
            foreach (var entity in entities)
            {
                if (entity.IsOnNode(node)) return true;
            }
            return false;
        }
    }
}
