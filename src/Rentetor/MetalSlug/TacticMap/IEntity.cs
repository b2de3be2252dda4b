using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Anything that stands on the map's tiles: a unit, a boss, a prop.</summary>
    public interface IEntity
    {
        bool IsOnNode(Node node);
    }
}
