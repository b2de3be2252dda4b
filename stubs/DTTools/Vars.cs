// Stand-in for the DTTools package (DTTools.Tools.SerializableReferences.ScriptableObjects.Vars):
// its scriptable-object variables. The game's files import the namespace and call nothing in it.
namespace DTTools.Tools.SerializableReferences.ScriptableObjects.Vars
{
}
