using System.Collections.Generic;

namespace IXBERO.Core.Utilities
{
    /// <summary>
    /// Set operations on collections that keep element order.
    /// </summary>
    public static class Collections
    {
        /// <summary>
        /// The elements of first, then those of second, each listed once.
        /// </summary>
        public static ICollection<T> Union<T>(ICollection<T> first, ICollection<T> second)
        {
            var result = new List<T>();
            foreach (var item in first)
            {
                if (!result.Contains(item))
                    result.Add(item);
            }
            foreach (var item in second)
            {
                if (!result.Contains(item))
                    result.Add(item);
            }
            return result;
        }
    }
}
