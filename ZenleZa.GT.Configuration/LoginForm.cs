/*
 * A two-step login dialog that fills in the connection settings held by a CfgManager. First the
 * user picks a SQL Server and credentials, and the form lists that server's online databases which
 * carry an 'inspdm' property set to 'true', showing each one's 'nazwa' property. Then the user
 * picks a database and a user and types a password, which is checked against pd_Uzytkownik before
 * user rights are verified and the dialog closes with OK. The handlers share cfgMan, whose
 * ConnectionString is rebuilt from whatever settings were last written, and the one connection
 * field cn. Errors go to excMan, which passes them to each publisher it holds, including this
 * form's status label.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using ZenleZa.GT.Errors;

namespace ZenleZa.GT.Configuration
{
	/// <summary>
	/// The form implements IExceptionPublisher so that excMan can show error messages in
	/// statusLabel.
	/// </summary>
	public class LoginForm : System.Windows.Forms.Form, IExceptionPublisher
	{
		private System.Windows.Forms.Panel dbLoginPanel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox dbServer;
		private System.Windows.Forms.TextBox dbUser;
		private System.Windows.Forms.TextBox dbPassword;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Panel pdmPanel;
		private System.Windows.Forms.TextBox pdmPassword;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox pdmUser;
		private System.Windows.Forms.CheckBox chWindows;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.ComboBox pdmName;
		private Bitmap backgroundImage;
		/// <summary>
		/// Set by the constructor and never null afterwards. The handlers both read and write its
		/// settings, so each write changes the next ConnectionString it builds.
		/// </summary>
		private CfgManager cfgMan = null;
		// Database name for each company name shown in pdmName.
		private System.Collections.Hashtable pdmDbNames = new System.Collections.Hashtable();

		//obsluga wyjatkow
		private ExceptionManager excMan = new ExceptionManager();

		//polaczenie z bazą
		private SqlConnection cn = null;

		private System.ComponentModel.Container components = null;


		/// <summary>
		/// Publishers are added in this order: debug output, then an XML log only when
		/// /cfg/errorlog is configured, then the form itself.
		/// </summary>
		public LoginForm(CfgManager cfg)
		{
			if(cfg == null) throw new ArgumentNullException("cfg", "Brak obsługi konfiguracji.");
			cfgMan = cfg;

			// This must run before the form is added as a publisher, because Publish writes to
			// statusLabel.
			InitializeComponent();

			//inicjalizowanie obslugi wyjatkow
			this.excMan.Append(new DebugPublisher());

			string logFile = cfgMan["/cfg/errorlog"];
			if(logFile != null)
			{
				this.excMan.Append(new XmlLogPublisher("ZenleZa.GT.Configuration", logFile, false));
			}

			excMan.Append(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LoginForm));
			this.dbLoginPanel = new System.Windows.Forms.Panel();
			this.chWindows = new System.Windows.Forms.CheckBox();
			this.dbPassword = new System.Windows.Forms.TextBox();
			this.dbUser = new System.Windows.Forms.TextBox();
			this.dbServer = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btOk = new System.Windows.Forms.Button();
			this.pdmPanel = new System.Windows.Forms.Panel();
			this.pdmUser = new System.Windows.Forms.ComboBox();
			this.pdmPassword = new System.Windows.Forms.TextBox();
			this.pdmName = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.statusLabel = new System.Windows.Forms.Label();
			this.dbLoginPanel.SuspendLayout();
			this.pdmPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// dbLoginPanel
			// 
			this.dbLoginPanel.BackColor = System.Drawing.SystemColors.Control;
			this.dbLoginPanel.Controls.Add(this.chWindows);
			this.dbLoginPanel.Controls.Add(this.dbPassword);
			this.dbLoginPanel.Controls.Add(this.dbUser);
			this.dbLoginPanel.Controls.Add(this.dbServer);
			this.dbLoginPanel.Controls.Add(this.label4);
			this.dbLoginPanel.Controls.Add(this.label3);
			this.dbLoginPanel.Controls.Add(this.label2);
			this.dbLoginPanel.Controls.Add(this.label1);
			this.dbLoginPanel.Location = new System.Drawing.Point(272, 80);
			this.dbLoginPanel.Name = "dbLoginPanel";
			this.dbLoginPanel.Size = new System.Drawing.Size(296, 144);
			this.dbLoginPanel.TabIndex = 0;
			// 
			// chWindows
			// 
			this.chWindows.Location = new System.Drawing.Point(88, 64);
			this.chWindows.Name = "chWindows";
			this.chWindows.Size = new System.Drawing.Size(176, 16);
			this.chWindows.TabIndex = 3;
			this.chWindows.Text = "&Włącz autentykację Windows";
			this.chWindows.CheckedChanged += new System.EventHandler(this.chWindows_CheckedChanged);
			// 
			// dbPassword
			// 
			this.dbPassword.Location = new System.Drawing.Point(88, 112);
			this.dbPassword.Name = "dbPassword";
			this.dbPassword.PasswordChar = '*';
			this.dbPassword.Size = new System.Drawing.Size(200, 20);
			this.dbPassword.TabIndex = 7;
			this.dbPassword.Text = "";
			// 
			// dbUser
			// 
			this.dbUser.Location = new System.Drawing.Point(88, 88);
			this.dbUser.Name = "dbUser";
			this.dbUser.Size = new System.Drawing.Size(200, 20);
			this.dbUser.TabIndex = 5;
			this.dbUser.Text = "";
			// 
			// dbServer
			// 
			this.dbServer.Location = new System.Drawing.Point(88, 32);
			this.dbServer.Name = "dbServer";
			this.dbServer.Size = new System.Drawing.Size(200, 21);
			this.dbServer.Sorted = true;
			this.dbServer.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 114);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "&Hasło:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 90);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "&Użytkownik:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "&Serwer:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Wybierz serwer oraz podaj nazwę użytkownika i hasło";
			// 
			// btOk
			// 
			this.btOk.Enabled = false;
			this.btOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btOk.Location = new System.Drawing.Point(488, 232);
			this.btOk.Name = "btOk";
			this.btOk.TabIndex = 1;
			this.btOk.Text = "&OK";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// pdmPanel
			// 
			this.pdmPanel.BackColor = System.Drawing.SystemColors.Control;
			this.pdmPanel.Controls.Add(this.pdmUser);
			this.pdmPanel.Controls.Add(this.pdmPassword);
			this.pdmPanel.Controls.Add(this.pdmName);
			this.pdmPanel.Controls.Add(this.label5);
			this.pdmPanel.Controls.Add(this.label6);
			this.pdmPanel.Controls.Add(this.label7);
			this.pdmPanel.Controls.Add(this.label8);
			this.pdmPanel.Location = new System.Drawing.Point(272, 80);
			this.pdmPanel.Name = "pdmPanel";
			this.pdmPanel.Size = new System.Drawing.Size(296, 144);
			this.pdmPanel.TabIndex = 8;
			this.pdmPanel.Visible = false;
			// 
			// pdmUser
			// 
			this.pdmUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pdmUser.Location = new System.Drawing.Point(88, 88);
			this.pdmUser.Name = "pdmUser";
			this.pdmUser.Size = new System.Drawing.Size(200, 21);
			this.pdmUser.TabIndex = 8;
			// 
			// pdmPassword
			// 
			this.pdmPassword.Location = new System.Drawing.Point(88, 112);
			this.pdmPassword.Name = "pdmPassword";
			this.pdmPassword.PasswordChar = '*';
			this.pdmPassword.Size = new System.Drawing.Size(200, 20);
			this.pdmPassword.TabIndex = 7;
			this.pdmPassword.Text = "";
			// 
			// pdmName
			// 
			this.pdmName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pdmName.Location = new System.Drawing.Point(88, 32);
			this.pdmName.Name = "pdmName";
			this.pdmName.Size = new System.Drawing.Size(200, 21);
			this.pdmName.TabIndex = 2;
			this.pdmName.SelectedValueChanged += new System.EventHandler(this.pdmName_SelectedValueChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 114);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 6;
			this.label5.Text = "&Hasło:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 90);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 16);
			this.label6.TabIndex = 4;
			this.label6.Text = "&Użytkownik:";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 34);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 16);
			this.label7.TabIndex = 1;
			this.label7.Text = "&Podmiot:";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 8);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(280, 16);
			this.label8.TabIndex = 0;
			this.label8.Text = "Wybierz podmiot oraz  użytkownika i podaj hasło";
			// 
			// statusLabel
			// 
			this.statusLabel.Enabled = false;
			this.statusLabel.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.statusLabel.Location = new System.Drawing.Point(280, 235);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(208, 16);
			this.statusLabel.TabIndex = 9;
			this.statusLabel.Text = "Status text";
			this.statusLabel.Visible = false;
			// 
			// LoginForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(594, 373);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.dbLoginPanel);
			this.Controls.Add(this.pdmPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "LoginForm";
			this.Text = "ZenleZa GT";
			this.Load += new System.EventHandler(this.LoginForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.LoginForm_Paint);
			this.dbLoginPanel.ResumeLayout(false);
			this.pdmPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}


		#endregion

		private void LoginForm_Load(object sender, System.EventArgs e)
		{
			// The Paint handler draws this bitmap. The panels and status label are turned white so
			// they stand out against it, and OK is enabled only after the fields are filled from
			// the saved configuration.
			backgroundImage = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GTConfiguration.loginbg.JPG"));
			this.dbLoginPanel.BackColor = Color.White;
			this.pdmPanel.BackColor = Color.White;
			this.statusLabel.BackColor = Color.White;
			GetServers();
			this.dbServer.Text = cfgMan.dbServerName;
			this.dbUser.Text = cfgMan.dbUser;
			this.dbPassword.Text = cfgMan.dbPassword;
			this.pdmPassword.Text = cfgMan.pdmPassword;
			this.chWindows.Checked = cfgMan.windowsAuthentication;
			this.btOk.Enabled = true;
		}

		private void LoginForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Stretches the whole image over the full client area, whatever the form size.
			e.Graphics.DrawImage(backgroundImage, new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height), new Rectangle(0,0, backgroundImage.Width, backgroundImage.Height), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// One button serves both steps, and the visible panel decides which step runs. Any
		/// exception is published to the status label and the current step stays on screen, so the
		/// user can correct the input and retry.
		/// </summary>
		private void btOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				//wybor serwera
				if(this.dbLoginPanel.Visible)
				{
					this.statusLabel.Text = "Podłączanie się do serwera.";
					statusLabel.Visible = true;

					//zapisanei nowej nazwy serwera
					cfgMan.dbServerName = this.dbServer.Text.Trim();
					//nowy user
					cfgMan.dbUser = this.dbUser.Text.Trim();
					//nowe haslo
					cfgMan.dbPassword = this.dbPassword.Text.Trim();
					
					// ConnectionString is read while pdmName is "master", so the server-level
					// connection opens the master database. The old name is restored so
					// FillPdmList can preselect it.
					string origPdmName = cfgMan.pdmName;
					//przełączenie obecnego podmiotu na 'master' na czas tworzenia połączenia
					cfgMan.pdmName = "master";

					cn =  new SqlConnection(cfgMan.ConnectionString);
					//przywracanie obecnego podmiotu
					cfgMan.pdmName = origPdmName;
					cn.Open();
					this.statusLabel.Text = "Pobieranie listy podmiotów.";
					this.statusLabel.Update();
					// FillPdmList runs its queries on cn, so cn must already be open here.
					FillPdmList();
					cn.Close();
					cn = null;

					this.statusLabel.Text = "Serwer: " + cfgMan.dbServerName;
					this.dbLoginPanel.Visible = false;
					this.pdmPanel.Visible = true;
				}

				//wybor podmiotu
				else
				{
					this.statusLabel.Text = "Podłączanie się do podmiotu.";

					//zapisuje podmiot, użytkownika i hasło
					cfgMan.pdmName = (string)pdmDbNames[this.pdmName.Text.Trim()];
					cfgMan.pdmUser = this.pdmUser.Text.Trim();
					cfgMan.pdmPassword = this.pdmPassword.Text.Trim();
					cn =  new SqlConnection(cfgMan.ConnectionString);
					cn.Open();

					statusLabel.Visible = true;

					string sql = "select uz_Id from pd_Uzytkownik where uz_Id=" + (int) pdmUser.SelectedValue +
						" and uz_Haslo=@haslo";

					SqlCommand cmd = new SqlCommand(sql, cn);
					// A null password is sent as DBNull rather than left unset.
					cmd.Parameters.AddWithValue("@haslo", (object) cfgMan.pdmPassword ?? DBNull.Value);
					object usrId = cmd.ExecuteScalar();
					// ExecuteScalar returns null when no row matches the user id and password, so
					// that case is rejected.
					if(usrId == null || (int) usrId != (int) pdmUser.SelectedValue)
					{
						throw new Exception("Nieprawidłowe hasło.");
					}
					
					this.statusLabel.Text = "Weryfikacja uprawnień użytkownika.";
					// User rights are checked on the still-open connection before the dialog
					// reports OK.
					cfgMan.VerifyUserRights(cn, (int) pdmUser.SelectedValue);

					//zamykam form z dialog result = OK
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
			catch(Exception exc)
			{
				
				excMan.Publish(exc);
			}
			finally
			{
				//zamykam polaczenie
				if(cn != null && cn.State == ConnectionState.Open)cn.Close();
			}
		}

		/// <summary>
		/// Runs one query per online database on the open cn. When the 'inspdm' test fails, the
		/// batch returns no result set and ExecuteScalar gives null, so that database is skipped.
		/// </summary>
		private void FillPdmList()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT name FROM master..sysdatabases ");
			//status database, ONLINE, OFFLINE 
			//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/ddhrdevnet/html/hrwhdbatetod.asp
			sb.Append(" WHERE databasepropertyex( name, 'status' ) = 'ONLINE'");
			sb.Append(" order by name");
			SqlCommand cmd = new SqlCommand(sb.ToString(), cn);

			SqlDataAdapter ad = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			ad.Fill(ds);

			int pdmPos = -1;

			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				try
				{
					// Doubling ']' keeps names valid inside brackets, for example a]b becomes
					// [a]]b].
					string dbName = Convert.ToString(dr[0]).Replace("]", "]]");
					//query, ktorego wynikiem jest nazwę podmiotu
					sb = new StringBuilder();
					sb.AppendFormat("if exists(SELECT name, value FROM [{0}]..sysproperties ", dbName);
					sb.Append(" WHERE name = 'inspdm' and convert(sysname, value) = 'true' )");
					sb.AppendFormat(" select value as nazwa from [{0}]..sysproperties", dbName);
					sb.Append(" where name = 'nazwa'");

					cmd = new SqlCommand(sb.ToString(), cn);
					object val = cmd.ExecuteScalar();
					
					if(val != null)
					{
						int pos = pdmName.Items.Add(val);
						// A repeated display name overwrites the earlier mapping, while the combo
						// keeps both items.
						pdmDbNames[((string)val).Trim()] = Convert.ToString(dr[0]);
						//czy to obecnie wybrana baza
						if(cfgMan.pdmName != null && cfgMan.pdmName.Length !=0 
							&& cfgMan.pdmName.ToLower().CompareTo(Convert.ToString(dr[0]).ToLower()) == 0)
						{
							pdmPos = pos;
						}
					}
				}
				catch(SqlException sqlExc)
				{
					// A failure on one database is sent only to a debug publisher, and the loop
					// moves on to the next database.
					excMan.Publish(sqlExc, new DebugPublisher());
				}
			}

			// pdmPos stays -1 when no database matches cfgMan.pdmName (compared without regard to
			// case), which leaves nothing selected.
			this.pdmName.SelectedIndex = pdmPos;
			if(pdmPos != -1)
			{
				//dane emulacja SelectedValueChancged
				this.pdmName_SelectedValueChanged(this, null);
			}
		}

		/// <summary>
		/// Reloads the user list for the chosen database. If anything fails, a wrapped exception is
		/// published and the user list stays empty.
		/// </summary>
		private void pdmName_SelectedValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				//testuj polaczenie
				this.statusLabel.Visible = false;
				this.pdmUser.DataSource = null;
				this.pdmUser.Items.Clear();
				this.statusLabel.Text = "Podłączanie się do podmiotu.";

				// When the text is empty, cfgMan.pdmName keeps its previous value.
				if(this.pdmName.Text.Trim().Length != 0)
				{
					//zapisanei nowej nazwy bazy na czas testów połaczenia
					cfgMan.pdmName = (string)pdmDbNames[this.pdmName.Text.Trim()];
				}

				if(this.cn == null) this.cn =  new SqlConnection(cfgMan.ConnectionString);
				// The connection string can only be changed while the connection is closed, so an
				// open connection is closed first.
				if(this.cn.State == ConnectionState.Open) this.cn.Close();
				this.cn.ConnectionString = cfgMan.ConnectionString;
				this.cn.Open();

				//pobieranie listy uzytkownikow
				string sql = "select uz_Id as ID, uz_Nazwisko+' '+uz_Imie as nazwa from pd_Uzytkownik order by uz_Nazwisko, uz_Imie";
				SqlCommand cmd = new SqlCommand(sql, cn);	
				SqlDataAdapter ad = new SqlDataAdapter(cmd);
				DataSet ds = new DataSet();
				ad.Fill(ds);
				this.cn.Close();

				//ustawienie danych
				this.pdmUser.DataSource = ds.Tables[0];
				this.pdmUser.DisplayMember = "nazwa";
				this.pdmUser.ValueMember = "ID";

				this.statusLabel.Text = "Serwer: " + cfgMan.dbServerName;
			}
			catch(Exception exc)
			{
				excMan.Publish(new Exception("Nie można podłączyć się do podmiotu.", exc));
			}
		}


		/// <summary>
		/// zwraca informację o dostępnych serwerach SQL
		/// </summary>
		private void GetServers()
		{
			
			try
			{
				// Server discovery goes through the SQLDMO COM library. Any failure is published
				// and explained in the status label.
				SQLDMO.SQLServerClass ssc = new SQLDMO.SQLServerClass();
				SQLDMO.Application app = ssc.Application;
				//wyszukiwanie bez login i hasla
				SQLDMO.NameList nl = app.ListAvailableSQLServers();
                
				// The list stays empty, but dbServer is editable, so the user can still type a
				// server name.
				if(nl.Count == 0)
				{
					return;
				}

				for(int i = 0; i < nl.Count; i++)
				{
					//pobranie nazwy serwera
					string server = (string) nl.Item(i);

					if(server != null) dbServer.Items.Add(server);
				}

			}
			catch(Exception cExc)
			{
				excMan.Publish(cExc);
				this.statusLabel.Text = "Nie można pobrać listy serwerów.";
			}
		}

		/// <summary>
		/// Writes the choice straight into cfgMan. With Windows authentication on, the user and
		/// password boxes are disabled.
		/// </summary>
		private void chWindows_CheckedChanged(object sender, System.EventArgs e)
		{
			cfgMan.windowsAuthentication = chWindows.Checked;
			this.dbUser.Enabled = !chWindows.Checked;
			this.dbPassword.Enabled = !chWindows.Checked;
		}

		#region IExceptionPublisher Members
		/// <summary>
		/// Returns the connection currently held in cn, which btOk_Click sets to null after the
		/// server step.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				return cn;
			}
		}

		/// <summary>
		/// Shows the exception message in the status label and makes the label visible.
		/// </summary>
		public void Publish(Exception  exc)
		{
			this.statusLabel.Text = exc.Message;
			this.statusLabel.Visible = true;
		}
		#endregion
	}
}
