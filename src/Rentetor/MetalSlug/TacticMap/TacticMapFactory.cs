using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Creates what appears on the tactic map during a level.</summary>
    [CreateAssetMenu(fileName = "TacticMapFactory", menuName = "MetalSlug/TacticMap/TacticMapFactory")]
    public class TacticMapFactory : RentetorScriptableObject
    {
        /// <summary>An empty prop standing on the node; its modules make it a mine, a cloud...</summary>
        public Prop SpawnProp(TacticMapGraph tacticMap, Node node)
        {
            var prop = new GameObject("Prop").AddComponent<Prop>();
            prop.Init(tacticMap, node);
            tacticMap.AddProp(prop);
            return prop;
        }
    }
}
