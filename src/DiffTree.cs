using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using Microsoft.XmlDiffPatch;
using ExportEvents;
using System.Xml;

namespace NorroNex.XmlDiffPatch.View
{
    /// <summary>
    /// Fills the paired source and compare tree views from the current diff document; both trees
    /// are always built node for node in step.
    /// </summary>
    public class DiffTree : DiffDocBase
    {
        #region Private Fields
        private static TreeView _sourceTree;
        private static TreeView _compareTree;
        public static int Depth = 2;

        private static TreeNode lastNode1;
        private static TreeNode lastNode2;
        private static System.Collections.ArrayList _selectedNodes;
        #endregion
        #region public Property accessors

        /// <summary>
        /// Assigning a tree also clears it, so BuildTreeDocs starts from an empty view.
        /// </summary>
        public static TreeView SourceTree
        {
            set
            {
                _sourceTree = value;
                _sourceTree.Nodes.Clear();
            }
        }

        public static TreeView CompareTree
        {
            set
            {
                _compareTree = value;
                _compareTree.Nodes.Clear();
            }
        }
        /// <summary>
        /// When set, attributes are added only to tree nodes whose diff view node is in this list;
        /// when null, every node gets its attributes.
        /// </summary>
        public static ArrayList SelectedNodes
        {
            set
            {
                _selectedNodes = value;
            }
        }
        #endregion


        #region Static Interface

        /// <summary>
        /// With a null start node the whole document is drawn sibling by sibling from its first
        /// child; with a start node only one subtree is redrawn, replacing the last node in each
        /// tree.
        /// </summary>
        public static void BuildTreeDocs(object StartNode)
        {   

            CommonDiffNode theNode = null;
            if (StartNode != null)
            {
                theNode = (CommonDiffNode)StartNode;
                // Trees are empty on the first build, so a detached "Summary" node stands in as
                // the last node.
                if (_sourceTree.Nodes.Count > 0)
                    lastNode1 = FindLastNode(_sourceTree.Nodes[0]); //the last node on each tree we need this because when we drill down on a diff we are going to want to remove nodes
                else
                    lastNode1 = new TreeNode("Summary"); // This is a place holder for the Summary Node
                if (_compareTree.Nodes.Count > 0)
                    lastNode2 = FindLastNode(_compareTree.Nodes[0]);
                else
                    lastNode2 = new TreeNode("Summary");
                if (theNode._parent != null && theNode._parent._nodeType != System.Xml.XmlNodeType.Document)
                {
                    //We put the name element into to make sure we don't step passed the node we are re-drawing
                    string iName = "";
                    // Climbs the parents of the start node until one has the same name as the last
                    // tree node's text, so the redraw does not go past the node being replaced.
                    // Reaching a Document node stops the loop.
                    while (lastNode1 != null && (!(lastNode1.Text.Equals(iName) || (theNode._nodeType == System.Xml.XmlNodeType.Document))))
                    {

                        theNode = CommonDiffNode.GeneralizeNode(theNode._parent); iName = theNode._name;
                    }

                    // Build tree will update these but we need this whole code segment on a case by case basis 
                    TreeNode removeandReplace = lastNode1.Parent;
                    // Both trees lose their last node and the new subtree is attached to its
                    // former parent, keeping the two trees in step.
                    lastNode1.Remove();
                    lastNode1 = removeandReplace;
                    removeandReplace = lastNode2.Parent;
                    lastNode2.Remove();
                    lastNode2 = removeandReplace;


                }
            }
            else
                theNode = CommonDiffNode.GeneralizeNode(CurrentDocument.FirstChildNode);
           

            while (theNode != null && theNode._nodeType != System.Xml.XmlNodeType.Document)
            {
            

                TreeNode[] theTreeNodes = TreeInterateNodes(theNode);

                if (theTreeNodes[0] != null)
                    theTreeNodes[0].Expand();
                if (theTreeNodes[1] != null)
                    theTreeNodes[1].Expand();


                // A full build adds every top-level pair as a root of each tree; a redraw adds its
                // pair under the last node, or as the root of an empty tree.
                if (_sourceTree.Nodes.Count == 0 || StartNode == null)
                    _sourceTree.Nodes.Add(theTreeNodes[0]);
                else
                    lastNode1.Nodes.Add(theTreeNodes[0]);

                if (_compareTree.Nodes.Count == 0 || StartNode == null)
                    _compareTree.Nodes.Add(theTreeNodes[1]);
                else
                    lastNode2.Nodes.Add(theTreeNodes[1]);

                // A redraw adds exactly one subtree and then stops.
                if (StartNode == null)
                    theNode = CommonDiffNode.GeneralizeNode(theNode._nextSibbling);
                else
                    theNode = null;

        

            }



        }

