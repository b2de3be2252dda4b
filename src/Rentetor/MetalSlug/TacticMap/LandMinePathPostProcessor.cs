/*
 * Walks each node of a walked path after its first and sets off every active mine there that the
 * walker's side does not own. A mine is handled in three steps: its attack is taken from it, it
 * plays its explosion and leaves the map, then that attack runs through the attack manager and the
 * attack post process. Explode is public, so a mine can be detonated outside of walking too.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Mines going off: a unit that walks over a mine of the other side sets it off, and mines can
    /// be detonated. The mine leaves the map and its owner's attack hits the units around it.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(LandMinePathPostProcessor), menuName = "MetalSlug/TacticMap/PathPostProcess/" + nameof(LandMinePathPostProcessor))]
    public class LandMinePathPostProcessor : PathPostProcessor
    {
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private string _explodeAnim = "explode";

        public override IEnumerator PostProcess(PathContext path)
        {
            // Starting at 1 skips the walker's starting tile, so a mine there is not set off.
            for (int i = 1; i < path.Nodes.Count; i++)
            {
                Node node = path.Nodes[i];
                if (path.Graph.TryFindPropModule(node, out ElectricMine mine) && IsEnemyMine(path.Graph, mine, path.Owner))
                    yield return Explode(path.Graph, mine);
            }
        }

        public IEnumerator Explode(TacticMapGraph tacticMap, ElectricMine mine)
        {
            // A null or inactive mine does nothing.
            if (mine == null || !mine.Active)
                yield break;

            mine.TryGetAttack(tacticMap, _attackFactory, out AttackContext attack);
            yield return mine.PlayAnim(_explodeAnim);
            tacticMap.DeactivateProp(mine);
            // The mine has already left the map, even when it gives no attack.
            if (attack == null)
                yield break;

            // The attack is disposed only after both the attack and its post process have run.
            using (attack)
            {
                attack.SetIsDummy(false, false);
                attack.SetCost(0);
                yield return _attackManager.SafeAttack(attack);
                yield return _attackPostProcess.SafePostProcess(attack);
            }
        }

        /// <summary>
        /// A mine with no owner counts as the enemy's for any walker, but a path with no owner sets
        /// off nothing.
        /// </summary>
        private static bool IsEnemyMine(TacticMapGraph tacticMap, ElectricMine mine, CharacterInstance walker)
            => walker != null && (!mine.TryGetOwner(tacticMap, out var owner) || owner.Party != walker.Party);
    }
}
