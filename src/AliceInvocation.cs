/*
 * Implements a special action with three kinds of target. An empty slug vehicle spawns Alice, or
 * reuses her, and seats her in it. An unrescued prisoner is rescued through the scene's rescue
 * performer, with an activation effect. An activatable interactible is used in the same way.
 * _alice and _currentVehicle are shared with AliceInstance: Alice follows CurrentVehicle and calls
 * TryDeactivateAlice on each new turn until the duration exceeds _turns, and then AliceDeath tears
 * her down. The spawned instance stays cached across invocations until ReleaseAlice is called.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using System.Collections;
    using System.Collections.Generic;

    using DTT.Utils.Extensions;

    using Rentetor.Helpers.Coroutines;
    using Rentetor.MetalSlug.Abilities;
    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Tools;
    using Rentetor.Tools.Audio;

    using System.Linq;

    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;

    [CreateAssetMenu(fileName = "AliceInvocation", menuName = "MetalSlug/SpecialActions/" + nameof(AliceInvocation))]
    public class AliceInvocation : SpecialActionProxy {
        [Header("Alice Configuration")]
        [SerializeField] private List<Vehicles.VehicleSheet> _slugs;

        /// <summary>
        /// Compared against _currentDurationInTurns, which starts at 1 on invocation and rises by
        /// one on each of Alice's new turns. With 2, the count goes 1→2 (kept) and then 2→3 (3 &gt;
        /// 2), so Alice dies on the second new turn after she is invoked.
        /// </summary>
        [SerializeField] private int _turns = 2;
        /// <summary>
        /// Number of frames the prisoner or interactible activation waits after starting the
        /// effect, so the effect is visible before the activation happens.
        /// </summary>
        [SerializeField] private int _activationFxBlockFrames = 7;
        [SerializeField] private Status _aliceCounter;

        [SerializeField] private CharacterMissionConfig _missionConfig;
        [SerializeField] private TacticMap.Flow.TacticMapFlowManager _flow;

        [SerializeField] private AssetReferenceGameObject _prefabRef;
        [SerializeField] private Characters.CharacterSheet _sheet;
        [SerializeField] private Characteristics.Characteristic _health;

        [Header("Prop Activation")]
        [SerializeField] private FxSortHandle _activationFx;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _aliceSfx;
        [SerializeField] private AudioEvent _appearSfx;
        [SerializeField] private AudioEvent _activateSfx;

        private AsyncOperationHandle<GameObject> _aliceInstantiateOperation;
        private AliceInstance _alice;
        /// <summary>
        /// Stays -1 until the first invocation; Alice() sets it to 1 and Restore overwrites it with
        /// the saved value.
        /// </summary>
        private int _currentDurationInTurns = -1;
        private VehicleInstance _currentVehicle;

        private TacticMap.Flow.BasePerformRescuePrisoner _rescuePrisoner;
        private TacticMap.Flow.PerformUseInteractible _useInteractible;

        public int CurrentDurationInTurns => _currentDurationInTurns;

        public VehicleInstance CurrentVehicle => _currentVehicle;

        public IEnumerator TryDeactivateAlice() {
            _currentDurationInTurns++;
            if (_currentDurationInTurns > _turns) {
                yield return AliceDeath();
            }
        }
        /// <summary>
        /// Alice leaves the vehicle first. The vehicle's exit animation and Alice's death animation
        /// then run in parallel, and both must finish before AliceKilled clears the state.
        /// </summary>
        public IEnumerator AliceDeath() {
            // Remove occupant while vehicle is still live
            _alice.ExitImmediate(_alice.Vehicle, show: true);
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> list)) {
                CoroutineHelper.StartAndAddRoutine(VehicleExit(), list);
                CoroutineHelper.StartAndAddRoutine(_alice.DeathAnim(_currentVehicle), list);
                yield return CoroutineHelper.WaitForRoutines(list);
            }
            yield return AliceKilled();
        }
        /// <summary>
        /// Hides Alice instead of destroying her: she is removed from the flow, made transparent
        /// and inactive, and taken off the map. _alice is kept so that the next invocation skips
        /// instantiation. _currentVehicle is cleared, which stops AliceInstance.Update from
        /// following the vehicle.
        /// </summary>
        public IEnumerator AliceKilled() {
            yield return _flow.RemovePlayerCharacter(_alice);
            _alice.View.Renderer.color = Color.clear;
            _alice.SafeSetGameobjectActive(false);
            _alice.SetNode(null);
            _currentVehicle = null;
        }

        public bool IsInstance(CharacterInstance candidate) => candidate == _alice;
        /// <summary>
        /// Alice() always resets the duration to 1, so the saved duration is written only after Run
        /// has finished.
        /// </summary>
        public IEnumerator Restore(SAContext context, int currentDuration) {
            yield return Run(context);
            _currentDurationInTurns = currentDuration;
        }

        /// <summary>
        /// The action is usable when at least one kind of target exists: a free slug with Alice not
        /// seated, an unrescued prisoner, or an activatable interactible.
        /// </summary>
        protected override bool AdditionalCanUseCheck(TacticMapGraph tacticMap, CharacterInstance character) {
            return CanInvokeAlice(tacticMap)
                || tacticMap.GetPrisonersToTRescuedCount() > 0
                || tacticMap.CountActivableInteractibles() > 0;
        }

        /// <summary>
        /// A vehicle is a valid target only while Alice is absent or unseated, and only if it is
        /// one of _slugs and unoccupied. A prisoner is valid if not yet rescued and placed on a
        /// node.
        /// </summary>
        protected override bool AdditionalCanValidateCheck(SAContext context, Node target) {
            if (_alice.IsNull() || _alice.Vehicle.IsNull()) {
                if (context.tacticMap.TryFindVehicleOnNode(target, out VehicleInstance vehicle) && _slugs.Contains(vehicle.Sheet) && !vehicle.Occupied) {
                    return true;
                }
            }
            if (context.tacticMap.TryFindPrisoner(target, out PrisonerInstance prisoner)) {
					if (!prisoner.Rescued) {
						if (prisoner.CurrentNode != null)
							return true;
					}
				}
				if (context.tacticMap.TryFindPropModule(target, out TacticMap.Props.Interactible interactible) && interactible.CanBeActivated) {
					// An interactible that needs additional targets is refused, because this
					// action activates it without selecting any.
					if (context.tacticMap.TryFindPropModuleGeneric(target, out TacticMap.Props.IAdditionalTargetsInteractible additionnalTargetsInteractible) && additionnalTargetsInteractible.AdditionalTargetsCount() > 0) {
						return false;
					}
					return true;
				}
            return false;
        }

        /// <summary>
        /// All target filtering happens in AdditionalCanValidateCheck.
        /// </summary>
        protected override bool CheckTarget(SAContext context, Node target) => true;

        /// <summary>
        /// Checks the target node for a vehicle, then a prisoner, then an interactible, and returns
        /// the matching routine without starting it. When nothing matches, it returns null.
        /// </summary>
        protected override IEnumerator Run(SAContext context) {
            if (context.tacticMap.TryFindVehicleOnNode(context.targetNode, out VehicleInstance vehicle)) {
                return Alice(context, vehicle);
            }
            else if (context.tacticMap.TryFindPrisoner(context.targetNode, out PrisonerInstance prisoner)) {
                return Prisoner(context, prisoner);
            }
            else if (context.tacticMap.TryFindPropModule(context.targetNode, out TacticMap.Props.Interactible interactible)) {
                return Interactible(context, interactible);
            }
            return null;
        }

        /// <summary>
        /// Refuses while Alice is seated. Otherwise it needs any empty vehicle whose sheet is in
        /// _slugs.
        /// </summary>
        private bool CanInvokeAlice(TacticMapGraph tacticMap) {
            if (_alice.IsNotNull() && _alice.Vehicle.IsNotNull()) {
                return false;
            }

            return tacticMap.TryFindEmptyVehicle(_slugs, out _);
        }
        /// <summary>
        /// On the first use, Alice is instantiated through Addressables, linked to this owner and
        /// placed on the target node. Every invocation then resets the duration, initializes her
        /// facing the vehicle, plays the user's summon animation and adds her to the flow. After
        /// that it swaps the vehicle's animations to the combined vehicle-and-Alice set and enters
        /// her with the status counter set to _turns.
        /// </summary>
        private IEnumerator Alice(SAContext context, VehicleInstance vehicle) {
            if (_alice.IsNull()) {
                _aliceInstantiateOperation = Addressables.InstantiateAsync(_prefabRef);
                yield return _aliceInstantiateOperation;
                _alice = _aliceInstantiateOperation.Result.GetComponent<AliceInstance>();
                _alice.Owner = this;
                _alice.SetNode(context.targetNode);
            }
            _currentDurationInTurns = 1;
            _currentVehicle = vehicle;
            // Alice stays hidden through initialization and the summon animation; only ShowAlice
            // reveals her.
            _alice.SafeSetGameobjectActive(false);
            _audioPlayer.SafePlay(_aliceSfx);
            yield return _alice.Init(_missionConfig, _sheet, _health, vehicle.CurrentDirection);

            yield return context.user.PlayAnimTowards("invocAlice", vehicle, null, false);
            yield return _flow.AddPlayerCharacter(_alice);

            vehicle.View.ClearAnimationOverride(vehicle.CurrentDirection);
            Vehicles.VehicleSheet sheet = _currentVehicle.Sheet;
            CharacterInstanceView view = _currentVehicle.View;
            // Alice's own sprite is shown only for vehicles whose sheet has a blank suffix;
            // otherwise she stays hidden inside the vehicle's overridden animation.
            bool showAlice = sheet.Suffix.IsNullOrWhitespace();
            yield return view.OverrideAnimation(sheet.Prefix, _sheet.Prefix, _currentVehicle.CurrentDirection);
            _alice.OnEnter(_currentVehicle);
            yield return view.PlayAnimRoutine("enter", _currentVehicle.CurrentDirection, string.Empty, show: false);
            if (showAlice) {
                ShowAlice();
            }

            yield return _alice.Enter(vehicle, fromSA: true);
            _alice.AddStatus(_aliceCounter, _turns);
        }
        /// <summary>
        /// Releases the Addressables instance and forgets it, so the next invocation instantiates a
        /// new Alice.
        /// </summary>
        public void ReleaseAlice() {
            if (_alice != null) {
                Addressables.ReleaseInstance(_aliceInstantiateOperation);
                _alice = null;
            }
        }
        /// <summary>
        /// Finds the rescue performer in the scene once and caches it on this asset. The effect
        /// runs concurrently from the start, and the rescue begins after _activationFxBlockFrames
        /// frames. The routine ends only when both the rescue and the effect are done.
        /// </summary>
        private IEnumerator Prisoner(SAContext context, PrisonerInstance prisoner) {
            if (_rescuePrisoner.IsNull()) {
                _rescuePrisoner = FindObjectOfType<TacticMap.Flow.BasePerformRescuePrisoner>();
            }

            _audioPlayer.SafePlay(_appearSfx, prisoner.CurrentNode.ElevatedPosition);
            WaitForRentetorCoroutine fx = CoroutineHelper.StartCoroutine(_activationFx.Play(context.tacticMap, context.user, prisoner.CurrentNode, reverse: false));
            yield return Tick.WaitForFrames(_activationFxBlockFrames);

            _audioPlayer.SafePlay(_activateSfx, prisoner.CurrentNode.ElevatedPosition);
            yield return _rescuePrisoner.Run(context.user, prisoner, show: false);
            yield return fx;
        }
        /// <summary>
        /// Uses the same sequence as Prisoner, aimed at the interactible's origin node and
        /// finishing with the scene's interactible-use performer.
        /// </summary>
        private IEnumerator Interactible(SAContext context, TacticMap.Props.Interactible interactible) {
            if (_useInteractible.IsNull()) {
                _useInteractible = FindObjectOfType<TacticMap.Flow.PerformUseInteractible>();
            }

            _audioPlayer.SafePlay(_appearSfx, interactible.Origin.ElevatedPosition);
            WaitForRentetorCoroutine fx = CoroutineHelper.StartCoroutine(_activationFx.Play(context.tacticMap, context.user, interactible.Origin, reverse: false));
            yield return Tick.WaitForFrames(_activationFxBlockFrames);

            _audioPlayer.SafePlay(_activateSfx, interactible.Origin.ElevatedPosition);
            yield return _useInteractible.Run(context.user, interactible);
            yield return fx;
        }

        /// <summary>
        /// Undoes the clear color and deactivation applied by AliceKilled and during invocation.
        /// </summary>
        private void ShowAlice() {
            _alice.View.Renderer.color = Color.white;
            _alice.SafeSetGameobjectActive(true);
        }
        /// <summary>
        /// The vehicle's animation override is cleared only after its exit animation, so the exit
        /// still plays with Alice's combined animations.
        /// </summary>
        private IEnumerator VehicleExit() {
            yield return _currentVehicle.View.PlayAnimRoutine("exit", _currentVehicle.CurrentDirection, string.Empty, show: true);
            _currentVehicle.View.ClearAnimationOverride(_currentVehicle.CurrentDirection);
        }
    }
}
