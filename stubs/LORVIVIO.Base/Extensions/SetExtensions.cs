// Stand-in for the maker's extension methods (LORVIVIO.Base.Extensions): the one the parts call.
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    public static class SetExtensions
    {
        /// <summary>
        /// Adds every item to the collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> set, IEnumerable<T> items)
        {
            foreach (T item in items)
                set.Add(item);
        }
    }
}
