// Stand-in for DTT's utilities (DTT.Utils.Extensions): a file imports the namespace and calls none
// of its members, so it only has to exist.
namespace DTT.Utils.Extensions
{
    public static class StringExtensions
    {
    }
}
