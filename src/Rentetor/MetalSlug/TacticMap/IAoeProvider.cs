using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>An effect that adds the tiles it touches to the action's area.</summary>
    public interface IAoeProvider
    {
        void FillAoe(SAContext context, List<Node> aoe);
    }
}
