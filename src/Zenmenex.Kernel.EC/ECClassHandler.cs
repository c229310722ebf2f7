/*
 * Keeps an object of class T on an element as an EC instance and reads it back. GetMainInfoObject
 * finds the element's instance whose class name equals T's short name, builds a new T and fills
 * each member that GetMembers lists with the value TryDecode reads. SetMainInfoObject runs the
 * same members through Encode into a new ECInstanceData and puts it in the element's stored
 * instance list. Both directions sort a member's type with the same IsScalar and
 * GetArrayElementType tests, so a value goes back through the same scalar, array or JSON path it
 * was written by. The only shared state is a per-type cache of JSON serializers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;

namespace Zenmenex.Kernel.EC
{
    /// <summary>
    /// 元素的主信息对象: an object of class T kept on an element as an EC instance of the class
    /// named typeof(T).Name, one EC property per public read-write member of T. Strings, numbers
    /// and lists of them are stored as they are; points as "x,y,z"; bools, enums and wider
    /// integers as invariant text; anything else (nested objects, lists of them) as JSON.
    /// </summary>
    public static class ECClassHandler
    {
        /// <summary>
        /// Every number and point text is written and parsed with this culture, so a value written
        /// under one locale reads back under another; 1.5 stays "1.5" and never becomes "1,5".
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Holds one serializer per type, built the first time that type is encoded or decoded and
        /// reused after that; the concurrent dictionary lets callers on different threads share it.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, DataContractJsonSerializer> Serializers = new ConcurrentDictionary<Type, DataContractJsonSerializer>();

        /// <summary>
        /// The element's object of class T; null when the element has none. A member whose stored
        /// value cannot be read keeps the value T's constructor gives it.
        /// </summary>
        public static T GetMainInfoObject<T>(Element element) where T : class, new()
        {
            if (element == null)
            {
                return null;
            }

            // Only the short type name is matched, so two classes with the same Name in different
            // namespaces read and write the same instance.
            string className = typeof(T).Name;
            IDgnECInstance instance = null;
            // The first instance with the matching class name is taken; any later ones are not
            // looked at.
            foreach (IDgnECInstance item in DgnECManager.Manager.GetElementProperties(element, ECQueryProcessFlags.SearchAllClasses))
            {
                if (item.ClassDefinition.Name == className)
                {
                    instance = item;
                    break;
                }
            }

            if (instance == null)
            {
                return null;
            }

            // The object starts from T's constructor, so a member with no stored property, or one
            // that fails to decode, keeps its default.
            T result = new T();
            foreach (Member member in GetMembers(typeof(T)))
            {
                IECPropertyValue value = instance.GetPropertyValue(member.Name);
                object read;
                // A null value means the instance has no property by that name.
                if (value != null && TryDecode(value, member.Type, out read))
                {
                    member.SetValue(result, read);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps value on the element as its object of class T, replacing the one it had. False
        /// when the element is not in a model yet or value is null.
        /// </summary>
        public static bool SetMainInfoObject<T>(Element element, T value) where T : class
        {
            if (element == null || value == null)
            {
                return false;
            }

            List<ECInstanceData> stored = DgnECManager.StoredInstances(element);
            if (stored == null)
            {
                return false;
            }

            // A new instance is built on each call, so a member whose value is null is not written
            // at all and reads back as its constructor value, not as an empty value.
            ECInstanceData data = new ECInstanceData();
            data.ClassName = typeof(T).Name;
            foreach (Member member in GetMembers(typeof(T)))
            {
                object encoded = Encode(member.GetValue(value), member.Type);
                if (encoded != null)
                {
                    data[member.Name] = encoded;
                }
            }

            // Only the first stored instance of the same class is replaced; when there is none,
            // the new one is appended.
            int index = stored.FindIndex(d => d.ClassName == data.ClassName);
            if (index >= 0)
            {
                stored[index] = data;
            }
            else
            {
                stored.Add(data);
            }

            return true;
        }

        /// <summary>
        /// The public read-write properties and fields of a type, inherited ones included, the
        /// most derived one where a name is hidden.
        /// </summary>
        private static List<Member> GetMembers(Type type)
        {
            List<Member> members = new List<Member>();
            HashSet<string> names = new HashSet<string>();
            // Walks from the type up to, but not including, object; DeclaredOnly lists each
            // level's own members once, and the name set keeps the first one met. So when a
            // derived class hides a base member with new, only the derived member is stored.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    // Indexers are skipped, and GetGetMethod and GetSetMethod return only public
                    // accessors, so a property with a private setter is not stored.
                    if (property.GetIndexParameters().Length == 0 && property.GetGetMethod() != null
                        && property.GetSetMethod() != null && names.Add(property.Name))
                    {
                        members.Add(new Member(property));
                    }
                }

                foreach (FieldInfo field in t.GetFields(flags))
                {
                    // Readonly and const fields are skipped because a read could not set them.
                    if (!field.IsInitOnly && !field.IsLiteral && names.Add(field.Name))
                    {
                        members.Add(new Member(field));
                    }
                }
            }

            return members;
        }

        private static bool IsText(Type type)
        {
            return type == typeof(string);
        }

        private static bool IsReal(Type type)
        {
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal);
        }

        private static bool IsSmallInteger(Type type)
        {
            return type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte);
        }

        /// <summary>
        /// Types stored as one EC value: strings, numbers, bools, enums, chars and points.
        /// </summary>
        private static bool IsScalar(Type type)
        {
            // decimal and DPoint3d are listed because neither counts as primitive; bool, char and
            // every built-in integer and floating type are primitive.
            return IsText(type) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DPoint3d);
        }

        /// <summary>
        /// The element type of a list type stored as an EC array (a List of scalars); null for
        /// other types.
        /// </summary>
        private static Type GetArrayElementType(Type type)
        {
            // Only List<T> itself counts; arrays, other collections and lists of non-scalar items
            // return null here and are stored as JSON.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.GetGenericArguments()[0];
                return IsScalar(elementType) ? elementType : null;
            }

            return null;
        }

        private static object Encode(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }

            if (IsScalar(type))
            {
                return EncodeScalar(value, type);
            }

            Type elementType = GetArrayElementType(type);
            if (elementType != null)
            {
                List<object> items = new List<object>();
                foreach (object item in (IList)value)
                {
                    // A null item in a list is written as an empty string so that the items after
                    // it keep their positions.
                    items.Add(item == null ? string.Empty : EncodeScalar(item, elementType));
                }

                return items;
            }

            // The JSON text of the whole member value, UTF-8 encoded.
            using (MemoryStream stream = new MemoryStream())
            {
                GetSerializer(type).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object EncodeScalar(object value, Type type)
        {
            if (IsText(type))
            {
                return value;
            }

            if (IsReal(type))
            {
                // float and decimal are widened to double for storage; decimal 0.1m is stored as
                // the double 0.1.
                return Convert.ToDouble(value, Inv);
            }

            if (IsSmallInteger(type))
            {
                // Only types whose every value fits in Int32 come here; long, uint and ulong can
                // exceed it, so they fall through to invariant text.
                return Convert.ToInt32(value, Inv);
            }

            if (type == typeof(DPoint3d))
            {
                DPoint3d point = (DPoint3d)value;
                // "R" writes each coordinate so that it parses back to the same double; for
                // example (1, 2.5, 0) becomes "1,2.5,0".
                return point.X.ToString("R", Inv) + "," + point.Y.ToString("R", Inv) + "," + point.Z.ToString("R", Inv);
            }

            // bool, enum (by name), long, uint, ulong, char.
            return Convert.ToString(value, Inv);
        }

        private static bool TryDecode(IECPropertyValue value, Type type, out object result)
        {
            result = null;
            if (IsScalar(type))
            {
                // A scalar member takes only a non-array value.
                return !value.IsArray && TryDecodeScalar(value, type, out result);
            }

            Type elementType = GetArrayElementType(type);
            if (elementType != null)
            {
                IECArrayValue array = value as IECArrayValue;
                if (!value.IsArray || array == null)
                {
                    return false;
                }

                // The list is created through List<T>'s parameterless constructor and filled item
                // by item.
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++)
                {
                    object item;
                    if (!TryDecodeScalar(array[i], elementType, out item))
                    {
                        // Keeps the positions of the items after it.
                        item = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;
                    }

                    list.Add(item);
                }

                result = list;
                return true;
            }

            string json;
            // JSON is read only from a single string value.
            if (value.IsArray || !value.TryGetStringValue(out json))
            {
                return false;
            }

            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    result = GetSerializer(type).ReadObject(stream);
                }

                return true;
            }
            catch (SerializationException)
            {
                return false;
            }
        }

        private static bool TryDecodeScalar(IECPropertyValue value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return false;
            }

            if (IsText(type))
            {
                string text;
                if (!value.TryGetStringValue(out text))
                {
                    return false;
                }

                result = text;
                return true;
            }

            double number;
            if (IsReal(type))
            {
                if (!value.TryGetDoubleValue(out number))
                {
                    return false;
                }

                // Converts back to the member's own type; a stored 2.5 read into a float member
                // gives 2.5f.
                result = Convert.ChangeType(number, type, Inv);
                return true;
            }

            if (IsSmallInteger(type))
            {
                int integer;
                // The int accessor is tried first, and double is the fallback, so a whole number
                // stored as a double still reads.
                if (value.TryGetIntValue(out integer))
                {
                    number = integer;
                }
                else if (!value.TryGetDoubleValue(out number))
                {
                    return false;
                }

                try
                {
                    // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. An
                    // out-of-range value, such as 300 for a byte, throws OverflowException and
                    // leaves the member at its default.
                    result = Convert.ChangeType(Math.Round(number), type, Inv);
                    return true;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }

            // What remains (points, bool, enums, long, uint, ulong, char) was written as text, so
            // it is parsed back from text.
            string stored;
            if (!value.TryGetStringValue(out stored))
            {
                return false;
            }

            return TryParseText(stored, type, out result);
        }

        private static bool TryParseText(string text, Type type, out object result)
        {
            result = null;
            if (type == typeof(DPoint3d))
            {
                string[] parts = text.Split(',');
                double x, y, z = 0;
                // Two parts are accepted with z left at 0, so "1,2" reads as (1, 2, 0); fewer than
                // two or more than three parts fail.
                if (parts.Length < 2 || parts.Length > 3
                    || !double.TryParse(parts[0], NumberStyles.Float, Inv, out x)
                    || !double.TryParse(parts[1], NumberStyles.Float, Inv, out y)
                    || (parts.Length == 3 && !double.TryParse(parts[2], NumberStyles.Float, Inv, out z)))
                {
                    return false;
                }

                result = new DPoint3d(x, y, z);
                return true;
            }

            if (type == typeof(bool))
            {
                bool flag;
                double number;
                // bool.TryParse ignores case; failing that, any number reads as true unless it is
                // zero, so "0" gives false and "2" gives true.
                if (bool.TryParse(text, out flag))
                {
                    result = flag;
                    return true;
                }

                if (double.TryParse(text, NumberStyles.Float, Inv, out number))
                {
                    result = number != 0;
                    return true;
                }

                return false;
            }

            try
            {
                // Enums parse by name, trimmed and ignoring case; Enum.Parse also takes numeric
                // text. A char needs text of exactly one character, or ChangeType throws
                // FormatException.
                result = type.IsEnum ? Enum.Parse(type, text.Trim(), true) : Convert.ChangeType(text, type, Inv);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
        }

        private static DataContractJsonSerializer GetSerializer(Type type)
        {
            // Builds the serializer only on the first request for a type.
            return Serializers.GetOrAdd(type, t => new DataContractJsonSerializer(t));
        }

        /// <summary>
        /// A public property or field of a stored class.
        /// </summary>
        private class Member
        {
            /// <summary>
            /// Exactly one of these is set, depending on the constructor used; every member below
            /// tests propertyInfo to choose between them.
            /// </summary>
            private readonly PropertyInfo propertyInfo;
            private readonly FieldInfo fieldInfo;

            public Member(PropertyInfo propertyInfo)
            {
                this.propertyInfo = propertyInfo;
            }

            public Member(FieldInfo fieldInfo)
            {
                this.fieldInfo = fieldInfo;
            }

            public string Name
            {
                get { return propertyInfo != null ? propertyInfo.Name : fieldInfo.Name; }
            }

            public Type Type
            {
                get { return propertyInfo != null ? propertyInfo.PropertyType : fieldInfo.FieldType; }
            }

            public object GetValue(object target)
            {
                return propertyInfo != null ? propertyInfo.GetValue(target, null) : fieldInfo.GetValue(target);
            }

            public void SetValue(object target, object value)
            {
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(target, value, null);
                }
                else
                {
                    fieldInfo.SetValue(target, value);
                }
            }
        }
    }
}
