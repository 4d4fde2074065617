using System.Linq.Expressions;

namespace LANBERO.Application.Common.Extensions;

/// <summary>
/// Combines predicates while keeping the left side's parameter.
/// </summary>
public static class ExpressionExtension
{
    /// <summary>
    /// Combines two expressions into one single
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="leftSide"></param>
    /// <param name="rightSide"></param>
    /// <returns></returns>
    public static Expression<Func<T, bool>> Merge<T>(this Expression<Func<T, bool>> leftSide,
        Expression<Func<T, bool>> rightSide)
    {
        //    Cared with Access to right-hand side parameter, use call
        InvocationExpression? invocationExpression = Expression.Invoke(rightSide, leftSide.Parameters.Cast<Expression>());
        // The right side is invoked with the left parameter rather than having its body inlined,
        // so the two lambdas need not share a parameter object.
        return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(leftSide.Body, invocationExpression),
            leftSide.Parameters);
    }

    public static Expression<Func<T, bool>> MergeOr<T>(this Expression<Func<T, bool>> leftSide,
        Expression<Func<T, bool>> rightSide)
    {
        //    Cared with Access to right-hand side parameter, use call
        InvocationExpression? invocationExpression = Expression.Invoke(rightSide, leftSide.Parameters.Cast<Expression>());
        // Same invocation approach as Merge, joined with OrElse.
        return Expression.Lambda<Func<T, bool>>(Expression.OrElse(leftSide.Body, invocationExpression),
            leftSide.Parameters);
    }
}
