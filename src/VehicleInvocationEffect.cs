/*
 * Schedules a vehicle to arrive on the target node after a delay of some turns, with the vehicle
 * picked by the map's biome. Run resolves the vehicle from the biome table, falling back to the
 * default vehicle. It then instantiates the delayed-invocation prefab through Addressables and
 * hands it the map, user, vehicle, target and delay. GetDescription builds its text from the same
 * table, listing each biome-specific vehicle followed by the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Vehicles;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "VehicleInvocationEffect", menuName = "MetalSlug/SpecialActions/Effects/VehicleInvocationEffect")]
    public class VehicleInvocationEffect : SpecialActionEffect
    {
        [Serializable]
        public class VehicleByBiome
        {
            [SerializeField] private BiomeSheet _biome;
            [SerializeField] private VehicleSheet _vehicle;
            public BiomeSheet Biome => _biome;
            public VehicleSheet Vehicle => _vehicle;
        }

        [SerializeField] private int _delaysInTurn = 1;
        /// <summary>
        /// Searched in order; the first entry whose biome matches wins.
        /// </summary>
        [SerializeField] private List<VehicleByBiome> _vehicleByBiome;
        [SerializeField] private VehicleSheet _defaultVehicle;
        [SerializeField] private AssetReferenceGameObject _delayedInvocationPrefabRef;
        [SerializeField] private Formatter _formatter;
        [SerializeField] private SFormat _vehicleFormat = new SFormat(true, "Vehicle");
        [SerializeField, ContextualizedText]
        private string _descriptionFormat = "Spawns a [VEHICLES] with a [TURNSCOUNT] turn delay";
        [SerializeField, ContextualizedText]
        private string _vehicleInBiomeFormat = "[VEHICLE] in [BIOME]";
        [SerializeField] private string _vehicleSeparator = " or a ";

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_descriptionFormat
                .Replace("[VEHICLES]", GetVehicleByBiomeDescription(_vehicleByBiome, _defaultVehicle, _vehicleSeparator, _formatter, _vehicleFormat))
                .Replace("[TURNSCOUNT]", _delaysInTurn.ToString()));
        }

        public override IEnumerator Run(SAContext context)
        {
            VehicleSheet vehicle;
            BiomeSheet biome = null;
            // The default vehicle is used when the map reports no biome or when the biome has no
            // entry in the table.
            if (!context.tacticMap.TryGetBiome(ref biome) || !TryGetVehicleByBiome(biome, out vehicle))
                vehicle = _defaultVehicle;
            // The prefab is instantiated asynchronously, and the coroutine resumes once the
            // operation completes.
            AsyncOperationHandle<GameObject> instantiateOperation = _delayedInvocationPrefabRef.InstantiateAsync();
            yield return instantiateOperation;
            DelayedVehicleInvocation delayedInvocation = instantiateOperation.Result.GetComponent<DelayedVehicleInvocation>();
            // The invocation component receives the operation handle that created its own object.
            delayedInvocation.SetPrefabInstantiateOperation(instantiateOperation);
            yield return delayedInvocation.Init(context.tacticMap, context.user, vehicle, context.targetNode, _delaysInTurn);
        }

        private bool TryGetVehicleByBiome(BiomeSheet biome, out VehicleSheet vehicle)
        {
            foreach (VehicleByBiome vehicleByBiome in _vehicleByBiome)
            {
                // Biomes are compared with the inequality operator, so an entry counts only for
                // that exact biome.
                if (vehicleByBiome.Biome != biome)
                    continue;
                vehicle = vehicleByBiome.Vehicle;
                return true;
            }

            // The vehicle is null when no entry matches.
            vehicle = null;
            return false;
        }

        /// <summary>
        /// Each table entry is rendered as the vehicle-in-biome phrase followed by the separator,
        /// and the default vehicle always comes last. With one entry and the default separator, the
        /// text reads "&lt;vehicle&gt; in &lt;biome&gt; or a &lt;default vehicle&gt;". With an
        /// empty table, it is just the default vehicle.
        /// </summary>
        private string GetVehicleByBiomeDescription(List<VehicleByBiome> vehicles, VehicleSheet defaultVehicle, string separator, Formatter formatter, SFormat format)
        {
            int count = vehicles.Count;
            StringBuilder builder = new StringBuilder(count * 2);
            for (int i = 0; i < count; i++)
            {
                VehicleByBiome vehicleByBiome = vehicles[i];
                builder.Append(GetVehicleByBiomeDescription(vehicleByBiome, formatter, format));
                builder.Append(separator);
            }
            builder.Append(GetVehicleDescription(defaultVehicle, formatter, format));
            return builder.ToString();
        }

        private string GetVehicleByBiomeDescription(VehicleByBiome vehicleByBiome, Formatter formatter, SFormat format)
        {
            return _vehicleInBiomeFormat
                .Replace("[VEHICLE]", formatter.Format(vehicleByBiome.Vehicle, format))
                .Replace("[BIOME]", vehicleByBiome.Biome.ToString());
        }

        private string GetVehicleDescription(VehicleSheet vehicle, Formatter formatter, SFormat format)
        {
            return formatter.Format(vehicle, format);
        }
    }
}
