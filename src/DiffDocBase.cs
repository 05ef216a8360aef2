using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.XmlDiffPatch;
using ExportEvents;
using System.IO;

namespace NorroNex.XmlDiffPatch.View {
	/// <summary>
	/// Static base for the grid and tree views: one current document, one pair of file paths and
	/// one prefix setting are shared by every view in the process.
	/// </summary>
	public class DiffDocBase {
		static XmlDiffViewDocument currentDoc;
		private static string _filePath1 = "";
		private static string _filePath2 = "";
		/// <summary>
		/// Indexed by the integer value of XmlDiffViewOperation, so the enum order and this array
		/// must stay in step; the Change entry is also the colour for a changed value.
		/// </summary>
		internal readonly static string[] BgColor = { "white", "white", "orange", "Yellow", "red", "Yellow", "lightgreen" };
		protected static bool _ignorePrefixes = true;
		private static exportControlEventArgs expArgs = new exportControlEventArgs(null);
		public static exportControlEventHandler Progress;
		public static object lastAttribute = null;
		/// <summary>
		/// Gets/Sets the current document classes
		/// </summary>
		internal static XmlDiffViewDocument CurrentDocument {
			get {
				return DiffDocBase.currentDoc;
			}
			set {
				DiffDocBase.currentDoc = value;
			}
		}
#region Static Save Functions
		/// <summary>
		/// Saves an XML representation of the XmlDiffViewDocument
		/// </summary>
		/// <param name="sPath">Full path with Filename and extension</param>
		public static void SaveXmlDiffViewDocument(string sPath) {
			// Writes the XML of the whole current document; a null current document throws
			// here, and the writer is closed all the same.
			StreamWriter wStreamer = new StreamWriter(sPath);
			try {
				wStreamer.Write(DiffDocBase.currentDoc.OuterXml);
				wStreamer.Flush();
			} finally {
				wStreamer.Close();
				wStreamer.Dispose();
			}
		}

		/// <summary>
		/// Gets/Sets FilePath1 Property
		/// </summary>		
		public static string FilePath1 {
			get { return DiffDocBase._filePath1; }
			set {DiffDocBase._filePath1 = value;}
		}

		/// <summary>
		/// Gets/Sets FilePath2 Property
		/// </summary>		
		public static string FilePath2 {
			get { return DiffDocBase._filePath2; }
			set {DiffDocBase._filePath2 = value; }
		}
		/// <summary>
		/// Compares the file at FilePath1 (the source) with the file at FilePath2 (the changed
		/// file) and makes the result the current document of every view.
		/// </summary>
		public static void LoadFiles() {
			DiffDocBase.currentDoc = XmlDiffView.Compare(DiffDocBase._filePath1, DiffDocBase._filePath2);
		}
		#endregion
		#region Static Searching functions
		/// <summary>
		/// Walks the whole subtree below sDiff, first child before next sibling, and collects every
		/// node other than aDiff that shares its non-zero operation id. Recursion depth grows with
		/// document depth and sibling count.
		/// </summary>
		internal static void SearchByOpId(CommonDiffNode sDiff,CommonDiffNode aDiff, System.Collections.ArrayList matches) {
			if (aDiff.DiffViewNode != sDiff.DiffViewNode &&   // Don't want the same thing twice
				!sDiff._opid.Equals(0) &&   //We don't want to search unidentified objects
				sDiff._opid.Equals(aDiff._opid) //this object comes from the same original node
				) 
			{
				matches.Add(sDiff);
			}

			if (sDiff.FirstChildNode != null)
				SearchByOpId(CommonDiffNode.GeneralizeNode(sDiff.FirstChildNode),aDiff,matches);
			if (sDiff._nextSibbling != null) //if (next)
				SearchByOpId(CommonDiffNode.GeneralizeNode(sDiff._nextSibbling),aDiff,matches);
		}
		/// <summary>
		/// Shows the operation id of the node in a messagebox
		/// </summary>
		/// <param name="node">parameter needed for event calling</param>
		public static void ViewID(object node) {
			XmlDiffViewNode vNode = (XmlDiffViewNode)node;
			if (vNode != null)
				MessageBox.Show(vNode._opid.ToString());
		}		


		/// <summary>
		/// Searches on each attribute on a node. But it  only looks on the 
		/// top most level of the document.
		/// </summary>
		/// <param name="Obj">The node on which to do the search</param>
		/// <param name="Searchfor">What are we search for</param>
		/// <returns>true if found</returns>
		public static bool SearchAttributes(object Obj, string Searchfor,string ValueOf,bool findValue,  bool Matchwholeword, bool casesensitive) {
			// Obj must be an element; with lastAttribute set the element is not used, so a search
			// continues from the previous hit even if another element is passed.
			XmlDiffViewElement theNode = (XmlDiffViewElement)Obj;
			bool found = false;
			XmlDiffViewAttribute cAttr = null;

			// lastAttribute makes repeated calls step through matches one at a time; it is reset
			// to null once nothing more is found, so the next call starts again at the first
			// attribute.
			if (DiffDocBase.lastAttribute != null) {
				cAttr = (XmlDiffViewAttribute)DiffDocBase.lastAttribute; //We get the last node which was found and skip to the next and continue looking from there.
				cAttr = (XmlDiffViewAttribute)cAttr._nextSibbling; // Start with the next attribute 
			}
			else
				cAttr = theNode._attributes;

			while (cAttr != null && !found) {
				string searchStr = cAttr._localName; 
				// Only the attribute text is lowered, so Searchfor and ValueOf must already be
				// lower case for a case-insensitive search to match.
				if (!casesensitive) //All we need to do here is change the case and we are in buisness
					searchStr = searchStr.ToLower();

				// Whole word means the entire local name must equal Searchfor, and with findValue
				// the entire value must equal ValueOf.
				if (Matchwholeword && searchStr.Equals(Searchfor)) {
					found = true;
					searchStr = cAttr._value;
					if (!casesensitive)
						searchStr = searchStr.ToLower();
					if (findValue && !searchStr.Equals(ValueOf))
						found = false;
					if (found)
						DiffDocBase.lastAttribute = cAttr;
				}
				else if (!Matchwholeword && searchStr.IndexOf(Searchfor) != -1) {
					found = true;
					searchStr = cAttr._value;
					if (!casesensitive)
						searchStr = searchStr.ToLower();
					if(findValue && searchStr.IndexOf(ValueOf) == -1)
						found = false;
					if (found)
						DiffDocBase.lastAttribute = cAttr;
				}
				// we continue on with the next attribute
				cAttr = (XmlDiffViewAttribute)cAttr._nextSibbling;
				
			}
			
		
			if (!found)
				DiffDocBase.lastAttribute = null;

			return found;
		}


		#endregion
	}
}
