/*
 * Reads SQL Server and sign-in settings from an XML file whose folder comes from a registry key
 * under the current user, builds a connection string from them, and signs a user in by checking
 * name, password and required rights against database tables. The constructor runs
 * ReadSmartDocSettings first because the error-log lookup and the string indexer both need the
 * settings path it stores. GetConnection tries the stored sign-in and falls back to a login dialog
 * on any failure or when Ctrl is held.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ZenleZa.GT.Errors;

namespace ZenleZa.GT.Configuration
{
	public class CfgManager
	{
		[DllImport("User32.dll")]
		public static extern short GetAsyncKeyState(int vKey);

		/// <summary>
		/// Set by ReadSmartDocSettings; each stays null when its element is absent from the
		/// settings file.
		/// </summary>
		public string	dbServerName	= null;
		public string	dbUser			= null;
		public string	dbPassword		= null;
		public string	pdmName			= null;
		public string	pdmUser			= null;
		public string	pdmPassword		= null;
		/// <summary>
		/// True only when the auth_mode text equals "windows" in any letter case; while true,
		/// sql_login is not read.
		/// </summary>
		public bool		windowsAuthentication = false;

		/// <summary>
		/// Right IDs for VerifyUserRights; until SetRequiredRights is called, the rights check
		/// throws and GetConnection falls back to the dialog.
		/// </summary>
		int[] requiredRights = null;

		/// <summary>
		/// Full path of SmartDoc.xml, or null when none was located; the indexer reloads the file
		/// from it on every call.
		/// </summary>
		private string	smartDocSettingPath = null;
		private XmlNode startupData = null;
		private ExceptionManager excMan = new ExceptionManager();

		public CfgManager()
		{
			// Added before the settings are read so that load errors are published before the
			// error-log path is known.
			excMan.Append(new DebugPublisher());
			try
			{
				ReadSmartDocSettings();

				// The indexer publishes and returns null when /cfg/errorlog is missing, so no log
				// publisher is added then.
				string tmp = this["/cfg/errorlog"];
				if (tmp != null)
					excMan.Append(new XmlLogPublisher("ZenleZa.GT.Configuration", tmp, false));
			}
			catch (Exception e)
			{
				excMan.Publish(e);
				// All settings are cleared before the exception is rethrown.
				dbServerName	= null;
				dbUser			= null;
				dbPassword		= null;
				pdmName			= null;
				pdmUser			= null;
				pdmPassword		= null;
				windowsAuthentication = false;
				smartDocSettingPath = null;
				throw e;
			}
		}

		/// <summary>
		/// Returns false when the key or its Path value is missing or empty; otherwise Path C:\Docs
		/// gives C:\Docs\SmartDoc.xml.
		/// </summary>
		private bool LocateFramSettingsFile()
		{
			RegistryKey FramKey = null;
			try
			{
				FramKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZenleZa\ZenleZa GT\SmartDocs");
				if (FramKey == null)
					return false;

				smartDocSettingPath = (string)FramKey.GetValue("Path", "");
				if (smartDocSettingPath == null || smartDocSettingPath.Length == 0)
					return false;

				smartDocSettingPath += (@"\SmartDoc.xml");
				return true;
			}
			catch(Exception e)
			{
				excMan.Publish(e);
				throw e;
			}
			finally
			{
				if (FramKey != null)
					FramKey.Close();
			}
		}

		private string ValidParam(string val)
		{
			// Quotes the connection string value and doubles single quotes inside it, e.g. O'Brien
			// becomes 'O''Brien'.
			return "\'" + val.Replace("\'", "\'\'") + "\'";
		}

		private void ReadSmartDocSettings()
		{
			try
			{
				// With no settings file located, construction succeeds with every field null, and
				// ConnectionString then throws.
				if (!LocateFramSettingsFile())
					return;

				XmlDocument doc = new XmlDocument();
				doc.Load(smartDocSettingPath);

				// Only direct children of /cfg/startup are read.
				startupData = doc.SelectSingleNode("/cfg/startup");
				if (startupData == null)
					return;

				XmlElement item = null;

				item = startupData["sql_server"];
				if (item != null)
					dbServerName = item.InnerText;

				item = startupData["auth_mode"];
				if (item != null)
					windowsAuthentication = item.InnerText.ToLower() == "windows";

				if (!windowsAuthentication)
				{
					item = startupData["sql_login"];
					if (item != null)
					{
						XmlAttribute encryptedAttr = item.Attributes["encrypted"];
						if (encryptedAttr == null)
							throw new Exception("Wystąpił błąd w pliku konfiguracyjnym.");
			
						// Only encrypted="0" is accepted; any other value or a missing attribute
						// throws.
						if (encryptedAttr.Value == "0")
						{
							dbUser = item.InnerText;
							// Splits at the first backslash: "sa\pw\x" gives user "sa" and
							// password "pw\x"; with no backslash the password is empty.
							int seppos = dbUser.IndexOf(@"\");
							if (seppos != -1)
							{
								dbPassword = dbUser.Substring(seppos + 1);
								dbUser = dbUser.Substring(0, seppos);
							}
							else
								dbPassword = "";
						}
						else
							throw new Exception("Szyfrowanie nie jest obsługiwane w tej wersji.");
					}
				}

				// Read whatever the authentication mode.
				item = startupData["database"];
				if (item != null)
					pdmName = item.InnerText;

				item = startupData["login"];
				if (item != null)
				{
					XmlAttribute encryptedAttr = item.Attributes["encrypted"];
					if (encryptedAttr == null)
						throw new Exception("Wystąpił błąd w pliku konfiguracyjnym.");
		
					if (encryptedAttr.Value == "0")
					{
						pdmUser = item.InnerText;
						int seppos = pdmUser.IndexOf(@"\");
						if (seppos != -1)
						{
							pdmPassword = pdmUser.Substring(seppos + 1);
							pdmUser = pdmUser.Substring(0, seppos);
						}
						else
							pdmPassword = "";
					}
					else
						throw new Exception("Szyfrowanie nie jest obsługiwane w tej wersji.");
				}
			}
			catch(Exception e)
			{
				excMan.Publish(e);
				throw e;
			}
		}

		/// <summary>
		/// Built anew on each get; SQL authentication allows an empty password but not a null one.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				StringBuilder connString = new StringBuilder();
				if (windowsAuthentication)
				{
					if (dbServerName == null || dbServerName.Length == 0 ||
						pdmName == null || pdmName.Length == 0)
						throw new Exception("Nie wszystkie wymagane dane zostały podane.");

					connString.Append("Persist Security Info=False;");
					connString.Append("Trusted_Connection=yes;");
					// With server srv and database Pdm this yields "Persist Security
					// Info=False;Trusted_Connection=yes;;Initial Catalog='Pdm';Data
					// Source='srv';".
					connString.AppendFormat(";Initial Catalog={0}", ValidParam(pdmName));
					connString.AppendFormat(";Data Source={0};", ValidParam(dbServerName));
					return connString.ToString();
				}
				else
				{
					if (dbServerName == null || dbServerName.Length == 0 ||
						pdmName == null || pdmName.Length == 0 ||
						dbUser == null || dbUser.Length == 0 || dbPassword == null)
						throw new Exception("Nie wszystkie wymagane dane zostały podane.");

					connString.Append("Persist Security Info=False;");
					connString.AppendFormat("Trusted_Connection=no;User Id={0}", ValidParam(dbUser));
					connString.AppendFormat(";Password={0}", ValidParam(dbPassword));
					connString.AppendFormat(";Initial Catalog={0}", ValidParam(pdmName));
					connString.AppendFormat(";Data Source={0};", ValidParam(dbServerName));
					return connString.ToString();
				}
			}
		}
		
		/// <summary>
		/// On the automatic path the returned connection has already been closed after the checks;
		/// on the fallback path it is whatever the login form exposes.
		/// </summary>
		public SqlConnection GetConnection()
		{
			SqlConnection cn = null;

			try
			{
				// Keys.ControlKey is the Windows virtual-key code for Ctrl, and the 0x8000 bit is
				// set while the key is held. Holding Ctrl skips the automatic sign-in and goes
				// straight to the login dialog in the catch block.
				short keyState = GetAsyncKeyState((int)Keys.ControlKey);
				if ((keyState & 0x8000) == 0x8000)
					throw new Exception("Automatyczne logowanie anulowane.");

				StringBuilder q = new StringBuilder();
				// Both are null when the settings file had no login element.
				if (pdmUser == null || pdmPassword == null)
					throw new Exception("Nie podano użytkownika podmiotu lub jego hasła.");

				q.Append("select uz_Id from pd_Uzytkownik where uz_Nazwisko=@nazwisko and uz_Haslo=@haslo");

				cn = new SqlConnection(ConnectionString);
				SqlCommand cmd = new SqlCommand(q.ToString(), cn);
				cmd.Parameters.AddWithValue("@nazwisko", pdmUser);
				cmd.Parameters.AddWithValue("@haslo", pdmPassword);
				cn.Open();
				// Returns null when no row matches.
				object userID = cmd.ExecuteScalar();
				if (userID == null)
					throw new Exception("Nieprawidłowe hasło lub brak wpisu w pliku konfiguracyjnym.");

				VerifyUserRights(cn, (int)userID);

				cn.Close();

				return cn;
			}
			catch (Exception e)
			{
				excMan.Publish(e);
			
				// Every failure above lands here; cancelling the dialog throws instead of
				// returning.
				LoginForm lf = new LoginForm(this);
				if (lf.ShowDialog() != DialogResult.OK)
					throw new Exception("Uruchamianie dokumentu anulowane.");

				return lf.Connection;
			}
			finally
			{
				// Closes the connection when an exception left it open.
				if (cn != null && cn.State != ConnectionState.Closed)
					cn.Close();
			}
		}

		/// <summary>
		/// Copies the array so later changes to the caller's array do not affect checks; a null
		/// argument throws.
		/// </summary>
		public void SetRequiredRights(int[] ur)
		{
			requiredRights = new int[ur.Length];
			Array.Copy(ur, requiredRights, ur.Length);
		}

		public void VerifyUserRights(SqlConnection cn, int userID)
		{
			if (requiredRights == null || requiredRights.Length == 0)
				throw new Exception("Nie określono uprawnień uzytkownika");

			StringBuilder q = new StringBuilder();
			// The loop writes every right but the last with a trailing comma: {3, 7, 9} gives "in
			// (3, 7, 9)", and {5} gives "in (5)".
			q.AppendFormat("select distinct uzup_UzytkID from pd_UzytkUpraw where uzup_UzytkID = {0} and uzup_UprawId in (", userID);
			for (int i= 0; i < requiredRights.GetUpperBound(0); i++)
				q.AppendFormat("{0}, ", requiredRights[i]);
			q.AppendFormat("{0})", requiredRights[requiredRights.GetUpperBound(0)]);

			SqlCommand cmd = new SqlCommand(q.ToString(), cn);
			if (cn.State != ConnectionState.Open)
				cn.Open();
			object uzytkID = cmd.ExecuteScalar();
			// Closes the connection even when it was already open on entry.
			cn.Close();

			// Holding any one of the required rights passes the check.
			if (uzytkID == null || ((int)uzytkID) != userID)
				throw new Exception("Brak wymaganych uprawnień.");
		}

		/// <summary>
		/// Evaluates key as an XPath over a fresh load of the file and returns the first match's
		/// text; a missing path or node, or a load error, is published and returns null.
		/// </summary>
		public string this[string key]
		{
			get
			{
				try
				{
					if (smartDocSettingPath == null || smartDocSettingPath.Length == 0)
						throw new Exception("Brak pliku konfiguracyjnego.");

					XmlDocument doc = new XmlDocument();
					doc.Load(smartDocSettingPath);

					XmlNode first = doc.SelectSingleNode(key);
					if (first == null)
						throw new Exception("Brak wartości dla klucza: " + key);

					return first.InnerText;
				}
				catch(Exception e)
				{
					excMan.Publish(e);
					return null;
				}
			}
		}
	}
}
