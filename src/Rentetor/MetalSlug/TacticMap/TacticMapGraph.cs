using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The level's tiles, the extended graph over void, and the entities that stand on them.
    /// </summary>
    public class TacticMapGraph : MonoBehaviour
    {
        [SerializeField] private BiomeSheet _biome;

        readonly Dictionary<Vector3Int, Node> _nodes = new Dictionary<Vector3Int, Node>();
        readonly List<IEntity> _entities = new List<IEntity>();
        readonly List<Prop> _props = new List<Prop>();
        readonly List<CharacterInstance> _specialActionUsersThisTurn = new List<CharacterInstance>();
        ExtendedGraph _extendGraph;

        /// <summary>Raised when a new turn starts, for what waits some turns on the map.</summary>
        public event System.Action onNewTurn;

        public IEnumerable<Node> Nodes => _nodes.Values;
        public ExtendedGraph ExtendGraph => _extendGraph ??= new ExtendedGraph(this);
        public IReadOnlyList<IEntity> Entities => _entities;
        /// <summary>The props standing on the map.</summary>
        public IReadOnlyList<Prop> Props => _props;

        public Node AddNode(int x, int y, int altitude = 0, int elevation = 0)
        {
            var node = new Node(x, y, altitude, elevation);
            _nodes[node.Coordinates] = node;
            return node;
        }

        /// <summary>A tile of the map (not over void), or null.</summary>
        public Node GetNode(int x, int y, int elevation = 0)
            => _nodes.TryGetValue(new Vector3Int(x, y, elevation), out var node) ? node : null;

        public bool IsExtendedNode(Node node) => node != null && ExtendGraph.Contains(node);

        public void AddEntity(IEntity entity)
        {
            if (!_entities.Contains(entity)) _entities.Add(entity);
        }

        public void RemoveEntity(IEntity entity) => _entities.Remove(entity);

        /// <summary>Places a unit on the map: it becomes one of its entities and stands on the node.</summary>
        public void AddCharacter(CharacterInstance character, Node node)
        {
            AddEntity(character);
            character.SetGraph(this);
            character.SetNode(node);
        }

        /// <summary>Takes off the path modifiers a PathFactory set on the tiles.</summary>
        public void ClearPathModifiers()
        {
            foreach (var node in _nodes.Values) node.Blocked = false;
            foreach (var node in ExtendGraph.Nodes) node.Blocked = false;
        }

        /// <summary>The entity on the node: one that stands in the way, else one lying or laid there.</summary>
        public bool TryGetEntityOnNode(Node node, out IEntity entity)
            => TryFindEntity(candidate => node != null && candidate.IsOnNode(node) && candidate.BlocksNode, out entity)
               || TryFindEntity(candidate => node != null && candidate.IsOnNode(node), out entity);

        /// <summary>The first entity of the type that matches.</summary>
        private bool TryFindEntity<T>(Predicate<T> match, out T entity) where T : class
        {
            foreach (var candidate in _entities)
            {
                if (candidate is T found && match(found))
                {
                    entity = found;
                    return true;
                }
            }

            entity = null;
            return false;
        }

        /// <summary>
        /// No entity of the blocking kinds stands on the node (a dead unit does not stand).
        /// </summary>
        public bool IsNodeFree(Node node, ENodeFreeRequestBlockingEntities blockingEntities = ENodeFreeRequestBlockingEntities.All)
        {
            foreach (var entity in _entities)
            {
                if (entity.IsOnNode(node) && entity.BlocksNode
                    && (blockingEntities & (ENodeFreeRequestBlockingEntities)(1 << (int)entity.EntityType)) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>A hole laid on the node during the level (a hole prop).</summary>
        public bool HasVirtualHole(Node node) => HasPropModule<Hole>(node);

        /// <summary>A hole the level was built with: the node's tile is a hole.</summary>
        public bool HasLevelDesignHole(Node node) => node != null && node.Tile != null && node.Tile.IsHole;

        public bool TryGetBossOnNode(Node node, out BossInstance boss) => TryFindEntity(candidate => candidate.IsOnNode(node), out boss);

        public bool TryFindBossModuleOnNode(Node node, out BossModuleInstance module)
        {
            module = TryGetBossOnNode(node, out var boss) ? boss.GetModuleOnNode(this, node) : null;
            return module != null;
        }

        /// <summary>
        /// The tile so many steps away in the direction: on the same layer, or else the one the map
        /// has there on another layer; null past the map's edge.
        /// </summary>
        public Node DistantNeighbour(Node node, EDirection direction, int distance)
        {
            var step = direction.ToVector();
            if (node == null || step == Vector2Int.zero) return null;
            int x = node.x + step.x * distance, y = node.y + step.y * distance;
            var sameLayer = GetNode(x, y, node.z);
            if (sameLayer != null) return sameLayer;
            foreach (var other in _nodes.Values)
            {
                if (other.x == x && other.y == y) return other;
            }
            return null;
        }

        /// <summary>The next tile of the map in the direction, on the same layer, or null.</summary>
        public Node Neighbour(Node node, EDirection direction)
        {
            var step = direction.ToVector();
            if (node == null || step == Vector2Int.zero) return null;
            return GetNode(node.x + step.x, node.y + step.y, node.z);
        }

        /// <summary>Fills the tiles of the map within range of the unit's tile, at its altitude when checkAltitude.</summary>
        public void FillNodesInRange(CharacterInstance unit, Vector2Int range, bool checkAltitude, List<Node> nodes)
        {
            var origin = unit.CurrentNode;
            if (origin == null) return;
            foreach (var node in _nodes.Values)
            {
                if (range.IsInRange(origin.Distance(node)) && (!checkAltitude || origin.HasSameAltitude(node)))
                    nodes.Add(node);
            }
        }

        /// <summary>A living unit stands on the node: something an attack there would hit.</summary>
        public bool HasPotentialTarget(Node node) => TryFindCharacterOnNode(node, out var unit) && unit.Alive;

        /// <summary>A living unit or a boss stands on the node.</summary>
        public bool HasKillableEntity(Node node) => HasPotentialTarget(node) || TryGetBossOnNode(node, out _);

        /// <summary>The unit on the node: a living one, else one lying dead there.</summary>
        public bool TryFindCharacterOnNode(Node node, out CharacterInstance character)
            => TryFindEntity(candidate => node != null && candidate.IsOnNode(node) && candidate.Alive, out character)
               || TryFindEntity(candidate => node != null && candidate.IsOnNode(node), out character);

        /// <summary>A living unit of that sheet on the map.</summary>
        public bool TryGetCharacterBySheet(MetalSlug.Characters.CharacterSheet sheet, out CharacterInstance character)
            => TryFindEntity(candidate => candidate.Alive && candidate.Sheet == sheet, out character);

        /// <summary>Has the factory create the assist unit of the config on the node; the unit is handed out through the wrapper.</summary>
        public IEnumerator SpawnAssist(TacticMapFactory factory, CharacterMissionConfig config, Node node, EDirection direction, PoolableWrapper<CharacterInstance> agent)
        {
            agent.value = factory.SpawnCharacter(this, config, node, direction);
            yield break;
        }

        public bool TryFindVehicleOnNode(Node node, out VehicleInstance vehicle)
            => TryFindEntity(candidate => node != null && candidate.IsOnNode(node), out vehicle);

        /// <summary>The biome the level is set in, when it has one.</summary>
        public bool TryGetBiome(ref BiomeSheet biome)
        {
            if (_biome == null) return false;
            biome = _biome;
            return true;
        }

        public void RecordSpecialActionUse(CharacterInstance user) => _specialActionUsersThisTurn.Add(user);

        public bool HasUsedSpecialActionThisTurn(CharacterInstance user) => _specialActionUsersThisTurn.Contains(user);

        public void CallNewTurn() => onNewTurn?.Invoke();

        public void ClearSpecialActionsUsedThisTurn() => _specialActionUsersThisTurn.Clear();

        #region Props
        /// <summary>A prop stands on the map: it becomes one of its entities.</summary>
        public void AddProp(Prop prop)
        {
            if (!_props.Contains(prop)) _props.Add(prop);
            AddEntity(prop);
        }

        public Prop SpawnProp(TacticMapFactory factory, Node node) => factory.SpawnProp(this, node);

        /// <summary>Takes the module's prop off the map.</summary>
        public void DeactivateProp(PropModule module) => DeactivateProp(module.Prop);

        public void DeactivateProp(Prop prop)
        {
            if (prop == null) return;
            prop.Deactivate();
            _props.Remove(prop);
            RemoveEntity(prop);
        }

        public bool TryFindPropModule<T>(Node node, out T module) where T : PropModule => TryFindPropModuleGeneric(node, out module);

        /// <summary>The first module of the type (a class or an interface) on a prop standing on the node.</summary>
        public bool TryFindPropModuleGeneric<T>(Node node, out T module) where T : class
        {
            foreach (var prop in _props)
            {
                if (node != null && prop.IsOnNode(node) && prop.TryGetModule(out module))
                    return true;
            }

            module = null;
            return false;
        }

        public bool HasPropModule<T>(Node node) where T : PropModule => TryFindPropModule<T>(node, out _);

        /// <summary>Every module of the type on the map's props, in the order they were spawned.</summary>
        public PoolableList<T> PoolPropModules<T>(out List<T> modules) where T : class
        {
            var handle = PoolableList<T>.Pool(out modules);
            foreach (var prop in _props)
            {
                if (prop.Active && prop.TryGetModule(out T module))
                    modules.Add(module);
            }
            return handle;
        }

        public int CountPropModules<T>() where T : class
        {
            using (PoolPropModules(out List<T> modules))
                return modules.Count;
        }

        public bool TryFindPrisoner(Node node, out PrisonerInstance prisoner)
            => TryFindEntity(candidate => node != null && candidate.IsOnNode(node), out prisoner);

        /// <summary>The prisoners on the map still waiting for a rescue.</summary>
        public int GetPrisonersToTRescuedCount()
        {
            int count = 0;
            foreach (var entity in _entities)
                if (entity is PrisonerInstance prisoner && !prisoner.Rescued) count++;
            return count;
        }

        /// <summary>An unoccupied vehicle on the map, of one of the sheets.</summary>
        public bool TryFindEmptyVehicle(List<Vehicles.VehicleSheet> sheets, out VehicleInstance vehicle)
            => TryFindEntity(candidate => !candidate.Occupied && sheets.Contains(candidate.Sheet), out vehicle);

        /// <summary>Adds the map's tiles the pattern covers around the pivot, drawn facing Up and turned to the direction.</summary>
        public void FillAoeNodes(AoEPatron patron, Node pivot, EDirection direction, List<Node> aoe)
        {
            if (pivot == null) return;
            foreach (var cell in patron.Cells)
            {
                var offset = AoeComputer.Rotate(cell, direction);
                aoe.AddNotNullNoDuplicate(GetNode(pivot.x + offset.x, pivot.y + offset.y, pivot.z));
            }
        }

        public int CountActivableInteractibles()
        {
            int count = 0;
            using (PoolPropModules(out List<Interactible> interactibles))
            {
                foreach (var interactible in interactibles)
                    if (interactible.CanBeActivated) count++;
            }
            return count;
        }
        #endregion
    }
}
