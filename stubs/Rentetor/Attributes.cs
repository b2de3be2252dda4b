// Stand-in for the studio's toolkit (Rentetor.Tools.Attributes): inspector attributes; nothing reads them here.
using System;

namespace Rentetor.Tools.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ContextualizedTextAttribute : Attribute { }
}

namespace Rentetor
{
    /// <summary>The same inspector attribute, as the game's files that don't import the attributes' namespace reach it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ContextualizedTextAttribute : Attribute { }
}

namespace Rentetor.Tools
{
    /// <summary>The same inspector attribute, as the game's files name it through Tools.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ContextualizedTextAttribute : Attribute { }
}
