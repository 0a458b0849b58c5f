namespace JalreNor.Model.Database
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SQLite;
	using System.Linq.Expressions;
	using System.Threading.Tasks;

	using Dommel;

	using Microsoft.Extensions.Logging;

	/// <summary>
	/// Database context.
	/// </summary>
	public abstract class DatabaseContext
	{
		private readonly ILogger logger;

		private readonly DbParameters dbParameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseContext"/> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="parameters">The parameters.</param>
		public DatabaseContext(ILogger logger, DbParameters parameters)
		{
			this.logger = logger;
			this.dbParameters = parameters;

			// Validation runs in the constructor, so no context exists with invalid parameters. A
			// failure throws before any connection is attempted.
			this.dbParameters.ThrowIfInvalid();
		}

		/// <summary>
		/// Ensures the database can be opened.
		/// </summary>
		public void EnsureDatabase()
		{
			try
			{
				using (var connection = this.GetConnection())
				{
					// Opening is the whole check: a bad path or locked file fails here. The
					// connection is closed again right away.
					connection.Open();
				}
			}
			catch (Exception exception)
			{
				// The message combines the context tag with the exception text, so the log shows
				// which store failed and why.
				this.logger.LogCritical(exception, string.Concat("<unreadable-18760>", this.dbParameters.Tag, "<unreadable-1402>", exception.Message), Array.Empty<object>());
				// A bare throw rethrows with the original stack trace. The caller still sees the
				// failure after it has been logged.
				throw;
			}
		}

		/// <summary>
		/// Gets the connection.
		/// </summary>
		/// <returns>Database connection</returns>
		protected SQLiteConnection GetConnection()
		{
			// Each call creates a new, unopened connection that the caller owns and must dispose.
			// No connection is shared between calls.
			return new SQLiteConnection(this.dbParameters.ConnectionString);
		}

		/// <summary>
		/// Counts the specified predicate.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		/// <returns>Count of records by predicate.</returns>
		protected long Count<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			// The connection is not opened here. Dapper opens a closed connection for the command
			// and closes it afterwards.
			using (var connection = this.GetConnection())
			{
				return connection.Count(predicate);
			}
		}

		/// <summary>
		/// Counts the async.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		/// <returns>Count of records by predicate.</returns>
		protected async Task<long> CountAsync<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				// The await stays inside the using block so the connection is disposed only after
				// the query completes. Returning the task directly would dispose the connection
				// while the query is still running.
				return await connection.CountAsync(predicate);
			}
		}

		/// <summary>
		/// Tries the get by identifier.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="id">The identifier.</param>
		/// <returns>
		/// By id.
		/// </returns>
		protected TEntity TryGetById<TEntity>(int id)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				// Lookup by primary key. If no row matches, the default of TEntity (null) is
				// returned, hence the "Try" name.
				return connection.Get<TEntity>(id);
			}
		}

		/// <summary>
		/// Tries the get by identifier asynchronous.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="id">The identifier.</param>
		/// <returns>
		/// By id.
		/// </returns>
		protected async Task<TEntity> TryGetByIdAsync<TEntity>(int id)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				return await connection.GetAsync<TEntity>(id);
			}
		}

		/// <summary>
		/// Tries the get first.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		/// <returns>
		/// Entity if found, else <c>null</c>.
		/// </returns>
		protected TEntity TryGetFirst<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				// Returns null when no row matches the predicate.
				return connection.FirstOrDefault(predicate);
			}
		}

		/// <summary>
		/// Tries the get first.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		/// <returns>
		/// Entity if found, else <c>null</c>.
		/// </returns>
		protected async Task<TEntity> TryGetFirstAsync<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				return await connection.FirstOrDefaultAsync(predicate);
			}
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <returns>All values.</returns>
		protected IEnumerable<TEntity> GetAll<TEntity>()
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				return connection.GetAll<TEntity>();
			}
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <returns>All values.</returns>
		protected async Task<IEnumerable<TEntity>> GetAllAsync<TEntity>()
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				return await connection.GetAllAsync<TEntity>();
			}
		}

		/// <summary>
		/// Inserts the specified value.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>
		/// Inserted value ID if exist.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">value.</exception>
		protected int? Insert<TEntity>(TEntity value)
			where TEntity : class
		{
			// Null is rejected before a connection is created.
			if (value is null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			using (var connection = this.GetConnection())
			{
				// Dommel returns the new key as an object, which is converted to int here. A null
				// key converts to 0. A key beyond the int range throws OverflowException.
				var id = Convert.ToInt32(connection.Insert(value));

				// Any key that is not positive is reported as "no id". For example, 0 gives null
				// and 7 gives 7. Callers must treat null as "no id", not as a failed insert.
				return id > 0 ? id : default(int?);
			}
		}

		/// <summary>
		/// Inserts the specified value.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>
		/// Inserted value ID if exist.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">value.</exception>
		protected async Task<int?> InsertAsync<TEntity>(TEntity value)
			where TEntity : class
		{
			if (value is null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			using (var connection = this.GetConnection())
			{
				var id = Convert.ToInt32(await connection.InsertAsync(value));

				return id > 0 ? id : default(int?);
			}
		}

		/// <summary>
		/// Updates the specified entity.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="entity">The entity.</param>
		/// <exception cref="System.ArgumentNullException">entity.</exception>
		protected void Update<TEntity>(TEntity entity)
			where TEntity : class
		{
			// Null is rejected before a connection is created.
			if (entity is null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			using (var connection = (IDbConnection)this.GetConnection())
			{
				connection.Update(entity);
			}
		}

		/// <summary>
		/// Updates the asynchronous.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="entity">The entity.</param>
		/// <returns>
		/// Task.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">entity.</exception>
		protected async Task UpdateAsync<TEntity>(TEntity entity)
			where TEntity : class
		{
			if (entity is null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			using (var connection = (IDbConnection)this.GetConnection())
			{
				await connection.UpdateAsync(entity);
			}
		}

		/// <summary>
		/// Removes the specified entity.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="entity">The entity.</param>
		protected void Remove<TEntity>(TEntity entity)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				connection.Delete(entity);
			}
		}

		/// <summary>
		/// Removes the asynchronous.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="entity">The entity.</param>
		/// <returns>
		///  Task.
		/// </returns>
		protected async Task RemoveAsync<TEntity>(TEntity entity)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				await connection.DeleteAsync(entity);
			}
		}

		/// <summary>
		/// Removes the specified predicate.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		protected void Remove<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				// Every row matching the predicate is deleted, not just the first. A predicate
				// that is always true empties the table.
				connection.DeleteMultiple(predicate);
			}
		}

		/// <summary>
		/// Removes the asynchronous.
		/// </summary>
		/// <typeparam name="TEntity">The type of the t entity.</typeparam>
		/// <param name="predicate">The predicate.</param>
		/// <returns>
		/// Task.
		/// </returns>
		protected async Task RemoveAsync<TEntity>(Expression<Func<TEntity, bool>> predicate)
			where TEntity : class
		{
			using (var connection = this.GetConnection())
			{
				// Every row matching the predicate is deleted, as in the synchronous overload.
				await connection.DeleteMultipleAsync(predicate);
			}
		}
	}
}
