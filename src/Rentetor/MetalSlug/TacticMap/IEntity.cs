using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Anything that stands on the map's tiles: a unit, a boss, a prop.</summary>
    public interface IEntity
    {
        bool IsOnNode(Node node);

        /// <summary>The entity's kind; anything that says nothing else is a prop.</summary>
        ETargetType EntityType => ETargetType.PROP;

        /// <summary>Whether it takes up its tiles: a dead unit lies there but no longer stands in the way.</summary>
        bool BlocksNode => true;
    }
}
