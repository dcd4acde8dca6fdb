/*
 * Extension helpers that read an object's members through reflection, either one field by name or
 * every property and public field into an ExpandoObject.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;

namespace gates.src
{
    public static class Reflector
    {
        public static object GetFieldValue(this object obj, string fieldName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Only fields visible on the runtime type are searched, and private fields declared in
            // base classes are not returned. A null result can mean either that no field has that
            // name or that its value is null.
            FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Default | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].Name.Equals(fieldName))
                {
                    return fields[i].GetValue(obj);
                }
            }

            return null;
        }

        public static ExpandoObject ToDynamic(this object value)
        {
            IDictionary<string, object> expando = new ExpandoObject();

            // Properties are added first, then public fields. A field whose name matches a
            // property makes Add throw, and a null value throws at GetType.
            foreach (System.ComponentModel.PropertyDescriptor propertyDescriptor in System.ComponentModel.TypeDescriptor.GetProperties(value.GetType()))
                expando.Add(propertyDescriptor.Name, propertyDescriptor.GetValue(value));

            var fieldInfos = value.GetType().GetFields();
            foreach (var item in fieldInfos)
            {
                expando.Add(item.Name, item.GetValue(value));
            }

            return expando as ExpandoObject;
        }
    }
}
