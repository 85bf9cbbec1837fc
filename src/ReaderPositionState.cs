/*
 * Cursor for one level of the reader stack: its Record list, the selected node and that node's
 * index.
 */
using System.Xml;

namespace ObviNo.Connectors45.Cisco
{
    class ReaderPositionState
    {
        public XmlNodeList CurrentNodes { get; set; }
        public XmlNode CurrentNode { get; set; }
        public string CurrentId { get; set; }
        public int CurrentPosition { get; set; }
    }
}
