/*
 * Runs the SmartOffer solution end to end through the Word helper. Each test starts Env.Server,
 * opens a fresh copy of offer.xml, and drives controls with host commands made of a verb and a
 * control number. It then checks the status bar, the pane text or document nodes. Modal forms are
 * handled from outside, either by Env.WhenShown callbacks or by MessageBoxes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenleZa.GT.Configuration;
using ZenleZa.GT.SmartDocs;

namespace ZenleZaGT.Tests
{
	public class SmartOfferTests
	{
		[Fact]
		public void SignInNeedsTheOfferRights()
		{
			Env.Server();
			bool dialog = false;
			// The handler sets the flag and closes the LoginForm. Closing it cancels the start on
			// the second run.
			Env.WhenShown<LoginForm>(f => { dialog = true; f.Close(); });
			Word w = new Word("SmartOffer", "offer.xml");
			Assert.Equal("Logowanie do systemu ZenleZa GT, proszę czekać...", w.Status);

			// Passing an account string to Env.Server makes the LoginForm show. After the handler
			// closes it, the solution reports the cancel in exactly one message box and on the
			// status bar.
			Env.Server(@"Nowak\nowak1");
			using (MessageBoxes boxes = new MessageBoxes())
			{
				w = new Word("SmartOffer", "offer.xml");
				Assert.True(dialog);
				Assert.Equal(new[] { "Uruchamianie dokumentu anulowane." }, boxes.Texts);
				Assert.Equal("Uruchamianie dokumentu anulowane.", w.Status);
			}
		}

		[Fact]
		public void GoodsAreWrittenIntoTheOffer()
		{
			Env.Server();
			Word w = new Word("SmartOffer", "offer.xml");
			// Clicking 105 before any search has filled list 104 only leaves an error on the
			// status bar.
			w.Do("click 105");
			Assert.Equal("Nie wybrano towaru!", w.Status);

			// The pane numbers the search results from 1, and "select 104 n" uses that same
			// number.
			string pane = w.Do("text 101 c", "click 103", "pane");
			Assert.Contains("1. Beton C20/25 (BET-C20)", pane);
			Assert.Contains("2. Cegła pełna (CEG-PEL)", pane);
			Assert.DoesNotContain("(MONTAZ)", pane);
			w.Do("select 104 1", "click 105");
			Assert.Equal("Beton C20/25", w["//x:name"]);
			Assert.Equal("Beton towarowy C20/25", w["//x:shortdesc"]);
			Assert.Equal("m3", w["//x:unit"]);
			Assert.Equal("23.63.10", w["//x:pkwiu"]);
			Assert.Equal("www.firmademo.pl/beton", w["//x:url"]);
			Assert.Equal("Budowlane", w["//x:group"]);
			Assert.Equal("5901234123457", w["//x:barcode"]);
			// The expected prices are formatted with ToString("C"), so the texts follow the
			// current culture.
			Assert.Equal(new[] { 381.30m, 310.00m, 279.00m }.Select(p => p.ToString("C")), w.Host.Doc.SelectNodes("//x:price", "xmlns:x=\"urn:zenleza-gt:smartoffer\"", false).Cast<Microsoft.Office.Interop.Word.XMLNode>().Select(n => n.Text));
			Assert.StartsWith(@"{\rtf1", w["//x:fulldesc"]);
			Assert.Contains("Beton towarowy klasy C20/25", w["//x:fulldesc"]);
			// The picture node holds base64 text, and the decoded image must be 182 bytes.
			Assert.Equal(182, Convert.FromBase64String(w["//x:image/w:picture"]).Length);

			// Choosing other goods overwrites the fields. A full description or picture the goods
			// lack becomes empty text or no node at all.
			w.Do("select 104 2", "click 105");
			Assert.Equal("Cegła pełna", w["//x:name"]);
			Assert.Equal("5907000000017", w["//x:barcode"]);
			Assert.Equal("", w["//x:fulldesc"]);
			Assert.Null(w["//x:image/w:picture"]);

			// Any message box during this search is answered but not checked.
			using (new MessageBoxes())
				w.Do("text 101 MONTAZ", "click 103", "select 104 1", "click 105");
			Assert.Equal("Montaż stolarki", w["//x:name"]);
			Assert.Equal("", w["//x:sww"]);
			Assert.Equal("", w["//x:url"]);
			Assert.Equal("", w["//x:group"]);
		}

		[Fact]
		public void GoodsFilterNarrowsTheList()
		{
			Env.Server();
			Word w = new Word("SmartOffer", "offer.xml");
			// The filter form is modal, so the handler is registered before clicking 102. It
			// reaches the private controls through Env.Field.
			Env.WhenShown<TWFilterForm>(f =>
			{
				ComboBox cbGrupa = Env.Field<ComboBox>(f, "cbGrupa");
				cbGrupa.SelectedIndex = cbGrupa.FindStringExact("Opakowania");
				Env.Field<Button>(f, "btOk").PerformClick();
			});
			string pane = w.Do("click 102", "pane");
			Assert.Contains("1. Paleta EUR (PALETA)", pane);
			Assert.DoesNotContain("(BET-C20)", pane);
		}
	}
}
