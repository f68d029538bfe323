// Stand-in for Battlehub's Strong helper (Battlehub.Utils): member info from a lambda.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Battlehub.Utils
{
	public static class Strong
	{
		// The field or property that the lambda reads, e.g. (MeshCollider x) => x.convex gives MeshCollider.convex.
		public static MemberInfo MemberInfo<T, TResult>(Expression<Func<T, TResult>> expression)
		{
			Expression body = expression.Body;
			if (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
			{
				body = unary.Operand;
			}
			var member = body as MemberExpression;
			if (member == null)
			{
				throw new ArgumentException("expression does not read a field or property", "expression");
			}
			return member.Member;
		}
	}
}
