// Stand-in for the outside library Microsoft.XmlDiffPatch, which no registry serves: the
// positional path notation of XML diffgrams, evaluated on the view tree.
using System;
using System.Collections.Generic;

namespace Microsoft.XmlDiffPatch
{
    public class XmlDiffPath
    {
        /// <summary>
        /// Steps are separated by '/': a 1-based child position ("2"), a range ("1-3"), positions
        /// joined by '|' ("1|3"), "*" for all children, or "@name" for an attribute. A path that
        /// starts with '/' starts at rootNode, any other at currentParentNode.
        /// </summary>
        public static XmlDiffPathNodeList SelectNodes(XmlDiffViewParentNode rootNode, XmlDiffViewParentNode currentParentNode, string xpath)
        {
            List<XmlDiffViewNode> current = new List<XmlDiffViewNode>();
            current.Add(xpath.StartsWith("/") ? rootNode : currentParentNode);
            foreach (string step in xpath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<XmlDiffViewNode> next = new List<XmlDiffViewNode>();
                foreach (XmlDiffViewNode node in current)
                {
                    if (step.StartsWith("@"))
                    {
                        XmlDiffViewElement element = node as XmlDiffViewElement;
                        for (XmlDiffViewNode attr = element == null ? null : element._attributes; attr != null; attr = attr._nextSibbling)
                            if (((XmlDiffViewAttribute)attr)._name == step.Substring(1))
                                next.Add(attr);
                        continue;
                    }
                    List<XmlDiffViewNode> children = new List<XmlDiffViewNode>();
                    for (XmlDiffViewNode child = node.FirstChildNode; child != null; child = child._nextSibbling)
                        children.Add(child);
                    if (step == "*")
                    {
                        next.AddRange(children);
                        continue;
                    }
                    foreach (string part in step.Split('|'))
                    {
                        string[] range = part.Split('-');
                        if (range.Length > 2)
                            throw new FormatException("Not a position or range: " + part);
                        int from = int.Parse(range[0]);
                        int to = range.Length == 2 ? int.Parse(range[1]) : from;
                        for (int position = Math.Max(from, 1); position <= to && position <= children.Count; position++)
                            next.Add(children[position - 1]);
                    }
                }
                current = next;
            }
            return new XmlDiffPathNodeList(current);
        }
    }

    public class XmlDiffPathNodeList
    {
        private readonly List<XmlDiffViewNode> nodes;
        private int position = -1;

        internal XmlDiffPathNodeList(List<XmlDiffViewNode> nodes)
        {
            this.nodes = nodes;
        }

        public bool MoveNext()
        {
            return ++position < nodes.Count;
        }

        public XmlDiffViewNode Current
        {
            get { return nodes[position]; }
        }
    }
}
