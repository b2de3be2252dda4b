// Stand-in for the DTTools package (DTTools.Tools.SerializableReferences.ScriptableObjects.Vars):
// its scriptable-object variables. The game's files import the namespace and call nothing in it;
// one variable type is here so that the namespace exists.
using UnityEngine;

namespace DTTools.Tools.SerializableReferences.ScriptableObjects.Vars
{
    /// <summary>An int shared as an asset.</summary>
    public class IntVar : ScriptableObject
    {
    }
}
