using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// How a unit is drawn. A plain stand-in for the game's animated view: nothing is drawn, but
    /// its renderer keeps the colour and sorting it is given and the view keeps the last animation
    /// asked for and the facing.
    /// </summary>
    public class CharacterInstanceView : MonoBehaviour
    {
        private CharacterInstance _owner;
        private SpriteRenderer _renderer;

        public SpriteRenderer Renderer => _renderer ??= gameObject.GetComponent<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
        public string CurrentAnimation { get; private set; } = "idle";

        public void SetOwner(CharacterInstance owner) => _owner = owner;

        /// <summary>Turns the unit to face the direction, back to its idle animation.</summary>
        public void ResetDirection(EDirection direction)
        {
            _owner?.SetDirection(direction);
            CurrentAnimation = "idle";
        }
    }
}
