/*
 * Compares items by a key the delegate projects from each one; for example, new
 * CommonEqualityComparer<User, int>(u => u.Id) lets Distinct keep one user per Id.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Utility.Database
{
    /// <summary>
    /// 比较相等器（可以指定比较字段）
    /// </summary>
    /// <typeparam name="T">每一项的类型</typeparam>
    /// <typeparam name="P">对象中的某个字段做为标识去GetHashCode</typeparam>
    public class CommonEqualityComparer<T, P> : IEqualityComparer<T>
    {
        private Func<T, P> keySelector;

        /// <summary>
        /// 相等器构造函数
        /// </summary>
        /// <param name="keySelector">用来最什么字段相对比进行相等的委托</param>
        public CommonEqualityComparer(Func<T, P> keySelector)
        {
            this.keySelector = keySelector;
        }

        public bool Equals(T x, T y)
        {
            return EqualityComparer<P>.Default.Equals(keySelector(x), keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            // Hashing uses the same key as Equals, so items that compare equal always get equal
            // hash codes.
            return EqualityComparer<P>.Default.GetHashCode(keySelector(obj));
        }
    }
}
