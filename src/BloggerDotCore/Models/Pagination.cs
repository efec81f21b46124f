using System.Collections.Generic;
using System.Linq;

namespace BloggerDotCore.Models
{
    public static class Pagination
    {
        /// <summary>
        /// At most count of the page numbers, in a window that holds page index.
        /// </summary>
        public static IEnumerable<int> Range(int count, int index, IEnumerable<int> pages)
        {
            var list = pages.ToList();
            var start = System.Math.Max(0, System.Math.Min(index - 1 - count / 2, list.Count - count));
            return list.Skip(start).Take(count);
        }
    }
}
