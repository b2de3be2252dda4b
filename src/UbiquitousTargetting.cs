/*
 * Lets a special action reach any node on the map regardless of distance. IsInRange only filters
 * out extended nodes, unless they are allowed. When bosses are allowed, a boss's node is limited
 * to its base height. CanValidate accepts every target.
 */
using Rentetor.Tools;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "UbiquitousTargetting", menuName = "MetalSlug/SpecialActions/Targetting/UbiquitousTargetting")]
    internal class UbiquitousTargetting : SpecialActionTargetting
    {
        [SerializeField]
        private bool _allowExtendedNodes = default;
        [SerializeField]
        private bool _allowBoss = default;

        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            // A boss node skips the extended-node check and passes only when its z equals the
            // sheet's BaseHeight. For example, BaseHeight 2 accepts z 2 and rejects z 3.
            if (_allowBoss && context.tacticMap.TryGetBossOnNode(target, out BossInstance boss))
            {
                return boss.Sheet.IsNotNull()
                    && boss.Sheet.BaseHeight == target.z;
            }

            // With _allowExtendedNodes off, an extended node is rejected; every other node passes.
            if (!_allowExtendedNodes && context.tacticMap.IsExtendedNode(target))
                return false;
            
            return true;
        }


        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target) => true;
    }
}
