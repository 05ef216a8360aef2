/*
 * Builds a summary of an XML diff by walking the diff view tree and listing changed nodes and
 * attributes in per-operation Windows Forms tree views, with a copy of each listed leaf in an
 * overall SummaryTree. StartSummary visits the top-level siblings of the inherited
 * CurrentDocument, and AddNode recurses depth-first through their children. Each XmlDiffViewNode
 * is wrapped in a CommonDiffNode so that elements, attributes, declarations and character data
 * share one set of properties. TreeBranch creates and counts a path-labeled leaf, and
 * AddAttributes reuses or creates such leaves for changed attributes. The public helpers take a
 * CommonDiffNode passed as object and render its values, path or an XPath-style attribute
 * predicate.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;
using Microsoft.XmlDiffPatch;

namespace NorroNex.XmlDiffPatch.View
{
    public enum OutputType { RTFOnly, TreeOnly, Summary };

public class DiffSummary : DiffDocBase
{
    /// <summary>
    /// Shared output lists that TreeBranch and AddNode write into without null checks, so they must
    /// be assigned before StartSummary runs.
    /// </summary>
    public static TreeView SummaryAddList;
    public static TreeView SummaryRemoveList;
    public static TreeView SummaryChangeList;
    public static TreeView SummaryMoveFromList;
    public static TreeView SummaryMoveToList;
    public static TreeView SummaryTree;
    /// <summary>
    /// Running totals per operation: TreeBranch adds one per leaf it creates, and AddAttributes
    /// adds one per further attribute folded into an existing leaf.
    /// </summary>
    public static double addcount = 0;
    public static double removecount = 0;
    public static double movetocount = 0;
    public static double movefromcount = 0;
    public static double changecount = 0;

    public DiffSummary()	{	}
    public static void StartSummary() 
    {
        AddNodes(CurrentDocument.FirstChildNode);
    }

    public static XmlNodeType getXmlNodeType(object tagNode) 
    {
        CommonDiffNode aNode = (CommonDiffNode)tagNode;
        return aNode._nodeType;
    }
    /// <summary>
    /// With chgValue true the value comes from the wrapped node's change info, which must then be
    /// non-null; otherwise it is the copied value, which is empty for elements and documents.
    /// </summary>
    public static String getXmlTextNodeValue(object tagNode, bool chgValue) 
    {
        CommonDiffNode sNode = (CommonDiffNode)tagNode;
        String text = "";
        if (chgValue)
            text = sNode._changeInfo._value;
        else 
            text = sNode._value;
        return text;
    }
    /// <summary>
    /// Returns the value of the first Text child rather than of the node itself. The loop starts at
    /// the first child and follows siblings until it finds a Text node or runs out; for children
    /// comment then text "abc" it stops at the second and returns "abc". Without a Text child the
    /// node's own copied value, empty for an element, is returned.
    /// </summary>
    public static String getXmlNodeValue(object tagNode, bool chgValue) 
    {
        CommonDiffNode sNode = (CommonDiffNode)tagNode;
        XmlDiffViewNode aNode = null;

        String text = "";
        {
            do {
                if (aNode == null)
                    aNode = sNode._childNodes;
                else
                    aNode = aNode._nextSibbling;
            } while ((aNode != null) && (aNode._nodeType != XmlNodeType.Text));
            if (aNode != null)
                sNode = CommonDiffNode.GeneralizeNode(aNode);
        }
        // The changed value is used only when a Text child was found and it carries change info.
        if ((chgValue) && (aNode != null) && (aNode._changeInfo != null))
            text = aNode._changeInfo._value;
        else
            text = sNode._value;
        return text;
    }

    public static String ParseAllAttributes(object tagNode, bool chgValue) 
    {
        CommonDiffNode sNode = (CommonDiffNode)tagNode;
        String attributes = "";
        XmlDiffViewAttribute aAtt = sNode._attributes;
        if (aAtt != null) 
        {
            do {
                if (attributes != "")
                    attributes += " and ";
                if ((chgValue) && (aAtt._changeInfo != null))
                    attributes += '@' +aAtt._changeInfo._localName + "='" +aAtt._changeInfo._value+"'";
                else
                    attributes += '@' +aAtt._name + "='" +aAtt._value+"'";
                aAtt = (XmlDiffViewAttribute)aAtt._nextSibbling;
            } while (aAtt != null);
            attributes = '[' + attributes + ']';
        }
        return attributes;
    }

    private static void AddNodes(XmlDiffViewNode aNode) 
    {
        while (aNode != null) 
        {
            AddNode(CommonDiffNode.GeneralizeNode(aNode));
            aNode = aNode._nextSibbling;
        }
    }
    private static TreeNode AddNode(CommonDiffNode aNode) {
        TreeNode attLeaf = null; TreeNode aLeaf = null;
        if (aNode._nodeType != XmlNodeType.XmlDeclaration) 
        {
            // Non-Match non-Text nodes get a leaf; Text nodes only when their op is Change, so
            // added or removed text is not listed. TreeBranch has no MoveTo case, so moved-to
            // nodes get no leaf here.
            if ((aNode._op != XmlDiffViewOperation.Match) && (aNode._nodeType != XmlNodeType.Text))
                aLeaf = TreeBranch(aNode, null);
            else if (aNode._op == XmlDiffViewOperation.Change)
                aLeaf = TreeBranch(aNode, null);

            // AddAttributes may replace aLeaf with the attribute leaf it touched last, and that
            // leaf is what gets copied into SummaryTree below.
            if (aNode._attributes != null)
                AddAttributes(aNode, ref aLeaf);
        } 
        else if ((aNode._nodeType == XmlNodeType.XmlDeclaration) && (aNode._op != XmlDiffViewOperation.Match)) 
        {
            // A differing declaration always goes into the change list whatever its op, showing
            // the new text when changed, and no counter is incremented.
            if (aNode._op == XmlDiffViewOperation.Change)
                aLeaf = SummaryChangeList.Nodes.Add("<?xml " + aNode._changeInfo._value + "?>");
            else 
                aLeaf = SummaryChangeList.Nodes.Add("<?xml " + aNode._value + "?>");
            aLeaf.BackColor = Color.FromName(BgColor[Convert.ToInt32(aNode._op)]);
            aLeaf.Tag = aNode;
        }
        if (aLeaf != null)
            SummaryTree.Nodes.Add((TreeNode)aLeaf.Clone());
        for (XmlDiffViewNode node = aNode.FirstChildNode; node != null; node = node._nextSibbling)
            AddNode(CommonDiffNode.GeneralizeNode(node));
        return attLeaf;
    }
    public static String NodePath(object aNode) 
    {
        return NodePath((CommonDiffNode)aNode);
    }
    /// <summary>
    /// Joins the names of the node and its ancestors with '/', stopping below the Document node:
    /// price inside item inside root gives root/item/price. Every level must have a non-null
    /// parent.
    /// </summary>
    private static String NodePath(CommonDiffNode aNode) 
    {
        String path = aNode._name;
        if (aNode._parent._nodeType != XmlNodeType.Document)
            path = NodePath(CommonDiffNode.GeneralizeNode(aNode._parent)) + '/' + path;
        return path;
    }

    /// <summary>
    /// Formats each attribute as local name, equals sign and quoted value plus a space, so a=1 and
    /// b=2 give a = "1" b = "2" with a trailing space.
    /// </summary>
    private static String LoadAtts(XmlDiffViewAttribute anAtt) 
    { 
        String atts = "";
        while (anAtt != null)
        {
            atts += anAtt._localName + " = "+'"'+anAtt._value+'"'+" ";
            anAtt = (XmlDiffViewAttribute)anAtt._nextSibbling; 
        } 
        return atts;
    }
    private static void FindAtts(XmlDiffViewAttribute anAtt, ref ArrayList myatts)
    {
        while (anAtt != null)
        {
            if (anAtt._op != XmlDiffViewOperation.Match)
                myatts.Add(anAtt);
            anAtt = (XmlDiffViewAttribute)anAtt._nextSibbling; 
        } 
    }
    /// <summary>
    /// Shares one leaf per operation between a node and its attributes: when the node already has a
    /// leaf, attributes with the same op only increment the counter. A moved-to node that has a
    /// leaf returns before its attributes are examined.
    /// </summary>
    private static void AddAttributes(CommonDiffNode newNode, ref TreeNode aLeaf) 
    {
        ArrayList attList = new ArrayList(); 
        TreeNode addLeaf = null;
        TreeNode removeLeaf = null;
        TreeNode changeLeaf = null;
        TreeNode moveFromLeaf = null;
        if (aLeaf != null)
        switch (newNode._op) 
        {
            case XmlDiffViewOperation.Add: addLeaf = aLeaf; break;
            case XmlDiffViewOperation.Change: changeLeaf = aLeaf; break;
            case XmlDiffViewOperation.Remove: removeLeaf = aLeaf; break;
            case XmlDiffViewOperation.MoveFrom: moveFromLeaf = aLeaf; break;
            case XmlDiffViewOperation.MoveTo: return;
        }
        FindAtts(newNode._attributes, ref attList);
        if (attList.Count > 0) 
        {
            foreach (object att in attList)
            {
                XmlDiffViewAttribute diffatt = (XmlDiffViewAttribute)att;
                switch (diffatt._op) 
                {
                    case XmlDiffViewOperation.Add: 
                        // Counts only when the leaf of this operation already existed. TreeBranch
                        // counts the first one itself, so each attribute is counted once.
                        if (addLeaf == null) addLeaf = TreeBranch(newNode, diffatt);
                        else addcount++; aLeaf = addLeaf;
                        break;
                    case XmlDiffViewOperation.Change: 
                        if (changeLeaf == null) changeLeaf = TreeBranch(newNode, diffatt);
                        else changecount++; aLeaf = changeLeaf;
                        break;
                    case XmlDiffViewOperation.Remove: 
                        if (removeLeaf == null) removeLeaf = TreeBranch(newNode, diffatt);
                        else removecount++; aLeaf = removeLeaf;
                        break;
                    case XmlDiffViewOperation.MoveFrom:
                        if (moveFromLeaf == null) moveFromLeaf = TreeBranch(newNode, diffatt);
                        else movefromcount++; aLeaf = moveFromLeaf;
                        break;
                    // A moved-to attribute stops processing of the node's remaining attributes.
                    case XmlDiffViewOperation.MoveTo: return;
                }
                // TreeBranch gives attribute leaves the Match color, so the leaf is recolored here
                // with the attribute's operation; Ignore attributes leave aLeaf and its color
                // untouched.
                if (diffatt._op != XmlDiffViewOperation.Ignore)
                    aLeaf.BackColor = Color.FromName(BgColor[Convert.ToInt32(diffatt._op)]);
            }
        }
    }

    /// <summary>
    /// Adds a leaf labeled with the node's path to the list for the operation, counts it and tags
    /// it with the wrapper. With an attribute, the attribute's op picks the list and the color
    /// starts as Match. Operations without a case create nothing and return null.
    /// </summary>
    private static TreeNode TreeBranch(CommonDiffNode newNode, XmlDiffViewAttribute diffatt) {
        TreeNode aLeaf = null;
        XmlDiffViewOperation operation = newNode._op;
        XmlDiffViewOperation colorOp = operation;
        if (diffatt != null) {
            operation = diffatt._op;
            colorOp = XmlDiffViewOperation.Match;
        }
        switch (operation) 
        {
            case XmlDiffViewOperation.Add: aLeaf = SummaryAddList.Nodes.Add(NodePath(newNode)); addcount++; break;
            case XmlDiffViewOperation.Change: aLeaf = SummaryChangeList.Nodes.Add(NodePath(newNode)); changecount++; break;
            case XmlDiffViewOperation.Remove: aLeaf = SummaryRemoveList.Nodes.Add(NodePath(newNode)); removecount++; break;
            case XmlDiffViewOperation.MoveFrom: aLeaf = SummaryMoveFromList.Nodes.Add(NodePath(newNode)); movefromcount++; break;
        }
        if (aLeaf != null) 
        {
            aLeaf.BackColor = Color.FromName(BgColor[Convert.ToInt32(colorOp)]);
            aLeaf.Tag = newNode;
        }
        return aLeaf;
    }
}

/// <summary>
/// Uniform view over the diff node subclasses: type-specific data is copied into fields at
/// creation, while structure, operation and change info are read from the wrapped node on each
/// access.
/// </summary>
class CommonDiffNode 
{
    public string _publicId {get{return publicId;}}
    public string _subset {get{return subset;}}
    public string _systemId {get{return systemId;}}

    public XmlDiffViewNode DiffViewNode {get{return orgNode;}}
    public XmlDiffViewNode FirstChildNode {get{return orgNode.FirstChildNode;}}
    public XmlDiffViewNode _childNodes {get{return childNodes;}}
    public XmlDiffViewAttribute _attributes {get{return attribute;}}
    public XmlDiffViewNode.ChangeInfo _changeInfo {get{return orgNode._changeInfo;}}
    public XmlDiffViewNode _nextSibbling {get{return orgNode._nextSibbling;}}
    public XmlNodeType _nodeType {get{return orgNode._nodeType;}}
    public int  _opid {get{return orgNode._opid;}}
    public XmlDiffViewOperation _op {get{return orgNode._op;}}
    public XmlDiffViewNode  _parent {get{return orgNode._parent;}}

    public string  _ns { get{return _namespace;} set{_namespace = value;}}
    public string  _prefix { get{return prefix;} set{prefix = value;}}
    public string  _value { get{return value;} set{this.value = value;}}
    public string  _localName { get{return localname;} set{localname = value;}}
    public string  _name { get{return name;} set{name = value;}}

    private string localname = "";
    private string name = "";
    private string _namespace = "";
    private string prefix = "";
    private string value = "";

    private XmlDiffViewNode orgNode = null;
    private XmlDiffViewAttribute attribute = null;
    private XmlDiffViewNode childNodes = null;

    private string publicId = "";
    private string subset = "";
    private string systemId = "";

    /// <summary>
    /// Returns null for null input. Fields not relevant to the node type stay empty strings or
    /// null; only elements get an attribute chain, and only elements, documents and fragments get
    /// children.
    /// </summary>
    public static CommonDiffNode GeneralizeNode(XmlDiffViewNode aNode) 
    {
        CommonDiffNode newNode = null;
        if (aNode != null) 
        {
            newNode = new CommonDiffNode();
            newNode.orgNode = aNode;
            switch (aNode._nodeType) 
            {
                case XmlNodeType.Attribute:
                    XmlDiffViewAttribute attNode = (XmlDiffViewAttribute)aNode;
                    newNode.name = attNode._name;
                    newNode.localname = attNode._localName;
                    newNode._namespace = attNode._ns;
                    newNode.prefix = attNode._prefix;
                    newNode.value = attNode._value;
                    break;
                case XmlNodeType.ProcessingInstruction:
                    XmlDiffViewPI pINode = (XmlDiffViewPI)aNode;
                    newNode.name = pINode._value;
                    newNode.value = pINode._name;
                    break;
                case XmlNodeType.XmlDeclaration:
                    XmlDiffViewXmlDeclaration decNode = (XmlDiffViewXmlDeclaration)aNode;
                    newNode.value = decNode._value;
                    break;
                case XmlNodeType.Element:
                    XmlDiffViewElement elmNode = (XmlDiffViewElement)aNode;
                    newNode.name = elmNode._name;
                    newNode.localname = elmNode._localName;
                    newNode._namespace = elmNode._ns;
                    newNode.prefix = elmNode._prefix;
                    newNode.attribute = elmNode._attributes;
                    newNode.childNodes = elmNode._childNodes;
                    break;
                case XmlNodeType.Document:
                case XmlNodeType.DocumentFragment:
                    XmlDiffViewDocument docNode = (XmlDiffViewDocument)aNode;
                    newNode.childNodes = docNode._childNodes;
                    break;
                case XmlNodeType.DocumentType:
                    XmlDiffViewDocumentType dtDocNode = (XmlDiffViewDocumentType)aNode;
                    newNode.name = dtDocNode._name;
                    newNode.publicId = dtDocNode._publicId;
                    newNode.subset = dtDocNode._subset;
                    newNode.systemId = dtDocNode._systemId;
                    break;
                // Any other node type must be character data, or this cast throws
                // InvalidCastException.
                default:
                    XmlDiffViewCharData chrNode = (XmlDiffViewCharData)aNode;
                    newNode.value = chrNode._value;
                    break;
            }
        }
        return newNode;
    }
}
}
