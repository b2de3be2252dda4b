using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>What an attack hits: an entity on a node (a unit, or a boss's module on that node).</summary>
    public readonly struct Target : System.IEquatable<Target>
    {
        public readonly IEntity entity;
        public readonly Node node;

        public Target(IEntity entity, Node node)
        {
            this.entity = entity;
            this.node = node;
        }

        public CharacterInstance Character => entity as CharacterInstance;

        public bool Equals(Target other) => Equals(entity, other.entity) && node == other.node;
        public override bool Equals(object obj) => obj is Target other && Equals(other);
        public override int GetHashCode() => (entity?.GetHashCode() ?? 0) * 31 + (node?.GetHashCode() ?? 0);
    }
}
