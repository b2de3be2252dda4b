/*
 * A character that rides inside a slug vehicle summoned by its owning AliceInvocation. Update
 * copies the owner's current vehicle position and refreshes the looping animation when the vehicle
 * turns. The movement hooks set and clear _isMoving, which decides whether that loop is the move
 * or the idle animation. Enter and exit sounds are chosen by the vehicle's sheet prefix. Each new
 * turn while seated, Alice asks the owner to count down her duration. Being killed makes her leave
 * the vehicle, play the disappear animation and hand removal back to the owner.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using System.Collections;

    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Tools;
    using Rentetor.Tools.Audio;

    using UnityEngine;

    /// <summary>
    /// When "invoking Alice", she will appear out of the slug, and follow it on its trajectory like
    /// a trail.
    /// </summary>
    internal class AliceInstance : CharacterInstance {
        [SerializeField] private string _appearAnimation;
        [SerializeField] private string _disappearAnimation;
        [SerializeField] private string _idleAnimation;
        [SerializeField] private string _moveAnimation;
        [SerializeField] private string _moveEndAnimation;
        [SerializeField] private string _deathAnimation;

        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _attackAudio;
        [SerializeField] private AudioEvent _hitAudio;
        [SerializeField] private AudioEvent _deathAudio;
        [SerializeField] private AudioEvent _disappearAudio;

        [SerializeField] private AudioEvent _moveAudio;
        [SerializeField] private AudioEvent _moveStopAudio;
        [SerializeField] private AudioEvent _enterMetalSlug;
        [SerializeField] private AudioEvent _enterSlugnoid;

        [SerializeField] private AudioEvent _exitMetalSlug;
        [SerializeField] private AudioEvent _exitSlugnoid;

        /// <summary>
        /// Set in OnBeforeMovement and cleared in OnAfterMovement; Update reads it to choose which
        /// loop to restart when the direction changes.
        /// </summary>
        private bool _isMoving;

        internal AliceInvocation Owner { get; set; }

        internal string AppearAnimation => _appearAnimation;
        internal string DisappearAnimation => _disappearAnimation;
        internal string IdleAnimation => _idleAnimation;
        internal string MoveAnimation => _moveAnimation;
        internal string DeathAnimation => _deathAnimation;

        /// <summary>
        /// Returns early when there is no owner or vehicle, or when Alice already stands on the
        /// vehicle. As a result, the direction check below only runs on frames where the position
        /// had to be corrected.
        /// </summary>
        private void Update() {
            if (Owner.IsNull()
                || Owner.CurrentVehicle.IsNull()
                || transform.position == Owner.CurrentVehicle.transform.position) {
                return;
            }
            transform.position = Owner.CurrentVehicle.transform.position;

            // CurrentDirection is not assigned here, so the loop is forced again on every moved
            // frame until the directions match.
            if (CurrentDirection != Owner.CurrentVehicle.CurrentDirection) {
                EDirection direction = Owner.CurrentVehicle.CurrentDirection;
                string command = _isMoving ? MoveAnimation : IdleAnimation;

                GetView(true)
                    .ForceLoop(command, direction);
            }
        }
        /// <summary>
        /// Plays the exit sound that matches the vehicle type, then the death sound, and waits for
        /// the disappear animation. AliceInvocation.AliceDeath runs this alongside the vehicle's
        /// exit animation.
        /// </summary>
        public IEnumerator DeathAnim(VehicleInstance vehicle) {
            AudioEvent toPlay = IsMetalSlug(vehicle) ? _exitMetalSlug : _exitSlugnoid;
            Play(toPlay);
            Play(_deathAudio);
            yield return GetView(true).PlayAnimRoutine(DisappearAnimation, CurrentDirection, null, show: true);
        }
        public void OnEnter(VehicleInstance vehicle) {
            AudioEvent toPlay = IsMetalSlug(vehicle) ? _enterMetalSlug : _enterSlugnoid;
            Play(toPlay);
        }

        /// <summary>
        /// Only while seated in a vehicle does the owner advance the duration counter, which may
        /// end the invocation.
        /// </summary>
        public override IEnumerator NewTurn() {
            yield return base.NewTurn();
            if (Vehicle.IsNotNull()) {
                yield return Owner.TryDeactivateAlice();
            }
        }

        /// <summary>
        /// Alice cannot leave a vehicle through the normal exit path; she leaves only through
        /// ExitImmediate in the death paths.
        /// </summary>
        public override bool CanExitVehicle() => false;

        /// <summary>
        /// Does nothing for a path without lines. Otherwise it starts the move loop facing the
        /// direction of the first line.
        /// </summary>
        protected override void OnBeforeMovement(PathContext path) {
            if (!path.Lines.IsNullOrEmpty()) {
                Play(_moveAudio);
                GetView(true)
                    .ForceLoop("move", path.Lines.SafeGet(0).direction);
                _isMoving = true;
            }
        }
        /// <summary>
        /// Waits for the move-end animation, then loops idle facing the owner's current vehicle.
        /// </summary>
        protected override IEnumerator OnAfterMovement(PathContext path) {
            Play(_moveStopAudio);
            yield return GetView(true).PlayAnimRoutine(_moveEndAnimation, CurrentDirection, null, show: true);
            GetView(true)
                .ForceLoop("idle", Owner.CurrentVehicle.CurrentDirection);
            _isMoving = false;
        }
        public override IEnumerator OnPlayHit(EDirection direction) {
            Play(_hitAudio);
            yield return GetView(true).PlayAnimRoutine("hit", direction, string.Empty, show: false);
        }
        public override IEnumerator OnOccupantAttacked(EDirection direction) {
            Play(_attackAudio);
            yield return GetView(true).PlayAnimRoutine("attack", direction, string.Empty, show: false);
        }
        /// <summary>
        /// Exits before the disappear animation and before Owner.AliceKilled, which removes Alice
        /// from the flow and clears the owner's vehicle.
        /// </summary>
        public override IEnumerator OnOccupantKilled(EDirection direction) {
            Play(_deathAudio);
            // Remove occupant while vehicle is still live
            ExitImmediate(Vehicle, show: true);
            yield return GetView(true).PlayAnimRoutine(DisappearAnimation, CurrentDirection, null, show: true);
            yield return Owner.AliceKilled();
        }

        private void Play(AudioEvent audio) => _audioPlayer.SafePlay(audio, transform);
        /// <summary>
        /// A null vehicle counts as not a Metal Slug, so the Slugnoid sounds are used for it.
        /// </summary>
        private bool IsMetalSlug(VehicleInstance vehicle) => vehicle.IsNotNull() && vehicle.Sheet.Prefix == "metalSlug";
    }
}
