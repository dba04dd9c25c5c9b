using System;
using System.Collections.Generic;

namespace CybeTia.Utility.Database
{
    /// <summary>
    /// 集合排序比较器
    /// </summary>
    /// <typeparam name="T">需要排序的类型</typeparam>
    /// <typeparam name="P">指定排序的字段</typeparam>
    public class CommonCompare<T, P> : IComparer<T>
    {
        private Func<T, P> keySelecter;

        /// <summary>
        /// 集合排序比较器
        /// </summary>
        /// <param name="keySelecter">用来最什么字段排序进行比较的委托</param>
        public CommonCompare(Func<T, P> keySelecter)
        {
            this.keySelecter = keySelecter;
        }

        public int Compare(T x, T y)
        {
            //动态将你传进来的委托移动到 比较器内容了，在比较器内容执行这个动态的委托
            return Comparer<P>.Default.Compare(keySelecter(x), keySelecter(y));
        }
    }
}
