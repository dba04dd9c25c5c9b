/*
 * Extension helpers for LINQ and reflection: key-selector versions of Sort, Distinct and Intersect
 * built on comparer classes, string-to-enum parsing, nullable type checks, and an OrderBy that
 * turns an array of OrderClip field names and rules into chained Queryable ordering calls built as
 * expression trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace CybeTia.Utility.Database
{
    public static class DatabaseEx
    {
        /// <summary>
        /// Sorts the list in place through CommonCompare on the selected key; List.Sort is not
        /// stable, so items with equal keys may change order.
        /// </summary>
        public static void Sort<T, P>(this List<T> source, Func<T, P> keySelecter)
        {
            source.Sort(new CommonCompare<T, P>(keySelecter));
        }
        /// <summary>
        /// Deferred; equality and hashing come from CommonEqualityComparer on the key, and the
        /// first element seen for each key is kept.
        /// </summary>
        public static IEnumerable<T> Distinct<T, P>(this IEnumerable<T> source, Func<T, P> keySelecter)
        {
            return source.Distinct(new CommonEqualityComparer<T, P>(keySelecter));
        }
        public static IEnumerable<T> Intersect<T, P>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, P> keySelecter)
        {
            return first.Intersect(second, new CommonEqualityComparer<T, P>(keySelecter));
        }
        /// <summary>
        /// Enum.Parse here is case-sensitive and throws ArgumentException for unmatched names;
        /// numeric strings such as "2" also parse.
        /// </summary>
        public static T ToEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }
        /// <summary>
        /// The first clip needs OrderBy or OrderByDescending; later clips use ThenBy variants so
        /// earlier orderings are kept.
        /// </summary>
        static string GetMethodName(OrderRule rule, bool first)
        {
            if (first)
            {
                if (rule == OrderRule.ASC)
                    return "OrderBy";
                else
                    return "OrderByDescending";
            }
            else
            {
                if (rule == OrderRule.ASC)
                    return "ThenBy";
                else
                    return "ThenByDescending";
            }
        }
        /// <summary>
        /// For clips [Name ASC, Age DESC] this builds select.OrderBy(x =&gt;
        /// x.Name).ThenByDescending(x =&gt; x.Age); an empty array returns null.
        /// </summary>
        public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> select, OrderClip[] order)
        {
            bool first = true;
            IOrderedQueryable<T> orderedQuery = null;
            foreach (OrderClip o in order)
            {
                //创建表达式名称
                string methodName = GetMethodName(o.Rule, first);
                //创建表达式参数
                Type type = typeof(T);
                var parameter = Expression.Parameter(typeof(T));
                // Expression.Property throws ArgumentException when T has no property named
                // o.Field.
                var property = Expression.Property(parameter, o.Field);
                Type methodType = typeof(Func<,>).MakeGenericType(typeof(T), property.Type);
                var expr = Expression.Lambda(methodType, property, parameter);
                //创建表达式
                Expression query = first ? select.Expression : orderedQuery.Expression;
                var call = Expression.Call(
                    typeof(System.Linq.Queryable),
                    methodName,
                    new Type[] { type, property.Type },
                    query, expr);
                // Each call wraps the previous query expression, so orderings apply in array
                // order.
                if (first)
                    orderedQuery = (IOrderedQueryable<T>)select.Provider.CreateQuery<T>(call);
                else
                    orderedQuery = (IOrderedQueryable<T>)orderedQuery.Provider.CreateQuery<T>(call);
                first = false;
            }
            return orderedQuery;
        }
        /// <summary>
        /// Runs the action on every element immediately rather than deferring.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T t in source)
                action.Invoke(t);
        }
        /// <summary>
        /// Example: typeof(int?) gives typeof(int); other types come back unchanged.
        /// </summary>
        public static Type GetNonNullableType(this Type type)
        {
            if (IsNullableType(type))
            {
                return type.GetGenericArguments()[0];
            }
            return type;
        }
        /// <summary>
        /// A null type returns false rather than throwing.
        /// </summary>
        public static bool IsNullableType(this Type type)
        {
            return type != null && type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
        public static ParameterExpression[] GetParameters<T, S>(this Expression<Func<T, S>> expr)
        {
            return expr.Parameters.ToArray();
        }
    }
}
