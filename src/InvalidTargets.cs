/*
 * Filter asset listing what makes an entity an invalid target: its entity type, or any matching
 * ability, status, character sheet or tile.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "InvalidTargets", menuName = "MetalSlug/SpecialActions/Targetting/InvalidTargets")]
    class InvalidTargets : RentetorScriptableObject
    {
        [SerializeField] List<ETargetType> _targetTypes;
        [SerializeField] List<Ability> _abilities;
        [SerializeField] List<Status> _statuses;
        [SerializeField] List<CharacterSheet> _sheets;
        [SerializeField] List<MsTile> _tiles;

        public bool Invalid(SEntity entity)
        {
            // The type check runs first, and the other lists are scanned only when the type isn't
            // listed; a single match in any list marks the entity invalid.
            if (_targetTypes.Contains(entity.entityType))
                return true;

            if (entity.HasAnyAbility(_abilities) || entity.HasAnyStatus(_statuses) 
                || entity.HasAnySheet(_sheets) || entity.HasAnyTile(_tiles))
                return true;

            return false;
        }
    }
}
