/*
 * Wraps a serialized ability list and hands out the list itself, so callers' changes edit it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>The abilities a sheet gives.</summary>
    [Serializable]
    public class AbilitiesContainer
    {
        [SerializeField] private List<Ability> _abilities = new List<Ability>();

        public List<Ability> GetAbilities => _abilities;
    }
}
