using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// One use of a special action: who uses it from where, the tiles in range and the valid ones,
    /// the targets picked so far (in order), the area and the action's state.
    /// </summary>
    public class SAContext
    {
        /// <summary>Raised when a context's user or targets change.</summary>
        public static event Action onValueChanged;
        /// <summary>Raises onValueChanged, as the level does once it has set or cleared its reference to the aimed context.</summary>
        public static void RaiseValueChanged() => onValueChanged?.Invoke();

        public CharacterInstance user;
        public TacticMapGraph tacticMap;
        public SpecialActionProxy selectedSpecialAction;
        /// <summary>The ability the action comes from, if any: its feedbacks name it.</summary>
        public Ability ability;

        /// <summary>The tile the action is aimed at: the last one hovered or picked.</summary>
        public Node targetNode;
        /// <summary>The unit on targetNode, if any.</summary>
        public CharacterInstance characterTarget;
        /// <summary>The vehicle on targetNode, if any.</summary>
        public VehicleInstance vehicleTarget;

        public readonly List<Node> range = new List<Node>();
        public readonly List<Node> validTargets = new List<Node>();
        public readonly List<Node> aoe = new List<Node>();

        /// <summary>Set once every target is picked and the action is confirmed.</summary>
        public bool validated;
        public bool isRunning;
        public bool hasBeenRun;

        private readonly List<Node> _targetsQueue = new List<Node>();
        private Node _origin;

        /// <summary>A bare context that the caller fills (a map, a user), as an fx played outside an action does.</summary>
        public SAContext() { }

        public SAContext(TacticMapGraph tacticMap, CharacterInstance user, SpecialActionProxy selectedSpecialAction)
        {
            this.tacticMap = tacticMap;
            this.selectedSpecialAction = selectedSpecialAction;
            SetUser(user);
            if (user.IsNotNull()) user.CurrentSpecialAction = selectedSpecialAction;
        }

        /// <summary>The tile the action starts from: the user's tile when it was given the action.</summary>
        public Node Origin => _origin;

        public int QueueCount => _targetsQueue.Count;
        public bool EmptyQueue => _targetsQueue.Count == 0;
        /// <summary>The second target picked, if any.</summary>
        public Node secondTarget => GetQueuedTarget(1);

        public bool TryGetCharacterTarget(out CharacterInstance target)
        {
            target = characterTarget;
            return target != null;
        }

        public Node LastQueued => EmptyQueue ? null : _targetsQueue[_targetsQueue.Count - 1];

        public void SetUser(CharacterInstance newUser)
        {
            user = newUser;
            _origin = newUser?.CurrentNode;
            onValueChanged?.Invoke();
        }

        /// <summary>Aims at the tile: it becomes targetNode, with the unit and the vehicle on it.</summary>
        public void SetTarget(Node target)
        {
            targetNode = target;
            tacticMap.TryFindCharacterOnNode(target, out characterTarget);
            tacticMap.TryFindVehicleOnNode(target, out vehicleTarget);
            onValueChanged?.Invoke();
        }

        public void EnqueueTarget(Node target)
        {
            _targetsQueue.Add(target);
            onValueChanged?.Invoke();
        }

        /// <summary>Removes the last target picked.</summary>
        public Node PopTarget()
        {
            if (EmptyQueue) return null;
            var last = LastQueued;
            _targetsQueue.RemoveAt(_targetsQueue.Count - 1);
            onValueChanged?.Invoke();
            return last;
        }

        public void ClearQueue()
        {
            _targetsQueue.Clear();
            onValueChanged?.Invoke();
        }

        public bool HasTargetInQueue(Node node) => _targetsQueue.Contains(node);

        /// <summary>The target picked at that index, or null.</summary>
        public Node GetQueuedTarget(int index) => index >= 0 && index < _targetsQueue.Count ? _targetsQueue[index] : null;

        /// <summary>The target picked at that index, or the action's origin when there is none.</summary>
        public Node GetQueuedTargetOrBase(int index) => GetQueuedTarget(index) ?? Origin;

        public PoolableList<Node> PoolTargetsInQueue(out List<Node> targets) => _targetsQueue.Pool(out targets);

        /// <summary>Adds the targets picked, in order, to the list.</summary>
        public void FillTargetsInQueue(List<Node> targets) => targets.AddRange(_targetsQueue);

        /// <summary>The living units the action targets: on its area and on the tiles picked.</summary>
        public PoolableList<CharacterInstance> PoolCharacterTargets(out List<CharacterInstance> units)
        {
            var lease = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var node in aoe) AddCharacterTarget(node, units);
            foreach (var node in _targetsQueue) AddCharacterTarget(node, units);
            return lease;
        }

        private void AddCharacterTarget(Node node, List<CharacterInstance> units)
        {
            if (tacticMap.TryFindCharacterOnNode(node, out var unit) && unit.Alive && !units.Contains(unit)) units.Add(unit);
        }

        #region Moves
        /// <summary>The units the action moved, each with the tile it was sent to.</summary>
        public readonly Dictionary<CharacterInstance, Node> moved = new Dictionary<CharacterInstance, Node>();
        /// <summary>The paths shown as preview: each moving unit with the tiles it goes through.</summary>
        public readonly Dictionary<CharacterInstance, List<Node>> previewedPaths = new Dictionary<CharacterInstance, List<Node>>();

        public void AddMove(PathContext path)
        {
            if (path != null && path.Owner != null) AddMove(path.Owner, path.Target);
        }

        public void AddMove(CharacterInstance unit, Node target)
        {
            if (unit != null && target != null) moved[unit] = target;
        }

        /// <summary>Shows the path; its nodes are copied, so the pooled path may be freed after.</summary>
        public void PreviewPath(PathContext path)
        {
            if (path == null || path.Owner == null) return;
            previewedPaths[path.Owner] = new List<Node>(path.Nodes);
        }

        public void PreviewPaths(List<PathContext> paths)
        {
            foreach (var path in paths) PreviewPath(path);
        }
        #endregion

        #region Attacks
        /// <summary>The damage the attacks shown as preview deal to each unit.</summary>
        public readonly Dictionary<CharacterInstance, int> previewedDamages = new Dictionary<CharacterInstance, int>();

        private ExtendedGraph _extendGraph;

        /// <summary>The tiles over void the action's range reached.</summary>
        public ExtendedGraph ExtendGraph => _extendGraph ??= new ExtendedGraph(tacticMap);

        /// <summary>Whether the attacks shown kill the unit.</summary>
        public bool IsPreviewedKilled(CharacterInstance unit) => previewedDamages.TryGetValue(unit, out int damage) && damage >= unit.HP;
        #endregion

        /// <summary>Takes off what the action shows on the map.</summary>
        public void ClearView()
        {
            previewedPaths.Clear();
            previewedDamages.Clear();
        }
    }
}
