/*
 * Forwards each search to the List<T> method of the same name, so results match it exactly and a
 * null list throws NullReferenceException.
 */
#region Using Statements
using System;
using System.Collections.Generic;
#endregion

namespace Aphelion
{
    /// <summary>
    /// The predicate searches of List&lt;T&gt; as static calls (the Xbox framework lacked some of them).
    /// </summary>
    public static class XboxListHelper<T>
    {
        public static T Find(List<T> list, Predicate<T> match)
        {
            // Gives default(T) when nothing matches, which looks the same as a matching default
            // element.
            return list.Find(match);
        }

        public static List<T> FindAll(List<T> list, Predicate<T> match)
        {
            return list.FindAll(match);
        }

        public static int FindIndex(List<T> list, Predicate<T> match)
        {
            // Gives -1 when nothing matches.
            return list.FindIndex(match);
        }

        public static bool Exists(List<T> list, Predicate<T> match)
        {
            return list.Exists(match);
        }

        public static int RemoveAll(List<T> list, Predicate<T> match)
        {
            // Removes in place and gives the count removed.
            return list.RemoveAll(match);
        }
    }
}
