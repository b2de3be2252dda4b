/*
 * Adds one module to an existing prop and sets it up: a nanites cloud with its turn count, a
 * trampoline as it is, or an electric mine tied to the unit that laid it.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>What gives a spawned prop its module: a cloud, a trampoline, a mine.</summary>
    [CreateAssetMenu(fileName = "PropModuleConfigTable", menuName = "MetalSlug/TacticMap/Props/PropModuleConfigTable")]
    public class PropModuleConfigTable : RentetorScriptableObject
    {
        public NanitesCloud SpawnNanites(Prop prop, int durationInTurns)
        {
            var nanites = prop.AddModule<NanitesCloud>();
            // Each NewTurn takes one off, and the prop is deactivated at zero or below, so 1 lasts
            // one turn.
            nanites.SetDuration(durationInTurns);
            return nanites;
        }

        public Trampoline SpawnTrampoline(Prop prop) => prop.AddModule<Trampoline>();

        public ElectricMine SpawnElectricMine(Prop prop, CharacterInstance owner)
        {
            var mine = prop.AddModule<ElectricMine>();
            // Unless this owner is alive and still on the map, TryGetAttack gives no explosion.
            mine.SetOwner(owner);
            return mine;
        }
    }
}
