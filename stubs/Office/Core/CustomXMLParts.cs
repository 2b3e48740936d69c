// Stand-in for Microsoft.Office.Core.CustomXMLParts / CustomXMLPart (office.dll): XML parts stored in a workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> _items = new List<CustomXMLPart>();

        public int Count => _items.Count;

        /// <summary>
        /// SchemaCollection is ignored, so no schema validation happens, unlike Office, which
        /// checks the XML against a given schema collection.
        /// </summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
            => AddWithId("{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", XML);

        internal CustomXMLPart AddWithId(string id, string xml)
        {
            if (!string.IsNullOrEmpty(xml))
                XDocument.Parse(xml); // Office refuses XML that is not well formed
            var part = new CustomXMLPart(this, id, xml);
            _items.Add(part);
            return part;
        }

        /// <summary>The part with this id, or null.</summary>
        public CustomXMLPart SelectByID(string Id)
        {
            foreach (var p in _items)
                if (p.Id == Id)
                    return p;
            return null;
        }

        internal void Remove(CustomXMLPart part) => _items.Remove(part);

        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();
    }

    public class CustomXMLPart
    {
        private readonly CustomXMLParts _owner;

        internal CustomXMLPart(CustomXMLParts owner, string id, string xml)
        {
            _owner = owner;
            Id = id;
            XML = xml;
        }

        public string Id { get; }

        public string XML { get; }

        public void Delete() => _owner.Remove(this);
    }
}
