/*
 * Null-tolerant list helpers plus a few sequence utilities: bounded slicing, first-match removal,
 * emptiness tests, membership checks, key-based de-duplication and an in-place shuffle. Most
 * methods return a usable value instead of throwing when the list is null. The slicing methods cut
 * the requested count down to what is available before calling GetRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sidelines.App.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// A single Random instance is shared by every Shuffle call.
        /// </summary>
        static readonly Random Rand = new();

        public static List<T> GetFirstSafe<T>(
            this List<T> list,
            int count)
        {
            return list.GetRangeSafe(0, count);
        }

        public static List<T> GetRangeSafe<T>(
            this List<T> list,
            int fromIdx,
            int count)
        {
            // Returns a new empty list for a null or empty list, or for a start at or past the
            // end. Otherwise the count is cut to the items that remain. Example: with 5 items,
            // fromIdx 3 and count 10, this calls GetRange(3, 2) and returns the last two items.
            return !list.NoItems() && fromIdx < list.Count ? list.GetRange(fromIdx, Math.Min(list.Count - fromIdx, count)) : new();
        }

        public static bool RemoveFirst<T>(
            this IList<T> list,
            Func<T, bool> predicate)
        {
            if (list == null)
                return false;

            // Removes at most one element, the first match in index order, and reports whether one
            // was found.
            for (var i = 0; i < list.Count; i++)
            {
                if (!predicate(list[i]))
                    continue;

                list.RemoveAt(i);
                return true;
            }

            return false;
        }

        public static bool None<T>(
            this IList<T> list)
        {
            return list == null || !list.Any();
        }

        public static bool HasItems<T>(
            this IList<T> list)
        {
            return list != null && list.Any();
        }

        public static bool HasItems<T>(
            this IList<T> list,
            Func<T, bool> predicate)
        {
            return list != null && list.Any(predicate);
        }

        public static bool NoItems<T>(
            this IList<T> list)
        {
            return list == null || !list.Any();
        }

        /// <summary>
        /// Uses the default equality of T, so 3.IsOneOf(1, 2, 3) is true and 4.IsOneOf(1, 2, 3) is
        /// false.
        /// </summary>
        public static bool IsOneOf<T>(
            this T item,
            params T[] collection)
        {
            return collection.Contains(item);
        }

        public static bool In<T>(
            this T item,
            params T[] collection)
        {
            return item.IsOneOf(collection);
        }
        public static void AddRange<T>(
            this IList<T> list,
            IEnumerable<T> additionalEntries)
        {
            // Does nothing if either side is null. Items are added one at a time through
            // IList.Add.
            if (list == null || additionalEntries == null)
                return;

            foreach (var item in additionalEntries)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Usage: var uniqueStudents = students.Distinct(s => s.ID);
        /// </summary>
        public static IEnumerable<TSource> Distinct<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            // Runs lazily and yields the first element seen for each key. Later elements with an
            // already-seen key are skipped, and source order is kept.
            var knownKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        public static void AddMany<T>(
            this IList<T> list,
            params T[] additionalEntries)
        {
            if (list == null || additionalEntries == null)
                return;

            foreach (var item in additionalEntries)
            {
                list.Add(item);
            }
        }

        public static List<T> OrEmpty<T>(
            this List<T> list)
        {
            return list ?? new();
        }

        public static IEnumerable<T> OrEmpty<T>(
            this IEnumerable<T> list)
        {
            return list ?? Enumerable.Empty<T>();
        }

        public static List<T> Shuffle<T>(
            this List<T> list)
        {
            var n = list.Count;
            // Fisher–Yates from the end: position n swaps with a random index from 0 to n
            // inclusive, so each ordering is equally likely. The list is shuffled in place, and
            // the same instance is returned.
            while (n > 1)
            {
                n--;
                var k = Rand.Next(0, n + 1);
                (list[n], list[k]) = (list[k], list[n]);
            }

            return list;
        }
    }
}
