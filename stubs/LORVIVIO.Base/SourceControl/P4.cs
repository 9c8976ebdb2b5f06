// Stand-in for the maker's Perforce wrapper (LORVIVIO.SourceControl.Perforce): the newsfeed only declares
// a field of it.
namespace LORVIVIO.SourceControl.Perforce
{
    /// <summary>
    /// A Perforce connection.
    /// </summary>
    public class P4
    {
    }
}
