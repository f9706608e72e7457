/*
 * Tests the configuration reader, the XML error log, template loading and the contractor filter
 * without opening a database. Each settings test calls Env.Settings, which writes a new
 * SmartDoc.xml and repoints the registry key, so a CfgManager built afterwards reads that folder.
 * The assembly runs its tests one at a time, so no other test can move the key between writing the
 * settings and reading them.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZenleZa.GT.Configuration;
using ZenleZa.GT.Errors;
using ZenleZa.GT.SmartDocs;

namespace ZenleZaGT.Tests
{
	public class SharedPartsTests
	{
		[Fact]
		public void SettingsAreReadThroughTheRegistryKey()
		{
			// The SQL login is split at its first backslash, so "sa\pa'ss\x" gives user sa and
			// password pa'ss\x, with the later backslash and the apostrophe kept.
			string dir = Env.Settings(@"<sql_server>localhost</sql_server><auth_mode>sql</auth_mode>
				<sql_login encrypted=""0"">sa\pa'ss\x</sql_login><database>FirmaDemo</database><login encrypted=""0"">Kowalski\tajne</login>");
			CfgManager cfg = new CfgManager();

			Assert.Equal("sa", cfg.dbUser);
			Assert.Equal(@"pa'ss\x", cfg.dbPassword);
			Assert.Equal("Kowalski", cfg.pdmUser);
			Assert.Equal("tajne", cfg.pdmPassword);
			// The errorlog element beside startup is found, but startup holds none of its own, so
			// the indexer returns null for that path.
			Assert.Equal(Path.Combine(dir, "errors.xml"), cfg["/cfg/errorlog"]);
			Assert.Null(cfg["/cfg/startup/errorlog"]);
			// Values are wrapped in single quotes and an apostrophe is doubled, so pa'ss\x becomes
			// 'pa''ss\x'; SqlConnectionStringBuilder reads it back unchanged.
			Assert.Equal(@"Persist Security Info=False;Trusted_Connection=no;User Id='sa';Password='pa''ss\x';Initial Catalog='FirmaDemo';Data Source='localhost';", cfg.ConnectionString);
			Assert.Equal(@"pa'ss\x", new SqlConnectionStringBuilder(cfg.ConnectionString).Password);

			cfg.windowsAuthentication = true;
			// With Windows authentication the user and password part is left empty, which leaves
			// two semicolons in a row.
			Assert.Equal("Persist Security Info=False;Trusted_Connection=yes;;Initial Catalog='FirmaDemo';Data Source='localhost';", cfg.ConnectionString);
			cfg.pdmName = null;
			// Without a company name the connection string cannot be built and reading it throws.
			Assert.Equal("Nie wszystkie wymagane dane zostały podane.", Assert.Throws<Exception>(() => cfg.ConnectionString).Message);
		}

		[Fact]
		public void OnlyPlainTextLoginsAreAccepted()
		{
			// encrypted="1" is refused; a login element with no encrypted attribute counts as a
			// broken configuration file.
			Env.Settings(@"<sql_login encrypted=""1"">sa\x</sql_login>");
			Assert.Equal("Szyfrowanie nie jest obsługiwane w tej wersji.", Assert.Throws<Exception>(() => new CfgManager()).Message);
			Env.Settings(@"<login>Kowalski\tajne</login>");
			Assert.Equal("Wystąpił błąd w pliku konfiguracyjnym.", Assert.Throws<Exception>(() => new CfgManager()).Message);
		}

		[Fact]
		public void XmlLogKeepsInnerExceptionsNested()
		{
			string log = Path.GetTempFileName();
			ExceptionManager man = new ExceptionManager();
			man.Append(new DebugPublisher());
			man.Append(new XmlLogPublisher("ZenleZa.Tests", log, true));
			// The first exception has an inner one, which the log writes as a child exception
			// element carrying its own msg and type.
			man.Publish(new Exception("Nie można podłączyć się do podmiotu.", new InvalidOperationException("Brak serwera.")));
			man.Publish(new ArgumentException("Drugi błąd."));

			XmlDocument doc = new XmlDocument();
			doc.Load(log);
			XmlNodeList top = doc.SelectNodes("/errorlog/exception");
			Assert.Equal(2, top.Count);
			Assert.Equal("Nie można podłączyć się do podmiotu.", top[0].Attributes["msg"].Value);
			Assert.Equal("ZenleZa.Tests", top[0].Attributes["from"].Value);
			Assert.Equal("Brak serwera.", top[0].SelectSingleNode("exception").Attributes["msg"].Value);
			Assert.Equal("System.InvalidOperationException", top[0].SelectSingleNode("exception/@type").Value);
			// The second exception has no inner exception, so its element has no child.
			Assert.Null(top[1].SelectSingleNode("exception"));
		}

		[Fact]
		public void TemplatesLoadAndBrokenOnesAreSkipped()
		{
			string dir = Path.Combine(Path.GetTempPath(), "zenleza-ddf-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "a.ddf"), "<root><title>Oferta</title><description>Krótko</description><content>Treść oferty.</content></root>");
			File.WriteAllText(Path.Combine(dir, "b.ddf"), "<root><title>Bez opisu</title></root>");
			// Only a.ddf loads: b.ddf has a title alone, c.ddf is cut off mid-element, and d.txt
			// lacks the .ddf extension.
			File.WriteAllText(Path.Combine(dir, "c.ddf"), "<root><title>Podziękowanie");
			File.WriteAllText(Path.Combine(dir, "d.txt"), "<root><title>Nie szablon</title><description/></root>");

			DocFragmentCollection col = new DocFragmentCollection("smartletter", dir);
			Assert.Equal(1, col.Length);
			Assert.Equal("Oferta", col[0].Title);
			Assert.Equal("Krótko", col[0].Description);
			Assert.Equal("Treść oferty.", col[0].Content);
		}

		[Fact]
		public void ContractorFilterBuildsItsWhere()
		{
			KHFilterForm form = new KHFilterForm();
			// With no box checked the clause is just (1=1), and each checked condition is appended
			// to it with " and ".
			Assert.Equal("(1=1)", form.Where);
			Env.Field<CheckBox>(form, "chNazwa").Checked = true;
			Env.Field<TextBox>(form, "tbNazwa").Text = " O'Brien ";
			Env.Field<CheckBox>(form, "chSymbol").Checked = true;
			Env.Field<TextBox>(form, "tbSymbol").Text = "AB";
			Env.Field<ComboBox>(form, "cbSymbolType").SelectedIndex = 1;
			Env.Field<CheckBox>(form, "chNIP").Checked = true;
			Env.Field<TextBox>(form, "tbNip").Text = "526-000 12";
			Env.Field<CheckBox>(form, "chMiejscowosc").Checked = true;
			Env.Field<TextBox>(form, "tbMiejscowosc").Text = "Kraków";
			// The name is trimmed, its apostrophe doubled and matched as a prefix on both name
			// columns; index 1 of the symbol type gives a contains match; dashes and spaces are
			// stripped from both the NIP column and the input, so "526-000 12" becomes the prefix
			// 52600012.
			Assert.Equal("(1=1 and (adr_NazwaPelna like 'O''Brien%' or adr_Nazwa like 'O''Brien%')"
				+ " and kh_Symbol like '%AB%'"
				+ " and LTRIM(RTRIM(REPLACE(REPLACE(adr_Nip,'-',''),' ',''))) like '52600012%'"
				+ " and adr_Miejscowosc like '%Kraków%')", form.Where);

			// An unchecked box, or text that is only spaces, drops its condition entirely.
			Env.Field<CheckBox>(form, "chSymbol").Checked = false;
			Env.Field<TextBox>(form, "tbMiejscowosc").Text = "  ";
			Assert.DoesNotContain("kh_Symbol", form.Where);
			Assert.DoesNotContain("adr_Miejscowosc", form.Where);
		}
	}
}
