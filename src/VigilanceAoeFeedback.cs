/*
 * Supplies an area-of-effect preview only. It adds no description, and its Run and Clean return
 * null. FillAoe derives a direction from the user's node toward the context target node and fills
 * the aoe list with the nodes the vigilance pre-processor reports for that direction, ignoring
 * walls.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class VigilanceAoeFeedback : SpecialActionEffect, IAoeProvider
    {
        [SerializeField] private VigilancePathPreProcessor _preProcessor;

        public override EffectDescription GetDescription() { return null; }
        
        public override System.Collections.IEnumerator Run(SAContext context) { return null; }

        public override System.Collections.IEnumerator Clean(SAContext context) { return null; }

        public void FillAoe(SAContext context, List<Node> aoe)
        {
            CharacterInstance user = context.user;
            Node origin = user.CurrentNode;
            Node target = context.targetNode;
            EDirection dir = origin.DirectionToNotAligned(target);
            // When DirectionToNotAligned gives EDirection.none, nothing is added to the list.
            if (dir == EDirection.none) return;
            _preProcessor.FillNodesInVigilance(context.tacticMap, user, dir, aoe, ignoreWalls: true);
        }
    }
}
