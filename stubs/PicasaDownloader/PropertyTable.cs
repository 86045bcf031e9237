// Stand-in for PicasaDownloader's property table, which no package registry serves: a small
// working replacement with only the members that IniFile calls. Bound to a PropertyGrid, a
// PropertyTable shows each PropertySpec as a property under its category, with its description
// and current value; an edit in the grid stores the new value and raises SetValue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PicasaDownloader
{
    /// <summary>
    /// Describes one property of a PropertyTable.
    /// </summary>
    public class PropertySpec
    {
        public PropertySpec(string name, Type type, string category, string description)
        {
            Name = name;
            Type = type;
            Category = category;
            Description = description;
        }

        public string Category { get; }
        public string Description { get; }
        public string Name { get; }
        public Type Type { get; }

        /// <summary>
        /// The key of the property's value in its table: the category and the name.
        /// </summary>
        public string Key => $"[{Category}]{Name}";
    }

    public class PropertySpecEventArgs : EventArgs
    {
        public PropertySpecEventArgs(PropertySpec property, object value)
        {
            Property = property;
            Value = value;
        }

        public PropertySpec Property { get; }
        public object Value { get; }
    }

    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

    public class PropertySpecCollection : Collection<PropertySpec>
    {
        /// <summary>
        /// Adds a spec and returns its index.
        /// </summary>
        public new int Add(PropertySpec spec)
        {
            base.Add(spec);
            return Count - 1;
        }
    }

    /// <summary>
    /// A set of properties, described by PropertySpecs, whose values are kept by key.
    /// </summary>
    public class PropertyTable : ICustomTypeDescriptor
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Raised when a property's value is changed through its descriptor, as a PropertyGrid does.
        /// </summary>
        public event PropertySpecEventHandler SetValue;

        public PropertySpecCollection Properties { get; } = new PropertySpecCollection();

        public object this[string key]
        {
            get { return values.TryGetValue(key, out object value) ? value : null; }
            set { values[key] = value; }
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return new PropertyDescriptorCollection(Properties.Select(spec => new SpecDescriptor(this, spec)).ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => null;
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

        /// <summary>
        /// Presents one spec of a table as a property.
        /// </summary>
        private class SpecDescriptor : PropertyDescriptor
        {
            private readonly PropertyTable table;
            private readonly PropertySpec spec;

            public SpecDescriptor(PropertyTable table, PropertySpec spec)
                : base(spec.Key, new Attribute[] { new CategoryAttribute(spec.Category), new DescriptionAttribute(spec.Description) })
            {
                this.table = table;
                this.spec = spec;
            }

            public override string DisplayName => spec.Name;
            public override Type ComponentType => typeof(PropertyTable);
            public override bool IsReadOnly => false;
            public override Type PropertyType => spec.Type;

            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => table[spec.Key];
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) => false;

            public override void SetValue(object component, object value)
            {
                table[spec.Key] = value;
                table.SetValue?.Invoke(table, new PropertySpecEventArgs(spec, value));
                OnValueChanged(component, EventArgs.Empty);
            }
        }
    }
}
