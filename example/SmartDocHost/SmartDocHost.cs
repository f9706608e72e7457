// Example host: does Word's part for a smart-document solution and no more, on the Word stand-in.
// SmartDocHost <solution assembly> <document.xml> <solution folder>; then one command a line on
// standard input: pane, text ID VALUE, select ID N, click ID, cursor XPATH, status, doc, save FILE, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Interop.SmartTag;
using Microsoft.Office.Interop.Word;
using ZenleZa.GT.SmartDocs;

namespace ZenleZa.GT.Example
{
	public class SmartDocHost
	{
		const string App = "Word.Application.11";
		const int Locale = 1045;

		public readonly Document Doc;
		readonly ISmartDocument smartDoc;
		readonly TextWriter output;
		readonly string ns;
		/// <summary>
		/// Entries last shown for each list or combo control, keyed by control ID; only Populate
		/// fills it, and "select" reads it to pass the chosen entry's text.
		/// </summary>
		readonly Dictionary<int, string[]> lists = new Dictionary<int, string[]>();
		/// <summary>
		/// Set by the document's PaneRefreshRequested event; Execute rebuilds the pane silently
		/// once after the command that set it, and Populate clears it first.
		/// </summary>
		bool refresh;

		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("SmartDocHost <solution assembly> <document.xml> <solution folder>");
				return 2;
			}
			SmartDocHost host = new SmartDocHost(args[0], args[1], args[2], Console.Out);
			// Reading stops at the end of input or at a line that is "quit" once trimmed; an
			// exception from one command is printed and the next line is read.
			for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
			{
				try
				{
					host.Execute(line);
				}
				catch (Exception e)
				{
					Console.WriteLine("Błąd: " + e.Message);
				}
			}
			return 0;
		}

		/// <summary>Loads the document, creates the solution's Actions class and initializes it.</summary>
		public SmartDocHost(string assembly, string document, string folder, TextWriter output)
		{
			this.output = output;
			Type actions = Assembly.LoadFrom(assembly).GetTypes().Single(t => t.Name == "Actions");
			smartDoc = (ISmartDocument)Activator.CreateInstance(actions);
			Doc = new Document(document);
			Doc.SmartDocument.PaneRefreshRequested += (s, e) => refresh = true;
			// The solution path ends in exactly one slash whether or not the folder argument had
			// one; the registry key root ends in the Actions class's namespace.
			smartDoc.SmartDocInitialize(App, Doc, Path.GetFullPath(folder).TrimEnd('/') + "/", @"SOFTWARE\ZenleZa\ZenleZa GT\SmartDocs\" + actions.Namespace);
			// The namespace is the part of the first XML type name before '#', e.g. "urn:a#Order"
			// gives "urn:a"; Target and "cursor" find elements under this one namespace through
			// the x prefix.
			ns = smartDoc.get_SmartDocXmlTypeName(1).Split('#')[0];
			// A first, unprinted build fills the list entries before any command and ends with
			// OnPaneUpdateComplete, as every build does.
			Populate(null);
		}

		public void Execute(string line)
		{
			// Command word, then an argument without spaces, then after at most one space the
			// rest, kept as is: "text 101 a b" gives "101" and "a b"; a blank line matches no
			// word, so the command is empty.
			Match m = Regex.Match(line, @"^\s*(\w+)\s*(\S*)\s?(.*)$");
			string arg = m.Groups[2].Value, rest = m.Groups[3].Value;
			switch (m.Groups[1].Value)
			{
				case "pane": Populate(output); break;
				case "text": smartDoc.OnTextboxContentChange(int.Parse(arg), Target(int.Parse(arg)), rest); break;
				case "select":
				{
					int id = int.Parse(arg), n = int.Parse(rest);
					string[] list;
					lists.TryGetValue(id, out list);
					// N counts from 1: with entries {"A","B"}, "select 7 2" passes 2 and "B"; an
					// unknown list or an N out of range still passes N, with an empty value.
					smartDoc.OnListOrComboSelectChange(id, Target(id), n, list != null && n >= 1 && n <= list.Length ? list[n - 1] : "");
					break;
				}
				case "click": smartDoc.InvokeControl(int.Parse(arg), App, Target(int.Parse(arg)), "", "", Locale); break;
				case "cursor":
				{
					XMLNode node = Doc.SelectSingleNode((arg + " " + rest).Trim(), Prefixes, false);
					if (node == null)
						output.WriteLine("Nie znaleziono: " + arg);
					else
						node.Range.Select();
					break;
				}
				case "status": output.WriteLine(Doc.Application.StatusBar); break;
				case "doc": output.WriteLine(Indented()); break;
				case "save": Doc.Save(arg); break;
				case "": break;
				default: output.WriteLine("Nieznane polecenie: " + line); break;
			}
			// If the command threw, this is not reached and the flag stays set until the next
			// command that completes.
			if (refresh)
				Populate(null);
		}

		string Prefixes { get { return "xmlns:x=\"" + ns + "\" xmlns:w=\"" + Document.LayoutNS + "\""; } }

		/// <summary>The range of the element that the control's section is for.</summary>
		Range Target(int controlID)
		{
			// The section is the control ID divided by 100, e.g. control 305 is in section 3; the
			// element named after the '#' of its type name is searched anywhere, and null is the
			// target when none is found.
			string section = smartDoc.get_SmartDocXmlTypeName(controlID / 100).Split('#').Last();
			XMLNode node = Doc.SelectSingleNode("//x:" + section, Prefixes, false);
			return node == null ? null : node.Range;
		}

		/// <summary>Builds the pane as Word does, through the Populate calls; prints it to w when given.</summary>
		void Populate(TextWriter w)
		{
			refresh = false;
			for (int s = 1; s <= smartDoc.SmartDocXmlTypeCount; s++)
			{
				string name = smartDoc.get_SmartDocXmlTypeName(s);
				w?.WriteLine("[{0}] {1} \"{2}\"", s, name, smartDoc.get_SmartDocXmlTypeCaption(s, Locale));
				for (int i = 1, count = smartDoc.get_ControlCount(name); i <= count; i++)
				{
					int id = smartDoc.get_ControlID(name, i);
					Range target = Target(id);
					C_TYPE type = smartDoc.get_ControlTypeFromID(id, App, Locale);
					string caption = smartDoc.get_ControlCaptionFromID(id, App, Locale, "", "", target);
					SmartDocProperties props = new SmartDocProperties();
					smartDoc.PopulateOther(id, App, Locale, "", "", target, props);
					string shown = "";
					switch (type)
					{
						case C_TYPE.C_TYPE_TEXTBOX:
							smartDoc.PopulateTextboxContent(id, App, Locale, "", "", target, props, ref shown);
							shown = " = \"" + shown + "\"";
							break;
						case C_TYPE.C_TYPE_LISTBOX:
						case C_TYPE.C_TYPE_COMBO:
						{
							Array list = null;
							int n = 0, selected = -1;
							smartDoc.PopulateListOrComboContent(id, App, Locale, "", "", target, props, ref list, ref n, ref selected);
							// At most n entries and never more than the array holds: n = 5 with
							// three values gives three; a null list gives none.
							string[] entries = Enumerable.Range(0, list == null ? 0 : Math.Min(n, list.Length)).Select(k => Convert.ToString(list.GetValue(k))).ToArray();
							lists[id] = entries;
							shown = string.Concat(entries.Select((e, k) => "\n    " + (k + 1 == selected ? "*" : " ") + (k + 1) + ". " + e));
							break;
						}
						case C_TYPE.C_TYPE_HELP:
						case C_TYPE.C_TYPE_HELPURL:
							smartDoc.PopulateHelpContent(id, App, Locale, "", "", target, props, ref shown);
							shown = " : " + Regex.Replace(Regex.Replace(shown, "<[^>]*>", " "), @"\s+", " ").Trim();
							break;
						case C_TYPE.C_TYPE_DOCUMENTFRAGMENT:
						case C_TYPE.C_TYPE_DOCUMENTFRAGMENTURL:
							smartDoc.PopulateDocumentFragment(id, App, Locale, "", "", target, props, ref shown);
							shown = " : " + shown;
							break;
					}
					// Substring(7) drops "C_TYPE_", so C_TYPE_TEXTBOX prints as TEXTBOX; types not
					// handled above print no value.
					w?.WriteLine("  {0} {1} \"{2}\"{3}", id, type.ToString().Substring(7), caption, shown);
				}
			}
			smartDoc.OnPaneUpdateComplete(Doc);
		}

		string Indented()
		{
			StringWriter s = new StringWriter();
			using (XmlTextWriter x = new XmlTextWriter(s) { Formatting = Formatting.Indented, IndentChar = ' ', Indentation = 2 })
				Doc.Xml.WriteTo(x);
			return s.ToString();
		}
	}
}
