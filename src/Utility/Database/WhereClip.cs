/*
 * Builds a boolean expression tree for objects of type T step by step and turns it into an
 * Expression<Func<T, bool>>. A WhereClipBuilder hands out WhereClip instances that all share its
 * Parameters array. The first lambda any of them receives supplies that parameter; every later
 * lambda is rewritten by ParameterExpressionVisitor to use it, so combined clips share one
 * parameter. Each WhereClip keeps its condition in whereExp and changes it in place: it starts
 * from constant true and joins new conditions with And, or with Or. OrderClip is a separate holder
 * for a field name and a sort rule.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace CybeTia.Utility.Database
{
    public class ParameterExpressionVisitor : ExpressionVisitor
    {
        private ParameterExpression newParameterExpression;
        private ParameterExpression oldParameterExpression;

        /// <summary>
        /// With old left null the visitor swaps every parameter node it meets for p, not just one.
        /// </summary>
        public ParameterExpressionVisitor(ParameterExpression p, ParameterExpression old = null)
        {
            this.newParameterExpression = p;
            this.oldParameterExpression = old;
        }

        /// <summary>
        /// Returns a rewritten copy of exp; the input tree itself is not changed, since expression
        /// trees are immutable.
        /// </summary>
        public Expression ChangeParameter(Expression exp)
        {
            return this.Visit(exp);
        }

        /// <summary>
        /// Replaces the old parameter only, so the parameters of inner lambdas stay; without an old
        /// one every parameter node in the tree is replaced.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression p)
        {
            return oldParameterExpression == null || p == oldParameterExpression ? newParameterExpression : p;
        }
    }
    /// <summary>
    /// 排序辅助类
    /// </summary>
    public class OrderClip
    {
        /// <summary>
        /// 按某字段排序
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// 排序规则，支持升序和降序
        /// </summary>
        public OrderRule Rule { get; set; }

        /// <summary>
        /// A clip made from a field name sorts ascending unless Rule is set later.
        /// </summary>
        public OrderClip(string fieldName)
        {
            Field = fieldName;
            Rule = OrderRule.ASC;
        }

        /// <summary>
        /// Leaves Field null and Rule at the default value of OrderRule.
        /// </summary>
        public OrderClip()
        {
        }
    }
    /// <summary>
    /// 条件子句，用于辅助创建动态条件
    /// </summary>
    /// <typeparam name="T">条件类型</typeparam>
    public class WhereClip<T>
    {
        /// <summary>
        /// 子句构建器
        /// </summary>
        internal WhereClipBuilder<T> builder { get; set; }
        /// <summary>
        /// The condition built so far; it never includes the lambda parameter, which lives on the
        /// builder.
        /// </summary>
        internal Expression whereExp { get; set; }
        internal WhereClip()
        {
            // Constant true is the identity for And, so the first condition added gives true And
            // cond.
            whereExp = Expression.Constant(true);
        }
        internal WhereClip(WhereClipBuilder<T> builder, Expression<Func<T, bool>> lambda)
        {
            // The builder must be set before GetMemberExpression runs, because that method reads
            // and may set builder.Parameters.
            this.builder = builder;
            this.whereExp = GetMemberExpression(lambda);
        }
        /// <summary>
        /// 创建Lambda表达式
        /// </summary>
        /// <returns></returns>
        public Expression<Func<T, bool>> ToLambda()
        {
            // Parameters is set once a lambda has gone through GetMemberExpression on this
            // builder; before that, a clip from Create() gets one of its own.
            if (builder.Parameters == null || builder.Parameters.Length == 0)
            {
                // Example: builder.Create().ToLambda() with nothing added gives a lambda of the
                // form p => true.
                builder.Parameters = new[] { Expression.Parameter(typeof(T)) };
            }
            return Expression.Lambda<Func<T, bool>>(whereExp, builder.Parameters);
        }

        /// <summary>
        /// Returns the lambda body bound to the shared parameter, so bodies from different lambdas
        /// can be joined in one tree.
        /// </summary>
        private Expression GetMemberExpression<P>(Expression<Func<T, P>> property)
        {
            if (builder.Parameters == null || builder.Parameters.Length == 0)
            {
                // The first lambda seen by any clip of this builder fixes the shared parameter,
                // and its body is used as it stands.
                builder.Parameters = DatabaseEx.GetParameters(property);
                return property.Body;
            }
            else
            {
                // Example: after t => t.Id == 1 fixed parameter t, a later x => x.Name == "a"
                // comes back as t.Name == "a".
                ParameterExpressionVisitor visitor = new ParameterExpressionVisitor(builder.Parameters[0], property.Parameters[0]);
                var exp = visitor.ChangeParameter(property.Body);
                return exp;
            }
        }

        /// <summary>
        /// 子句新增条件
        /// </summary>
        /// <param name="lambda">条件，如（t=&gt;t.Id==15）</param>
        /// <returns></returns>
        public WhereClip<T> Add(Expression<Func<T, bool>> lambda)
        {
            var expression = GetMemberExpression(lambda);
            // Expression.And on two bools is the non-short-circuit form, so a compiled lambda
            // evaluates both sides.
            whereExp = Expression.And(whereExp, expression);
            return this;
        }
        /// <summary>
        /// 子句新增“等于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> Equal<P>(Expression<Func<T, P>> property, P value)
        {
            // This method and the five after it differ only in the CompareAction passed to the
            // private Add.
            return Add(property, value, CompareAction.Eq);
        }
        /// <summary>
        /// 子句新增“不等于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> NotEqual<P>(Expression<Func<T, P>> property, P value)
        {
            return Add(property, value, CompareAction.NotEq);
        }
        /// <summary>
        /// 子句新增“大于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> GreaterThan<P>(Expression<Func<T, P>> property, P value)
        {
            return Add(property, value, CompareAction.Gt);
        }
        /// <summary>
        /// 子句新增“大于等于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> GreaterThanOrEqual<P>(Expression<Func<T, P>> property, P value)
        {
            return Add(property, value, CompareAction.GtEq);
        }
        /// <summary>
        /// 子句新增“小于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> LessThan<P>(Expression<Func<T, P>> property, P value)
        {
            return Add(property, value, CompareAction.Lt);
        }
        /// <summary>
        /// 子句新增“小于等于”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> LessThanOrEqual<P>(Expression<Func<T, P>> property, P value)
        {
            return Add(property, value, CompareAction.LtEq);
        }

        private WhereClip<T> Add<P>(Expression<Func<T, P>> property, P value, CompareAction action)
        {
            // Expression.Constant(object) takes its type from the runtime value, so a boxed int?
            // value of 5 becomes a constant of type int.
            Expression right = Expression.Constant(value);
            Expression left = GetMemberExpression(property);
            Expression newExp = null;

            Type type = typeof(P);
            if (DatabaseEx.IsNullableType(type))
            {
                // Converting back to P lets both sides have the same type; for P = int?,
                // Equal(t.Age, 5) would otherwise compare int? with int and throw.
                right = Expression.Convert(right, type);
            }

            // 生成指定运算表达式，如 c=>c.Id==2  或者 c=>c.Price>3
            switch (action)
            {
                case CompareAction.Eq: newExp = Expression.Equal(left, right); break;
                case CompareAction.NotEq: newExp = Expression.NotEqual(left, right); break;
                case CompareAction.Gt: newExp = Expression.GreaterThan(left, right); break;
                case CompareAction.GtEq: newExp = Expression.GreaterThanOrEqual(left, right); break;
                case CompareAction.Lt: newExp = Expression.LessThan(left, right); break;
                case CompareAction.LtEq: newExp = Expression.LessThanOrEqual(left, right); break;
                // Reached only for a CompareAction value other than the six handled above.
                default: throw new Exception("不支持的比较运算符");
            }

            whereExp = Expression.And(whereExp, newExp);
            return this;
        }
        /// <summary>
        /// 子句新增“IN”条件
        /// </summary>
        /// <typeparam name="P">条件中需要用到的属性类型</typeparam>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="values">需要比较的属性值</param>
        /// <returns></returns>
        public WhereClip<T> In<P>(Expression<Func<T, P>> property, params P[] values)
        {
            Expression left = GetMemberExpression(property);
            Type type = typeof(P);
            // Starts from false, the identity for Or; with no values the clip ANDs in false and
            // matches nothing.
            Expression rightExp = Expression.Constant(false);
            foreach (P value in values)
            {
                Expression right = Expression.Constant(value);
                if (DatabaseEx.IsNullableType(type))
                {
                    right = Expression.Convert(right, type);
                }
                // Example: values 1 and 2 give ((false Or t.Id == 1) Or t.Id == 2).
                rightExp = Expression.Or(rightExp, Expression.Equal(left, right));
            }
            whereExp = Expression.And(whereExp, rightExp);
            return this;
        }
        /// <summary>
        /// 子句新增“模糊查询”条件，即数据库查询里面的"like"
        /// </summary>
        /// <param name="property">条件中需要用到的属性表达式，如：(t=&gt;t.Id)</param>
        /// <param name="value">需要比较的属性值</param>
        /// <param name="likeOption">模糊查询选项，如Contains，StartWith，EndWith</param>
        /// <returns></returns>
        public WhereClip<T> Like(Expression<Func<T, string>> property, string value, LikeOption likeOption = LikeOption.Contains)
        {
            Expression left = GetMemberExpression(property);//要查询的列
            Type type = typeof(string);

            Expression right = Expression.Constant(value);
            // The string method is found by the LikeOption member name, so each member must match
            // an instance method of string that takes one string, such as Contains; otherwise
            // GetMethod returns null and Expression.Call throws.
            whereExp = Expression.And(whereExp, Expression.Call(left, type.GetMethod(likeOption.ToString(), new[] { typeof(string) }), new[] { right }));
            return this;
        }
        /// <summary>
        /// 子句合并操作，按AND连接，如（Exp1 AND Exp2）
        /// </summary>
        /// <param name="otherWhereClip">另一个子句</param>
        /// <returns></returns>
        public WhereClip<T> And(WhereClip<T> otherWhereClip)
        {
            // The other clip's tree is joined without parameter rewriting, so both clips must come
            // from the same builder for ToLambda to bind every parameter node.
            whereExp = Expression.And(whereExp, otherWhereClip.whereExp);
            return this;
        }
        /// <summary>
        /// 子句合并操作，按AND连接，如（Exp1 AND Exp2）
        /// </summary>
        /// <param name="lambda">Lambda表达式，如（t=&gt;t.Id==15）</param>
        /// <returns></returns>
        public WhereClip<T> And(Expression<Func<T, bool>> lambda)
        {
            var expression = GetMemberExpression(lambda);
            whereExp = Expression.And(whereExp, expression);
            return this;
        }

        /// <summary>
        /// 子句反转操作，按NOT连接，如 ( NOT Exp1)
        /// </summary>
        /// <returns></returns>
        public WhereClip<T> Not()
        {
            // Negates everything built so far, including the starting true, and no condition added
            // afterwards.
            whereExp = Expression.Not(whereExp);
            return this;
        }
        /// <summary>
        /// 子句合并操作，按OR连接，如(Exp1 OR EXP2)
        /// </summary>
        /// <param name="otherWhereClip">另一个子句</param>
        /// <returns></returns>
        public WhereClip<T> Or(WhereClip<T> otherWhereClip)
        {
            // As in Or(lambda): a clip from Create() starts as constant true.
            if (whereExp is ConstantExpression && (bool)(whereExp as ConstantExpression).Value)
            {
                whereExp = Expression.Constant(false);
            }
            // As in And, the other clip must share this builder's parameter.
            whereExp = Expression.Or(whereExp, otherWhereClip.whereExp);
            return this;
        }

        /// <summary>
        /// 子句合并操作，按OR连接，如(Exp1 OR EXP2)
        /// </summary>
        /// <param name="lambda">Lambda表达式，如（t=&gt;t.Id==15）</param>
        /// <returns></returns>
        public WhereClip<T> Or(Expression<Func<T, bool>> lambda)
        {
            // Without this reset, true Or cond would always be true. The check only catches a clip
            // still equal to plain true; once a condition has been added, whereExp is an And node
            // and is left as it is.
            if (whereExp is ConstantExpression && (bool)(whereExp as ConstantExpression).Value)
            {
                whereExp = Expression.Constant(false);
            }

            var expression = GetMemberExpression(lambda);
            whereExp = Expression.Or(whereExp, expression);
            return this;
        }

        /// <summary>
        /// Both operators change first in place and return it, so first and the result are the same
        /// object.
        /// </summary>
        public static WhereClip<T> operator &(WhereClip<T> first, WhereClip<T> second)
        {
            return first.And(second);
        }
        public static WhereClip<T> operator |(WhereClip<T> first, WhereClip<T> second)
        {
            return first.Or(second);
        }
        /// <summary>
        /// Since operator true and operator false both return false, a || b always goes on to
        /// evaluate a | b, and a &amp;&amp; b always evaluates a &amp; b, so both operands are
        /// always combined.
        /// </summary>
        public static bool operator true(WhereClip<T> right)
        {
            return false;
        }
        public static bool operator false(WhereClip<T> right)
        {
            return false;
        }
    }
    /// <summary>
    /// 条件子句构造器，用于辅助创建动态条件
    /// </summary>
    /// <typeparam name="T">条件类型</typeparam>
    public class WhereClipBuilder<T>
    {
        /// <summary>
        /// 根据已有条件返回新的条件子句
        /// </summary>
        /// <returns></returns>
        public WhereClip<T> Create()
        {
            // The parameterless constructor sets whereExp to true, and the object initializer then
            // attaches this builder.
            return new WhereClip<T>() { builder = this };
        }
        /// <summary>
        /// 创建子句
        /// </summary>
        /// <param name="lambda">Lambda表达式，如（t=&gt;t.Id==15）</param>
        /// <returns></returns>
        public WhereClip<T> Create(Expression<Func<T, bool>> lambda)
        {
            return new WhereClip<T>(this, lambda);
        }
        /// <summary>
        /// Shared by every clip this builder creates; it stays null until the first lambda arrives
        /// or ToLambda makes a parameter of its own.
        /// </summary>
        public ParameterExpression[] Parameters { get; set; }
    }
}
