// Part of the stand-in for the Serialize.Linq library: the node kinds that filter expressions over
// SoftwareComponentFilter use (lambda, parameter, constant, member access, unary incl. Convert and Not,
// binary incl. comparisons and AndAlso/OrElse, invocation, method call).
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    /// <summary>A lambda expression.</summary>
    [DataContract]
    public sealed class LambdaExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the body.</summary>
        [DataMember] public ExpressionNode Body { get; set; }

        /// <summary>Gets or sets the parameters.</summary>
        [DataMember] public ParameterExpressionNode[] Parameters { get; set; }

        internal override Expression ToExpression(NodeContext context)
        {
            var parameters = Parameters.Select(item => (ParameterExpression)item.ToExpression(context)).ToArray();
            return Expression.Lambda(ResolveType(Type), Body.ToExpression(context), parameters);
        }
    }

    /// <summary>A parameter of a lambda.</summary>
    [DataContract]
    public sealed class ParameterExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the parameter name.</summary>
        [DataMember] public string Name { get; set; }

        /// <summary>Gets or sets the identifier that binds the uses of the parameter to its declaration.</summary>
        [DataMember] public int Id { get; set; }

        internal override Expression ToExpression(NodeContext context) => context.GetParameter(Id, Type, Name);
    }

    /// <summary>A constant of a primitive type, an enum, a string, a Guid or null.</summary>
    [DataContract]
    public sealed class ConstantExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the value in invariant text form (null for null).</summary>
        [DataMember] public string Value { get; set; }

        internal override Expression ToExpression(NodeContext context)
        {
            var type = ResolveType(Type);
            if (Value == null)
            {
                return Expression.Constant(null, type);
            }

            var valueType = Nullable.GetUnderlyingType(type) ?? type;
            object value;
            if (valueType.IsEnum)
            {
                value = Enum.Parse(valueType, Value);
            }
            else if (valueType == typeof(Guid))
            {
                value = Guid.Parse(Value);
            }
            else
            {
                value = Convert.ChangeType(Value, valueType, CultureInfo.InvariantCulture);
            }

            return Expression.Constant(value, type);
        }
    }

    /// <summary>A field or property access.</summary>
    [DataContract]
    public sealed class MemberExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the instance (null for a static member).</summary>
        [DataMember] public ExpressionNode Expression { get; set; }

        /// <summary>Gets or sets the assembly-qualified name of the declaring type.</summary>
        [DataMember] public string DeclaringType { get; set; }

        /// <summary>Gets or sets the member name.</summary>
        [DataMember] public string MemberName { get; set; }

        internal override System.Linq.Expressions.Expression ToExpression(NodeContext context)
        {
            var member = ResolveType(DeclaringType)
                .GetMember(MemberName, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First();
            return System.Linq.Expressions.Expression.MakeMemberAccess(Expression?.ToExpression(context), member);
        }
    }

    /// <summary>A unary expression (Not, Convert, Negate, ...).</summary>
    [DataContract]
    public sealed class UnaryExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the operand.</summary>
        [DataMember] public ExpressionNode Operand { get; set; }

        internal override Expression ToExpression(NodeContext context)
        {
            return Expression.MakeUnary(NodeType, Operand.ToExpression(context), ResolveType(Type));
        }
    }

    /// <summary>A binary expression (comparisons, AndAlso, OrElse, arithmetic).</summary>
    [DataContract]
    public sealed class BinaryExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the left operand.</summary>
        [DataMember] public ExpressionNode Left { get; set; }

        /// <summary>Gets or sets the right operand.</summary>
        [DataMember] public ExpressionNode Right { get; set; }

        /// <summary>Gets or sets whether a lifted comparison returns a nullable bool.</summary>
        [DataMember] public bool IsLiftedToNull { get; set; }

        internal override Expression ToExpression(NodeContext context)
        {
            return Expression.MakeBinary(NodeType, Left.ToExpression(context), Right.ToExpression(context), IsLiftedToNull, null);
        }
    }

    /// <summary>An invocation of a delegate or lambda expression.</summary>
    [DataContract]
    public sealed class InvocationExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the invoked expression.</summary>
        [DataMember] public ExpressionNode Expression { get; set; }

        /// <summary>Gets or sets the arguments.</summary>
        [DataMember] public ExpressionNode[] Arguments { get; set; }

        internal override System.Linq.Expressions.Expression ToExpression(NodeContext context)
        {
            return System.Linq.Expressions.Expression.Invoke(Expression.ToExpression(context), Arguments.Select(item => item.ToExpression(context)));
        }
    }

    /// <summary>A call of a non-generic method.</summary>
    [DataContract]
    public sealed class MethodCallExpressionNode : ExpressionNode
    {
        /// <summary>Gets or sets the instance (null for a static method).</summary>
        [DataMember] public ExpressionNode Object { get; set; }

        /// <summary>Gets or sets the assembly-qualified name of the declaring type.</summary>
        [DataMember] public string DeclaringType { get; set; }

        /// <summary>Gets or sets the method name.</summary>
        [DataMember] public string MethodName { get; set; }

        /// <summary>Gets or sets the assembly-qualified names of the parameter types.</summary>
        [DataMember] public string[] ParameterTypes { get; set; }

        /// <summary>Gets or sets the arguments.</summary>
        [DataMember] public ExpressionNode[] Arguments { get; set; }

        internal override Expression ToExpression(NodeContext context)
        {
            var method = ResolveType(DeclaringType).GetMethod(
                MethodName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static,
                null,
                ParameterTypes.Select(ResolveType).ToArray(),
                null);
            return Expression.Call(Object?.ToExpression(context), method, Arguments.Select(item => item.ToExpression(context)));
        }
    }
}
