/*
 * Builds the Records/Record/Field XML that PullDataInterop later navigates. A Records element
 * named after an entity holds Record elements, and each Record holds named Field elements whose
 * value attribute carries the data. The builder methods only create elements, and callers must
 * append them. The constructor adds a utf-8 XML declaration first, so it precedes any appended
 * root.
 */
using System.Xml;

namespace ObviNo.Connectors45.Cisco
{
    public class IManXmlDocument : XmlDocument
    {
        private const string NAME_ATTRIBUTE = "name";
        private const string PARENTID_ATTRIBUTE = "parentId";
        private const string TYPE_ATTRIBUTE = "type";
        private const string VALUE_ATTRIBUTE = "value";

        public IManXmlDocument()
        {
            XmlDeclaration xmlDec = this.CreateXmlDeclaration("1.0", "utf-8", null);
            this.AppendChild(xmlDec);
        }

        public XmlElement NewFieldValueElement(string name, object value)
        {
            XmlElement newElement = this.NewElement("Field", name, string.Empty, string.Empty, value);
            // NewElement leaves out the value attribute for null or empty values, so it is added
            // back here as empty. PullDataInterop.GetValues reads the value attribute of every
            // Field it matches and would fail on a Field without one.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                newElement.SetAttribute(VALUE_ATTRIBUTE, string.Empty);
            }

            return newElement;
        }

        public XmlElement NewRecordsElement(string name)
        {
            return NewElement("Records", name);
        }

        public XmlElement NewRecordElement()
        {
            return NewElement("Record");
        }

        private XmlElement NewElement(string nodeName, string nameAttribute = "", string parentId = "", string typeAttribute = "", object valueAttribute = null)
        {
            var node = this.CreateElement(nodeName);
            if (!string.IsNullOrEmpty(nameAttribute))
            {
                node.SetAttribute(NAME_ATTRIBUTE, nameAttribute);
            }

            if (!string.IsNullOrEmpty(parentId))
            {
                node.SetAttribute(PARENTID_ATTRIBUTE, parentId);
            }

            if (!string.IsNullOrEmpty(typeAttribute))
            {
                node.SetAttribute(TYPE_ATTRIBUTE, typeAttribute);
            }

            // Values are written through ToString, so numbers and dates appear in the format their
            // own ToString gives under the current culture.
            if (valueAttribute != null && !string.IsNullOrEmpty(valueAttribute.ToString()))
            {
                node.SetAttribute(VALUE_ATTRIBUTE, valueAttribute.ToString());
            }

            return node;
        }
    }
}
