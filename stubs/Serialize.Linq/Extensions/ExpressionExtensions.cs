// Stand-in for Serialize.Linq.Extensions.ExpressionExtensions of the Serialize.Linq library (not served as a
// package): converts an expression tree to its serializable node form.
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Serialize.Linq.Nodes;

namespace Serialize.Linq.Extensions
{
    /// <summary>
    /// Converts expression trees to <see cref="ExpressionNode"/>s.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Converts an expression tree to its serializable node form.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The node.</returns>
        /// <exception cref="NotSupportedException">The tree holds a node kind this stand-in does not serialize.</exception>
        public static ExpressionNode ToExpressionNode(this Expression expression)
        {
            return ToNode(expression, new NodeContext());
        }

        private static ExpressionNode ToNode(Expression expression, NodeContext context)
        {
            if (expression == null)
            {
                return null;
            }

            ExpressionNode node;
            switch (expression)
            {
                case LambdaExpression lambda:
                    node = new LambdaExpressionNode
                    {
                        Body = ToNode(lambda.Body, context),
                        Parameters = lambda.Parameters.Select(item => (ParameterExpressionNode)ToNode(item, context)).ToArray()
                    };
                    break;
                case ParameterExpression parameter:
                    node = new ParameterExpressionNode { Name = parameter.Name, Id = context.GetId(parameter) };
                    break;
                case ConstantExpression constant:
                    node = new ConstantExpressionNode { Value = ToText(constant) };
                    break;
                case MemberExpression member:
                    node = new MemberExpressionNode
                    {
                        Expression = ToNode(member.Expression, context),
                        DeclaringType = member.Member.DeclaringType.AssemblyQualifiedName,
                        MemberName = member.Member.Name
                    };
                    break;
                case UnaryExpression unary when unary.Method == null:
                    node = new UnaryExpressionNode { Operand = ToNode(unary.Operand, context) };
                    break;
                case BinaryExpression binary when binary.Conversion == null:
                    node = new BinaryExpressionNode
                    {
                        Left = ToNode(binary.Left, context),
                        Right = ToNode(binary.Right, context),
                        IsLiftedToNull = binary.IsLiftedToNull
                    };
                    break;
                case InvocationExpression invocation:
                    node = new InvocationExpressionNode
                    {
                        Expression = ToNode(invocation.Expression, context),
                        Arguments = invocation.Arguments.Select(item => ToNode(item, context)).ToArray()
                    };
                    break;
                // Generic method calls fall through to the NotSupportedException below in this
                // stub, unlike Serialize.Linq, which serializes them along with their generic
                // arguments.
                case MethodCallExpression call when !call.Method.IsGenericMethod:
                    node = new MethodCallExpressionNode
                    {
                        Object = ToNode(call.Object, context),
                        DeclaringType = call.Method.DeclaringType.AssemblyQualifiedName,
                        MethodName = call.Method.Name,
                        ParameterTypes = call.Method.GetParameters().Select(item => item.ParameterType.AssemblyQualifiedName).ToArray(),
                        Arguments = call.Arguments.Select(item => ToNode(item, context)).ToArray()
                    };
                    break;
                // Any other node kind, such as new, conditional, or a unary or binary node with a
                // custom method, throws here in this stub, unlike Serialize.Linq, which serializes
                // those kinds too.
                default:
                    throw new NotSupportedException($"The Serialize.Linq stand-in does not serialize {expression.NodeType} expressions.");
            }

            node.NodeType = expression.NodeType;
            node.Type = expression.Type.AssemblyQualifiedName;
            return node;
        }

        private static string ToText(ConstantExpression constant)
        {
            var value = constant.Value;
            if (value == null)
            {
                return null;
            }

            var type = value.GetType();
            if (type.IsEnum)
            {
                return value.ToString();
            }

            if (type.IsPrimitive || value is string || value is decimal || value is Guid || value is DateTime)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            // Constants of any other type, such as arrays or custom objects, throw in this stub,
            // unlike Serialize.Linq, which keeps the value as an object for its serializer.
            throw new NotSupportedException($"The Serialize.Linq stand-in does not serialize constants of type {type}.");
        }
    }
}
