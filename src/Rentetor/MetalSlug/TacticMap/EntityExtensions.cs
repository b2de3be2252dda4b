using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Queries on entities.</summary>
    public static class EntityExtensions
    {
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
