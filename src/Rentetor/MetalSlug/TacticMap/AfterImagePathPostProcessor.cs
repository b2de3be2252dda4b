using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// After-images: copies of a unit, of the after-image sheet, that fight in its party. A unit
    /// with the ability leaves one on the node it walks away from. A unit keeps at most
    /// _maxAfterImages: one more makes its oldest vanish.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(AfterImagePathPostProcessor), menuName = "MetalSlug/TacticMap/PathPostProcess/" + nameof(AfterImagePathPostProcessor))]
    public class AfterImagePathPostProcessor : PathPostProcessor
    {
        [SerializeField] private Ability _ability;
        [SerializeField] private CharacterSheet _afterImageSheet;
        [SerializeField, Min(1)] private int _maxAfterImages = 2;
        [SerializeField] private string _spawnAnim = "spawn";

        private readonly Dictionary<CharacterInstance, List<CharacterInstance>> _afterImages = new Dictionary<CharacterInstance, List<CharacterInstance>>();

        public override IEnumerator PostProcess(PathContext path)
        {
            CharacterInstance owner = path.Owner;
            if (owner == null || path.Distance <= 0 || !owner.HasAbility(_ability))
                yield break;
            yield return Spawn(owner, path.Graph, path.Origin, path.Origin.DirectionToNotAligned(path.Nodes[1]));
        }

        /// <summary>An after-image of the owner on the node, facing the direction, unless the node is taken.</summary>
        public IEnumerator Spawn(CharacterInstance owner, TacticMapGraph tacticMap, Node node, EDirection direction)
        {
            if (node == null || !tacticMap.IsNodeFree(node))
                yield break;

            if (!_afterImages.TryGetValue(owner, out var afterImages))
                _afterImages[owner] = afterImages = new List<CharacterInstance>();
            afterImages.RemoveAll(afterImage => afterImage == null || !afterImage.Alive);
            while (afterImages.Count >= _maxAfterImages)
            {
                Vanish(tacticMap, afterImages[0]);
                afterImages.RemoveAt(0);
            }

            var unit = new GameObject(_afterImageSheet != null ? _afterImageSheet.DisplayName : "AfterImage").AddComponent<CharacterInstance>();
            unit.SetSheet(_afterImageSheet);
            unit.SetParty(owner.Party);
            tacticMap.AddCharacter(unit, node);
            unit.SetDirection(direction);
            afterImages.Add(unit);
            yield return unit.PlayAnimThenIdle(_spawnAnim, direction);
        }

        private static void Vanish(TacticMapGraph tacticMap, CharacterInstance afterImage)
        {
            afterImage.KillImmediate();
            tacticMap.RemoveEntity(afterImage);
            afterImage.SetParty(null);
        }
    }
}
