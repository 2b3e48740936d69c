// Stand-in for Microsoft.Office.Core.DocumentProperties / DocumentProperty / MsoDocProperties (office.dll):
// a document's custom property list, kept in memory and saved with the stand-in document/workbook.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5
    }

    public class DocumentProperties : IEnumerable
    {
        private readonly List<DocumentProperty> _items = new List<DocumentProperty>();

        /// <summary>Raised after any add, change or delete (the owner marks itself unsaved).</summary>
        internal event Action Changed;

        public int Count => _items.Count;

        /// <summary>By name, or by 1-based index; throws when absent, as Office does.</summary>
        public DocumentProperty this[object Index]
        {
            get
            {
                if (Index is int i)
                    return _items[i - 1];
                var name = Convert.ToString(Index);
                foreach (var p in _items)
                    if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                        return p;
                // A missing name throws ArgumentException here and a bad index
                // ArgumentOutOfRangeException, where Office's COM object raises a COMException.
                throw new ArgumentException("No document property named " + name);
            }
        }

        /// <summary>
        /// LinkToContent and LinkSource are ignored, so a property is never linked to document
        /// content as Office can do.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value, object LinkSource = null)
        {
            foreach (var p in _items)
                if (string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("A document property named " + Name + " already exists");
            var type = Type is MsoDocProperties t ? t : (MsoDocProperties)Convert.ToInt32(Type);
            var prop = new DocumentProperty(this, Name, type);
            prop.Value = Value;
            _items.Add(prop);
            OnChanged();
            return prop;
        }

        internal void Remove(DocumentProperty property)
        {
            if (_items.Remove(property))
                OnChanged();
        }

        internal void OnChanged() => Changed?.Invoke();

        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();
    }

    public class DocumentProperty
    {
        private readonly DocumentProperties _owner;
        private object _value;

        internal DocumentProperty(DocumentProperties owner, string name, MsoDocProperties type)
        {
            _owner = owner;
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public MsoDocProperties Type { get; }

        /// <summary>The value, converted to the property's type as Office stores it.</summary>
        public dynamic Value
        {
            get => _value;
            set
            {
                switch (Type)
                {
                    case MsoDocProperties.msoPropertyTypeNumber: _value = Convert.ToInt32(value); break;
                    case MsoDocProperties.msoPropertyTypeBoolean: _value = Convert.ToBoolean(value); break;
                    case MsoDocProperties.msoPropertyTypeDate: _value = Convert.ToDateTime(value); break;
                    case MsoDocProperties.msoPropertyTypeFloat: _value = Convert.ToDouble(value); break;
                    default: _value = Convert.ToString(value); break;
                }
                _owner.OnChanged();
            }
        }

        public void Delete() => _owner.Remove(this);
    }
}
