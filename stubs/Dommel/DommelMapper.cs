// Stand-in for the Dommel package (not served by NuGet): the IDbConnection extensions the project
// calls, built over Dapper for SQLite. The key is the property named Id or marked [Key]; columns
// carry the property names; the table name comes from the resolver set with SetTableNameResolver.
// Predicates are translated into parameterised WHERE clauses.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;

namespace Dommel
{
    /// <summary>Gives the table name of an entity type.</summary>
    public interface ITableNameResolver
    {
        string ResolveTableName(Type type);
    }

    public static class DommelMapper
    {
        private class DefaultTableNameResolver : ITableNameResolver
        {
            /// <summary>
            /// The bare type name is the table here; Dommel's default resolver pluralises it, so
            /// Product maps to Products.
            /// </summary>
            public string ResolveTableName(Type type) => type.Name;
        }

        private static ITableNameResolver _tableNameResolver = new DefaultTableNameResolver();

        public static void SetTableNameResolver(ITableNameResolver resolver) => _tableNameResolver = resolver;

        public static long Count<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.ExecuteScalar<long>(Select<T>("COUNT(*)", predicate, out var p), p);

        public static Task<long> CountAsync<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.ExecuteScalarAsync<long>(Select<T>("COUNT(*)", predicate, out var p), p);

        public static T Get<T>(this IDbConnection connection, object id) where T : class
            => connection.QueryFirstOrDefault<T>(ById<T>("SELECT *"), new { Id = id });

        public static Task<T> GetAsync<T>(this IDbConnection connection, object id) where T : class
            => connection.QueryFirstOrDefaultAsync<T>(ById<T>("SELECT *"), new { Id = id });

        public static T FirstOrDefault<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.QueryFirstOrDefault<T>(Select<T>("*", predicate, out var p) + " LIMIT 1", p);

        public static Task<T> FirstOrDefaultAsync<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.QueryFirstOrDefaultAsync<T>(Select<T>("*", predicate, out var p) + " LIMIT 1", p);

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection) where T : class
            => connection.Query<T>($"SELECT * FROM {Table<T>()}");

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection) where T : class
            => connection.QueryAsync<T>($"SELECT * FROM {Table<T>()}");

        public static object Insert<T>(this IDbConnection connection, T entity) where T : class
            => connection.ExecuteScalar(InsertSql<T>(), entity);

        public static Task<object> InsertAsync<T>(this IDbConnection connection, T entity) where T : class
            => connection.ExecuteScalarAsync(InsertSql<T>(), entity);

        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
            => connection.Execute(UpdateSql<T>(), entity) > 0;

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entity) where T : class
            => await connection.ExecuteAsync(UpdateSql<T>(), entity) > 0;

        public static bool Delete<T>(this IDbConnection connection, T entity) where T : class
            => connection.Execute(ById<T>("DELETE"), new { Id = KeyProperty(typeof(T)).GetValue(entity) }) > 0;

        public static async Task<bool> DeleteAsync<T>(this IDbConnection connection, T entity) where T : class
            => await connection.ExecuteAsync(ById<T>("DELETE"), new { Id = KeyProperty(typeof(T)).GetValue(entity) }) > 0;

        public static int DeleteMultiple<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.Execute(Where($"DELETE FROM {Table<T>()}", predicate, out var p), p);

        public static Task<int> DeleteMultipleAsync<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate) where T : class
            => connection.ExecuteAsync(Where($"DELETE FROM {Table<T>()}", predicate, out var p), p);

        private static string Table<T>() => "[" + _tableNameResolver.ResolveTableName(typeof(T)) + "]";

        private static PropertyInfo KeyProperty(Type type)
        {
            var properties = type.GetProperties();
            return properties.FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
                ?? properties.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"Could not find the key property for type '{type.Name}'.");
        }

        private static PropertyInfo[] Columns(Type type)
            => type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        private static string ById<T>(string verb)
            => $"{verb} FROM {Table<T>()} WHERE [{KeyProperty(typeof(T)).Name}] = @Id";

        private static string InsertSql<T>()
        {
            var key = KeyProperty(typeof(T));
            var columns = Columns(typeof(T)).Where(p => p != key).ToArray();
            return $"INSERT INTO {Table<T>()} ({string.Join(", ", columns.Select(c => "[" + c.Name + "]"))}) "
                + $"VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))}); SELECT last_insert_rowid()";
        }

        private static string UpdateSql<T>()
        {
            var key = KeyProperty(typeof(T));
            var columns = Columns(typeof(T)).Where(p => p != key);
            return $"UPDATE {Table<T>()} SET {string.Join(", ", columns.Select(c => $"[{c.Name}] = @{c.Name}"))} WHERE [{key.Name}] = @{key.Name}";
        }

        private static string Select<T>(string what, Expression<Func<T, bool>> predicate, out DynamicParameters parameters)
            => Where($"SELECT {what} FROM {Table<T>()}", predicate, out parameters);

        private static string Where<T>(string sql, Expression<Func<T, bool>> predicate, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters();
            return predicate == null ? sql : sql + " WHERE " + Translate(predicate.Body, parameters);
        }

        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            [ExpressionType.Equal] = "=", [ExpressionType.NotEqual] = "<>",
            [ExpressionType.LessThan] = "<", [ExpressionType.LessThanOrEqual] = "<=",
            [ExpressionType.GreaterThan] = ">", [ExpressionType.GreaterThanOrEqual] = ">=",
            [ExpressionType.AndAlso] = "AND", [ExpressionType.OrElse] = "OR",
        };

        private static string Translate(Expression expression, DynamicParameters parameters)
        {
            switch (expression)
            {
                case UnaryExpression unary when unary.NodeType == ExpressionType.Not:
                    return $"NOT ({Translate(unary.Operand, parameters)})";
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert && IsColumn(unary.Operand):
                    return Translate(unary.Operand, parameters);
                case BinaryExpression binary when Operators.ContainsKey(binary.NodeType):
                    var left = Translate(binary.Left, parameters);
                    var right = Translate(binary.Right, parameters);
                    if (right == "NULL" && binary.NodeType == ExpressionType.Equal) return $"{left} IS NULL";
                    if (right == "NULL" && binary.NodeType == ExpressionType.NotEqual) return $"{left} IS NOT NULL";
                    return $"({left} {Operators[binary.NodeType]} {right})";
                case MemberExpression member when IsColumn(member):
                    return "[" + member.Member.Name + "]";
                default:
                    if (!expression.Type.IsValueType && expression is ConstantExpression constant && constant.Value == null)
                        return "NULL";
                    var value = Expression.Lambda(expression).Compile().DynamicInvoke();
                    if (value == null) return "NULL";
                    var name = "p" + parameters.ParameterNames.Count();
                    parameters.Add(name, value);
                    return "@" + name;
            }
        }

        private static bool IsColumn(Expression expression)
            => expression is MemberExpression member && member.Expression is ParameterExpression;
    }
}
