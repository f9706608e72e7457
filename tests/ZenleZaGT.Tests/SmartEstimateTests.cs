/*
 * Drives the SmartEstimate document through Word, sending commands that click, select, type into
 * or place the cursor on numbered pane controls, dump the pane as text, and read document nodes by
 * XPath. Each test writes server settings first, because the document signs in when it is created.
 * MessageBoxes gathers the texts of the message boxes shown while it is alive, and its Answer is
 * returned to prompts. The tests cover inserting a customer, adding, changing and deleting goods
 * rows, currency conversion, quantity checks and the goods filter.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenleZa.GT.SmartDocs;

namespace ZenleZaGT.Tests
{
	public class SmartEstimateTests
	{
		/// <summary>
		/// Settings must exist before the document is built, since it signs in on start.
		/// </summary>
		static Word Start()
		{
			Env.Server();
			return new Word("SmartEstimate", "estimate.xml");
		}

		/// <summary>
		/// Formats with the current culture's currency format, so expected prices match whatever
		/// the pane shows under that culture.
		/// </summary>
		static string C(decimal d) { return d.ToString("C"); }

		[Fact]
		public void StartWritesTheSignedInUser()
		{
			Word w = Start();
			Assert.Equal("Jan Kowalski", w["//x:createdby"]);
			Assert.Equal("Zalogowany do systemu ZenleZa GT, Serwer: localhost,  Podmiot: FirmaDemo", w.Status);
		}

		[Fact]
		public void CustomerAndContactAreInserted()
		{
			Word w = Start();
			string pane;
			using (MessageBoxes boxes = new MessageBoxes())
			{
				// Inserting (117) before any contractor is chosen only shows a message.
				w.Do("click 117");
				Assert.Equal(new[] { "Nie wybrano kontrahenta." }, boxes.Texts);
				pane = w.Do("click 103", "select 104 1", "pane");
			}
			Assert.Contains("3. Kowalczyk i Syn (KOWALCZYK)", pane);
			Assert.Contains("*2. Ewa Lis", pane);
			w.Do("select 114 1");
			Assert.Contains("117 BUTTON \"Wstaw\"", pane);
			// After the insert the button caption changes from Wstaw to Zmień, because a customer
			// is now in the document.
			pane = w.Do("click 117", "pane");
			Assert.Contains("117 BUTTON \"Zmień\"", pane);
			Assert.Equal("Przedsiębiorstwo Handlowe ABC Sp. z o.o.", w["//x:customer/x:name"]);
			Assert.Equal("00-238", w["//x:customer/x:address/x:postcode"]);
			Assert.Equal("Marek Zieliński", w["//x:customer/x:contact/x:name"]);
			Assert.StartsWith("Telefon: 601 ", w["//x:customer/x:contact/x:phone"]);

			// The symbol prefix follows the contractor filter, whatever the goods filter holds.
			Env.WhenShown<TWFilterForm>(f => { Env.Field<ComboBox>(f, "cbGrupa").SelectedIndex = 1; Env.Field<Button>(f, "btOk").PerformClick(); });
			// Control 202 opens the goods filter, and 102 opens this contractor filter, which here
			// keeps contractors from Kraków.
			Env.WhenShown<KHFilterForm>(f =>
			{
				Env.Field<CheckBox>(f, "chMiejscowosc").Checked = true;
				Env.Field<TextBox>(f, "tbMiejscowosc").Text = "Krak";
				f.DialogResult = DialogResult.OK;
			});
			using (new MessageBoxes())
				pane = w.Do("click 202", "click 102", "text 107 BUD", "pane");
			Assert.Contains("108 TEXTBOX \"Ulica:\" = \"ul. Wielicka 28\"", pane);
			Assert.Contains("*1. Tomasz Wójcik", pane);
		}

		[Fact]
		public void GoodsRowsAreAddedChangedAndDeleted()
		{
			Word w = Start();
			// Goods 1 with price list 2 and quantity 3 gives a value of 3 × 381.30 = 1143.90.
			string pane = w.Do("select 204 1", "select 209 2", "text 208 3", "pane");
			Assert.Contains("1. Beton C20/25 (BET-C20)", pane);
			Assert.Contains("210 TEXTBOX \"Cena (PLN):\" = \"" + C(381.30m) + "\"", pane);
			Assert.Contains("212 TEXTBOX \"Wartość:\" = \"" + C(1143.90m) + "\"", pane);
			w.Do("click 213");
			Assert.Equal("Beton C20/25", w["(//x:item)[1]//x:name"]);
			Assert.Equal("3", w["(//x:item)[1]//x:quantity"]);
			Assert.Equal("t", w["(//x:item)[1]//x:unit"]);
			Assert.Equal(C(381.30m), w["(//x:item)[1]//x:unitcost"]);
			Assert.Null(w["(//x:item)[2]"]);

			pane = w.Do("text 207 CEG", "text 208 10", "click 213", "pane");
			Assert.Contains("207 TEXTBOX \"Nazwa lub symbol:\" = \"Cegła pełna\"", pane);
			Assert.Equal("Cegła pełna", w["(//x:item)[2]//x:name"]);
			// The second item's elements appear in this order once the cell wrappers and field
			// elements are left out.
			Assert.Equal(new[] { "name", "quantity", "unit", "unitcost", "value" },
				w.Host.Doc.Xml.SelectNodes("(//*[local-name()='item'])[2]//*[local-name()!='cell']").Cast<System.Xml.XmlNode>().Select(n => n.LocalName).Where(n => n != "field"));
			// The value formula points at row 3, the row that holds the second item.
			Assert.StartsWith("B3*D3 ", w["(//x:item)[2]//w:field/@code"]);
			Assert.Equal(4, w.Host.Doc.Tables[1].Rows.Count);

			// With the cursor in the first item, 214 overwrites that row with the pane's current
			// goods and quantity.
			w.Do("cursor (//x:item)[1]//x:quantity", "text 208 4", "click 214");
			Assert.Equal("Cegła pełna", w["(//x:item)[1]//x:name"]);
			Assert.Equal("4", w["(//x:item)[1]//x:quantity"]);

			// 215 deletes the row under the cursor; the table shrinks from 4 rows to 3, and the
			// former second item moves up with its formula renumbered to B2*D2.
			w.Do("cursor (//x:item)[1]", "click 215");
			Assert.Equal(3, w.Host.Doc.Tables[1].Rows.Count);
			Assert.Equal("10", w["(//x:item)[1]//x:quantity"]);
			Assert.StartsWith("B2*D2 ", w["(//x:item)[1]//w:field/@code"]);

			// When only one item is left, deleting it keeps the row count at 3 and just empties
			// its cells.
			w.Do("cursor (//x:item)[1]", "click 215");
			Assert.Equal(3, w.Host.Doc.Tables[1].Rows.Count);
			Assert.Equal("", w["(//x:item)[1]//x:name"]);
			Assert.Equal("", w["(//x:item)[1]//x:quantity"]);
		}

		[Fact]
		public void ForeignPriceIsConvertedAndWrongQuantitiesAreCaught()
		{
			Word w = Start();
			// Price list 10 is in EUR, so the PLN price is 95.33 × 4.30 = 409.919, shown rounded
			// as 409.92.
			string pane = w.Do("select 204 1", "select 211 10", "pane");
			Assert.Contains("*10. Eksportowa EUR", pane);
			Assert.Contains("210 TEXTBOX \"Cena (PLN):\" = \"" + C(95.33m * 4.30m) + "\"", pane);

			// Answer No declines the continue prompt below.
			using (MessageBoxes boxes = new MessageBoxes { Answer = DialogResult.No })
			{
				w.Do("text 208 trzy");
				Assert.Equal(new[] { "Niepoprawna wartość w polu ilość." }, boxes.Texts);
				// A zero quantity asks whether to continue; answering No leaves the item row
				// empty.
				w.Do("text 208 0", "click 213");
				Assert.Equal("Ilość jednostek towaru wynosi 0,00. Kontynuować ?", boxes.Texts.Last());
				Assert.Equal("", w["(//x:item)[1]//x:name"]);
			}

			// A price in a foreign currency is converted with that currency's latest rate.
			Env.Server(@"Kowalski\hurt", "Hurtownia");
			pane = new Word("SmartEstimate", "estimate.xml").Do("select 204 1", "select 211 10", "pane");
			// In this company the same price list holds 1.38, so 1.38 × 4.30 = 5.934, shown
			// rounded as 5.93.
			Assert.Contains("210 TEXTBOX \"Cena (PLN):\" = \"" + C(1.38m * 4.30m) + "\"", pane);
		}

		[Fact]
		public void GoodsFilterNarrowsTheListAndKeepsItsChoices()
		{
			Word w = Start();
			string[] groups = null;
			Env.WhenShown<TWFilterForm>(f =>
			{
				ComboBox cbGrupa = Env.Field<ComboBox>(f, "cbGrupa");
				// The group list starts with the <Dowolna> entry, so index 1 is the first real
				// group.
				groups = cbGrupa.Items.Cast<object>().Select(cbGrupa.GetItemText).ToArray();
				cbGrupa.SelectedIndex = 1;
				Env.Field<ComboBox>(f, "cbStatus").SelectedIndex = 2;
				Env.Field<Button>(f, "btOk").PerformClick();
			});
			string pane = w.Do("click 202", "pane");
			Assert.Equal(new[] { "<Dowolna>", "Budowlane", "Chemia budowlana", "Opakowania", "Usługi" }, groups);
			Assert.Contains("1. Beton C20/25 (BET-C20)", pane);
			Assert.Contains("2. Cegła pełna (CEG-PEL)", pane);
			// Status index 2 keeps only unblocked goods, which leaves FARBA-B out of the list.
			Assert.DoesNotContain("FARBA-B", pane);

			string kept = null;
			Env.WhenShown<TWFilterForm>(f =>
			{
				// Reopening the filter shows the group and status chosen last time.
				kept = Env.Field<ComboBox>(f, "cbGrupa").Text + "/" + Env.Field<ComboBox>(f, "cbStatus").Text;
				Env.Field<ComboBox>(f, "cbGrupa").SelectedIndex = 0;
				// With the group set back to <Dowolna>, kind index 2 switches the list to services
				// only.
				Env.Field<ComboBox>(f, "cbRodzaj").SelectedIndex = 2;
				Env.Field<Button>(f, "btOk").PerformClick();
			});
			pane = w.Do("click 202", "pane");
			Assert.Equal("Budowlane/Niezablokowany", kept);
			Assert.Contains("1. Montaż stolarki (MONTAZ)", pane);
			Assert.DoesNotContain("(BET-C20)", pane);
		}
	}
}
