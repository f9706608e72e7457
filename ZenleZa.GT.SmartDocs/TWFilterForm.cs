/*
 * Shows a modal dialog that filters goods by blocked status, kind and goods group. On load it
 * fills the group list from dbo.sl_GrupaTw through the parent's DataMan and fills the other two
 * lists with fixed items. It then selects the positions stored in the public selected* fields.
 * Clicking OK writes the current positions back into those fields, so a caller can preset them or
 * keep them between showings. Where builds the SQL condition from the lists' current selections.
 * DisableType can lock the kind list so that it adds no condition.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Data;
using ZenleZa.GT.Errors;

namespace ZenleZa.GT.SmartDocs 
{
	/// <summary>
	/// Formularz TWFilterForm odpowiada za pobranie parametrów warunków WHERE polecenia SQL
	/// dla poziomu danych aktualnego dokumentu Smartdoc
	/// </summary>
	public class TWFilterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbStatus;
		private System.Windows.Forms.ComboBox cbRodzaj;
		private System.Windows.Forms.ComboBox cbGrupa;

		/// <summary>
		/// Metoda DisableType odpowiada za zablokowanie lub odblokowanie wyboru
		/// rodzaju towaru
		/// </summary>
		/// <param name="dis">parametr określający czy blokować wybór rodzaju towaru</param>
		public void DisableType(bool dis)
		{
			// While the kind list is disabled, Where leaves out the tw_Rodzaj condition.
			cbRodzaj.Enabled=!dis;
		}
		private ExceptionManager excMan=new ExceptionManager();
		private WordSmartDocBase parent=null;
		
		/// <summary>
		/// zmienna wskazujaca na pozycje wybranego statusu, idenetnczna z numerami zwracanej kolekcji z bazy danych
		/// </summary>
		public int selectedStatus=0;
		/// <summary>
		/// zmienna wskazujaca na pozycje wybranego rodzaju towaru
		/// </summary>
		public int selectedType=0;
		/// <summary>
		/// zmienna wskazujaca na pozycje wybranej grupy towarowej
		/// </summary>
		public int selectedGroup=0;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Konstruktor klasy TWFilterForm bez żadnej inicjalizacji danych poza wygenerowaniem formularza
		/// uruchomienie formularza jest analogicznie zdefiniowane do modalnego <see cref="Windows.Form.ShowDialog"/>
		/// </summary>
        /// <param name="pr">rodzic wywołania</param>
        public TWFilterForm(WordSmartDocBase pr)
		{
			// The parent has to be stored before the form loads, because the Load handler queries
			// parent.DataMan.
			parent=pr;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TWFilterForm));
			this.btOk = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cbStatus = new System.Windows.Forms.ComboBox();
			this.cbRodzaj = new System.Windows.Forms.ComboBox();
			this.cbGrupa = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btOk
			// 
			this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btOk.Location = new System.Drawing.Point(264, 8);
			this.btOk.Name = "btOk";
			this.btOk.TabIndex = 7;
			this.btOk.Text = "&Ok";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btCancel.Location = new System.Drawing.Point(264, 40);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 8;
			this.btCancel.Text = "&Anuluj";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "&Status:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "&Rodzaj:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 58);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "&Grupa:";
			// 
			// cbStatus
			// 
			this.cbStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbStatus.Location = new System.Drawing.Point(56, 8);
			this.cbStatus.Name = "cbStatus";
			this.cbStatus.Size = new System.Drawing.Size(192, 21);
			this.cbStatus.TabIndex = 2;
			// 
			// cbRodzaj
			// 
			this.cbRodzaj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRodzaj.Location = new System.Drawing.Point(56, 32);
			this.cbRodzaj.Name = "cbRodzaj";
			this.cbRodzaj.Size = new System.Drawing.Size(192, 21);
			this.cbRodzaj.TabIndex = 4;
			// 
			// cbGrupa
			// 
			this.cbGrupa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGrupa.Location = new System.Drawing.Point(56, 56);
			this.cbGrupa.Name = "cbGrupa";
			this.cbGrupa.Size = new System.Drawing.Size(192, 21);
			this.cbGrupa.TabIndex = 6;
			// 
			// TWFilterForm
			// 
			this.AcceptButton = this.btOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(346, 85);
			this.Controls.Add(this.cbGrupa);
			this.Controls.Add(this.cbRodzaj);
			this.Controls.Add(this.cbStatus);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TWFilterForm";
			this.Text = "Towary - ustawienia filtrowania";
			this.Load += new System.EventHandler(this.TWFilterForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void TWFilterForm_Load(object sender, System.EventArgs e)
		{
			// The publisher is registered before the try block, so exceptions caught below are
			// handed to it.
			excMan.Append(new DebugPublisher());
			try
			{
				DataTable dt=parent.DataMan.FillDataTable("select grt_Id,grt_Nazwa from dbo.sl_GrupaTw order by grt_Nazwa");
				// Inserts a sentinel row with id -1 at position 0 to stand for "any group"; Where
				// skips the group condition when the selected value is -1.
				DataRow dw=dt.NewRow();
				dw[0]=-1;dw[1]="<Dowolna>";
				dt.Rows.InsertAt(dw,0);

				cbGrupa.DataSource=dt;
				cbGrupa.DisplayMember="grt_Nazwa";
				cbGrupa.ValueMember="grt_Id";

				// Item order matters, because Where converts the kind index into the tw_Rodzaj
				// value.
				cbRodzaj.Items.Clear();
				cbRodzaj.Items.Insert(0,"<Dowolny>");
				cbRodzaj.Items.Insert(1,"Towar");
				cbRodzaj.Items.Insert(2,"Usługa");
				cbRodzaj.Items.Insert(3,"Opakowanie");
				cbRodzaj.Items.Insert(4,"Komplet");
				
				cbStatus.Items.Clear();
				// Where maps index 1 to tw_Zablokowany = 1 and index 2 to 0.
				cbStatus.Items.Insert(0,"<Dowolny>");
				cbStatus.Items.Insert(1,"Zablokowany");
				cbStatus.Items.Insert(2,"Niezablokowany");
				
				// If a preset index is beyond a list's item count, the SelectedIndex setter
				// throws, and the catch block publishes the exception.
				cbStatus.SelectedIndex=selectedStatus;
				cbRodzaj.SelectedIndex=selectedType;
				cbGrupa.SelectedIndex=selectedGroup;

			}
			catch(Exception ex)
			{
				excMan.Publish(ex);
			}
		}

		private void btOk_Click(object sender, System.EventArgs e)
		{
			// These positions are restored into the lists the next time the form loads.
			selectedStatus=cbStatus.SelectedIndex;
			selectedType=cbRodzaj.SelectedIndex;
			selectedGroup=cbGrupa.SelectedIndex;
		}

		/// <summary>
		/// Właściwość Where odpowiada za zwracanie wygenerowanej klauzili WHERE polecenia SQL na podstawie
		/// informacji zawartych w formularzu
		/// </summary>
		public string Where
		{
			get
			{
				StringBuilder where=new StringBuilder("(1=1");
				// -1 means nothing is selected and 0 means any status; neither adds a condition.
				if(cbStatus.SelectedIndex!=-1 && cbStatus.SelectedIndex!=0)
					where.AppendFormat(" and tw_Zablokowany = {0}",cbStatus.SelectedIndex==1?1:0);
				if(cbRodzaj.Enabled && cbRodzaj.SelectedIndex!=-1 && cbRodzaj.SelectedIndex!=0)
				{
					// Subtraction binds tighter than the shift, so this computes 1 << (index - 1):
					// Towar 1 gives 1, Usługa 2 gives 2, Opakowanie 3 gives 4, and Komplet 4 gives
					// 8.
					int rodzaj=(1<<cbRodzaj.SelectedIndex-1);
					where.AppendFormat(" and tw_Rodzaj = {0}",rodzaj);
				}
				// SelectedValue is the grt_Id of the chosen row and is null when the list has no
				// data, for example after a failed load.
				if(cbGrupa.SelectedValue!=null && (int)cbGrupa.SelectedValue!=-1)
					where.AppendFormat(" and tw_IdGrupa = {0}",(int)cbGrupa.SelectedValue);
				where.Append(")");
				return where.ToString();
			}
		}
	}
}
