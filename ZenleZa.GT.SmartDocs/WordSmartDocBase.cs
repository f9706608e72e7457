/*
 * Runs a Word smart document pane from an XML description that a subclass loads in InitXmlDesc:
 * the root carries a namespace attribute, sections carry id, name and caption, and their child
 * controls carry id, type and text. SmartDocInitialize must run first, because it creates the
 * exception manager, the configuration and data managers, the help path and the active document,
 * and then reads NAMESPACE from the loaded description. The lookup members query xmlDesc with
 * XPath, by section name or id or by control id. Section and control names are built as NAMESPACE,
 * "#", the section name and, for controls, the control id. Many members catch their own errors and
 * hand them to excMan, returning an empty or fallback value instead.
 */
using System;
using System.Text;
using System.Xml;

using Microsoft.Office.Interop.SmartTag;
using Microsoft.Office.Interop.Word;

using ZenleZa.GT.Configuration;
using ZenleZa.GT.DataAccess;
using ZenleZa.GT.Errors;

namespace ZenleZa.GT.SmartDocs
{
	public abstract class WordSmartDocBase : ISmartDocument, IExceptionPublisher
	{
		protected string xmlDescPath = null;

		/// <summary>
		/// Filled by InitXmlDesc; every lookup below reads it, so it stays empty if initialization
		/// fails before that call.
		/// </summary>
		protected XmlDocument xmlDesc = new XmlDocument();
		/// <summary>
		/// Read from the description's root after InitXmlDesc; it is bound to the "x" prefix in
		/// FindNode and starts every section and control name.
		/// </summary>
		protected string      NAMESPACE  = null;

		/// <summary>
		/// Created first in SmartDocInitialize, before any step that can fail, so that later
		/// failures there can still be published.
		/// </summary>
		protected ExceptionManager excMan = null;

		protected CfgManager    cfgMan  = null;
		protected DataManager   dataMan = null;

		/// <summary>
		/// Set from the Document argument of SmartDocInitialize; ZenlezaValue2Doc, FindNode and
		/// Publish all go through it.
		/// </summary>
		protected Document ActiveDoc = null;
		/// <summary>
		/// SolutionPath followed by "help\\"; if it is still null, PopulateHelpContent shows its
		/// fallback message.
		/// </summary>
		protected string   helpFilesPath = null;

		/// <summary>
		/// Runs inside SmartDocInitialize and must leave a root element with a namespace attribute,
		/// since NAMESPACE is read right after it.
		/// </summary>
		protected abstract void InitXmlDesc();

		public DataManager DataMan
		{
			get {return dataMan;}
		}

		public CfgManager CfgMan
		{
			get {return cfgMan;}
		}

		public ExceptionManager ExcMan
		{
			get {return excMan;}
		}

		#region utils

		protected void ZenlezaValue2Doc(string node, string val)
		{
			try
			{
				// Word's XMLNodes collection is indexed from 1; with no XML nodes, or a first node
				// without children, there is nothing to fill, so the method returns quietly.
				if(ActiveDoc.XMLNodes.Count==0 || !ActiveDoc.XMLNodes[1].HasChildNodes)
				{
					return;
				}

				XMLNode fnd = FindNode(ActiveDoc.XMLNodes[1].ChildNodes, node);
				if(fnd!=null)
				{
					fnd.Text = val;
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}
		}

		/// <summary>
		/// The path segments are prefixed with "x:", and that prefix is bound to NAMESPACE. For
		/// example, "a/b" becomes "/a/b", then "/x:a/x:b", and then "//x:a/x:b", so that nested
		/// elements are found.
		/// </summary>
		protected XMLNode FindNode(XMLNodes objNodes, string node)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("xmlns:x=\"{0}\"", NAMESPACE);

				StringBuilder xpath = new StringBuilder();
				xpath.AppendFormat("/{0}", node);
				xpath.Replace("/", "/x:");
				xpath.Insert(0, "/");

				return ActiveDoc.SelectSingleNode(xpath.ToString(), bldr.ToString(), false);
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			// Null is returned both when nothing matches and when the query throws, so callers
			// cannot tell the two apart.
			return null;
		}

