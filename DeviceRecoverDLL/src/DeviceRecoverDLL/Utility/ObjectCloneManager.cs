using System;
using System.Reflection;

namespace DeviceRecoverDLL.Utility
{
    /// <summary>
    /// Copies an object into a new TOut member by member: every public property TOut can write
    /// takes the value of TIn's property of the same name and type. Lists are shared, not copied,
    /// so a caller replaces a list on the copy rather than changing it.
    /// </summary>
    public static class ObjectCloneManager<TIn, TOut> where TOut : new()
    {
        public static TOut Trans(TIn source)
        {
            TOut target = new TOut();
            if (source == null)
            {
                return target;
            }
            foreach (PropertyInfo property in typeof(TOut).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo sourceProperty = typeof(TIn).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (property.CanWrite && sourceProperty != null && sourceProperty.CanRead && property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType)
                    && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(target, sourceProperty.GetValue(source, null), null);
                }
            }
            return target;
        }
    }
}
