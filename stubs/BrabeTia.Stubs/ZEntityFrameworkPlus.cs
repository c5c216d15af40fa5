// Replaces Z.EntityFramework.Plus (not served): the batch Delete(), Update(e => new T { ... }) and
// UpdateAsync the project calls, handed on to EF Core's ExecuteDelete and ExecuteUpdate. Like the
// library, each call runs one statement in the database at once, outside the change tracker.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace Z.EntityFramework.Plus;

public static class BatchExtensions
{
    public static int Delete<T>(this IQueryable<T> query) where T : class => query.ExecuteDelete();

    public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        => query.ExecuteUpdate(setters => Apply(setters, updateFactory));

    public static Task<int> UpdateAsync<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory,
        CancellationToken cancellationToken = default) where T : class
        => query.ExecuteUpdateAsync(setters => Apply(setters, updateFactory), cancellationToken);

    // Each member assignment of the "new T { ... }" becomes one SetProperty; a value that does not
    // read the row is evaluated here, one that does is handed on as an expression.
    static void Apply<T>(UpdateSettersBuilder<T> setters, Expression<Func<T, T>> updateFactory)
    {
        if (updateFactory.Body is not MemberInitExpression init)
            throw new NotSupportedException("Update expects e => new T { ... }");
        var row = updateFactory.Parameters[0];
        foreach (var binding in init.Bindings.Cast<MemberAssignment>())
        {
            var type = binding.Member is PropertyInfo p ? p.PropertyType : ((FieldInfo)binding.Member).FieldType;
            var target = Expression.Lambda(Expression.MakeMemberAccess(row, binding.Member), row);
            var value = Expression.Convert(binding.Expression, type);
            var readsRow = new ParameterFinder(row).Finds(value);
            var setProperty = typeof(UpdateSettersBuilder<T>).GetMethods()
                .Single(m => m.Name == nameof(UpdateSettersBuilder<T>.SetProperty) && m.IsGenericMethodDefinition
                    && m.GetParameters()[1].ParameterType.IsGenericType == readsRow
                    && (!readsRow || m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)))
                .MakeGenericMethod(type);
            object argument = readsRow
                ? Expression.Lambda(value, row)
                : Expression.Lambda(value).Compile().DynamicInvoke();
            setProperty.Invoke(setters, new[] { target, argument });
        }
    }

    sealed class ParameterFinder(ParameterExpression parameter) : ExpressionVisitor
    {
        bool found;
        public bool Finds(Expression expression) { Visit(expression); return found; }
        protected override Expression VisitParameter(ParameterExpression node)
        {
            found |= node == parameter;
            return node;
        }
    }
}
