/*
 * Runs a positional diff path over the current diff view document and lists every selected node as
 * a child of one "Results" TreeNode. Each child's text is a label chosen by node type, and its Tag
 * holds the selected view node, so a caller can map a picked result back to the view tree.
 */
using System.Xml;
using System.Windows.Forms;
using Microsoft.XmlDiffPatch;

namespace NorroNex.XmlDiffPatch.View
{
    public class ProcessXPath : DiffDocBase
    {

        public static TreeNode XPathString(string xpath)
        {
            TreeNode results = new TreeNode("Results");
            // Queries start from the root element, the first top-level element, whether or not an
            // XML declaration stands before it. Both the root and the context argument are that
            // same node.
            XmlDiffViewNode root = CurrentDocument.FirstChildNode;
            // The document must have a top-level element for this loop to stop on one.
            while (root._nodeType != XmlNodeType.Element)
                root = root._nextSibbling;
            XmlDiffPathNodeList xList = XmlDiffPath.SelectNodes((XmlDiffViewParentNode)root, 
                (XmlDiffViewParentNode)root, xpath);
            while (xList.MoveNext())
            {
                string nodeText = "";
                switch (xList.Current._nodeType)
                {
                    case XmlNodeType.Attribute:
                        XmlDiffViewAttribute attrNode = (XmlDiffViewAttribute)xList.Current;
                        // Attributes read as local name and value, for example "id = 7"; any
                        // prefix is left out.
                        nodeText = attrNode._localName + " = " + attrNode._value;
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        XmlDiffViewPI piNode = (XmlDiffViewPI)xList.Current;
                        nodeText = piNode._name + " = " + piNode._value;
                        break;
                    case XmlNodeType.XmlDeclaration:
                        nodeText = ((XmlDiffViewXmlDeclaration)xList.Current)._value;
                        break;
                    case XmlNodeType.Element:
                        nodeText = ((XmlDiffViewElement)xList.Current)._localName;
                        break;
                    case XmlNodeType.Document:
                    // Document and fragment nodes still add a result, with empty text.
                    case XmlNodeType.DocumentFragment:
                        break;
                    default:
                        // Remaining kinds, such as text, CDATA, comments and white space, show
                        // their raw value.
                        nodeText = ((XmlDiffViewCharData)xList.Current)._value;
                        break;
                }
                TreeNode resultNode = new TreeNode(nodeText);
                resultNode.Tag = xList.Current;
                results.Nodes.Add(resultNode);
            }

            // When nothing matches, the "Results" node comes back with no children.
            return results;
        }

        
    }
}
