// Stand-in for the Smart Tag interop of Office 2003 (Microsoft.Office.Interop.SmartTag): only the
// smart-document contract that the solutions implement and their host (Word, here
// example/SmartDocHost) calls.
using System;

namespace Microsoft.Office.Interop.SmartTag
{
	/// <summary>Control types of a smart-document task pane.</summary>
	public enum C_TYPE
	{
		C_TYPE_LINK, C_TYPE_HELP, C_TYPE_HELPURL, C_TYPE_SEPARATOR, C_TYPE_BUTTON, C_TYPE_LABEL,
		C_TYPE_IMAGE, C_TYPE_CHECKBOX, C_TYPE_TEXTBOX, C_TYPE_LISTBOX, C_TYPE_COMBO, C_TYPE_ACTIVEX,
		C_TYPE_DOCUMENTFRAGMENT, C_TYPE_DOCUMENTFRAGMENTURL, C_TYPE_RADIOGROUP
	}

	/// <summary>Property bag handed to the Populate calls.</summary>
	public interface ISmartDocProperties
	{
		void Write(string Key, string Value);
	}

	/// <summary>What the host asks of a smart document to build and drive its task pane.</summary>
	public interface ISmartDocument
	{
		void SmartDocInitialize(string ApplicationName, object Document, string SolutionPath, string SolutionRegKeyRoot);
		int SmartDocXmlTypeCount { get; }
		string get_SmartDocXmlTypeName(int SmartDocID);
		string get_SmartDocXmlTypeCaption(int SmartDocID, int LocaleID);
		int get_ControlCount(string SmartDocName);
		int get_ControlID(string SmartDocName, int ControlIndex);
		string get_ControlNameFromID(int ControlID);
		string get_ControlCaptionFromID(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target);
		C_TYPE get_ControlTypeFromID(int ControlID, string ApplicationName, int LocaleID);
		void PopulateOther(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props);
		void PopulateHelpContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Content);
		void PopulateTextboxContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Value);
		void PopulateListOrComboContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref Array List, ref int Count, ref int InitialSelected);
		void PopulateDocumentFragment(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string DocumentFragment);
		void OnPaneUpdateComplete(object Document);
		void OnTextboxContentChange(int ControlID, object Target, string Value);
		void OnListOrComboSelectChange(int ControlID, object Target, int Selected, string Value);
		void InvokeControl(int ControlID, string ApplicationName, object Target, string Text, string Xml, int LocaleID);
	}
}
