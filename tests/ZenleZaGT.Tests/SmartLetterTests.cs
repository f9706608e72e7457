/*
 * Checks the SmartLetter document. On start it signs in and fills the organization part from the
 * database; the pane lists sections, numbered controls and help; contractors are listed, narrowed,
 * selected and inserted; and template content goes into the letter. Start writes server settings
 * before creating the document and may pass a template folder of its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenleZa.GT.SmartDocs;

namespace ZenleZaGT.Tests
{
	public class SmartLetterTests
	{
		static Word Start(string folder = null)
		{
			Env.Server();
			return new Word("SmartLetter", "letter.xml", folder);
		}

		[Fact]
		public void StartWritesTheCompanyAndSignsIn()
		{
			Word w = Start();
			Assert.Equal("Firma Demo Sp. z o.o.", w["//x:organization/x:name"]);
			Assert.Equal("521-301-72-28", w["//x:organization/x:nip"]);
			Assert.Equal("012345678", w["//x:organization/x:regon"]);
			Assert.Equal("ul. Marszałkowska 10", w["//x:organization/x:address/x:street"]);
			Assert.Equal("Warszawa", w["//x:organization/x:address/x:city"]);
			Assert.Equal("22 628 10 11", w["//x:organization/x:fax"]);
			Assert.Equal("www.firmademo.pl", w["//x:organization/x:www"]);
			Assert.Equal("Zalogowany do systemu ZenleZa GT, Serwer: localhost,  Podmiot: FirmaDemo", w.Status);

			// A cancelled sign-in leaves the letter with no templates.
			Env.Server(@"Kowalski\zle");
			// Closing the login dialog cancels the sign-in, so the status shows the cancel
			// message.
			Env.WhenShown<ZenleZa.GT.Configuration.LoginForm>(f => f.Close());
			using (new MessageBoxes())
				w = new Word("SmartLetter", "letter.xml");
			Assert.Equal("Uruchamianie dokumentu anulowane.", w.Status);
			// No control numbered in the 301 range means no templates were loaded.
			Assert.DoesNotContain("  301 ", w.Do("pane"));
		}

		[Fact]
		public void PaneShowsSectionsControlsAndHelp()
		{
			string pane = Start().Do("pane");
			Assert.Contains("[1] urn:zenleza-gt:smartletter#organization \"Dane firmy\"", pane);
			Assert.Contains("  101 TEXTBOX \"Nazwa:\" = \"Firma Demo Sp. z o.o.\"", pane);
			Assert.Contains("  113 SEPARATOR \"***\"", pane);
			Assert.Contains("  114 HELP \"Pomoc\" : Dane firmy Pola zawierają", pane);
			// Before the list button is pressed the list holds a single placeholder item; carriage
			// returns are removed so the check works with either line ending.
			Assert.Contains("  204 LISTBOX \"Kontrahenci:\"\n     1. *** Wciśnij \"Pokaż listę\".***", pane.Replace("\r", ""));
			Assert.Contains("[3] urn:zenleza-gt:smartletter#content \"Treść pisma\"", pane);
		}

		[Fact]
		public void MissingHelpGivesTheFallbackAndBrokenTemplatesAreSkipped()
		{
			string folder = Path.Combine(Path.GetTempPath(), "zenleza-letter-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Copies the shipped templates, then adds one cut-off template to the new folder.
			foreach (string ddf in Directory.GetFiles(Path.Combine(Env.Root, "ZenleZa.GT.SmartDocs.SmartLetter", "SmartLetter"), "*.ddf"))
				File.Copy(ddf, Path.Combine(folder, Path.GetFileName(ddf)));
			File.WriteAllText(Path.Combine(folder, "zepsuty.ddf"), "<root><title>Zepsuty</title>");

			string pane;
			using (MessageBoxes boxes = new MessageBoxes())
			{
				pane = Start(folder).Do("pane");
				// The help file is not found for this folder, so a message naming it is shown and
				// the help control gets the fallback text.
				Assert.Contains(boxes.Texts, t => t.Contains("smartletter.organization.html"));
			}
			Assert.Contains("  114 HELP \"Pomoc\" : Brak dostępu do pliku pomocy. Skontaktuj się z administratorem.", pane);
			// The broken template is skipped, so 303 is the last template control and no 304
			// exists.
			Assert.Contains("  303 DOCUMENTFRAGMENTURL", pane);
			Assert.DoesNotContain("  304 ", pane);
			Assert.DoesNotContain("Zepsuty", pane);
		}

		[Fact]
		public void EditedCompanyIsInserted()
		{
			Word w = Start();
			// Only the edited fields change on insert (112); the NIP keeps the value read from the
			// database.
			w.Do("text 101 Nowa Firma S.A.", "text 106 Radom", "click 112");
			Assert.Equal("Nowa Firma S.A.", w["//x:organization/x:name"]);
			Assert.Equal("Radom", w["//x:organization/x:address/x:city"]);
			Assert.Equal("521-301-72-28", w["//x:organization/x:nip"]);
		}

		[Fact]
		public void ContractorIsListedSelectedAndInserted()
		{
			Word w = Start();
			string pane;
			using (MessageBoxes boxes = new MessageBoxes())
			{
				// Inserting the customer (211) with nothing chosen only shows a message.
				w.Do("click 211");
				Assert.Equal(new[] { "Nie wybrano kontrahenta." }, boxes.Texts);
				pane = w.Do("click 203", "pane");
			}
			Assert.Contains("1. Przedsiębiorstwo Handlowe ABC Sp. z o.o. (ABC)", pane);
			Assert.Contains("3. Kowalczyk i Syn (KOWALCZYK)", pane);

			// Text in 201 narrows the list to contractors matching "ex", here a single one.
			pane = w.Do("text 201 ex", "click 203", "pane");
			Assert.Contains("1. Nowex Handel Sp. j. (NOWEX)", pane);
			// Takes only the part of the pane between list 204 and control 205, so a "2. "
			// elsewhere cannot affect the check.
			Assert.DoesNotContain("2. ", pane.Split(new[] { "204 LISTBOX" }, 0)[1].Split(new[] { "205 " }, 0)[0]);
			pane = w.Do("select 204 1", "pane");
			Assert.Contains("*1. Nowex Handel Sp. j. (NOWEX)", pane);
			Assert.Contains("209 TEXTBOX \"Miejscowość:\" = \"Poznań\"", pane);

			// The edited street replaces the stored one, while the postcode and city come from the
			// selected record.
			w.Do("text 207 ul. Nowa 1", "click 211");
			Assert.Equal("Nowex Handel Sp. j.", w["//x:customer/x:name"]);
			Assert.Equal("ul. Nowa 1", w["//x:customer/x:address/x:street"]);
			Assert.Equal("60-734", w["//x:customer/x:address/x:postcode"]);
			Assert.Equal("Poznań", w["//x:customer/x:address/x:city"]);
		}

		[Fact]
		public void FilterDialogNarrowsTheList()
		{
			Word w = Start();
			Env.WhenShown<KHFilterForm>(f =>
			{
				Env.Field<CheckBox>(f, "chMiejscowosc").Checked = true;
				Env.Field<TextBox>(f, "tbMiejscowosc").Text = "Krak";
				// Setting DialogResult closes the modal filter dialog with OK.
				f.DialogResult = DialogResult.OK;
			});
			string pane = w.Do("click 202", "pane");
			Assert.Contains("1. Budmax S.A. (BUDMAX)", pane);
			Assert.DoesNotContain("(ABC)", pane);
		}

		[Fact]
		public void TemplateContentGoesIntoTheLetter()
		{
			Word w = Start();
			string pane = w.Do("pane");
			// Finds the template control by its title; its number is the first token of the line,
			// and clicking it inserts the template's content.
			string line = pane.Split('\n').First(l => l.Contains("\"Podziękowanie\""));
			Assert.Contains(": Podziękowanie za złożone zamówienie.", line);
			w.Do("click " + line.Trim().Split(' ')[0]);
			Assert.StartsWith("Szanowni Państwo, dziękujemy za złożone zamówienie.", w["//x:content"]);
		}
	}
}
