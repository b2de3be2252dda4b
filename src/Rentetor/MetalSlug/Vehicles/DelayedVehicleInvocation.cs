using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.Vehicles
{
    /// <summary>
    /// A vehicle called in: its marker waits on the landing tile for some turns, then the vehicle
    /// lands there (a new vehicle of the sheet on the map) and the marker goes.
    /// </summary>
    public class DelayedVehicleInvocation : MonoBehaviour
    {
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;
        private TacticMapGraph _tacticMap;
        private CharacterInstance _caller;
        private VehicleSheet _vehicle;
        private Node _node;
        private int _turnsLeft;

        /// <summary>The operation that made the marker, released when the marker goes.</summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> operation) => _prefabInstantiateOperation = operation;

        /// <summary>Puts the marker on the tile; the vehicle lands when that many turns have started (at once for none).</summary>
        public IEnumerator Init(TacticMapGraph tacticMap, CharacterInstance caller, VehicleSheet vehicle, Node node, int delayInTurns)
        {
            _tacticMap = tacticMap;
            _caller = caller;
            _vehicle = vehicle;
            _node = node;
            _turnsLeft = delayInTurns;
            transform.position = node.ElevatedPosition;

            if (_turnsLeft <= 0)
                Land();
            else
                _tacticMap.onNewTurn += OnNewTurn;
            yield break;
        }

        private void OnNewTurn()
        {
            if (--_turnsLeft > 0) return;
            _tacticMap.onNewTurn -= OnNewTurn;
            Land();
        }

        private void Land()
        {
            VehicleInstance vehicle = Instantiate(_vehicle.Prefab);
            vehicle.Init(_vehicle);
            vehicle.SetDirection(_caller.IsNotNull() ? _caller.CurrentDirection : EDirection.Down);
            vehicle.SetNode(_node);
            _tacticMap.AddEntity(vehicle);
            Addressables.ReleaseInstance(_prefabInstantiateOperation);
        }
    }
}
