/*
 * Lets a PropertyGrid show a plain list of name/value entries as if they were properties of one
 * object. When the grid asks for properties, GetProperties builds a fresh descriptor for each
 * visible entry. Each descriptor reads and writes that entry's Value directly. The other
 * descriptor methods hand back TypeDescriptor's defaults for this object. The entry list is the
 * only state, filled by Add and read by the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace QuavaVex
{
    /// <summary>One line of the job's property grid: a read-only or editable value under a category.</summary>
    public class CustomProperty
    {
        public string Name { get; }
        public object Value { get; set; }
        public string Category { get; }
        public bool ReadOnly { get; }
        public bool Visible { get; }

        public CustomProperty(string name, object value, string category, bool readOnly, bool visible)
        {
            Name = name;
            Value = value;
            Category = category;
            ReadOnly = readOnly;
            Visible = visible;
        }
    }

    /// <summary>
    /// A list of CustomProperty that a PropertyGrid shows as one property per visible entry, under
    /// the entry's category. Entries added after the grid took the object show after its Refresh().
    /// </summary>
    public class PropetyGridClass : ICustomTypeDescriptor
    {
        private readonly List<CustomProperty> properties = new List<CustomProperty>();

        public void Add(CustomProperty property)
        {
            properties.Add(property);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attributes filter is ignored, so the grid gets the same visible entries, in
            // insertion order, whatever it passes.
            return new PropertyDescriptorCollection(properties.Where(p => p.Visible)
                .Select(p => (PropertyDescriptor)new CustomPropertyDescriptor(p)).ToArray());
        }

        public PropertyDescriptorCollection GetProperties() => GetProperties(new Attribute[0]);
        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        public string GetClassName() => TypeDescriptor.GetClassName(this, true);
        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        /// <summary>
        /// Null means the grid preselects no property.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);
        /// <summary>
        /// The descriptors ignore the component argument, so the owner only matters to the grid
        /// itself.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;

        private class CustomPropertyDescriptor : PropertyDescriptor
        {
            private readonly CustomProperty property;

            public CustomPropertyDescriptor(CustomProperty property)
                : base(string.IsNullOrEmpty(property.Name) ? " " : property.Name, null)
            {
                this.property = property;
            }

            public override string Category => property.Category;
            public override Type ComponentType => typeof(PropetyGridClass);
            public override bool IsReadOnly => property.ReadOnly;
            /// <summary>
            /// The type follows the current value. For example, a Value of 5 gives Int32, while a
            /// null Value shows as string. A SetValue with another type changes it.
            /// </summary>
            public override Type PropertyType => property.Value?.GetType() ?? typeof(string);
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => property.Value;
            public override void ResetValue(object component) { }
            /// <summary>
            /// Writes into the shared CustomProperty, so the caller holding that entry sees the
            /// edit.
            /// </summary>
            public override void SetValue(object component, object value) { property.Value = value; }
            /// <summary>
            /// Returning false keeps the grid from showing any value in bold as changed.
            /// </summary>
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
