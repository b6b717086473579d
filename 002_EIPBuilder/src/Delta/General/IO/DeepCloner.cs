using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Delta.General.IO
{
    /// <summary>
    /// Copies a whole object graph field by field, so the copy shares no object with the source.
    /// Types need not be serializable; an object reached twice is copied once. Strings, delegates
    /// and reflection objects are shared, since they are not edited in place.
    /// </summary>
    public static class DeepCloner
    {
        public static T DeepClone<T>(this T obj)
        {
            return (T)Copy(obj, new Dictionary<object, object>(new ReferenceComparer()));
        }

        private static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null)
            {
                return null;
            }
            Type type = source.GetType();
            if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is DateTime
                || source is Delegate || source is MemberInfo || source is Pointer)
            {
                return source;
            }
            object copy;
            if (copies.TryGetValue(source, out copy))
            {
                return copy;
            }
            if (type.IsArray)
            {
                Array array = (Array)((Array)source).Clone();
                copies[source] = array;
                if (!type.GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(Copy(array.GetValue(i), copies), i);
                    }
                }
                return array;
            }
            copy = FormatterServices.GetUninitializedObject(type);
            copies[source] = copy;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, Copy(field.GetValue(source), copies));
                }
            }
            return copy;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
