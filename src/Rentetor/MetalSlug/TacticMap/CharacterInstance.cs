using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit on the tactic map: its sheet, party, tile, facing and health.</summary>
    public partial class CharacterInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private CharacterSheet _sheet;
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterInstanceView _view;
        [SerializeField] private List<WeaponInstance> _weapons = new List<WeaponInstance>();
        [SerializeField] private int _equippedWeaponIndex;

        private TacticMapGraph _graph;
        private Node _currentNode;
        private int _placements;
        private EDirection _currentDirection = EDirection.Down;
        private int _hp = -1;
        // The characteristic that holds the unit's maximum health, when it has one.
        private Characteristic _healthCharacteristic;
        private VehicleInstance _vehicle;

        // Abilities given or cancelled on top of the sheet's, counted so overrides can nest.
        private readonly Dictionary<Ability, int> _addedAbilities = new Dictionary<Ability, int>();
        private readonly Dictionary<Ability, int> _cancelledAbilities = new Dictionary<Ability, int>();
        // Statuses and the turns they have left.
        private readonly Dictionary<Status, int> _statuses = new Dictionary<Status, int>();
        private readonly Dictionary<Status, CharacterInstance> _statusSources = new Dictionary<Status, CharacterInstance>();

        /// <summary>Names this unit apart from every other for the game's run.</summary>
        public string UniqueId { get; } = Guid.NewGuid().ToString();
        public CharacterSheet Sheet => _sheet;
        public CharacterParty Party => _party;
        public TacticMapGraph Graph => _graph;
        public Node CurrentNode => _currentNode;
        /// <summary>How many times the unit was placed on a node (SetNode or SimulateNode).</summary>
        public int Placements => _placements;
        public EDirection CurrentDirection => _currentDirection;
        /// <summary>The special action the unit was last given to aim.</summary>
        public SpecialActionProxy CurrentSpecialAction { get; set; }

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

        public int MaxHP => _healthCharacteristic != null ? GetCharacteristicValue(_healthCharacteristic) : _sheet != null ? _sheet.MaxHealth : 1;
        /// <summary>Health left, never above the maximum; a unit starts at its sheet's maximum.</summary>
        public int HP => _hp < 0 ? MaxHP : Mathf.Min(_hp, MaxHP);
        public bool Alive => HP > 0;
        public bool IsAlive() => Alive;

        public List<WeaponInstance> Weapons => _weapons;
        /// <summary>The weapon in hand, or null: a weapon lent over the unit's own, else its own.</summary>
        public WeaponInstance EquippedWeapon => _overrideWeapon.IsNotNull() ? _overrideWeapon : _equippedWeaponIndex >= 0 && _equippedWeaponIndex < _weapons.Count ? _weapons[_equippedWeaponIndex] : null;

        /// <summary>The first weapon of the unit that can be used now and is of one of the systems.</summary>
        public bool TryGetUseableWeaponOfType(List<WeaponSystem> systems, out WeaponInstance weapon)
        {
            weapon = _weapons.Find(candidate => candidate.IsNotNull() && candidate.IsUseable && systems.Contains(candidate.System));
            return weapon != null;
        }

        /// <summary>The first weapon of the unit that can be used now and is of none of the systems.</summary>
        public bool TryGetUseableWeaponNotOfType(List<WeaponSystem> systems, out WeaponInstance weapon)
        {
            weapon = _weapons.Find(candidate => candidate.IsNotNull() && candidate.IsUseable && !systems.Contains(candidate.System));
            return weapon != null;
        }

        public void SetGraph(TacticMapGraph graph) => _graph = graph;

        /// <summary>
        /// Makes the unit one of that sheet, with the mission's abilities, its maximum health read
        /// from the health characteristic, at full health and facing the direction.
        /// </summary>
        public IEnumerator Init(CharacterMissionConfig config, CharacterSheet sheet, Characteristic health, EDirection direction)
        {
            _sheet = sheet;
            _healthCharacteristic = health;
            _hp = -1;
            if (config != null)
            {
                foreach (var ability in config.abilities) AddAbility(ability);
            }
            SetDirection(direction);
            yield break;
        }

        /// <summary>Gives a unit spawned during the level its sheet.</summary>
        public void SetSheet(CharacterSheet sheet) => _sheet = sheet;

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
            _placements++;
            if (node == null) return;
            transform.position = node.ElevatedPosition;
            View.SortOn(node);
        }

        /// <summary>Where the unit is drawn, off its node's position (its tile does not change).</summary>
        public void SetPosition(Vector3 position) => transform.position = position;

        /// <summary>
        /// Puts the unit on a node for the map's rules without moving where it is drawn: a preview,
        /// or the end of a move whose motion is played apart.
        /// </summary>
        public void SimulateNode(Node node)
        {
            _currentNode = node;
            _placements++;
        }

        /// <summary>Undoes a simulation: the node and the placement count from before it.</summary>
        internal void RestoreNode(Node node, int placements)
        {
            _currentNode = node;
            _placements = placements;
        }

        /// <summary>
        /// Walks the path node after node, facing each step, and ends on its target. The walk
        /// animation is a stand-in: the unit is placed at once.
        /// </summary>
        public IEnumerator SetPath(PathContext path)
        {
            if (path == null || path.Target == null) yield break;
            OnBeforeMovement(path);
            for (int i = 1; i < path.Nodes.Count; i++)
            {
                SetDirection(path.Nodes[i - 1].DirectionToNotAligned(path.Nodes[i]));
                transform.position = path.Nodes[i].ElevatedPosition;
            }
            SetNode(path.Target);
            SetDirection(path.GetFinalDirection());
            UseModifiersCharge(EChargeType.EndMovement);
            yield return OnAfterMovement(path);
        }

        protected virtual void OnBeforeMovement(PathContext path) { }
        protected virtual IEnumerator OnAfterMovement(PathContext path) { yield break; }

        public void SetDirection(EDirection direction)
        {
            if (direction != EDirection.None) _currentDirection = direction;
        }

        public void SetHP(int hp) => _hp = Mathf.Clamp(hp, 0, MaxHP);

        /// <summary>Loses health, never below zero; at zero the unit is dead.</summary>
        public void TakeDamage(int damage) => SetHP(HP - Mathf.Max(0, damage));

        public void KillImmediate() => SetHP(0);

        /// <summary>Dies at once; removeFromMap also takes the unit off the map's entities.</summary>
        public void KillImmediate(bool removeFromMap)
        {
            KillImmediate();
            if (removeFromMap) _graph?.RemoveEntity(this);
        }

        /// <summary>Health drops to zero; Die then plays the death, and the unit lies on its tile.</summary>
        public void Kill(bool force) => KillImmediate();

        public IEnumerator Die(EDirection direction = EDirection.None) => PlayDeath(direction);

        /// <summary>An attack on the unit that takes all its health: its death, as a preview shows it.</summary>
        public AttackContext GetOneShotAttack(TacticMapGraph tacticMap) => this.GetAttackOnEntity(tacticMap, HP);

        public bool IsOnNode(Node node) => _currentNode != null && _currentNode == node;

        public virtual ETargetType EntityType => ETargetType.CHARACTER;
        /// <summary>A dead unit lies on its tile but leaves it free.</summary>
        public bool BlocksNode => Alive;

        public bool IsEnemy() => _party != null && _party.IsEnemy;
        public bool IsPlayer() => _party != null && !_party.IsEnemy;

        /// <summary>The vehicle the unit is inside, if any.</summary>
        public VehicleInstance Vehicle => _vehicle;
        public bool IsInVehicle() => _vehicle.IsNotNull();

        /// <summary>The unit gets into the vehicle (null: out of any).</summary>
        public void EnterVehicle(VehicleInstance vehicle) => _vehicle = vehicle;

        /// <summary>Boards the vehicle: the unit is its occupant and stands on its tile.</summary>
        public IEnumerator Enter(VehicleInstance vehicle, bool fromSA = false)
        {
            EnterVehicle(vehicle);
            vehicle.SetOccupant(this);
            SetNode(vehicle.CurrentNode);
            yield break;
        }

        /// <summary>Leaves the vehicle at once, shown again when asked.</summary>
        public void ExitImmediate(VehicleInstance vehicle, bool show)
        {
            if (vehicle.IsNotNull() && vehicle.Occupant == this) vehicle.SetOccupant(null);
            _vehicle = null;
            if (show) View.Show();
        }

        public virtual bool CanExitVehicle() => true;

        // What the occupant of a vehicle does when the vehicle attacks or is destroyed.
        public virtual IEnumerator OnOccupantAttacked(EDirection direction) { yield break; }
        public virtual IEnumerator OnOccupantKilled(EDirection direction)
        {
            ExitImmediate(_vehicle, show: true);
            yield break;
        }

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

        public IEnumerator PlayAnimTowards(string anim, VehicleInstance target, string next = null, bool cancelIdle = true)
            => PlayAnimTowards(anim, target != null ? target.CurrentNode : null, next, cancelIdle);

        public void PlayIdle(EDirection direction = EDirection.None) => View.ResetDirection(direction);

        public void LoopAnim(string anim, EDirection direction = EDirection.None) => View.PlayLoop(anim, direction);

        public IEnumerator PlayHit(EDirection direction, string hitType = null)
            => OnPlayHit(_lockDirectionForTakeDamage ? CurrentDirection : direction);

        /// <summary>How the unit shows a hit: its hit animation, then idle.</summary>
        public virtual IEnumerator OnPlayHit(EDirection direction) => View.PlayAnimRoutine("hit", direction, CharacterInstanceView.IdleAnimation);

        /// <summary>The unit's view; made when it has none yet only if create.</summary>
        public CharacterInstanceView GetView(bool create) => create ? View : _view;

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

        #region Abilities
        /// <summary>Whether the unit has the ability: from its sheet or added, and not cancelled.</summary>
        public bool HasAbility(Ability ability)
        {
            if (ability == null || _cancelledAbilities.ContainsKey(ability)) return false;
            if (_addedAbilities.ContainsKey(ability)) return true;
            return _sheet != null && Contains(_sheet.Abilities, ability);
        }

        public bool HasAnyAbility(IEnumerable<Ability> abilities)
        {
            if (abilities == null) return false;
            foreach (var ability in abilities)
                if (HasAbility(ability)) return true;
            return false;
        }

        /// <summary>Gives the ability (activate) or takes back one given before (!activate).</summary>
        public void AddAbility(Ability ability, bool activate = true) => Count(_addedAbilities, ability, activate);

        /// <summary>Hides an ability the unit has (activate) or gives it back (!activate).</summary>
        public void CancelAbility(Ability ability, bool activate = true) => Count(_cancelledAbilities, ability, activate);

        private static void Count(Dictionary<Ability, int> counts, Ability ability, bool add)
        {
            if (ability == null) return;
            counts.TryGetValue(ability, out int count);
            count += add ? 1 : -1;
            if (count > 0) counts[ability] = count;
            else counts.Remove(ability);
        }

        private static bool Contains(IReadOnlyList<Ability> abilities, Ability ability)
        {
            for (int i = 0; i < abilities.Count; i++)
                if (abilities[i] == ability) return true;
            return false;
        }
        #endregion

        #region Statuses
        public bool HasStatus(Status status) => status != null && _statuses.ContainsKey(status);

        public bool HasAnyStatus(IEnumerable<Status> statuses)
        {
            if (statuses == null) return false;
            foreach (var status in statuses)
                if (HasStatus(status)) return true;
            return false;
        }

        /// <summary>Turns the status has left on the unit, 0 when it has none.</summary>
        public int GetStatusDuration(Status status) => status != null && _statuses.TryGetValue(status, out int turns) ? turns : 0;

        /// <summary>The unit that gave the status, if any.</summary>
        public CharacterInstance GetStatusSource(Status status) => status != null && _statusSources.TryGetValue(status, out var source) ? source : null;

        /// <summary>Gives the status for that many turns; a status already there keeps the longer duration.</summary>
        public void AddStatus(Status status, int turns)
        {
            if (status == null || turns <= 0) return;
            _statuses[status] = Mathf.Max(turns, GetStatusDuration(status));
        }

        /// <summary>Gives the status for its default duration (toggle) or takes it off (!toggle).</summary>
        public void AddStatus(Status status, bool toggle)
        {
            if (toggle) AddStatus(status, status != null ? Mathf.Max(1, status.DefaultDuration) : 0);
            else RemoveStatus(status);
        }

        /// <summary>Gives the status for its default duration, from that unit.</summary>
        public void AddStatus(CharacterInstance source, Status status) => AddStatus(source, status, status != null ? Mathf.Max(1, status.DefaultDuration) : 0);

        /// <summary>Gives the status for that many turns, from that unit.</summary>
        public void AddStatus(CharacterInstance source, Status status, int turns)
        {
            if (status == null || turns <= 0) return;
            AddStatus(status, turns);
            _statusSources[status] = source;
        }

        /// <summary>A turn passes: each status has one turn less, and goes at none.</summary>
        public void TickStatuses()
        {
            foreach (var status in new List<Status>(_statuses.Keys))
            {
                if (_statuses[status] > 1) _statuses[status]--;
                else RemoveStatus(status);
            }
        }

        public void RemoveStatus(Status status)
        {
            if (status == null) return;
            _statuses.Remove(status);
            _statusSources.Remove(status);
        }
        #endregion

        #region Characteristics
        /// <summary>The sheet's value of the characteristic, before modifiers.</summary>
        public int GetBaseCharacteristicValue(Characteristic characteristic)
            => _sheet != null ? _sheet.GetBaseValue(characteristic) : characteristic != null ? characteristic.DefaultValue : 0;

        /// <summary>The equipped weapon's value of the characteristic, 0 without a weapon.</summary>
        public int GetWeaponCharacteristicValue(Characteristic characteristic) => EquippedWeapon.IsNotNull() ? EquippedWeapon.GetValue(characteristic) : 0;

        /// <summary>The unit's value of the characteristic: its base plus its modifiers, within the characteristic's bounds.</summary>
        public int GetCharacteristicValue(Characteristic characteristic)
        {
            if (characteristic == null) return 0;
            return characteristic.Clamp(_modifiers.GetModifiedValue(characteristic, GetBaseCharacteristicValue(characteristic)));
        }

        public int GetCharacterValue(Characteristic characteristic) => GetCharacteristicValue(characteristic);
        #endregion

        public string DisplayName => _sheet != null ? _sheet.DisplayName : name;

        public override string ToString() => DisplayName;
    }
}
