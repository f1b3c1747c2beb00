// Stand-in for Serialize.Linq.Nodes.ExpressionNode of the Serialize.Linq library (not served as a package):
// the data-contract form of a LINQ expression tree and its conversion back to an expression.
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// A serializable node of an expression tree. Build one with
    /// <see cref="Extensions.ExpressionExtensions.ToExpressionNode(Expression)"/>; turn it back with
    /// <see cref="ToExpression{TDelegate}"/>.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LambdaExpressionNode))]
    [KnownType(typeof(ParameterExpressionNode))]
    [KnownType(typeof(ConstantExpressionNode))]
    [KnownType(typeof(MemberExpressionNode))]
    [KnownType(typeof(UnaryExpressionNode))]
    [KnownType(typeof(BinaryExpressionNode))]
    [KnownType(typeof(InvocationExpressionNode))]
    [KnownType(typeof(MethodCallExpressionNode))]
    public abstract class ExpressionNode
    {
        /// <summary>Gets or sets the kind of the expression.</summary>
        [DataMember]
        public ExpressionType NodeType { get; set; }

        /// <summary>Gets or sets the assembly-qualified name of the expression's type.</summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Converts the node to a typed lambda expression.
        /// </summary>
        /// <typeparam name="TDelegate">The delegate type of the lambda.</typeparam>
        /// <returns>The lambda expression.</returns>
        public Expression<TDelegate> ToExpression<TDelegate>()
        {
            var expression = ToExpression();
            if (expression is Expression<TDelegate> typed)
            {
                return typed;
            }

            if (expression is LambdaExpression lambda)
            {
                return Expression.Lambda<TDelegate>(lambda.Body, lambda.Parameters);
            }

            throw new InvalidOperationException($"The node is a {NodeType} expression, not a lambda of {typeof(TDelegate)}.");
        }

        /// <summary>
        /// Converts the node to an expression.
        /// </summary>
        /// <returns>The expression.</returns>
        public Expression ToExpression()
        {
            return ToExpression(new NodeContext());
        }

        /// <summary>Converts the node within a context that maps parameter identifiers to parameters.</summary>
        internal abstract Expression ToExpression(NodeContext context);

        /// <summary>Resolves an assembly-qualified type name.</summary>
        internal static Type ResolveType(string typeName)
        {
            return System.Type.GetType(typeName, throwOnError: true);
        }
    }
}
