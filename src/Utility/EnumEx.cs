using System;

namespace CybeTia.Utility
{
    public  static class EnumEx
    {
        /// <summary>
        /// 将字符串转换为枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static T ToEnum<T>(this string str, bool ignoreCase = true)
        {
            // Also accepts numeric strings, even undefined ones, and comma-separated names. Null
            // throws ArgumentNullException, and empty or blank throws ArgumentException.
            return (T)Enum.Parse(typeof(T), str, ignoreCase);
        }

        /// <summary>
        /// 将值转换为枚举
        /// </summary>
        /// <typeparam name="TEnum">枚举类型</typeparam>
        /// <typeparam name="TValue">数值类型</typeparam>
        /// <param name="value">数值</param>
        /// <returns>数值对应的枚举</returns>
        public static TEnum ToEnum<TEnum, TValue>(this TValue value)
        {
            // TValue must match the enum's underlying type (int for a default enum), or IsDefined
            // throws. Combined flag values count as undefined.
            if (Enum.IsDefined(typeof(TEnum), value)) return (TEnum)Enum.ToObject(typeof(TEnum), value);
            else throw new Exception(value + " is not defined");
        }
    }
}
