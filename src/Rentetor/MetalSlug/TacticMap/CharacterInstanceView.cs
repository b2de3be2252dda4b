using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Sort;
using Rentetor.MetalSlug.TacticMap.DefaultData;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// How a unit is drawn. A plain stand-in for the game's animated view: nothing is drawn and its
    /// routines end at once, but its renderer keeps the sprite, colour and sorting it is given and
    /// the view keeps the facing, the animations asked for (in order), the loop, the visibility,
    /// the shadow and the animation prefix override.
    /// </summary>
    public class CharacterInstanceView : MonoBehaviour
    {
        public const string IdleAnimation = "idle";

        private CharacterInstance _owner;
        private SpriteRenderer _renderer;
        private EDirection _direction = EDirection.Down;

        public SpriteRenderer Renderer => _renderer ??= gameObject.GetComponent<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
        public string CurrentAnimation { get; private set; } = IdleAnimation;
        /// <summary>Every animation asked for, in order.</summary>
        public List<string> PlayedAnimations { get; } = new List<string>();
        public string LoopAnimation { get; private set; }
        public EDirection CurrentDirection => _owner != null ? _owner.CurrentDirection : _direction;
        public bool Visible { get; private set; } = true;
        public bool ShadowVisible { get; private set; } = true;
        public bool Frozen { get; private set; }
        public int SkippedFrames { get; private set; }
        /// <summary>The animation prefix played instead of the sheet's own (a vehicle driven, a snake...).</summary>
        public string AnimationPrefix { get; private set; }

        public void SetOwner(CharacterInstance owner) => _owner = owner;

        /// <summary>Front directions face the camera (down the screen).</summary>
        public static bool IsFront(EDirection direction) => direction == EDirection.Down || direction == EDirection.Right;

        /// <summary>The sprites are drawn facing left; right-side directions mirror them.</summary>
        public static bool GetFlip(EDirection direction) => direction == EDirection.Right || direction == EDirection.Up;

        /// <summary>Turns the unit to face the direction, back to its idle animation.</summary>
        public void ResetDirection(EDirection direction)
        {
            Face(direction);
            LoopAnimation = null;
            SetAnimation(IdleAnimation);
        }

        /// <summary>Plays the animation once (then the next one, when given); shows the view first when asked.</summary>
        public IEnumerator PlayAnimRoutine(string anim, EDirection direction, string next = null, bool show = true, bool forceLoop = false)
        {
            if (show) Show();
            Face(direction);
            SetAnimation(anim);
            if (forceLoop) LoopAnimation = anim;
            if (!string.IsNullOrEmpty(next)) SetAnimation(next);
            yield break;
        }

        public void PlayLoop(string anim, EDirection direction)
        {
            Face(direction);
            LoopAnimation = anim;
            SetAnimation(anim);
        }

        /// <summary>Starts the loop again, even when it is already the one playing.</summary>
        public void ForceLoop(string anim, EDirection direction) => PlayLoop(anim, direction);

        public void CancelLoop()
        {
            if (LoopAnimation == null) return;
            LoopAnimation = null;
            SetAnimation(IdleAnimation);
        }

        public void Show() => Visible = true;
        public void Hide() => Visible = false;
        public void HideShadow(bool hide) => ShadowVisible = !hide;
        public void Freeze() => Frozen = true;
        public void Resume() => Frozen = false;
        public void SkipFrames(int frames) => SkippedFrames += frames;
        /// <summary>Draws the unit in the order of what stands on the tile.</summary>
        public void SortOn(Node node)
        {
            Renderer.sortingLayerName = SortingLayers.Units;
            Renderer.sortingOrder = NodeSorting.Order(node, true);
        }

        public void IncreaseSortingOrder() => Renderer.sortingOrder++;
        public void SetSortingOrder(int order) => Renderer.sortingOrder = order;

        /// <summary>Becomes the snake drawn with the prefix's animations.</summary>
        public IEnumerator SetSnake(string prefix)
        {
            AnimationPrefix = prefix;
            yield break;
        }

        public IEnumerator OverrideAnimation(string prefix, string overridePrefix, EDirection direction)
        {
            AnimationPrefix = overridePrefix;
            ResetDirection(direction);
            return Rentetor.Helpers.Coroutines.CoroutineHelper.NoWait;
        }


        public void ClearAnimationOverride(EDirection direction)
        {
            AnimationPrefix = null;
            ResetDirection(direction);
        }

        /// <summary>Tints the renderer; the stand-in sets the colour at once.</summary>
        public IEnumerator LerpColor(Color color, float duration)
        {
            Renderer.color = color;
            yield break;
        }

        internal void Face(EDirection direction)
        {
            if (direction < EDirection.Up || direction > EDirection.Left) return;
            _direction = direction;
            _owner?.SetDirection(direction);
        }

        private void SetAnimation(string anim)
        {
            if (string.IsNullOrEmpty(anim)) return;
            CurrentAnimation = anim;
            PlayedAnimations.Add(anim);
        }
    

        /// <summary>The weapon the unit is drawn holding.</summary>
        public WeaponInstance ShownWeapon { get; private set; }

        public void ShowWeapon(WeaponInstance weapon) => ShownWeapon = weapon;
    }
}
