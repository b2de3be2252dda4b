using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Lays electric mines for a unit with Hypertension: one on the pivot of each of its attacks
    /// that has run, and those its special actions lay. A unit keeps at most _maxMines of its
    /// own on the map: laying one more takes its oldest one off.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(HypertensionAttackPostProcessor), menuName = "MetalSlug/TacticMap/AttackPostProcess/" + nameof(HypertensionAttackPostProcessor))]
    public class HypertensionAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _hypertension;
        [SerializeField] private TacticMapFactory _factory;
        [SerializeField] private PropModuleConfigTable _propTable;
        [SerializeField, Min(1)] private int _maxMines = 3;
        [SerializeField] private string _spawnAnim = "spawn";
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfx;

        public override IEnumerator PostProcess(AttackContext attack)
        {
            if (attack.Executed && !attack.IsDummy && attack.Attacker != null)
                yield return SpawnMine(attack.TacticMap, attack.Attacker, attack.Pivot, true, true, null);
        }

        /// <summary>
        /// Lays a mine owned by the unit on the node, unless the node already holds a land mine, or
        /// checkAbility is set and the unit lacks Hypertension. playSfx plays this post processor's
        /// own sound (effects that play their own leave it off); anim overrides the spawn animation.
        /// </summary>
        public IEnumerator SpawnMine(TacticMapGraph tacticMap, CharacterInstance owner, Node node, bool playSfx, bool checkAbility, string anim)
        {
            if (node == null || tacticMap.HasPropModule<LandMine>(node) || (checkAbility && !owner.HasAbility(_hypertension)))
                yield break;

            RemoveOldestMinesOverLimit(tacticMap, owner);
            if (playSfx)
                _audioPlayer.SafePlay(_sfx, node.ElevatedPosition);
            ElectricMine mine = _propTable.SpawnElectricMine(tacticMap.SpawnProp(_factory, node), owner);
            yield return mine.PlayAnim(anim.IsNullOrEmpty() ? _spawnAnim : anim);
        }

        /// <summary>Leaves room for one more mine of the owner's.</summary>
        private void RemoveOldestMinesOverLimit(TacticMapGraph tacticMap, CharacterInstance owner)
        {
            using (PoolableList<ElectricMine>.Pool(out List<ElectricMine> owned))
            {
                using (tacticMap.PoolPropModules(out List<ElectricMine> mines))
                {
                    foreach (var mine in mines)
                        if (mine.TryGetOwner(tacticMap, out var mineOwner) && mineOwner == owner)
                            owned.Add(mine);
                }

                for (int i = 0; i <= owned.Count - _maxMines; i++)
                    tacticMap.DeactivateProp(owned[i]);
            }
        }
    }
}
