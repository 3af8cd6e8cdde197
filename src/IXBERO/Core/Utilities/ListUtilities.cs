using System;
using System.Collections.Generic;

namespace IXBERO.Core.Utilities
{
    /// <summary>
    /// List helpers for code without System.Linq. Where, Select and ToList return a new List.
    /// </summary>
    public static class ListUtilities
    {
        /// <summary>
        /// The elements that match, in order, as a new list.
        /// </summary>
        public static List<T> Where<T>(this IList<T> list, Func<T, bool> match)
        {
            var result = new List<T>();
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                    result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// Each element mapped, in order, as a new list. Taking a list keeps it the closer match
        /// where System.Linq's Select is imported too.
        /// </summary>
        public static List<TResult> Select<T, TResult>(this IList<T> list, Func<T, TResult> map)
        {
            var result = new List<TResult>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                result.Add(map(list[i]));
            }
            return result;
        }

        /// <summary>
        /// A uniformly chosen element drawn from UnityEngine.Random, or the default value for an
        /// empty list.
        /// </summary>
        public static T PickRandom<T>(this IList<T> list)
        {
            if (list.Count == 0)
                return default(T);
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            return new List<T>(source);
        }

        /// <summary>
        /// Same as the IEnumerable overload; being the closer match for lists and arrays, it is the
        /// one chosen where System.Linq's ToList is imported too.
        /// </summary>
        public static List<T> ToList<T>(this IList<T> list)
        {
            return new List<T>(list);
        }
    }
}
