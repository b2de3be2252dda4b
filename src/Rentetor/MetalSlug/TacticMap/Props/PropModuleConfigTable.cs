using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>The settings of each kind of prop module, and what gives a spawned prop its module.</summary>
    [CreateAssetMenu(fileName = "PropModuleConfigTable", menuName = "MetalSlug/TacticMap/Props/PropModuleConfigTable")]
    public class PropModuleConfigTable : RentetorScriptableObject
    {
        [SerializeField] private int _electricMineDamage = 1;

        public NanitesCloud SpawnNanites(Prop prop, int durationInTurns)
        {
            var nanites = prop.AddModule<NanitesCloud>();
            nanites.SetDuration(durationInTurns);
            return nanites;
        }

        public Trampoline SpawnTrampoline(Prop prop) => prop.AddModule<Trampoline>();

        public ElectricMine SpawnElectricMine(Prop prop, CharacterInstance owner)
        {
            var mine = prop.AddModule<ElectricMine>();
            mine.SetOwner(owner);
            mine.SetDamage(_electricMineDamage);
            return mine;
        }
    }
}
