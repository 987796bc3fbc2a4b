// Stand-in for Odin's Sirenix.Utilities: the collection extensions used.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>Runs the action on every item and hands the items on.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
            return source;
        }

        /// <summary>The items that are of type T, as T.</summary>
        public static IEnumerable<T> FilterCast<T>(this IEnumerable source)
        {
            foreach (var item in source)
                if (item is T t) yield return t;
        }
    }
}
