// Stand-in for the host program's connector SDK: the common helpers and field attributes that the
// connector calls.
using System;

namespace PriraTor.Connectors.Sdk.Common
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Walks a property path such as "Address.Street" by reflection. A null on the way gives
        /// null; a name that the object lacks throws ArgumentException.
        /// </summary>
        public static object GetPropertyValue(object obj, string path, char separator)
        {
            foreach (var property_name in path.Split(separator))
            {
                if (obj == null) return null;
                var property = obj.GetType().GetProperty(property_name)
                    ?? throw new ArgumentException($"{obj.GetType().Name} has no property '{property_name}'", nameof(path));
                obj = property.GetValue(obj);
            }
            return obj;
        }
    }
}

namespace PriraTor.Connectors.Sdk.Common.ActionDefinition
{
    public enum FieldType { String, Url }

    public enum ShowPasswordFields { Both }

    [AttributeUsage(AttributeTargets.Property)]
    public class FieldDefinitionAttribute : Attribute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FieldType FieldType { get; set; }
        public bool IsRequired { get; set; }
        public ShowPasswordFields ShowPasswordFields { get; set; }
    }
}
