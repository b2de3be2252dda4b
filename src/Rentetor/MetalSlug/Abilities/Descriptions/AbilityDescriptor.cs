using UnityEngine;

namespace Rentetor.MetalSlug.Abilities.Descriptions
{
    /// <summary>
    /// Writes the texts shown for an ability: its tooltip description and its type label. A
    /// descriptor that does not know an ability returns false and leaves it to another.
    /// </summary>
    public abstract class AbilityDescriptor : RentetorScriptableObject
    {
        public abstract bool TryGetDescription(Ability ability, out AbilityDescription description);
        public abstract bool TryGetType(Ability ability, out AbilityType type);
    }
}
