/*
 * Exercises sign-in and data access against the server named in settings written by Env.Server.
 * CfgManager.GetConnection checks the login and the required rights, and when a check fails or
 * Ctrl is held it shows LoginForm modally. Env.WhenShown starts a timer that runs inside that
 * modal loop, so the tests can drive or close the dialog while GetConnection waits; closing it
 * without success makes GetConnection throw the cancel message. DataManager needs CreateConnection
 * before any query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZenleZa.GT.Configuration;
using ZenleZa.GT.DataAccess;

namespace ZenleZaGT.Tests
{
	/// <summary>Sign-in, login dialog and data access against the SQL Server stand-in.</summary>
	public class SignInAndDataTests
	{
		/// <summary>
		/// Builds a CfgManager from the current settings folder and sets the right numbers that the
		/// signed-in user must hold.
		/// </summary>
		static CfgManager Cfg(params int[] rights)
		{
			CfgManager cfg = new CfgManager();
			cfg.SetRequiredRights(rights);
			return cfg;
		}

		[Fact]
		public void GoodCredentialsAndRightsGiveAClosedConnection()
		{
			Env.Server();
			// GetConnection returns the connection unopened; the caller opens it.
			SqlConnection cn = Cfg(1301, 9999).GetConnection();
			Assert.Equal(ConnectionState.Closed, cn.State);
			cn.Open();
			Assert.Equal("FirmaDemo", cn.Database);
			cn.Close();
		}

		[Theory]
		[InlineData(@"Kowalski\zle", false)]
		[InlineData(@"Wiśniewski\piotr", false)]
		[InlineData(@"Kowalski\tajne", true)]
		public void WrongPasswordMissingRightsOrHeldCtrlOpenTheLoginDialog(string login, bool holdCtrl)
		{
			// A wrong password, a user without rights 1 and 2, or a valid login with Ctrl held
			// each bring up the dialog, and closing it cancels the start.
			Env.Server(login);
			CfgManager cfg = Cfg(1, 2);
			bool shown = false;
			Env.WhenShown<LoginForm>(f => { shown = true; f.Close(); });
			// Ctrl is pressed by an external tool and released in finally, so a failed assertion
			// cannot leave the key held down.
			if (holdCtrl)
				Process.Start("xdotool", "keydown ctrl").WaitForExit();
			try
			{
				Assert.Equal("Uruchamianie dokumentu anulowane.", Assert.Throws<Exception>(() => cfg.GetConnection()).Message);
			}
			finally
			{
				if (holdCtrl)
					Process.Start("xdotool", "keyup ctrl").WaitForExit();
			}
			Assert.True(shown);
		}

		[Fact]
		public void LoginDialogListsCompaniesAndChecksThePassword()
		{
			Env.Server(@"Kowalski\zle");
			CfgManager cfg = Cfg(1);
			string[] servers = null, companies = null, status = null;
			string sqlLogin = null;
			bool stayedOpen = false;
			// This callback runs inside the dialog's modal loop, so every click and field read
			// here happens while GetConnection is still waiting.
			Env.WhenShown<LoginForm>(f =>
			{
				ComboBox pdmName = Env.Field<ComboBox>(f, "pdmName"), pdmUser = Env.Field<ComboBox>(f, "pdmUser");
				servers = Env.Field<ComboBox>(f, "dbServer").Items.Cast<object>().Select(o => o.ToString()).ToArray();
				Env.Field<TextBox>(f, "dbPassword").Text = "zle";
				// A wrong SQL password keeps the SQL login panel visible and puts the server's
				// error in the status label.
				Env.Field<Button>(f, "btOk").PerformClick();
				sqlLogin = Env.Field<Panel>(f, "dbLoginPanel").Visible + "|" + Env.Field<Label>(f, "statusLabel").Text;
				Env.Field<TextBox>(f, "dbPassword").Text = "Serwer2026";
				Env.Field<Button>(f, "btOk").PerformClick();
				// Once the SQL password is accepted the company list is filled; the appended Text
				// shows which company is preselected.
				companies = pdmName.Items.Cast<object>().Select(o => o.ToString()).Append(pdmName.Text).ToArray();

				pdmName.SelectedIndex = 1;
				pdmUser.SelectedIndex = pdmUser.FindStringExact("Kowalski Jan");
				Env.Field<TextBox>(f, "pdmPassword").Text = "tajne";
				// The password accepted in the default company is rejected in the second one, and
				// the dialog stays open; the next password is accepted there.
				Env.Field<Button>(f, "btOk").PerformClick();
				status = new[] { Env.Field<Label>(f, "statusLabel").Text };
				stayedOpen = f.Visible;

				Env.Field<TextBox>(f, "pdmPassword").Text = "hurt";
				Env.Field<Button>(f, "btOk").PerformClick();
				// Closes the dialog if the last click did not, so the test cannot hang in the
				// modal loop.
				if (f.DialogResult != DialogResult.OK)
					f.Close();
			});
			SqlConnection cn = cfg.GetConnection();

			Assert.Contains(Environment.MachineName, servers);
			Assert.StartsWith("True|Login failed for user 'sa'.", sqlLogin);
			Assert.Equal(new[] { "Firma Demo", "Hurtownia Łódź", "Firma Demo" }, companies);
			Assert.Equal(new[] { "Nieprawidłowe hasło." }, status);
			Assert.True(stayedOpen);
			cn.Open();
			// The connection now points at the second company's database, which holds 2
			// contractors against 4 in the default one.
			Assert.Equal(2, (int)new SqlCommand("select count(*) from kh__Kontrahent", cn).ExecuteScalar());
			cn.Close();
		}

		[Fact]
		public void DataManagerQueriesAndLogsSqlErrors()
		{
			string dir = Env.Server();
			CfgManager cfg = Cfg(1);
			DataManager dm = new DataManager(ref cfg);
			// Before CreateConnection no connection exists, so any query throws.
			Assert.Equal("Brak połączenia z bazą danych.", Assert.Throws<Exception>(() => dm.ExecuteScalar("select 1")).Message);

			dm.CreateConnection();
			Assert.Equal(4, (int)dm.ExecuteScalar("select count(kh_Symbol) from kh__Kontrahent"));
			Assert.Equal("Jan Kowalski", dm.LoggedUser);
			// ValidParam prepares the text for use inside the quoted literal of this query.
			DataTable dt = dm.FillDataTable("select kh_Symbol, adr_Miejscowosc from kh__Kontrahent inner join adr__Ewid on adr_IdObiektu = kh_Id where adr_TypAdresu = 1 and kh_Symbol like '" + dm.ValidParam("B") + "%'");
			Assert.Equal("Kraków", dt.Rows.Cast<DataRow>().Single()[1]);
			DataSet ds = dm.FillDataSet("select grt_Nazwa from dbo.sl_GrupaTw order by grt_Nazwa");
			Assert.Equal("Budowlane", ds.Tables[0].Rows[0][0]);

			string file = Path.GetTempFileName();
			Stream stream = new FileStream(file, FileMode.Create);
			// GetBinaryData writes the selected column's bytes into the given stream; the 182-byte
			// result is checked by its first and last four bytes.
			dm.GetBinaryData("select zd_Zdjecie from tw_ZdjecieTw where zd_IdTowar = 1", ref stream);
			byte[] picture = File.ReadAllBytes(file);
			Assert.Equal(182, picture.Length);
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, picture.Take(4));
			Assert.Equal(new byte[] { 0xAE, 0x42, 0x60, 0x82 }, picture.Skip(178));
			stream = new FileStream(file, FileMode.Create);
			// A fresh stream is needed because the first call has written into the previous one.
			Assert.Throws<IndexOutOfRangeException>(() => dm.GetBinaryData("select tw_Charakter from tw__Towar where tw_Id = 2", ref stream));

			// A failing query is rethrown as SqlException and also written to errors.xml, the log
			// set in the settings.
			Assert.Throws<SqlException>(() => dm.FillDataTable("select x from nie_ma"));
			XmlDocument log = new XmlDocument();
			log.Load(Path.Combine(dir, "errors.xml"));
			Assert.Contains("nie_ma", log.SelectSingleNode("/errorlog/exception[@type='System.Data.SqlClient.SqlException']/@msg").Value);
		}
	}
}
