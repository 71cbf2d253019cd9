/*
 * Turns an enum value into display text, preferring the Description attribute of its declared
 * field and falling back to the value's name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace SharpLib
{
    /// <summary>
    /// Текст значения перечисления для отображения: [Description] поля, иначе имя значения
    /// </summary>
    public static class Attributes
    {
        public static string ToText(this Enum value)
        {
            if (value == null)
                return "";

            string name = value.ToString();
            // Undefined numeric values and flag combinations have no field by that name, so they
            // fall back to the ToString text.
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attr != null)
                    return attr.Description;
            }
            return name;
        }
    }
}