        /// <summary>
        /// Returns the top-most ancestor below the document node, so the opid search covers the
        /// whole document tree.
        /// </summary>
        private static CommonDiffNode FindFirstDiffNode(CommonDiffNode nDiff)
        {

            CommonDiffNode retNode = null;
            if (nDiff._parent != null && nDiff._parent._nodeType != System.Xml.XmlNodeType.Document)
                retNode = FindFirstDiffNode(CommonDiffNode.GeneralizeNode(nDiff._parent));
            else
                retNode = nDiff;

            return retNode;
        }

        /// <summary>
        /// Follows the last child at each level down to a leaf.
        /// </summary>
        private static TreeNode FindLastNode(TreeNode tNode)
        {
            TreeNode retNode = tNode;
            if (tNode.Nodes.Count != 0)
                retNode = FindLastNode(tNode.Nodes[tNode.Nodes.Count - 1]);
            return retNode;
        }
        #endregion
        #region Static Tree Building functions
        /// <summary>
        /// Iterates through all node within the node tree
        /// </summary>
        /// <param name="aNode">The first child node of the document. 
        /// This function is recursive to a leaf</param>
        private static TreeNode[] TreeInterateNodes(CommonDiffNode aNode)
        {
            
            // This fills acts as a pair to fill-in the diff doc. 
            TreeNode[] retNodes = new TreeNode[0];
            // Returns an empty array for a Document node; a caller that indexes 0 or 1 on that
            // result would throw.
            if (aNode._nodeType == System.Xml.XmlNodeType.Document)
                return retNodes;
            if (!(aNode._nodeType == System.Xml.XmlNodeType.XmlDeclaration))
                retNodes = BuildTreeDoc(aNode);
            else if (aNode._nodeType == System.Xml.XmlNodeType.XmlDeclaration)
                retNodes = TreeNodeBuildDeclarationTag(aNode);

            // we have to do this before we go on because of recursion.
            for (CommonDiffNode diffDoc = CommonDiffNode.GeneralizeNode(aNode.FirstChildNode); diffDoc != null; diffDoc = CommonDiffNode.GeneralizeNode(diffDoc._nextSibbling))
            {
                TreeNode[] theChildNodes = TreeInterateNodes(diffDoc);   
              
                retNodes[0].Nodes.Add(theChildNodes[0]);
                retNodes[1].Nodes.Add(theChildNodes[1]);
            
            }

            return retNodes;
 
        }

        #region Building Leaves
        /// <summary>
        /// Builds a tree node
        /// </summary>
        /// <param name="newNode">A node object</param>
        private static TreeNode[] BuildTreeDoc(CommonDiffNode newNode)
        {

            XmlDiffViewOperation opForColor = newNode._op;
            //For each node building we will builda pair of nodes at the same time. 
            // Each of these will be seperated into a different panel.
            TreeNode[] theTreeNodes;
            theTreeNodes = new TreeNode[2];
            for (int i = 0; i < 2; i++)
            {
                // Each pane gets a node even if the operation is not written to it; it stays blank
                // so the tree shapes stay the same.
                theTreeNodes[i] = new TreeNode();

                if (XmlDiffView.HtmlWriteToPane[(int)newNode._op, i])
                {
                    switch (newNode._op)
                    {
                        case XmlDiffViewOperation.Change:
                            {
                                opForColor = XmlDiffViewOperation.Match; //We are changeing this for the value only 
                                if (i == 0)
                                    DrawTreeNodeNameChange(theTreeNodes[i], newNode, false); //We don't want to set the false it would duplicate the work of this function.
                                else
                                    DrawTreeNodeNameChange(theTreeNodes[i], newNode, true);
                                break;
                            }
                        default:
                            {
                                if (i == 0)
                                    DrawTreeNodeName(newNode,theTreeNodes[i], opForColor,false); //We don't want to set the false it would duplicate the work of this function.
                                else
                                    DrawTreeNodeName(newNode, theTreeNodes[i], opForColor, true);
                                break;
                            }
                    } // switch


                    // We really only want to show the attributes where selected
                    //This will go into a loop to determine if the attributes where selected
                    if (_selectedNodes != null)
                    {
                        
                        foreach (object cNode in _selectedNodes)
                        {
                            CommonDiffNode aNode = (CommonDiffNode)cNode;
                            // Nodes are matched by their diff view node, not by reference to the
                            // wrapper.
                            if (aNode.DiffViewNode.Equals(newNode.DiffViewNode))
                            {
                                theTreeNodes[i].Nodes.AddRange(DrawTreeNodeAttributes(i, newNode._attributes));
                                break;
                            }
                        }//foreach

                    }//if !null
                    else
                    {                        
                        theTreeNodes[i].Nodes.AddRange(DrawTreeNodeAttributes(i, newNode._attributes));
                    }


                }//if won't print
            }//for 
            return theTreeNodes;
        }

