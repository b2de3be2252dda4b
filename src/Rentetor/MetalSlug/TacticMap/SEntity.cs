/*
 * Describes an entity as a target, paired with the node it is judged on, with its target kind
 * cached at creation. Ability, status and sheet matches apply only to a CharacterInstance; the
 * tile match reads only the node.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>An entity as a target: what it is, its kind and the tile it is looked at on.</summary>
    public readonly struct SEntity
    {
        public readonly IEntity entity;
        public readonly ETargetType entityType;
        /// <summary>
        /// Passed in separately from the entity, so it can be a tile the entity does not stand on.
        /// </summary>
        public readonly Node node;

        public SEntity(IEntity entity, Node node)
        {
            this.entity = entity;
            this.node = node;
            // Read once here, so a null entity throws and a later change of kind is not seen.
            entityType = entity.EntityType;
        }

        public static implicit operator SEntity(CharacterInstance unit) => new SEntity(unit, unit.CurrentNode);

        // A null or empty list matches nothing.
        public bool HasAnyAbility(List<Ability> abilities) => entity is CharacterInstance unit && unit.HasAnyAbility(abilities);
        public bool HasAnyStatus(List<Status> statuses) => entity is CharacterInstance unit && unit.HasAnyStatus(statuses);
        public bool HasAnySheet(List<CharacterSheet> sheets) => entity is CharacterInstance unit && sheets != null && sheets.Contains(unit.Sheet);
        /// <summary>
        /// A null node, tile or list gives false.
        /// </summary>
        public bool HasAnyTile(List<MsTile> tiles) => node != null && node.Tile != null && tiles != null && tiles.Contains(node.Tile);
    }
}
