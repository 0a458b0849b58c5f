/*
 * Adds an upsert for any IDictionary: the value is stored under the key, replacing an existing
 * entry or adding a new one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Extensions
{
    public static class DictionaryExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }
            // Checking first means Add is only reached for absent keys, so a repeated key is
            // overwritten instead of throwing.
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }
    }
}
