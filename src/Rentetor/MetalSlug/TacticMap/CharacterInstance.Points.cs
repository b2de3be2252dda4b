using Rentetor.MetalSlug.Characteristics;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The unit's modifiers, adrenaline and dodge (surge) and action points.</summary>
    public partial class CharacterInstance
    {
        /// <summary>The characteristic that gives the tiles the unit may move a turn.</summary>
        [SerializeField] private Characteristic _movement;
        [SerializeField] private int _attackPointsPerTurn = 1;
        [SerializeField] private int _movementActionPointsPerTurn = 1;

        private readonly ModifiersContainer _modifiers = new ModifiersContainer();
        private int _adrenaline;
        private int _adrenalinePreview;
        private int _surge;
        private int _movementPoints = -1;
        private int _movementActionPoints = -1;
        private int _attackPoints = -1;

        #region Modifiers

        /// <summary>Gives the modifiers until they are taken off (toggle), or takes one stack off (!toggle).</summary>
        public void AddModifiers(IModifiers modifiers, bool toggle) => _modifiers.Toggle(modifiers, toggle);

        /// <summary>Gives the modifiers for so many events of that type.</summary>
        public void AddModifiers(IModifiers modifiers, EChargeType chargeType, int charges = 1) => _modifiers.AddCharged(modifiers, chargeType, charges);

        /// <summary>Shows the modifiers in the unit's values while an action is aimed; they are not the unit's own.</summary>
        public void AddModifiersPreview(IModifiers modifiers, bool toggle) => _modifiers.Toggle(modifiers, toggle, true);

        public bool ContainsModifiersIgnorePreview(IModifiers modifiers) => _modifiers.Contains(modifiers, true);

        /// <summary>The event happened to the unit: its modifiers charged on it lose a charge.</summary>
        public void UseModifiersCharge(EChargeType chargeType) => _modifiers.UseCharge(chargeType);
        #endregion

        #region Adrenaline and surge
        /// <summary>Adrenaline, the resource special actions cost.</summary>
        public int Adrenaline => _adrenaline;
        /// <summary>The adrenaline an aimed action would add (or take), shown next to the gauge.</summary>
        public int AdrenalinePreview => _adrenalinePreview;
        /// <summary>Dodge charges: each one dodges an attack.</summary>
        public int Surge => _surge;

        public void SetAdrenaline(int adrenaline) => _adrenaline = Mathf.Max(0, adrenaline);
        public void SetAdrenalinePreview(int preview) => _adrenalinePreview = preview;
        public void SetSurge(int surge) => _surge = Mathf.Max(0, surge);
        #endregion

        #region Action points
        /// <summary>Tiles the unit may still move this turn; it starts full.</summary>
        public int MovementPoints => _movementPoints < 0 ? MaxMovementPoints : _movementPoints;
        public int MaxMovementPoints => _movement != null ? GetCharacteristicValue(_movement) : 0;
        /// <summary>Moves the unit may still start this turn.</summary>
        public int MovementActionPoints => _movementActionPoints < 0 ? _movementActionPointsPerTurn : _movementActionPoints;
        /// <summary>Attacks (and special actions) the unit may still make this turn.</summary>
        public int AttackPoints => _attackPoints < 0 ? _attackPointsPerTurn : _attackPoints;

        /// <summary>The unit may still start a move this turn, over at least one tile.</summary>
        public bool CanMove() => Alive && MovementActionPoints > 0 && MovementPoints > 0;

        public void SetMovementPoints(int points) => _movementPoints = Mathf.Max(0, points);
        public void SetMovementActionPoints(int points) => _movementActionPoints = Mathf.Max(0, points);
        public void SetAttackPoints(int points) => _attackPoints = Mathf.Max(0, points);

        /// <summary>Back to a new turn's points: full movement, one move and the attacks of a turn.</summary>
        public void RefillActionPoints()
        {
            _movementPoints = MaxMovementPoints;
            _movementActionPoints = _movementActionPointsPerTurn;
            _attackPoints = _attackPointsPerTurn;
        }
        #endregion

        #region Special actions
        /// <summary>The unit uses the special action: it takes one of the unit's actions.</summary>
        public void SetUsed(SpecialActionProxy specialAction) => SetAttackPoints(AttackPoints - 1);

        /// <summary>Gives back the action that the special action took.</summary>
        public void ForceAvailable(SpecialActionProxy specialAction) => SetAttackPoints(AttackPoints + 1);
        #endregion
    }
}
