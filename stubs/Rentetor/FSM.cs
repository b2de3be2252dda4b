// Stand-in for the studio's toolkit (Rentetor.Tools.FSM): a file imports the namespace and calls
// none of its members, so it only has to exist.
namespace Rentetor.Tools.FSM
{
    public static class StateMachine
    {
    }
}
