/*
 * Gives strings and arrays indexing, concatenation, join and slice helpers as extension methods.
 */
using System;
using System.Linq;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    public static class ArrayEx
    {
        public static char CharAt(this string x, int i)
        {
            return x[i];
        }

        public static int CharCodeAt(this string x, int index)
        {
            return (int)x[index];
        }

        /// <summary>
        /// Throws ArgumentNullException on a null argument; otherwise returns a new array with x's
        /// items followed by y's.
        /// </summary>
        public static T[] Concat<T>(this T[] x, T[] y)
        {
            if (x == null) throw new ArgumentNullException("x");
            if (y == null) throw new ArgumentNullException("y");
            int oldLen = x.Length;
            T[] newArray = new T[oldLen + y.Length];
            Array.Copy(x, newArray, oldLen);
            Array.Copy(y, 0, newArray, oldLen, y.Length);
            return newArray;
        }

        /// <summary>
        /// A call written x.IndexOf(c) binds to string's own IndexOf(char), since instance methods
        /// win over extensions, so this body does not recurse.
        /// </summary>
        public static int IndexOf(this string x, char c)
        {
            return x.IndexOf(c);
        }

        public static string Join<T>(this T[] x, string separator)
        {
            return string.Join(separator, x);
        }

        /// <summary>
        /// Takes items from start up to but not including end. An end past the length is clamped;
        /// an end at or before start, or a start past the length, gives an empty result.
        /// </summary>
        public static T[] Slice<T>(this T[] x, int start, int end)
        {
            return x.Skip(start).Take(end - start).ToArray();
        }

        public static string Slice(this string x, int start, int end)
        {
            return new string(x.Skip(start).Take(end - start).ToArray());
        }
    }
}
