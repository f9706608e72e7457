// Stand-in for Word 2003's object model (Microsoft.Office.Interop.Word): only the members that the
// smart documents call. A document is an XML file: the smart document's elements in their own
// namespace, and Word's layout (table, row, cell, field, picture) as elements of Document.LayoutNS.
// A Range is one element, or the point at its start after Collapse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Word
{
	public enum WdFieldType { wdFieldFormula }
	public enum WdCollapseDirection { wdCollapseStart }

	/// <summary>Keeps the last status bar text and the selection.</summary>
	public class Application
	{
		public string StatusBar { get; set; }
		public Selection Selection { get; internal set; }
	}

	/// <summary>RefreshPane asks the host to populate the task pane again.</summary>
	public class SmartDocument
	{
		public event EventHandler PaneRefreshRequested;
		public void RefreshPane() { PaneRefreshRequested?.Invoke(this, EventArgs.Empty); }
	}

	public class Document
	{
		public const string LayoutNS = "urn:zenleza-gt:word-standin";
		public readonly XmlDocument Xml = new XmlDocument();
		public Application Application { get; } = new Application();
		public SmartDocument SmartDocument { get; } = new SmartDocument();
		public InlineShapes InlineShapes { get; }

		public Document(string path)
		{
			Xml.Load(path);
			Application.Selection = new Selection(this, Xml.DocumentElement);
			InlineShapes = new InlineShapes(this);
		}

		public void Save(string path) { Xml.Save(path); }

		internal static bool IsSmart(XmlNode n) { return n is XmlElement && n.NamespaceURI != LayoutNS; }
		internal static bool IsLayout(XmlNode n, string name) { return n is XmlElement && n.NamespaceURI == LayoutNS && n.LocalName == name; }
		internal static IEnumerable<XmlElement> Layout(XmlNode root, string name)
		{
			return root.SelectNodes(".//*").Cast<XmlElement>().Where(e => IsLayout(e, name));
		}
		internal static IEnumerable<XmlNode> SmartSelfAndBelow(XmlNode root)
		{
			return root.SelectNodes("descendant-or-self::*").Cast<XmlNode>().Where(IsSmart);
		}
		internal XmlElement NewLayout(string name)
		{
			return Xml.CreateElement(Xml.DocumentElement.GetPrefixOfNamespace(LayoutNS), name, LayoutNS);
		}

		public XMLNodes XMLNodes { get { return new XMLNodes(this, SmartSelfAndBelow(Xml.DocumentElement)); } }
		public Tables Tables { get { return new Tables(this, Layout(Xml.DocumentElement, "table")); } }

		public XMLNode SelectSingleNode(string XPath, string PrefixMapping, bool FastSearchSkippingTextNodes)
		{
			// FastSearchSkippingTextNodes is ignored; in Word it makes the search skip text nodes.
			XmlNode n = Xml.SelectSingleNode(XPath, Prefixes(PrefixMapping));
			return n == null ? null : new XMLNode(this, n);
		}

		public XMLNodes SelectNodes(string XPath, string PrefixMapping, bool FastSearchSkippingTextNodes)
		{
			return new XMLNodes(this, Xml.SelectNodes(XPath, Prefixes(PrefixMapping)).Cast<XmlNode>());
		}

		XmlNamespaceManager Prefixes(string mapping)
		{
			XmlNamespaceManager m = new XmlNamespaceManager(Xml.NameTable);
			foreach (Match x in Regex.Matches(mapping ?? "", "xmlns:(\\w+)=[\"']([^\"']*)[\"']"))
				m.AddNamespace(x.Groups[1].Value, x.Groups[2].Value);
			return m;
		}
	}

	/// <summary>A 1-based collection, as Word's are.</summary>
	public class Items<T> : IEnumerable
	{
		protected readonly Document doc;
		protected readonly List<T> items;
		internal Items(Document d, IEnumerable<T> list) { doc = d; items = list.ToList(); }
		public int Count { get { return items.Count; } }
		public T this[int index] { get { return items[index - 1]; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	/// <summary>The smart document's elements (or an element's attributes).</summary>
	public class XMLNodes : Items<XMLNode>
	{
		internal XMLNodes(Document d, IEnumerable<XmlNode> nodes) : base(d, nodes.Select(n => new XMLNode(d, n))) {}

		/// <summary>Puts a new element at the range (else at the selection), around what the range held.</summary>
		public XMLNode Add(string Name, string Namespace, ref object range)
		{
			XmlElement at = range is Range r ? r.Element : doc.Application.Selection.Element;
			XmlElement el = doc.Xml.CreateElement(Name, Namespace);
			while (at.HasChildNodes)
				el.AppendChild(at.FirstChild);
			at.AppendChild(el);
			return new XMLNode(doc, el);
		}
	}

	public class XMLNode
	{
		readonly Document doc;
		readonly XmlNode node;
		internal XMLNode(Document d, XmlNode n) { doc = d; node = n; }

		public string BaseName { get { return node.LocalName; } }
		public string NodeValue { get { return node.Value; } }
		public string Text { get { return node.InnerText; } set { node.InnerText = value; } }
		public Range Range { get { return new Range(doc, (XmlElement)node); } }
		public bool HasChildNodes { get { return ChildNodes.Count > 0; } }
		public XMLNodes Attributes
		{
			get { return new XMLNodes(doc, node.Attributes.Cast<XmlNode>().Where(a => a.Prefix != "xmlns" && a.Name != "xmlns")); }
		}
		/// <summary>The nearest smart elements below, past the layout ones.</summary>
		public XMLNodes ChildNodes { get { return new XMLNodes(doc, Below(node)); } }

		static IEnumerable<XmlNode> Below(XmlNode n)
		{
			foreach (XmlNode c in n.ChildNodes)
			{
				if (Document.IsSmart(c))
					yield return c;
				else if (c is XmlElement)
					foreach (XmlNode d in Below(c))
						yield return d;
			}
		}
	}

	public class Range
	{
		protected readonly Document doc;
		internal XmlElement Element;
		bool collapsed;
		internal Range(Document d, XmlElement e) { doc = d; Element = e; }

		public Application Application { get { return doc.Application; } }
		public string Text { get { return collapsed ? "" : Element.InnerText; } set { Element.InnerText = value; } }
		/// <summary>
		/// Direction is ignored and only Text changes, to empty; Word collapses to the start or the
		/// end as Direction asks.
		/// </summary>
		public void Collapse(ref object Direction) { collapsed = true; }
		public void Select() { doc.Application.Selection.Element = Element; }
		public XMLNodes XMLNodes { get { return new XMLNodes(doc, Document.SmartSelfAndBelow(Element)); } }
		public Fields Fields { get { return new Fields(doc, Document.Layout(Element, "field")); } }
		public Tables Tables { get { return new Tables(doc, Around("table")); } }
		public Rows Rows { get { return new Rows(doc, Around("row")); } }
		public Cells Cells { get { return new Cells(doc, Around("cell")); } }

		/// <summary>The layout element of that name holding the range, else those inside it.</summary>
		IEnumerable<XmlElement> Around(string name)
		{
			for (XmlNode n = Element; n is XmlElement; n = n.ParentNode)
				if (Document.IsLayout(n, name))
					return new[] { (XmlElement)n };
			return Document.Layout(Element, name);
		}
	}

	public class Selection : Range
	{
		internal Selection(Document d, XmlElement e) : base(d, e) {}

		/// <summary>Empties the selected element.</summary>
		public void Delete(ref object Unit, ref object Count)
		{
			// Unit and Count are ignored and the whole element is emptied, where Word deletes
			// Count units.
			while (Element.HasChildNodes)
				Element.RemoveChild(Element.FirstChild);
		}

		/// <summary>Copies the selected row, with its row element and empty cells, below it.</summary>
		public void InsertRowsBelow(ref object NumRows)
		{
			XmlElement row = Rows[Rows.Count].Element;
			for (int i = 0; i < Convert.ToInt32(NumRows); i++)
			{
				XmlElement copy = (XmlElement)row.CloneNode(true);
				foreach (XmlElement cell in Document.Layout(copy, "cell").ToList())
					cell.IsEmpty = true;
				row.ParentNode.InsertAfter(copy, row);
				Element = row = copy;
			}
		}

		public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment)
		{
			// The file is read as text and appended to the selected element without conversion;
			// Range, ConfirmConversions, Link and Attachment are ignored, where Word converts the
			// file's format.
			Element.AppendChild(doc.Xml.CreateTextNode(File.ReadAllText(FileName)));
		}
	}

	public class Tables : Items<Table>
	{
		internal Tables(Document d, IEnumerable<XmlElement> e) : base(d, e.Select(x => new Table(d, x))) {}
	}

	public class Table
	{
		readonly Document doc;
		readonly XmlElement el;
		internal Table(Document d, XmlElement e) { doc = d; el = e; }
		public Range Range { get { return new Range(doc, el); } }
		public Rows Rows { get { return new Rows(doc, el.ChildNodes.Cast<XmlNode>().Where(n => Document.IsLayout(n, "row")).Cast<XmlElement>()); } }
	}

	public class Rows : Items<Row>
	{
		internal Rows(Document d, IEnumerable<XmlElement> e) : base(d, e.Select(x => new Row(d, x))) {}
		public Row Last { get { return items[items.Count - 1]; } }
	}

	public class Row
	{
		readonly Document doc;
		internal readonly XmlElement Element;
		internal Row(Document d, XmlElement e) { doc = d; Element = e; }
		public Range Range { get { return new Range(doc, Element); } }
		public Cells Cells { get { return Range.Cells; } }
		public int Index { get { return Element.ParentNode.ChildNodes.Cast<XmlNode>().Where(n => Document.IsLayout(n, "row")).ToList().IndexOf(Element) + 1; } }
		public void Select() { Range.Select(); }
		/// <summary>Removes the row; a selection inside it moves to the next row (else the one before).</summary>
		public void Delete()
		{
			Selection sel = doc.Application.Selection;
			for (XmlNode n = sel.Element; n != null; n = n.ParentNode)
				if (n == Element)
					sel.Element = (XmlElement)(Element.NextSibling ?? Element.PreviousSibling);
			Element.ParentNode.RemoveChild(Element);
		}
	}

	public class Cells : Items<Cell>
	{
		internal Cells(Document d, IEnumerable<XmlElement> e) : base(d, e.Select(x => new Cell(new Range(d, x)))) {}
	}

	public class Cell
	{
		internal Cell(Range r) { Range = r; }
		public Range Range { get; }
	}

	/// <summary>Fields keep their code; Update changes nothing.</summary>
	public class Fields : Items<Field>
	{
		internal Fields(Document d, IEnumerable<XmlElement> e) : base(d, e.Select(x => new Field(x))) {}

		/// <summary>
		/// Type and PreserveFormatting are ignored and the field goes in at the start of the
		/// range's element with the content kept; in Word a field replaces a range that isn't
		/// collapsed.
		/// </summary>
		public Field Add(Range Range, ref object Type, ref object Text, ref object PreserveFormatting)
		{
			XmlElement f = doc.NewLayout("field");
			f.SetAttribute("code", Convert.ToString(Text));
			Range.Element.PrependChild(f);
			return new Field(f);
		}

		public void Update() {}
	}

	public class Field
	{
		readonly XmlElement el;
		internal Field(XmlElement e) { el = e; }
		public void Delete() { el.ParentNode.RemoveChild(el); }
	}

	/// <summary>A picture keeps its bytes, base64, in a layout element at the range.</summary>
	public class InlineShapes
	{
		readonly Document doc;
		internal InlineShapes(Document d) { doc = d; }

		/// <summary>
		/// LinkToFile and SaveWithDocument are ignored and the bytes are always stored in the
		/// document, while in Word a linked picture can be left out of it.
		/// </summary>
		public void AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
		{
			XmlElement p = doc.NewLayout("picture");
			p.InnerText = Convert.ToBase64String(File.ReadAllBytes(FileName));
			((Range)Range).Element.AppendChild(p);
		}
	}
}
