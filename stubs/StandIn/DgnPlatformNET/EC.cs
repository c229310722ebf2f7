// Stand-in for the host's API (Bentley.DgnPlatformNET.DgnEC and Bentley.ECObjects): EC instances
// (class name plus property values) kept on elements of the in-memory design file. Not the real
// library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        bool IsArray { get; }
        bool TryGetDoubleValue(out double value);
        bool TryGetIntValue(out int value);
        bool TryGetStringValue(out string value);
    }

    public interface IECArrayValue : IECPropertyValue
    {
        int Count { get; }
        IECPropertyValue this[int index] { get; }
    }

    public interface IECInstance
    {
        IECClass ClassDefinition { get; }
        IECPropertyValue GetPropertyValue(string accessString);
    }

    /// <summary>One EC instance as stored: its class name and its properties in order. A value is a
    /// string, a double, an int, or a List&lt;object&gt; of those for an array.</summary>
    public class ECInstanceData
    {
        public string ClassName;
        public readonly List<KeyValuePair<string, object>> Properties = new List<KeyValuePair<string, object>>();

        public object this[string name]
        {
            get => Properties.FirstOrDefault(p => p.Key == name).Value;
            set
            {
                int i = Properties.FindIndex(p => p.Key == name);
                if (i >= 0) { Properties[i] = new KeyValuePair<string, object>(name, value); }
                else { Properties.Add(new KeyValuePair<string, object>(name, value)); }
            }
        }

        internal ECInstanceData Clone()
        {
            var copy = new ECInstanceData { ClassName = ClassName };
            foreach (var p in Properties)
            {
                copy.Properties.Add(new KeyValuePair<string, object>(p.Key, p.Value is List<object> l ? new List<object>(l) : p.Value));
            }
            return copy;
        }
    }

    internal class ECPropertyValue : IECArrayValue
    {
        private readonly object value;
        internal ECPropertyValue(object value) { this.value = value; }
        public bool IsArray => value is List<object>;
        public int Count => value is List<object> l ? l.Count : 0;
        public IECPropertyValue this[int index] => new ECPropertyValue(((List<object>)value)[index]);

        public bool TryGetDoubleValue(out double result)
        {
            result = 0;
            if (value is double d) { result = d; return true; }
            if (value is int i) { result = i; return true; }
            return value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        public bool TryGetIntValue(out int result)
        {
            result = 0;
            if (value is int i) { result = i; return true; }
            return value is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        public bool TryGetStringValue(out string result)
        {
            result = value is List<object> || value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            return result != null;
        }
    }
}

namespace Bentley.ECObjects.Schema
{
    public interface IECProperty
    {
        string Name { get; }
    }

    public interface IECClass : IEnumerable<IECProperty>
    {
        string Name { get; }
    }

    internal class ECProperty : IECProperty
    {
        internal ECProperty(string name) { Name = name; }
        public string Name { get; }
    }

    internal class ECClass : IECClass
    {
        private readonly List<IECProperty> properties;
        internal ECClass(string name, IEnumerable<string> properties)
        {
            Name = name;
            this.properties = properties.Select(p => (IECProperty)new ECProperty(p)).ToList();
        }
        public string Name { get; }
        public IEnumerator<IECProperty> GetEnumerator() => properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    [Flags]
    public enum ECQueryProcessFlags { SearchAllClasses = 1, IncludeInherited = 2, IncludeInheritedDerived = 4 }

    public interface IDgnECInstance : IECInstance
    {
        Element Element { get; }
    }

    internal class DgnECInstance : IDgnECInstance
    {
        private readonly ECInstanceData data;
        internal DgnECInstance(Element element, ECInstanceData data)
        {
            Element = element;
            this.data = data;
        }
        public Element Element { get; }
        public IECClass ClassDefinition => new ECClass(data.ClassName, data.Properties.Select(p => p.Key));
        public IECPropertyValue GetPropertyValue(string accessString)
        {
            var value = data[accessString];
            return value == null ? null : new ECPropertyValue(value);
        }
    }

    public class DgnECInstanceCollection : IEnumerable<IDgnECInstance>
    {
        private readonly List<IDgnECInstance> items;
        internal DgnECInstanceCollection(List<IDgnECInstance> items) { this.items = items; }
        public IEnumerator<IDgnECInstance> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The host's EC manager. An element's instances are the ones stored on it, followed by the one
    /// the host computes for its geometry (class "MeasuredProperties": Volume, SurfaceArea, in the
    /// master unit), which exists for solids, shapes, meshes and cells that hold those.
    /// </summary>
    public class DgnECManager
    {
        public static DgnECManager Manager { get; } = new DgnECManager();

        /// <summary>The stored instances of an element (add or replace through this list).</summary>
        public static List<ECInstanceData> StoredInstances(Element element)
        {
            var model = element.DgnModel;
            if (model == null || element.ElementId == 0) { return null; }
            long id = (long)element.ElementId;
            if (!model.Ec.TryGetValue(id, out var list))
            {
                list = new List<ECInstanceData>();
                model.Ec[id] = list;
            }
            return list;
        }

        /// <summary>
        /// In this stub, the flags argument is ignored. The element's stored instances and any
        /// computed measured instance are returned whatever flags are passed, unlike in the host,
        /// where the flags choose which classes are searched.
        /// </summary>
        public DgnECInstanceCollection GetElementProperties(Element element, ECQueryProcessFlags flags)
        {
            var items = new List<IDgnECInstance>();
            var stored = element.DgnModel != null && element.DgnModel.Ec.TryGetValue((long)element.ElementId, out var list) ? list : new List<ECInstanceData>();
            items.AddRange(stored.Select(d => new DgnECInstance(element, d)));
            var measured = StandIn.Measure.Properties(element);
            if (measured != null) { items.Add(new DgnECInstance(element, measured)); }
            return new DgnECInstanceCollection(items);
        }
    }
}
