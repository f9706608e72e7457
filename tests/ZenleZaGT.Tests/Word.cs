/*
 * Wraps an example SmartDocHost for tests. The constructor copies the solution's sample document
 * to a unique temp file and loads the solution assembly from the test output folder. It then
 * records the document's own namespace so that XPath queries can use the prefix x. Do clears the
 * shared StringWriter first, so each call returns only its own output. MessageBoxes answers
 * message boxes by polling the open forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ZenleZa.GT.Example;

namespace ZenleZaGT.Tests
{
	/// <summary>A solution started in the example host, as start.sh does, on a copy of its sample document.</summary>
	class Word
	{
		public readonly SmartDocHost Host;
		readonly StringWriter output = new StringWriter();
		readonly string ns;

		public Word(string solution, string document, string folder = null)
		{
			string project = Path.Combine(Env.Root, "ZenleZa.GT.SmartDocs." + solution);
			folder = folder ?? Path.Combine(project, solution);
			// A GUID file name gives each Word its own copy, so the project's sample file is not
			// edited.
			string doc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			File.Copy(Path.Combine(project, solution, document), doc);
			Host = new SmartDocHost(Path.Combine(AppContext.BaseDirectory, "ZenleZa.GT.SmartDocs." + solution + ".dll"), doc, folder, output);
			// This takes the namespace of the first element in document order outside the w
			// namespace.
			ns = Host.Doc.Xml.SelectSingleNode("//*[namespace-uri() != 'urn:zenleza-gt:word-standin']").NamespaceURI;
		}

		/// <summary>Runs host commands and returns what they printed.</summary>
		public string Do(params string[] commands)
		{
			output.GetStringBuilder().Clear();
			foreach (string c in commands)
				Host.Execute(c);
			return output.ToString();
		}

		public string this[string xpath]
		{
			get
			{
				var node = Host.Doc.SelectSingleNode(xpath, "xmlns:x=\"" + ns + "\" xmlns:w=\"urn:zenleza-gt:word-standin\"", false);
				// A null result means the node is absent, which tests check with Assert.Null.
				return node == null ? null : node.Text;
			}
		}

		public string Status { get { return Host.Doc.Application.StatusBar; } }
	}

	/// <summary>Answers every message box shown while it lives, keeping their texts.</summary>
	sealed class MessageBoxes : IDisposable
	{
		public readonly List<string> Texts = new List<string>();
		public DialogResult Answer = DialogResult.OK;
		/// <summary>
		/// This is a WinForms timer, so it ticks through the message loop that a modal message box
		/// keeps running.
		/// </summary>
		readonly Timer timer = new Timer { Interval = 50 };

		public MessageBoxes()
		{
			timer.Tick += (s, e) =>
			{
				// ToList copies the forms first, because setting DialogResult closes a form and
				// changes OpenForms during the loop.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
				{
					// The text is read by reflection from the private field msgbox_text.
					Texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
					f.DialogResult = Answer;
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Only the polling stops here; Texts keeps what was collected.
		/// </summary>
		public void Dispose() { timer.Dispose(); }
	}
}
