// Part of the stand-in for the Serialize.Linq library: keeps the identity of parameters while a tree is
// serialized or rebuilt.
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// Maps parameter expressions to identifiers (when serializing) and identifiers to parameter expressions
    /// (when rebuilding), so that every use of a parameter is bound to the same parameter.
    /// </summary>
    internal sealed class NodeContext
    {
        private readonly Dictionary<ParameterExpression, int> _Ids = new Dictionary<ParameterExpression, int>();

        private readonly Dictionary<int, ParameterExpression> _Parameters = new Dictionary<int, ParameterExpression>();

        /// <summary>Gets the identifier of a parameter, assigning a new one on first use.</summary>
        public int GetId(ParameterExpression parameter)
        {
            if (!_Ids.TryGetValue(parameter, out var id))
            {
                id = _Ids.Count + 1;
                _Ids.Add(parameter, id);
            }

            return id;
        }

        /// <summary>Gets the parameter of an identifier, creating it on first use.</summary>
        public ParameterExpression GetParameter(int id, string typeName, string name)
        {
            if (!_Parameters.TryGetValue(id, out var parameter))
            {
                parameter = Expression.Parameter(ExpressionNode.ResolveType(typeName), name);
                _Parameters.Add(id, parameter);
            }

            return parameter;
        }
    }
}
