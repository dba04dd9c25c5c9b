/*
 * Decides equality with a caller-supplied predicate over two items.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Utility.Database
{
    /// <summary>
    /// 比较相等器（用委托里面的条件进行比较）
    /// </summary>
    /// <typeparam name="T">每一项的类型</typeparam>
    public class CommonEqualityComparerEx<T> : IEqualityComparer<T>
    {
        private Func<T, T, bool> predicate;

        /// <summary>
        /// 相等器构造函数
        /// </summary>
        /// <param name="predicate">用来判断两项是否相等的委托</param>
        public CommonEqualityComparerEx(Func<T, T, bool> predicate)
        {
            this.predicate = predicate;
        }

        public bool Equals(T x, T y)
        {
            return predicate(x, y);
        }

        public int GetHashCode(T obj)
        {
            // Every item gets the delegate's own hash code, so hashed collections such as HashSet
            // put all items together and decide equality only by calling the predicate.
            return predicate.GetHashCode();
        }
    }
}
