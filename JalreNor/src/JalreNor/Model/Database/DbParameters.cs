/*
 * Holds the two values needed to reach one database: its connection string and a tag that names it
 * in logs. Values come through the two-argument constructor or through chained With calls on an
 * empty instance, and ThrowIfInvalid is the check run before the values are used.
 */
using System;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Database
{
    public class DbParameters
    {
        public string ConnectionString { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string Tag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DbParameters() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DbParameters(string connectionString, string tag)
        {
            ConnectionString = connectionString;
            Tag = tag;
        }

        /// <summary>
        /// Changes this same instance and returns it rather than a copy, so a chained call edits
        /// the object the chain started with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DbParameters WithConnectionString(string connectionString)
        {
            ConnectionString = connectionString;
            return this;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DbParameters WithTag(string tag)
        {
            Tag = tag;
            return this;
        }

        /// <summary>
        /// Only null or empty strings fail, and the connection string is checked first, so an
        /// instance missing both reports the connection string. A whitespace-only value such as " "
        /// passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ThrowIfInvalid()
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
                throw new InvalidOperationException("The connection string must be provided.");

            if (string.IsNullOrEmpty(this.Tag))
                throw new InvalidOperationException("The tag must be provided.");
        }
    }
}
