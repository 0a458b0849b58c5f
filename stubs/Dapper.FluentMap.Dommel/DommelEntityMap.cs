// Stand-in for the Dapper.FluentMap.Dommel package (not served by NuGet): fluent maps that also
// name the table, and ForDommel, which lets Dommel resolve table names from those maps.
using System;
using System.Reflection;
using Dapper.FluentMap.Configuration;
using Dapper.FluentMap.Dommel.Mapping;
using Dapper.FluentMap.Mapping;
using Dommel;

namespace Dapper.FluentMap.Dommel.Mapping
{
    /// <summary>An entity map that names its table.</summary>
    public interface IDommelEntityMap : IEntityMap
    {
        string TableName { get; }
    }

    public class DommelPropertyMap : PropertyMapBase<DommelPropertyMap>, IPropertyMap
    {
        public DommelPropertyMap(PropertyInfo info) : base(info) { }
    }

    public abstract class DommelEntityMap<TEntity> : EntityMapBase<TEntity, DommelPropertyMap>, IDommelEntityMap
        where TEntity : class
    {
        public string TableName { get; private set; }

        public void ToTable(string tableName) => TableName = tableName;

        protected override DommelPropertyMap GetPropertyMap(PropertyInfo info) => new DommelPropertyMap(info);
    }
}

namespace Dapper.FluentMap.Dommel
{
    public static class FluentMapConfigurationExtensions
    {
        private class TableNameResolver : ITableNameResolver
        {
            public string ResolveTableName(Type type)
                => FluentMapper.EntityMaps.TryGetValue(type, out var map) && map is IDommelEntityMap dommelMap && dommelMap.TableName != null
                    ? dommelMap.TableName
                    : type.Name;
        }

        public static FluentMapConfiguration ForDommel(this FluentMapConfiguration configuration)
        {
            DommelMapper.SetTableNameResolver(new TableNameResolver());
            return configuration;
        }
    }
}
