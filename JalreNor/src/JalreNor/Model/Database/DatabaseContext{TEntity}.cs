/*
 * Gives each entity type its own typed data-access surface over the shared non-generic
 * DatabaseContext. Every synchronous and asynchronous member forwards straight to the base class's
 * generic method of the same name, with TEntity fixed as the type argument. Callers can then write
 * Count(x => ...) or GetAll() without repeating the type. The class holds no state of its own, so
 * what these calls return and how they fail depends entirely on the base implementation.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dapper.FluentMap;
using Dommel;
using Microsoft.Extensions.Logging;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Database
{
    /// <summary>
    /// TEntity must be a reference type with a public parameterless constructor, matching the
    /// constraint the forwarded generic calls need.
    /// </summary>
    public abstract class DatabaseContext<TEntity> : DatabaseContext
        where TEntity : class, new()
    {
        /// <summary>
        /// Adds no setup of its own: the logger and connection parameters go unchanged to the base
        /// constructor, so the base decides which database a subclass talks to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DatabaseContext(ILogger logger, DbParameters parameters) : base(logger, parameters) { }

        /// <summary>
        /// The predicate is passed on as an expression tree rather than a compiled delegate, so the
        /// base receives the filter's structure and not just a callable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long Count(Expression<System.Func<TEntity, bool>> predicate) => Count<TEntity>(predicate);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<long> CountAsync(Expression<System.Func<TEntity, bool>> predicate) => CountAsync<TEntity>(predicate);

        /// <summary>
        /// The key here is an int, so entities whose key is another type cannot use this shortcut.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEntity TryGetById(int id) => TryGetById<TEntity>(id);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<TEntity> TryGetByIdAsync(int id) => TryGetByIdAsync<TEntity>(id);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEntity TryGetFirst(Expression<System.Func<TEntity, bool>> predicate) => TryGetFirst<TEntity>(predicate);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<TEntity> TryGetFirstAsync(Expression<System.Func<TEntity, bool>> predicate) => TryGetFirstAsync<TEntity>(predicate);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TEntity> GetAll() => GetAll<TEntity>();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<IEnumerable<TEntity>> GetAllAsync() => GetAllAsync<TEntity>();

        /// <summary>
        /// Returns whatever nullable int the base Insert&lt;TEntity&gt; yields, unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int? Insert(TEntity value) => Insert<TEntity>(value);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<int?> InsertAsync(TEntity value) => InsertAsync<TEntity>(value);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(TEntity entity) => Update<TEntity>(entity);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task UpdateAsync(TEntity entity) => UpdateAsync<TEntity>(entity);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(TEntity entity) => Remove<TEntity>(entity);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task RemoveAsync(TEntity entity) => RemoveAsync<TEntity>(entity);
        /// <summary>
        /// Overloads Remove: this form takes a filter expression rather than one loaded entity, so
        /// it can match any number of rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(Expression<System.Func<TEntity, bool>> predicate) => Remove<TEntity>(predicate);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task RemoveAsync(Expression<System.Func<TEntity, bool>> predicate) => RemoveAsync<TEntity>(predicate);
    }
}
