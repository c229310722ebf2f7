/*
 * Converts between enum values and the text of their DescriptionAttribute, using the member name
 * where no attribute is present, and lists an enum type's values paired with that text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace CSharpUtilHelpV2
{
    public static class EnumToolV2
    {
        public static string GetDescription(this Enum value)
        {
            string description = string.Empty;
            // A value with no single named member, such as an undefined number, has a ToString
            // that names no field, so GetField returns null and the name text is used.
            DescriptionAttribute[] attributes = GetDescriptAttr(value.GetType().GetField(value.ToString()));
            if (attributes != null && attributes.Length != 0)
            {
                description = attributes[0].Description;
            }
            else
            {
                description = value.ToString();
            }
            return description;
        }

        private static DescriptionAttribute[] GetDescriptAttr(this FieldInfo fieldInfo)
        {
            if (fieldInfo != null)
            {
                // Only attributes declared on the field itself are read, and the first one
                // supplies the text.
                return (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            }
            return null;
        }

        /// <summary>
        /// Fields are tried in GetFields order. The first whose description equals the text wins,
        /// or whose name equals it when it has no description. No match throws ArgumentException.
        /// </summary>
        public static T GetEnumName<T>(string description)
        {
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                DescriptionAttribute[] attributes = GetDescriptAttr(field);
                if (attributes != null && attributes.Length != 0)
                {
                    if (attributes[0].Description == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else if (field.Name == description)
                {
                    return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException(string.Format("{0} 未能找到对应的枚举.", description), "Description");
        }

        public static ArrayList ToArrayList(this Type type)
        {
            // A type that is not an enum gives null rather than an empty list; entries are boxed
            // KeyValuePair<Enum, string> items.
            if (type.IsEnum)
            {
                ArrayList list = new ArrayList();
                foreach (Enum value in Enum.GetValues(type))
                {
                    list.Add(new KeyValuePair<Enum, string>(value, GetDescription(value)));
                }
                return list;
            }
            return null;
        }
    }
}