		/// <summary>
		/// Returns the text the control shows in the pane, asked of this smart document through its
		/// ISmartDocument members, so that the solution's own Populate... calls answer: for a combo or
		/// a list the entry at InitialSelected (counted from 1), for any other control the textbox
		/// value. The section id is not needed to find the control.
		/// </summary>
		protected string GetValueFromControl(int sectionID, int controlID)
		{
			ISmartDocument doc = this;
			SmartDocProperties props = new SmartDocProperties();
			// The host name and locale 0 are fixed values; "Word.Application.11" is also the only
			// host name SmartDocInitialize accepts.
			C_TYPE type = doc.get_ControlTypeFromID(controlID, "Word.Application.11", 0);
			if(type == C_TYPE.C_TYPE_COMBO || type == C_TYPE.C_TYPE_LISTBOX)
			{
				Array list = null;
				int count = 0, selected = -1;
				doc.PopulateListOrComboContent(controlID, "Word.Application.11", 0, "", "", null, props, ref list, ref count, ref selected);
				// Example: with count 3 and selected 2 the result is list[1]; a selected value of
				// 0, -1 or above 3 gives the empty string.
				if(list == null || selected < 1 || selected > count)
					return "";
				return (string)list.GetValue(selected - 1);
			}
			string val = "";
			doc.PopulateTextboxContent(controlID, "Word.Application.11", 0, "", "", null, props, ref val);
			return val;
		}

		#endregion

		#region IExceptionPublisher Members

		/// <summary>
		/// Shows only the message text in Word's status bar.
		/// </summary>
		public void Publish(Exception exc)
		{
			ActiveDoc.Application.StatusBar = exc.Message;
		}

		#endregion

		#region SmartDocument Members

		/// <summary>
		/// Example: for NAMESPACE "gt", section "main" and id 101, the name "gt#main101" becomes
		/// "gt#main.html" and then "gt.main.html", which is appended to path. Every occurrence of
		/// the id text is replaced, including any inside the namespace.
		/// </summary>
		protected string MakeHelpFilePath(string path, int ControlID)
		{
			string fileName = this.get_ControlNameFromID(ControlID);

			fileName = fileName.Replace(ControlID.ToString(), ".html");
			fileName = fileName.Replace("#", ".");

			return path+fileName;
		}
		
		/// <summary>
		/// Gives NAMESPACE#name for the section with that id, or an empty string if the id is
		/// unknown.
		/// </summary>
		protected string GetSectionName(int id)
		{
			return this.get_SmartDocXmlTypeName(id);
		}
		
		/// <summary>
		/// Matching ignores case because the name is upper-cased first; any unknown type name falls
		/// back to a separator.
		/// </summary>
		protected C_TYPE GetControlType(string typeName)
		{
			switch(typeName.ToUpper())
			{
				case "TEXTBOX":    return C_TYPE.C_TYPE_TEXTBOX;
				case "COMBO":      return C_TYPE.C_TYPE_COMBO;
				case "SEP":        return C_TYPE.C_TYPE_SEPARATOR;
				case "LINK":       return C_TYPE.C_TYPE_LINK;
				case "BUTTON":     return C_TYPE.C_TYPE_BUTTON;
				case "LABEL":      return C_TYPE.C_TYPE_LABEL;
				case "HELP":       return C_TYPE.C_TYPE_HELP;
				case "RADIO":      return C_TYPE.C_TYPE_RADIOGROUP;
				case "LIST":       return C_TYPE.C_TYPE_LISTBOX;
				case "IMAGE":      return C_TYPE.C_TYPE_IMAGE;
				case "HELPURL":    return C_TYPE.C_TYPE_HELPURL;
				case "DOCFRAGURL": return C_TYPE.C_TYPE_DOCUMENTFRAGMENTURL;
				case "DOCFRAG":    return C_TYPE.C_TYPE_DOCUMENTFRAGMENT;
				case "CHECKBOX":   return C_TYPE.C_TYPE_CHECKBOX;
				case "ACTIVEX":    return C_TYPE.C_TYPE_ACTIVEX;
				default:           return C_TYPE.C_TYPE_SEPARATOR;
			}
		}
		
