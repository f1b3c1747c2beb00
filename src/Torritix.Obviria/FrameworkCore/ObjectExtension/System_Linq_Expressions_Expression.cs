using System;
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension methods that combine predicate expressions into one expression over the same parameter, so that
    /// the result can still be serialized (no <see cref="InvocationExpression"/>).
    /// </summary>
    public static class System_Linq_Expressions_Expression
    {
        /// <summary>
        /// Combines two predicates with a conditional AND.
        /// </summary>
        /// <param name="first">The left predicate.</param>
        /// <param name="second">The right predicate.</param>
        /// <returns>A predicate true when both are true.</returns>
        public static Expression<Predicate<T>> And<T>(this Expression<Predicate<T>> first, Expression<Predicate<T>> second)
        {
            return Combine(first, second, Expression.AndAlso);
        }

        /// <summary>
        /// Combines two predicates with a conditional OR.
        /// </summary>
        /// <param name="first">The left predicate.</param>
        /// <param name="second">The right predicate.</param>
        /// <returns>A predicate true when either is true.</returns>
        public static Expression<Predicate<T>> Or<T>(this Expression<Predicate<T>> first, Expression<Predicate<T>> second)
        {
            return Combine(first, second, Expression.OrElse);
        }

        private static Expression<Predicate<T>> Combine<T>(Expression<Predicate<T>> first, Expression<Predicate<T>> second,
            Func<Expression, Expression, BinaryExpression> combine)
        {
            var parameter = first.Parameters[0];
            var secondBody = new ParameterReplacer(second.Parameters[0], parameter).Visit(second.Body);
            return Expression.Lambda<Predicate<T>>(combine(first.Body, secondBody), parameter);
        }

        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _From;
            private readonly ParameterExpression _To;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _From = from;
                _To = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _From ? _To : base.VisitParameter(node);
            }
        }
    }
}
