// Stand-in for the Unity engine's UnityEngine.Events module: the files import the namespace only.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
