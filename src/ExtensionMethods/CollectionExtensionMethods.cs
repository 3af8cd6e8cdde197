using System;
using System.Collections.Generic;
using System.Text;

namespace MELROREN.ExtensionMethods
{
    /// <summary>
    /// List and collection helpers. Each result is a new list; the source is left unchanged,
    /// except by Shuffle and RemoveAll.
    /// </summary>
    public static class CollectionExtensionMethods
    {
        /// <summary>
        /// The first element that matches, or the default value when none does.
        /// </summary>
        public static T Find<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                    return list[i];
            }
            return default(T);
        }

        public static bool Contains<T>(this IEnumerable<T> source, Predicate<T> match)
        {
            foreach (var item in source)
            {
                if (match(item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every element that matches and returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// The elements of list that other does not hold, in their order in list.
        /// </summary>
        public static List<T> Except<T>(this IList<T> list, IEnumerable<T> other)
        {
            var excluded = new HashSet<T>(other);
            var result = new List<T>();
            foreach (var item in list)
            {
                if (!excluded.Contains(item))
                    result.Add(item);
            }
            return result;
        }

        public static List<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> map)
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                result.Add(map(item));
            }
            return result;
        }

        /// <summary>
        /// Maps only the elements that pass the filter; the filter sees the original element.
        /// </summary>
        public static List<TResult> MapIf<T, TResult>(this IEnumerable<T> source, Func<T, TResult> map, Func<T, bool> filter)
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                if (filter(item))
                    result.Add(map(item));
            }
            return result;
        }

        /// <summary>
        /// Combines the elements in order, starting from seed. The function takes the element
        /// first and the accumulated value second.
        /// </summary>
        public static TAcc Fold<T, TAcc>(this IEnumerable<T> source, TAcc seed, Func<T, TAcc, TAcc> fold)
        {
            var acc = seed;
            foreach (var item in source)
            {
                acc = fold(item, acc);
            }
            return acc;
        }

        /// <summary>
        /// Fold over the elements that pass the filter only; with none, the seed is returned.
        /// </summary>
        public static TAcc FoldIf<T, TAcc>(this IEnumerable<T> source, TAcc seed, Func<T, TAcc, TAcc> fold, Func<T, bool> filter)
        {
            var acc = seed;
            foreach (var item in source)
            {
                if (filter(item))
                    acc = fold(item, acc);
            }
            return acc;
        }

        /// <summary>
        /// Puts the elements in random order in place (Fisher-Yates), drawing from UnityEngine.Random
        /// so a seeded run repeats.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                var swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }

        /// <summary>
        /// One line for logs, e.g. "{Common=60, Rare=20}".
        /// </summary>
        public static string ToFormattedString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            var builder = new StringBuilder("{");
            foreach (var pair in dictionary)
            {
                if (builder.Length > 1)
                    builder.Append(", ");
                builder.Append(pair.Key).Append('=').Append(pair.Value);
            }
            return builder.Append('}').ToString();
        }
    }
}
