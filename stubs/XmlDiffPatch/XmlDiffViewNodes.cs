// Stand-in for the outside library Microsoft.XmlDiffPatch, which no registry serves: the diff
// view node classes, with only the members that the library in src/ reads.
using System.Text;
using System.Xml;

namespace Microsoft.XmlDiffPatch
{
    public enum XmlDiffViewOperation { Match, Ignore, Add, MoveFrom, Remove, MoveTo, Change }

    /// <summary>
    /// One node of the merged view of two documents. Siblings, and an element's attributes, are
    /// linked through _nextSibbling.
    /// </summary>
    public abstract class XmlDiffViewNode
    {
        /// <summary>The changed file's side of a node whose operation is Change.</summary>
        public class ChangeInfo
        {
            public string _localName;
            public string _prefix;
            public string _ns;
            public string _value;
        }

        public XmlNodeType _nodeType;
        public XmlDiffViewNode _nextSibbling;
        public XmlDiffViewNode _parent;
        public XmlDiffViewOperation _op;
        public int _opid;
        public ChangeInfo _changeInfo;

        protected XmlDiffViewNode(XmlNodeType nodeType)
        {
            _nodeType = nodeType;
        }

        public virtual XmlDiffViewNode FirstChildNode
        {
            get { return null; }
        }

        /// <summary>The XML of the node and its subtree, as it stands in the view.</summary>
        public string OuterXml
        {
            get
            {
                StringBuilder xml = new StringBuilder();
                WriteTo(xml);
                return xml.ToString();
            }
        }

        internal abstract void WriteTo(StringBuilder xml);

        internal static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }

    public abstract class XmlDiffViewParentNode : XmlDiffViewNode
    {
        public XmlDiffViewNode _childNodes;

        protected XmlDiffViewParentNode(XmlNodeType nodeType) : base(nodeType) { }

        public override XmlDiffViewNode FirstChildNode
        {
            get { return _childNodes; }
        }

        internal void WriteChildren(StringBuilder xml)
        {
            for (XmlDiffViewNode child = _childNodes; child != null; child = child._nextSibbling)
                child.WriteTo(xml);
        }
    }

    public class XmlDiffViewDocument : XmlDiffViewParentNode
    {
        public XmlDiffViewDocument() : base(XmlNodeType.Document) { }

        internal override void WriteTo(StringBuilder xml)
        {
            WriteChildren(xml);
        }
    }

    public class XmlDiffViewElement : XmlDiffViewParentNode
    {
        public string _localName;
        public string _prefix;
        public string _ns;
        public string _name;
        public XmlDiffViewAttribute _attributes;

        public XmlDiffViewElement(string localName, string prefix, string ns) : base(XmlNodeType.Element)
        {
            _localName = localName;
            _prefix = prefix;
            _ns = ns;
            _name = prefix.Length == 0 ? localName : prefix + ":" + localName;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            xml.Append('<').Append(_name);
            for (XmlDiffViewNode attr = _attributes; attr != null; attr = attr._nextSibbling)
            {
                xml.Append(' ');
                attr.WriteTo(xml);
            }
            if (_childNodes == null)
            {
                xml.Append("/>");
                return;
            }
            xml.Append('>');
            WriteChildren(xml);
            xml.Append("</").Append(_name).Append('>');
        }
    }

    public class XmlDiffViewAttribute : XmlDiffViewNode
    {
        public string _localName;
        public string _prefix;
        public string _ns;
        public string _name;
        public string _value;

        public XmlDiffViewAttribute(string localName, string prefix, string ns, string value) : base(XmlNodeType.Attribute)
        {
            _localName = localName;
            _prefix = prefix;
            _ns = ns;
            _name = prefix.Length == 0 ? localName : prefix + ":" + localName;
            _value = value;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            xml.Append(_name).Append("=\"").Append(Escape(_value)).Append('"');
        }
    }

    /// <summary>Text, CDATA, a comment or white space.</summary>
    public class XmlDiffViewCharData : XmlDiffViewNode
    {
        public string _value;

        public XmlDiffViewCharData(string value, XmlNodeType nodeType) : base(nodeType)
        {
            _value = value;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            if (_nodeType == XmlNodeType.CDATA)
                xml.Append("<![CDATA[").Append(_value).Append("]]>");
            else if (_nodeType == XmlNodeType.Comment)
                xml.Append("<!--").Append(_value).Append("-->");
            else
                xml.Append(Escape(_value));
        }
    }

    public class XmlDiffViewPI : XmlDiffViewNode
    {
        public string _name;
        public string _value;

        public XmlDiffViewPI(string name, string value) : base(XmlNodeType.ProcessingInstruction)
        {
            _name = name;
            _value = value;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            xml.Append("<?").Append(_name).Append(' ').Append(_value).Append("?>");
        }
    }

    public class XmlDiffViewXmlDeclaration : XmlDiffViewNode
    {
        /// <summary>The declaration's text between "xml" and "?>", e.g. version="1.0" encoding="utf-8".</summary>
        public string _value;

        public XmlDiffViewXmlDeclaration(string value) : base(XmlNodeType.XmlDeclaration)
        {
            _value = value;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            xml.Append("<?xml ").Append(_value).Append("?>");
        }
    }

    public class XmlDiffViewDocumentType : XmlDiffViewNode
    {
        public string _name;
        public string _publicId;
        public string _systemId;
        public string _subset;

        public XmlDiffViewDocumentType(string name, string publicId, string systemId, string subset) : base(XmlNodeType.DocumentType)
        {
            _name = name;
            _publicId = publicId;
            _systemId = systemId;
            _subset = subset;
        }

        internal override void WriteTo(StringBuilder xml)
        {
            xml.Append("<!DOCTYPE ").Append(_name);
            if (_publicId != null)
                xml.Append(" PUBLIC \"").Append(_publicId).Append("\" \"").Append(_systemId).Append('"');
            else if (_systemId != null)
                xml.Append(" SYSTEM \"").Append(_systemId).Append('"');
            if (!string.IsNullOrEmpty(_subset))
                xml.Append(" [").Append(_subset).Append(']');
            xml.Append('>');
        }
    }
}
