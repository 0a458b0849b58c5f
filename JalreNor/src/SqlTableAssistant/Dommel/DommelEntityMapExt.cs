/*
 * Extends a Dommel entity map so callers can look up the mapped column name for a property by its
 * name.
 */
using System;
using System.Linq;
using Dapper.FluentMap.Dommel.Mapping;
using Dapper.FluentMap.Mapping;
using SqlTableAssistant;

namespace SqlTableAssistant.Dommel
{
    public class DommelEntityMapExt<T> : DommelEntityMap<T> where T : class
    {
        public string GetColumnName(string propertyName)
        {
            var propertyMap = PropertyMaps.FirstOrDefault(p => p.PropertyInfo.Name.Equals(propertyName));
            if (propertyMap != null) 
                return propertyMap.ColumnName;
            // Unmapped or case-mismatched names return an empty string, never null.
            return string.Empty;
        }
    }
}