        private static TreeNode[] TreeNodeBuildDeclarationTag(CommonDiffNode aNode)
        {
            // A changed declaration shows the original text in pane 0 and the changed text in pane
            // 1; any other declaration shows the original text in both.
            TreeNode[] retNodes = new TreeNode[2];
            retNodes[0] = new TreeNode();
            retNodes[1] = new TreeNode();

            if (aNode._op == XmlDiffViewOperation.Change)
            {
                retNodes[0].Text = "<?xml " + aNode._value + "?>";
                retNodes[0].BackColor = System.Drawing.Color.FromName(BgColor[(int)XmlDiffViewOperation.Change]);
                retNodes[1].Text = "<?xml " + aNode._changeInfo._value + "?>";
                retNodes[1].BackColor = System.Drawing.Color.FromName(BgColor[(int)aNode._op]);
            }
            else
            {
                retNodes[0].Text = "<?xml " + aNode._value + "?>";
                retNodes[1].Text = "<?xml " + aNode._value + "?>";
            }

            return retNodes;
        }


        /// <summary>
        /// Text nodes show only their value; other nodes show prefix:localName with a colour from
        /// comparing the node to _changeInfo, the same in both panes. With no prefix the text is
        /// the bare localName.
        /// </summary>
        private static void DrawTreeNodeNameChange(TreeNode aLeaf, CommonDiffNode newNode, bool toggle)
        {
            XmlDiffViewOperation newColor = XmlDiffViewOperation.Ignore;
            string thePrefix = newNode._prefix;
            string theLocalName = newNode._localName;
            if (newNode._nodeType == System.Xml.XmlNodeType.Text)
            {// We don't need a prefix or a localname we need the value only.
                
                newColor = newNode._value == newNode._changeInfo._value ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)newColor]);
                if (toggle)
                    aLeaf.Text = newNode._changeInfo._value;
                else
                    aLeaf.Text = newNode._value;

            }
            else
            {
                if (toggle)
                {
                    thePrefix = newNode._changeInfo._prefix;
                    theLocalName = newNode._changeInfo._localName;
                }
                if (!string.IsNullOrEmpty(thePrefix))
                {
                    newColor = _ignorePrefixes ? XmlDiffViewOperation.Ignore : (newNode._prefix == newNode._changeInfo._prefix ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change);
                    
                    aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)newColor]);
                    aLeaf.Text = thePrefix + ":" + theLocalName;
                }
                else
                {
                    newColor = newNode._localName == newNode._changeInfo._localName ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                    aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)newColor]);
                    aLeaf.Text = theLocalName;
                }
            }
            // The tag links the leaf back to its diff node for FindLeaf and selection.
            aLeaf.Tag = newNode; // There has to be a more efficient way to do this.


		}

        private static void DrawTreeNodeName(CommonDiffNode newNode, TreeNode aLeaf, XmlDiffViewOperation opForColor,bool toggle)
        {
            //Need to handle text nodes
            // some parts of the text are stored in the command
            if (newNode._nodeType == System.Xml.XmlNodeType.Text)
                aLeaf.Text = newNode._value;
            else if (DiffDocBase._ignorePrefixes)
                aLeaf.Text = newNode._name;
            else if (!DiffDocBase._ignorePrefixes)
                aLeaf.Text = newNode._name;

            aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)opForColor]);
            aLeaf.Tag = newNode;


		}

       
        /// <summary>
        /// Returns one leaf per attribute, blank where the pane does not show it, so both panes
        /// have the same number of attribute leaves.
        /// </summary>
        private static TreeNode[] DrawTreeNodeAttributes(int paneNo, XmlDiffViewAttribute _attributes)
        {

            System.Collections.ArrayList nsList = new System.Collections.ArrayList();
            TreeNode[] theNodes;
            if (_attributes != null)
            {
                string thePrefix = string.Empty;
                XmlDiffViewAttribute theAttribute = _attributes;
                while (theAttribute != null)
                {
                    TreeNode aLeaf = new TreeNode();
                    if (XmlDiffView.HtmlWriteToPane[(int)theAttribute._op, paneNo])
                    {


                        if (theAttribute._op == XmlDiffViewOperation.Change)
                        {
                            if (paneNo == 0)
                            {
                                DrawTreeNodeAttributeChange(aLeaf, theAttribute, theAttribute._localName, theAttribute._prefix, theAttribute._value);

                            }
                            else
                            {
                                DrawTreeNodeAttributeChange(aLeaf, theAttribute, theAttribute._changeInfo._localName, theAttribute._changeInfo._prefix, theAttribute._changeInfo._value);

                            }
                        }
                        else
                        {
                            DrawTreeNodeAttribute(aLeaf, theAttribute, theAttribute._op);

                        }
                    }
                    else
                        aLeaf.Text = string.Empty;

                 
                    aLeaf.Tag = CommonDiffNode.GeneralizeNode(theAttribute);
                    theAttribute = (XmlDiffViewAttribute)theAttribute._nextSibbling;
                    nsList.Add(aLeaf);
                }
                theNodes = new TreeNode[nsList.Count];
                nsList.CopyTo(theNodes);
                return theNodes;

            }
            return new TreeNode[0];

        }//end DrawTreeNodeAttributes

        private static void DrawTreeNodeAttribute(TreeNode aLeaf, XmlDiffViewAttribute attr, XmlDiffViewOperation opForColor)
        {
            if (!DiffDocBase._ignorePrefixes)
            {
                if (attr._prefix == "xmlns" || (attr._localName == "xmlns" && attr._prefix == string.Empty))
                {
                    aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)opForColor]);

                    aLeaf.Text = attr._name + "=\"" + attr._value + "\"";
                }
                else
                {
                    aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)opForColor]);
                    aLeaf.Text = attr._name + "=\"" + attr._value + "\"";

                }
            }
            else
            {

                aLeaf.Text = attr._localName + "=\"" + attr._value + "\"";

                aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)opForColor]);


            }
        }

        private static void DrawTreeNodeAttributeChange(TreeNode aLeaf, XmlDiffViewAttribute attr, string localName, string prefix, string value)
        {
            XmlDiffViewOperation newColor = XmlDiffViewOperation.Ignore;

            if (prefix != string.Empty)
            {
                newColor = _ignorePrefixes ? XmlDiffViewOperation.Ignore : (attr._prefix == attr._changeInfo._prefix ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change);
                aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)newColor]);
                aLeaf.Text = prefix + ":" + localName;


            }
            else
            {
                newColor = attr._localName == attr._changeInfo._localName ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                aLeaf.Text = localName;
                aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)newColor]);
            }

            // A changed value overrides the name colour with the Change entry for the whole leaf.
            if (attr._value != attr._changeInfo._value)
                aLeaf.BackColor = System.Drawing.Color.FromName(BgColor[(int)XmlDiffViewOperation.Change]);
            aLeaf.Text = aLeaf.Text + "=\"" + value + "\"";

        }

        #endregion

        #region Searching Functions
        /// <summary>
        /// extension method where we have the node name already in hand through the interface and 1 is selected.
        /// </summary>
        /// <param name="findme">the diff view node to look for</param>
        /// <param name="anode">the node that we are searching, must be a diff node</param>
        /// <returns>true if the leaf was found and selected</returns>
        private static bool FindLeaf(XmlDiffViewNode findme, TreeNode anode,string nodename)
        {
            bool found = false;
            
      
           

            if (anode != null)
            {
                    if (anode.Tag != null)
                    {
                        string theName = anode.Text;
                        string[] altName = theName.Split(new char[] { '=' });
                        CommonDiffNode tagNode = (CommonDiffNode)anode.Tag;
                        if (tagNode.DiffViewNode.Equals(findme) && altName[0].Equals(nodename))
                        {
                            anode.TreeView.Select();
                            anode.TreeView.SelectedNode = anode;
                            anode.TreeView.SelectedNode.Expand();
                            found = true;
				        }
			        }
                if (!found)
                {
                    found = FindLeaf(findme, anode.FirstNode,nodename);
                }
                if (!found)
                    found = FindLeaf(findme, anode.NextNode,nodename);
            }
            return found;
        }
        /// <summary>
        /// generates a node list for each level depth specified.
        /// </summary>
        /// <param name="path">a node path on the compare tree containing
        /// the depth of a document dependent on the Depth property</param>
        /// <returns>the root node of the generated node list</returns>
        public static TreeNode NodePath(string path)
        {
            TreeNode theNode = null;
            string[] levels = path.Split(new char[] { '/' });
            int theDepth = Depth; //generals as we don't want to touch the original
            while (levels.Length <= theDepth + 1) theDepth--;
            if (levels.Length >= theDepth + 1)
            {
                TreeNode cNode = new TreeNode(levels[0]);
                theNode = cNode;
                for (int i = 1; i < levels.Length - (theDepth + 1); i++) cNode = cNode.Nodes[cNode.Nodes.Add(new TreeNode(levels[i]))];
            }
            return theNode;
        }
        /// <summary>
        /// Searches through a node and determines if the nodes have the same original node
        /// </summary>
        /// <param name="Moved">select this node, and it will search for all the relevent branches</param>
        /// <returns>the nodes that come from the same original node</returns>
        public static System.Collections.ArrayList SearchByOpId(object Moved)
        {
            CommonDiffNode theNode = (CommonDiffNode)Moved;
            CommonDiffNode theFirstDiff = FindFirstDiffNode(theNode);
            ArrayList retArray = new ArrayList();
            //The first SearchByOpId is the method that we are using.  Keep in mind that we
            // are not using "this" class but the baseclass "DiffDocBase"  So we are actually
            // using a different method.
            SearchByOpId(theFirstDiff, theNode, retArray);

            return retArray;

        }
        #endregion

        #region static Set Select Element from interface
        /// <summary>
        /// Used to select an element of the common IDiff interface and expand the nodes accordingly
        /// </summary>
        /// <param name="NodeName">This object must be of type IDiffNode</param>
        ///  <param name="useSendObj">true to select the passed node itself instead of the selected nodes,
        ///  as is done also while SelectedNodes is null</param>
        public static void SetSelectNode(object NodeName,bool useSendObj)
        {
            CommonDiffNode theNode = (CommonDiffNode)NodeName;
            string nodeTag1 = theNode._name;
            string nodeTag2 = theNode._name;
            if (theNode._nodeType == System.Xml.XmlNodeType.Text)
            {
                nodeTag1 = theNode._value;

                if (theNode._changeInfo != null)
                nodeTag2 = theNode._changeInfo._value;
            }
            if (!useSendObj && _selectedNodes != null)
            {//We are only going to select one. The node level must be declared in documents.
                // This is the way to select a node 1 at a time.  I.E only the one node is selected
                // not multiple nodes from the same document. This is neccessary when traversing
                // a document and selecting "leaves" and seeing the other "leaves" selected.
                foreach (object iNode in _selectedNodes)
                {
                    CommonDiffNode iDiff = (CommonDiffNode)iNode;

                    if (FindLeaf(iDiff.DiffViewNode, _sourceTree.Nodes[0],nodeTag1))
                    {
                        break;
                    }
                }

                foreach (object oNode in _selectedNodes)
                {
                    CommonDiffNode oDiff = (CommonDiffNode)oNode;

                    if (FindLeaf(oDiff.DiffViewNode, _compareTree.Nodes[0],nodeTag2))
                    {
                        break;
                    }

                }
            }
            else
            {
                // PLease refer to the pervous commect
                // We want to be able to select mulitple node
                // when we click 1 second node from the same document
                // then it should select both.  This is for sort
                // orders and moved documents.
                FindLeaf(theNode.DiffViewNode, _sourceTree.Nodes[0],nodeTag1);

                FindLeaf(theNode.DiffViewNode, _compareTree.Nodes[0],nodeTag2);

            }




        }

        

        #endregion
        #endregion
    }
}
