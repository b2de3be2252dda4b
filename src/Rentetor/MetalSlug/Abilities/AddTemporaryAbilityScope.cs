/*
 * Grants an ability through AddAbility(ability, true) and revokes it with false on Dispose. Scope
 * objects are reused from StaticPooler, so a using block bounds the grant.
 */
using System;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>Gives a unit an ability until disposed. Pooled.</summary>
    public class AddTemporaryAbilityScope : IDisposable
    {
        private CharacterInstance _unit;
        private Ability _ability;

        public static AddTemporaryAbilityScope Pool(CharacterInstance unit, Ability ability)
        {
            var scope = StaticPooler<AddTemporaryAbilityScope>.Get();
            scope._unit = unit;
            scope._ability = ability;
            unit.AddAbility(ability, true);
            return scope;
        }

        public void Dispose()
        {
            // A second Dispose finds _unit cleared and returns, so the ability is removed and the
            // scope freed only once.
            if (_unit == null) return;
            _unit.AddAbility(_ability, false);
            _unit = null;
            _ability = null;
            StaticPooler<AddTemporaryAbilityScope>.Free(this);
        }
    }
}
