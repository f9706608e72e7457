/*
 * Shows a modal dialog for filtering contractors by up to four optional criteria: name, symbol,
 * NIP and locality. Each criterion has a checkbox, and its handler enables or disables that
 * criterion's input controls. Once the dialog closes, the caller reads Where. Where turns the
 * checked, non-blank criteria into one parenthesised SQL condition.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace ZenleZa.GT.SmartDocs
{
	/// <summary>
	/// Formularz KHFilterForm odpowiada za pobranie parametrów warunków WHERE polecenia SQL
	/// dla poziomu danych aktualnego dokumentu Smartdoc
	/// </summary>
	public class KHFilterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.ComboBox cbNazwaType;
		private System.Windows.Forms.ComboBox cbSymbolType;
		private System.Windows.Forms.TextBox tbNip;
		private System.Windows.Forms.TextBox tbNazwa;
		private System.Windows.Forms.TextBox tbSymbol;
		private System.Windows.Forms.CheckBox chNazwa;
		private System.Windows.Forms.CheckBox chSymbol;
		private System.Windows.Forms.CheckBox chNIP;
		private System.Windows.Forms.CheckBox chMiejscowosc;
		private System.Windows.Forms.TextBox tbMiejscowosc;

		/// <summary>
		/// Dispose releases this container only when it is not null; InitializeComponent here never
		/// assigns it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Konstruktor klasy KHFilterForm bez żadnej inicjalizacji danych poza wygenerowaniem formularza
		/// uruchomienie formularza jest analogicznie zdefiniowane do modalnego <see cref="Windows.Form.ShowDialog"/>
		/// </summary>
		public KHFilterForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Cleari up.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KHFilterForm));
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.cbNazwaType = new System.Windows.Forms.ComboBox();
			this.chNazwa = new System.Windows.Forms.CheckBox();
			this.chSymbol = new System.Windows.Forms.CheckBox();
			this.chNIP = new System.Windows.Forms.CheckBox();
			this.chMiejscowosc = new System.Windows.Forms.CheckBox();
			this.cbSymbolType = new System.Windows.Forms.ComboBox();
			this.tbNip = new System.Windows.Forms.TextBox();
			this.tbMiejscowosc = new System.Windows.Forms.TextBox();
			this.tbNazwa = new System.Windows.Forms.TextBox();
			this.tbSymbol = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btOK
			// 
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btOK.Location = new System.Drawing.Point(376, 8);
			this.btOK.Name = "btOK";
			this.btOK.TabIndex = 11;
			this.btOK.Text = "&Ok";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btCancel.Location = new System.Drawing.Point(376, 40);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 12;
			this.btCancel.Text = "&Anuluj";
			// 
			// cbNazwaType
			// 
			this.cbNazwaType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNazwaType.Enabled = false;
			this.cbNazwaType.Items.AddRange(new object[] {
															 "rozpoczyna się od",
															 "zawiera"});
			this.cbNazwaType.Location = new System.Drawing.Point(104, 8);
			this.cbNazwaType.Name = "cbNazwaType";
			this.cbNazwaType.Size = new System.Drawing.Size(120, 21);
			this.cbNazwaType.TabIndex = 2;
			this.cbNazwaType.SelectedIndex = 0;
			// 
			// chNazwa
			// 
			this.chNazwa.Location = new System.Drawing.Point(8, 8);
			this.chNazwa.Name = "chNazwa";
			this.chNazwa.Size = new System.Drawing.Size(96, 21);
			this.chNazwa.TabIndex = 1;
			this.chNazwa.Text = "&Nazwa:";
			this.chNazwa.CheckedChanged += new System.EventHandler(this.chNazwa_CheckedChanged);
			// 
			// chSymbol
			// 
			this.chSymbol.Location = new System.Drawing.Point(8, 32);
			this.chSymbol.Name = "chSymbol";
			this.chSymbol.Size = new System.Drawing.Size(96, 21);
			this.chSymbol.TabIndex = 4;
			this.chSymbol.Text = "&Symbol:";
			this.chSymbol.CheckedChanged += new System.EventHandler(this.chSymbol_CheckedChanged);
			// 
			// chNIP
			// 
			this.chNIP.Location = new System.Drawing.Point(8, 56);
			this.chNIP.Name = "chNIP";
			this.chNIP.Size = new System.Drawing.Size(96, 21);
			this.chNIP.TabIndex = 7;
			this.chNIP.Text = "N&IP:";
			this.chNIP.CheckedChanged += new System.EventHandler(this.chNIP_CheckedChanged);
			// 
			// chMiejscowosc
			// 
			this.chMiejscowosc.Location = new System.Drawing.Point(8, 80);
			this.chMiejscowosc.Name = "chMiejscowosc";
			this.chMiejscowosc.Size = new System.Drawing.Size(96, 21);
			this.chMiejscowosc.TabIndex = 9;
			this.chMiejscowosc.Text = "&Miejscowość:";
			this.chMiejscowosc.CheckedChanged += new System.EventHandler(this.chMiejscowosc_CheckedChanged);
			// 
			// cbSymbolType
			// 
			this.cbSymbolType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSymbolType.Enabled = false;
			this.cbSymbolType.Items.AddRange(new object[] {
															  "rozpoczyna się od",
															  "zawiera"});
			this.cbSymbolType.Location = new System.Drawing.Point(104, 32);
			this.cbSymbolType.Name = "cbSymbolType";
			this.cbSymbolType.Size = new System.Drawing.Size(120, 21);
			this.cbSymbolType.TabIndex = 5;
			this.cbSymbolType.SelectedIndex = 0;
			// 
			// tbNip
			// 
			this.tbNip.Enabled = false;
			this.tbNip.Location = new System.Drawing.Point(104, 56);
			this.tbNip.MaxLength = 13;
			this.tbNip.Name = "tbNip";
			this.tbNip.Size = new System.Drawing.Size(120, 20);
			this.tbNip.TabIndex = 8;
			this.tbNip.Text = "";
			// 
			// tbMiejscowosc
			// 
			this.tbMiejscowosc.Enabled = false;
			this.tbMiejscowosc.Location = new System.Drawing.Point(104, 80);
			this.tbMiejscowosc.MaxLength = 200;
			this.tbMiejscowosc.Name = "tbMiejscowosc";
			this.tbMiejscowosc.Size = new System.Drawing.Size(120, 20);
			this.tbMiejscowosc.TabIndex = 10;
			this.tbMiejscowosc.Text = "";
			// 
			// tbNazwa
			// 
			this.tbNazwa.Enabled = false;
			this.tbNazwa.Location = new System.Drawing.Point(232, 8);
			this.tbNazwa.MaxLength = 200;
			this.tbNazwa.Name = "tbNazwa";
			this.tbNazwa.Size = new System.Drawing.Size(120, 20);
			this.tbNazwa.TabIndex = 3;
			this.tbNazwa.Text = "";
			// 
			// tbSymbol
			// 
			this.tbSymbol.Enabled = false;
			this.tbSymbol.Location = new System.Drawing.Point(232, 32);
			this.tbSymbol.MaxLength = 200;
			this.tbSymbol.Name = "tbSymbol";
			this.tbSymbol.Size = new System.Drawing.Size(120, 20);
			this.tbSymbol.TabIndex = 6;
			this.tbSymbol.Text = "";
			// 
			// KHFilterForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(466, 109);
			this.Controls.Add(this.tbSymbol);
			this.Controls.Add(this.tbNazwa);
			this.Controls.Add(this.tbMiejscowosc);
			this.Controls.Add(this.tbNip);
			this.Controls.Add(this.cbSymbolType);
			this.Controls.Add(this.chMiejscowosc);
			this.Controls.Add(this.chNIP);
			this.Controls.Add(this.chSymbol);
			this.Controls.Add(this.chNazwa);
			this.Controls.Add(this.cbNazwaType);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "KHFilterForm";
			this.Text = "Parametry filtra kontrahentów";
			this.ResumeLayout(false);

		}
		#endregion

		private void chNazwa_CheckedChanged(object sender, System.EventArgs e)
		{
			// The chained assignment makes the match-type list and the text box both follow the
			// checkbox, so unchecking the box disables the pair together.
			this.cbNazwaType.Enabled=this.tbNazwa.Enabled=chNazwa.Checked;
		}

		private void chSymbol_CheckedChanged(object sender, System.EventArgs e)
		{
			this.cbSymbolType.Enabled=this.tbSymbol.Enabled=chSymbol.Checked;
		}

		private void chNIP_CheckedChanged(object sender, System.EventArgs e)
		{
			this.tbNip.Enabled=chNIP.Checked;
		}

		private void chMiejscowosc_CheckedChanged(object sender, System.EventArgs e)
		{
			this.tbMiejscowosc.Enabled=chMiejscowosc.Checked;
		}

		/// <summary>
		/// Właściwość Where odpowiada za zwracanie wygenerowanej klauzili WHERE polecenia SQL na podstawie
		/// informacji zawartych w formularzu
		/// </summary>
		public string Where
		{
			get
			{
				// Starting with "(1=1" lets every criterion begin with " and ", so with nothing
				// selected the result is simply "(1=1)".
				StringBuilder where = new StringBuilder("(1=1");
				string buff = this.tbNazwa.Text.Trim();
				// A checked box whose trimmed text is empty adds no condition.
				if(chNazwa.Checked && buff.Length>0)

				{
					// Index 0 ("rozpoczyna się od") gives a prefix pattern such as 'Abc%', and
					// index 1 ("zawiera") gives '%Abc%'. A match on either the full name or the
					// short name is enough.
					if(cbNazwaType.SelectedIndex==0)
						where.AppendFormat(" and (adr_NazwaPelna like '{0}%' or adr_Nazwa like '{0}%')",ValidParam(buff));
					else
						where.AppendFormat(" and (adr_NazwaPelna like '%{0}%' or adr_Nazwa like '%{0}%')",ValidParam(buff));
				}

				buff =this.tbSymbol.Text.Trim();
				if(chSymbol.Checked && buff.Length>0)

				{
					if(cbSymbolType.SelectedIndex==0)
						where.AppendFormat(" and kh_Symbol like '{0}%'",ValidParam(buff));
					else
						where.AppendFormat(" and kh_Symbol like '%{0}%'",ValidParam(buff));
				}

				// Dashes and spaces are removed both from the input and, inside SQL, from adr_Nip.
				// For example, input "123-45 6" becomes "123456", which is then matched as a
				// prefix of the stored number with the same characters stripped.
				buff=tbNip.Text.Trim();
				if(chNIP.Checked && buff.Length>0)
				{
					buff=buff.Trim();
					buff=buff.Replace("-","");
					buff=buff.Replace(" ","");
					where.AppendFormat(" and LTRIM(RTRIM(REPLACE(REPLACE(adr_Nip,'-',''),' ',''))) like '{0}%'",ValidParam(buff));
				}

				// Locality always uses a contains match; there is no match-type choice for it.
				buff=tbMiejscowosc.Text.Trim();
				if(chMiejscowosc.Checked && buff.Length>0)
				{
					where.AppendFormat(" and adr_Miejscowosc like '%{0}%'",ValidParam(buff));
				}

				where.Append(")");
				return where.ToString();
			}
		}

		private string ValidParam(string val)
		{
			// Doubles each single quote so the value stays inside the SQL string literal; for
			// example, O'Neil becomes O''Neil.
			return val.Replace("'","''");
		}
	}
}
