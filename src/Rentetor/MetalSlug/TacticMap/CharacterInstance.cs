using System;
using System.Collections;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit on the tactic map: its sheet, party, tile, facing and health.</summary>
    public class CharacterInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private CharacterSheet _sheet;
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterInstanceView _view;

        private TacticMapGraph _graph;
        private Node _currentNode;
        private EDirection _currentDirection = EDirection.Down;
        private int _hp = -1;

        public CharacterSheet Sheet => _sheet;
        public CharacterParty Party => _party;
        public TacticMapGraph Graph => _graph;
        public Node CurrentNode => _currentNode;
        public EDirection CurrentDirection => _currentDirection;

        public CharacterInstanceView View
        {
            get
            {
                if (_view == null)
                {
                    _view = gameObject.GetComponent<CharacterInstanceView>() ?? gameObject.AddComponent<CharacterInstanceView>();
                    _view.SetOwner(this);
                }
                return _view;
            }
        }

        public int MaxHP => _sheet != null ? _sheet.MaxHealth : 1;
        /// <summary>Health left; a unit starts at its sheet's maximum.</summary>
        public int HP => _hp < 0 ? MaxHP : _hp;
        public bool Alive => HP > 0;
        public bool IsAlive() => Alive;

        public void SetGraph(TacticMapGraph graph) => _graph = graph;

        public void SetParty(CharacterParty party)
        {
            _party?.Remove(this);
            _party = party;
            _party?.Add(this);
        }

        /// <summary>Moves the unit onto a node at once; null takes it off the map.</summary>
        public void SetNode(Node node)
        {
            _currentNode = node;
            if (node != null) transform.position = node.ElevatedPosition;
        }

        public void SetDirection(EDirection direction)
        {
            if (direction != EDirection.None) _currentDirection = direction;
        }

        public void SetHP(int hp) => _hp = Mathf.Clamp(hp, 0, MaxHP);

        /// <summary>Loses health, never below zero; at zero the unit is dead.</summary>
        public void TakeDamage(int damage) => SetHP(HP - Mathf.Max(0, damage));

        public void KillImmediate() => SetHP(0);

        public bool IsOnNode(Node node) => _currentNode != null && _currentNode == node;

        public bool IsEnemy() => _party != null && _party.IsEnemy;

        // Animation: the view is a stand-in whose routines end at once but keep what was asked.

        /// <summary>Plays the animation once, facing the direction (None keeps the facing).</summary>
        public IEnumerator PlayAnim(string anim, EDirection direction = EDirection.None, string next = null, bool cancelIdle = true, bool showShadow = false)
        {
            if (showShadow) View.HideShadow(false);
            return View.PlayAnimRoutine(anim, direction, next);
        }

        public IEnumerator PlayAnimThenIdle(string anim, EDirection direction = EDirection.None) => View.PlayAnimRoutine(anim, direction, CharacterInstanceView.IdleAnimation);

        public IEnumerator PlayAnimThenLoop(string anim, string loop, EDirection direction = EDirection.None)
        {
            yield return View.PlayAnimRoutine(anim, direction);
            View.PlayLoop(loop, direction);
        }

        public IEnumerator PlayAnimThenHide(string anim, EDirection direction = EDirection.None)
        {
            yield return View.PlayAnimRoutine(anim, direction);
            View.Hide();
        }

        /// <summary>Plays the animation facing the node.</summary>
        public IEnumerator PlayAnimTowards(string anim, Node target, string next = null, bool cancelIdle = true)
            => PlayAnim(anim, _currentNode != null && target != null ? _currentNode.DirectionToNotAligned(target) : EDirection.None, next, cancelIdle);

        public IEnumerator PlayAnimTowards(string anim, CharacterInstance target, string next = null, bool cancelIdle = true)
            => PlayAnimTowards(anim, target != null ? target.CurrentNode : null, next, cancelIdle);

        public void PlayIdle(EDirection direction = EDirection.None) => View.ResetDirection(direction);

        public void LoopAnim(string anim, EDirection direction = EDirection.None) => View.PlayLoop(anim, direction);

        public IEnumerator PlayHit(EDirection direction, string hitType = null) => View.PlayAnimRoutine("hit", direction, CharacterInstanceView.IdleAnimation);

        public IEnumerator PlayDeath(EDirection direction, string hitType = null, ECanRevive canRevive = default) => View.PlayAnimRoutine("death", direction);

        public IEnumerator PlayRevive() => View.PlayAnimRoutine("revive", EDirection.None, CharacterInstanceView.IdleAnimation);

        /// <summary>Fades the unit in or out; the stand-in does it at once.</summary>
        public IEnumerator Show(float fadeDuration, bool show)
        {
            if (show) View.Show();
            else View.Hide();
            yield break;
        }

        public void ShowShadow(bool show, bool async = false) => View.HideShadow(!show);

        /// <summary>Hides the unit's shadow until disposed.</summary>
        public HideShadow HideShadowScope(bool async = false, bool state = true) => new HideShadow(this, state);

        public void SkipFrames(int frames) => View.SkipFrames(frames);

        /// <summary>Slides the unit onto the node's position (the stand-in gets there at once).</summary>
        public IEnumerator LerpTo(Node target, float duration)
        {
            if (target != null) transform.position = target.ElevatedPosition;
            yield break;
        }

        public readonly struct HideShadow : IDisposable
        {
            private readonly CharacterInstance _unit;
            private readonly bool _wasVisible;

            public HideShadow(CharacterInstance unit, bool hide)
            {
                _unit = unit;
                _wasVisible = unit.View.ShadowVisible;
                if (hide) unit.View.HideShadow(true);
            }

            public void Dispose() => _unit?.View.HideShadow(!_wasVisible);
        }

        public override string ToString() => _sheet != null ? _sheet.DisplayName : name;
    }
}
