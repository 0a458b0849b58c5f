/*
 * Turns each public property of the derived object with a non-null value into its own one-entry
 * dictionary mapping the property name to its ToString text, in the order reflection returns the
 * properties.
 */
using System.Collections.Generic;
using System.Reflection;

namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    public abstract class DictonaryBuilder
    {
        public List<Dictionary<string, string>> GetDictonary()
        {
            List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
            // Any exception while reading a property, such as from an indexer read with no index,
            // ends the loop and returns the entries gathered so far.
            try
            {
                foreach (PropertyInfo propertyInfo in this.GetType().GetProperties())
                {
                    string name = propertyInfo.Name;
                    object value = propertyInfo.GetValue(this, null);

                    if (value != null)
                    {
                        data.Add(new Dictionary<string, string>
                        {
                            { name, value.ToString() },
                        });
                    }

                }
            }
            catch
            {

            }


            return data;
        }
    }
}
