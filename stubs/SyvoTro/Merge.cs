// Stand-in for SyvoTro's asset merge tool (an editor package): a given file imports its namespace
// but calls nothing from it.
namespace SyvoTro.Merge
{
    internal static class MergeTool { }
}
