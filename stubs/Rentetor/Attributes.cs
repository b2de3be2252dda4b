// Stand-in for the studio's toolkit (Rentetor.Tools.Attributes): inspector attributes; nothing reads them here.
using System;

namespace Rentetor.Tools.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ContextualizedTextAttribute : Attribute { }
}
