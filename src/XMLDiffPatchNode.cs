/*
 * Applies one diff entry to a loaded source XmlDocument, choosing the edit from the operations of
 * the two CommonDiffNode wrappers.
 */
using System.Xml;
using System.Windows.Forms;
using Microsoft.XmlDiffPatch;

namespace NorroNex.XmlDiffPatch.View 
{
    public class XMLDiffPatchNode : DiffDocBase
    {
        public static void PatchNode(XmlDocument Source, XmlDocument Compare, object sXdiffNode, object cXdiffNode, ref XmlNode SourceNode, ref XmlNode CompareNode)
        {
            CommonDiffNode cdNode = (CommonDiffNode)cXdiffNode;
            CommonDiffNode csNode = (CommonDiffNode)sXdiffNode;
            // Only a compare-side Add paired with a source-side Remove edits anything: SourceNode,
            // which must have a parent, is detached from it. Every other op combination leaves
            // both documents unchanged.
            switch (cdNode._op) 
            {
                case XmlDiffViewOperation.Add:
                    if (csNode._op == XmlDiffViewOperation.Remove) 
                    {
                        SourceNode.ParentNode.RemoveChild(SourceNode);
                    }
                    break;
                case XmlDiffViewOperation.Change:
                    break;
                case XmlDiffViewOperation.MoveFrom:
                case XmlDiffViewOperation.MoveTo:
                    break;
                case XmlDiffViewOperation.Remove:
                    break;
            }
        }
    }
}
