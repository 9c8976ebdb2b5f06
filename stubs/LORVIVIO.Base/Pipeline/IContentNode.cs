// Stand-in for the maker's content pipeline (LORVIVIO.Pipeline.Core): the content node that the DCC
// tool hands to the live map editing services.
namespace LORVIVIO.Pipeline.Core
{
    /// <summary>
    /// A node of the content tree: the map an entity is exported in.
    /// </summary>
    public interface IContentNode
    {
    }
}
