/*
 * Marks a class with a tag, a version number and an optional description as database migration
 * metadata.
 */
using System;

namespace JalreNor.Model.Database
{
    /// <summary>
    /// Allows one instance per class, and Inherited = false keeps a class that derives from a
    /// tagged class from carrying its base's tag and version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,
    AllowMultiple = false, // multiple attribute instances are not allowed
    Inherited = false)]
    public sealed class DatabaseMigrationAttribute : Attribute
    {
        public string Tag { get; set; }
        public long Version { get; set; }
        public string Description { get; set; }

        public DatabaseMigrationAttribute(string tag, long version, string description = null)
        {
            this.Tag = tag;
            this.Version = version;
            this.Description = description;
        }
    }
}