		#endregion

		#region ISmartDocument Members


		/// <summary>
		/// Separators get the caption "***". A missing type or text attribute throws inside the
		/// try, so the error is published and the empty string is returned.
		/// </summary>
		public string get_ControlCaptionFromID(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//control[@id=\"{0}\"]", ControlID);

				XmlNode control = xmlDesc.SelectSingleNode(bldr.ToString());
				if(control!=null)
				{
					return (control.Attributes["type"].Value.ToUpper() == "SEP" ? "***" : control.Attributes["text"].Value);
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return string.Empty;
		}

		public int get_ControlCount(string SmartDocName)
		{
			try
			{
				// Keeps only the part after the first "#", so "gt#main" becomes "main"; without a
				// "#", IndexOf returns -1 and the whole name is kept.
				SmartDocName = SmartDocName.Substring(SmartDocName.IndexOf("#")+1);

				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//section[@name=\"{0}\"]", SmartDocName);				

				XmlNode section = xmlDesc.SelectSingleNode(bldr.ToString());
				if(section!=null)
				{
					// ChildNodes counts every child node, so comments inside a section also add to
					// the count.
					return section.ChildNodes.Count;
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return 0;
		}

		public int get_ControlID(string SmartDocName, int ControlIndex)
		{
			try
			{
				SmartDocName = SmartDocName.Substring(SmartDocName.IndexOf("#")+1);

				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//section[@name=\"{0}\"]", SmartDocName);				

				XmlNode section = xmlDesc.SelectSingleNode(bldr.ToString());
				if(section!=null)
				{
					// Example: section id 3 and index 2 give 302. The index must stay below 100,
					// or the ids run into the next section's range. The description's control id
					// attributes have to follow this scheme for the id lookups to find them.
					return Convert.ToInt32(section.Attributes["id"].Value)*100+ControlIndex;
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return 0;
		}

		public string get_ControlNameFromID(int ControlID)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//control[@id=\"{0}\"]", ControlID);
				
				XmlNode control = xmlDesc.SelectSingleNode(bldr.ToString());
				if(control!=null)
				{
					StringBuilder path = new StringBuilder();
					path.Append(NAMESPACE);
					path.Append("#");
					// The control's parent is taken to be its section, which supplies the name
					// attribute.
					path.Append(control.ParentNode.Attributes["name"].Value);
					path.Append(ControlID);

					return path.ToString();
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return string.Empty;
		}

		public C_TYPE get_ControlTypeFromID(int ControlID, string ApplicationName, int Locale)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//control[@id=\"{0}\"]", ControlID);

				// An unknown id and a failed lookup both end in a separator type.
				XmlNode c = xmlDesc.SelectSingleNode(bldr.ToString());
				if(c!=null)
				{
					return GetControlType(c.Attributes["type"].Value);
				}

			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return C_TYPE.C_TYPE_SEPARATOR;
		}

		public void ImageClick(int ControlID, string ApplicationName, object Target, string Text, string Xml, int LocaleID, int XCoordinate, int YCoordinate)
		{

		}

		public void InvokeControl(int ControlID, string ApplicationName, object Target, string Text, string Xml, int LocaleID)
		{

		}

		public void OnCheckboxChange(int ControlID, object Target, bool Checked)
		{

		}

		public void OnListOrComboSelectChange(int ControlID, object Target, int Selected, string Value)
		{

		}

		public void OnPaneUpdateComplete(object Document)
		{

		}

		public void OnRadioGroupSelectChange(int ControlID, object Target, int Selected, string Value)
		{

		}
		
		public void OnTextboxContentChange(int ControlID, object Target, string Value)
		{

		}

		public void PopulateActiveXProps(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ISmartDocProperties ActiveXPropBag)
		{

		}

		public void PopulateCheckbox(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref bool Checked)
		{

		}

		public void PopulateDocumentFragment(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string DocumentFragment)
		{

		}

		public void PopulateHelpContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Content)
		{
			try
			{
				if(helpFilesPath!=null)
				{
					string fpath = MakeHelpFilePath(helpFilesPath, ControlID);
					// The help file is read as UTF-16 (Encoding.Unicode).
					System.IO.StreamReader reader = new System.IO.StreamReader(fpath, Encoding.Unicode);
					
					
					Content = reader.ReadToEnd();
					reader.Close();
					
					return;
				}
			}
			catch (Exception exc)
			{
				this.ExcMan.Publish(exc);
			}
			// Reached when no help path is set or when reading failed; a successful read returns
			// before this line.
			Content = "<html><body><p>Brak dostępu do pliku pomocy.<br>Skontaktuj się z administratorem.</p></body></html>";
		}

		public void PopulateImage(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string ImageSrc)
		{

		}

		/// <summary>
		/// Leaves List null, so GetValueFromControl yields "" for lists and combos unless a derived
		/// class supplies this member through ISmartDocument.
		/// </summary>
		public void PopulateListOrComboContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref System.Array List, ref int Count, ref int InitialSelected)
		{

		}

		public void PopulateOther(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props)
		{

		}

		public void PopulateRadioGroup(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref System.Array List, ref int Count, ref int InitialSelected)
		{

		}

		/// <summary>
		/// Leaves Value unchanged, so GetValueFromControl returns its initial empty string for
		/// textboxes.
		/// </summary>
		public void PopulateTextboxContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Value)
		{

		}

		public void SmartDocInitialize(string ApplicationName, object Document, string SolutionPath, string SolutionRegKeyRoot)
		{
			try
			{
				excMan = new ExceptionManager();
				excMan.Append(new DebugPublisher());
				excMan.Append(new MsgBoxPublisher());

				// Any other host throws here. The error is published, the remaining fields stay
				// null and xmlDesc stays empty.
				if(ApplicationName != "Word.Application.11")
				{
					throw new Exception("Ten Smart Document może być powiązany tylko z dokumentem MS Word.");
				}

				cfgMan  = new CfgManager();
				dataMan = new DataManager(ref cfgMan);

				helpFilesPath = SolutionPath+"help\\";
				ActiveDoc = (Document)Document;

				// Must come before NAMESPACE is read, because the namespace attribute lives in the
				// loaded description.
				InitXmlDesc();
				NAMESPACE = xmlDesc.DocumentElement.Attributes["namespace"].Value;
			}
			catch(Exception exc)
			{
				if(excMan!=null)
				{
					excMan.Publish(exc);
				}
			}
		}
		
		/// <summary>
		/// Finds the section by numeric id, unlike get_ControlCount and get_ControlID, which use
		/// its name. An unknown id returns a fixed error caption instead of an empty string.
		/// </summary>
		public string get_SmartDocXmlTypeCaption(int SmartDocID, int LocaleID)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//section[@id=\"{0}\"]", SmartDocID);

				XmlNode node = xmlDesc.SelectSingleNode(bldr.ToString());
				if(node!=null)
				{
					return node.Attributes["caption"].Value;
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return "ERROR - brak nazwy";
		}

		public int SmartDocXmlTypeCount
		{
			// Not guarded by a try, so this throws if xmlDesc has no root element.
			get {return xmlDesc.DocumentElement.ChildNodes.Count;}
		}

		/// <summary>
		/// Returns, for example, "gt#main"; get_ControlCount and get_ControlID strip everything up
		/// to the "#" again.
		/// </summary>
		public string get_SmartDocXmlTypeName(int SmartDocID)
		{
			try
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendFormat("//section[@id=\"{0}\"]", SmartDocID);

				XmlNode node = xmlDesc.SelectSingleNode(bldr.ToString());
				if(node!=null)
				{
					StringBuilder path = new StringBuilder();
					path.Append(NAMESPACE);
					path.Append("#");
					path.Append(node.Attributes["name"].Value);

					return path.ToString();
				}
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}

			return string.Empty;
		}

		#endregion
	}
}
