/*
 * Adds an eager ForEach to any sequence, running the action on each item in order.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Utility
{
    public static class LinqEx
    {
        /// <summary>
        /// 集合中的每一项执行所提供的操作。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">源</param>
        /// <param name="action">对每个元素执行的方法。</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                // An exception thrown by the action stops the loop at that item.
                action(item);
            }
        }
    }
}
