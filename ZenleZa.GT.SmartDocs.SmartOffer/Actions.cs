/*
 * Lets the user look up a product in the ZenleZa GT database from a Word smart-document task pane
 * and fills the document's tagged XML nodes with that product's data. SmartDocInitialize must run
 * first, because it sets up error publishing, the filter dialog and the database connection that
 * later calls use. The host then calls the Populate methods to build the pane, and the On...
 * methods and InvokeControl as the user types, picks and clicks. These share selectedSymbol,
 * selectedItem, symbolPattern and doNotFillList, and a change that should rebuild the list clears
 * the lock and refreshes the pane. The insert button runs FillDocument, which writes text, prices,
 * a description file and a picture into the document.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZenleZa.GT.Errors;
using ZenleZa.GT.Configuration;
using ZenleZa.GT.DataAccess;
using Reflect = System.Reflection;
using Word = Microsoft.Office.Interop.Word;

namespace ZenleZa.GT.SmartDocs.SmartOffer
{
	/// <summary>
	/// Summary description for Actions.
	/// </summary>
	public class Actions : WordSmartDocBase, Microsoft.Office.Interop.SmartTag.ISmartDocument
	{
		/// <summary>
		/// IDs the host passes back to the callbacks to say which pane control an event or request
		/// concerns.
		/// </summary>
		const int SHALL_SYMBOL   = 101;
		const int SHALL_BTFILTER = 102;
		const int SHALL_SYMBOLOK = 103;
		const int SHALL_SELECTION= 104;
		const int SHALL_BTWSTAW  = 105;
		const int SHALL_SEP1	 = 106;
		const int SHALL_POMOC	 = 107;

		// wybrany towar (pozycja na liście towarów, od 1)
		private int selectedItem = -1;
		// wybrany towar (tw_Symbol)
		private string selectedSymbol = null;
		// DataTable przechowujący dane z listy towarów (zwracane z SQLServera).
		private DataTable twListDT = null;
		private string solutionPath = null;
		/// <summary>
		/// Created in SmartDocInitialize; its Where text is the base condition of both list
		/// queries.
		/// </summary>
		private TWFilterForm twDlg = null;
		/// <summary>
		/// Text typed in the symbol box; null, blank or "*" means no name or symbol filter.
		/// </summary>
		private string symbolPattern = null;
		// Blokada pobierania danych listy podczas pobierania indeksu składnika listy.
		private bool doNotFillList = true;

		/// <summary>
		/// Loads the pane description from an XML file embedded in this assembly into the base
		/// class's xmlDesc.
		/// </summary>
		protected override void InitXmlDesc()
		{
			Reflect.Assembly ass = Reflect.Assembly.GetExecutingAssembly();
			using (Stream stream = ass.GetManifestResourceStream("ZenleZa.GT.SmartDocs.SmartOffer.SmartOfferDef.xml"))
				xmlDesc.Load(stream);
		}

		#region ISmartDocument Members

		public void InvokeControl(
			int ControlID,
			string ApplicationName,
			object Target,
			string Text,
			string Xml,
			int LocaleID)
		{
			try
			{
				switch (ControlID)
				{
					case SHALL_BTWSTAW:
						// Without a chosen product, nothing is inserted and only the status bar
						// tells the user.
						if (selectedSymbol == null || selectedSymbol.Trim().Length==0)
						{
							ActiveDoc.Application.StatusBar = "Nie wybrano towaru!";
							return;
						}
						FillDocument();
						// Refreshing makes the host call the Populate methods again, so the pane
						// reflects the new state.
						ActiveDoc.SmartDocument.RefreshPane();
						break;
					case SHALL_BTFILTER:
						if (twDlg.ShowDialog() == DialogResult.OK)
						{
							// A new filter invalidates the old choice, and clearing the lock lets
							// the next list population query the database.
							selectedSymbol = null;
							selectedItem   = -1;
							doNotFillList  = false;
							ActiveDoc.SmartDocument.RefreshPane();
						}
						break;
					case SHALL_SYMBOLOK:
						// Pressing the list button only unlocks and refreshes, so the actual query
						// runs in PopulateListOrComboContent.
						doNotFillList=false;
						ActiveDoc.SmartDocument.RefreshPane();
						break;
				}
			}
			catch(Exception exc)
			{
				// Any exception, including those from FillDocument, goes to the publishers
				// registered in SmartDocInitialize instead of to the host.
				excMan.Publish(exc);
			} // catch
		} // InvokeControl

		public void PopulateTextboxContent(
			int ControlID,
			string ApplicationName,
			int LocaleID,
			string Text,
			string Xml,
			object Target,
			Microsoft.Office.Interop.SmartTag.ISmartDocProperties Props,
			ref string Value)
		{
			if (ControlID== SHALL_SYMBOL)
			{
				// An empty box is shown as "*", which the list query treats as no text filter.
				if (symbolPattern == null || symbolPattern.Trim().Length==0)
				{
					symbolPattern="*";
				}
				Value = symbolPattern;
			}
		} // PopulateTextboxContent

		public void OnTextboxContentChange(
			int ControlID,
			object Target,
			string Value)
		{
			if(ControlID==SHALL_SYMBOL)
			{
				// No refresh happens here, so the list is rebuilt with this pattern only on the
				// next refresh, for example from SHALL_SYMBOLOK.
				symbolPattern = Value;
				selectedItem = -1;
				doNotFillList= false;
			}
		} // OnTextboxContentChange

		public void OnListOrComboSelectChange(
			int ControlID,
			object Target,
			int Selected,
			string Value)
		{
			try
			{
				switch(ControlID)
				{
					case SHALL_SELECTION:
						// The placeholder shown before any query is not a product, so picking it
						// clears the selection.
						if (Value=="*** Wciśnij \"Pokaż listę\".***")
						{
							selectedSymbol = null;
							selectedItem = -1;
							return;
						}
						if (twListDT==null || Value.Trim().Length==0)
						{
							return;
						}
						// Single quotes are doubled so the value stays one literal inside the
						// DataTable filter expression.
						DataRow[] rows = twListDT.Select(
							"tw_Symbol like '" + Value.Trim().Replace("'", "''") + "%'");
						// When exactly one loaded symbol starts with the text, that symbol is
						// taken directly and the list index is left to be found on the next
						// population.
						if (rows.Length==1)
						{
							selectedSymbol = (string)rows[0][0];
							selectedItem = -1;
						}
						else
						{
							selectedItem = Selected;
							if (selectedItem == -1)
							{
								selectedSymbol = null;
							}
							else
							{
								selectedSymbol = Value;
								// Items read "Name (Symbol)", so the symbol is taken from after
								// the last '(' up to the last character: "Krzesło (KR-01)" has p =
								// 8 and yields Substring(9, 5) = "KR-01".
								int p = selectedSymbol.LastIndexOf('(');
								selectedSymbol = selectedSymbol.Substring(p+1, 
									selectedSymbol.Length - p - 2);
							}
						}
						ActiveDoc.SmartDocument.RefreshPane();
						break;
				} //switch
			}// try
			catch(Exception exc)
			{
				excMan.Publish(exc);
			} // catch
		} // OnListOrComboSelectChange

		public void PopulateListOrComboContent(
			int ControlID,
			string ApplicationName,
			int LocaleID,
			string Text,
			string Xml,
			object Target,
			Microsoft.Office.Interop.SmartTag.ISmartDocProperties Props,
			ref Array List,
			ref int Count,
			ref int InitialSelected)
		{
			try
			{
				switch(ControlID)
				{
					case SHALL_SELECTION:
						StringBuilder sb;
						int iRowCount;
						bool bResult;

 						// Twelve visible lines in the pane list.
 						Props.Write("NumberOfLines","12");
						if (twListDT != null)
						{
							twListDT.Clear();
						}
						// While locked or without a pattern, the list shows only the placeholder
						// in slot 0 and no selection.
						if (doNotFillList || symbolPattern==null ||
														symbolPattern.Trim().Length==0)
						{
							List= Array.CreateInstance( Type.GetType("System.String"), 12);
							List.SetValue("*** Wciśnij \"Pokaż listę\".***",0);
							List.Initialize();
							Count = 12;
							InitialSelected = -1;
							break;
						}
						sb = new StringBuilder();
						// The row count is needed first to size the array that the host reads.
						sb.Append("select count(tw_Symbol) from dbo.tw__Towar ");
						sb.AppendFormat("where {0}", twDlg.Where);
						if (symbolPattern.Trim().CompareTo("*") != 0)
						{
							sb.AppendFormat(" and (tw_Symbol like '%{0}%' or tw_Nazwa like '%{0}%')",
								dataMan.ValidParam(symbolPattern));
						}
						iRowCount = (int)dataMan.ExecuteScalar(sb.ToString());
						bResult = (iRowCount>0);
						// The list is padded to at least twelve entries. With 3 matches, iRowCount
						// becomes 12, the array gets 13 slots, Count is 12, and slots 3 onward
						// stay null.
						if (iRowCount < 12)
						{
							iRowCount= 12;
						}

						List= Array.CreateInstance( Type.GetType("System.String"), iRowCount+1);
						List.Initialize();
						if (bResult)
						{
							sb= new StringBuilder();
							sb.Append("select tw_Symbol, tw_Nazwa from dbo.tw__Towar ");
							sb.AppendFormat("where {0}", twDlg.Where);
							if (symbolPattern.Trim().CompareTo("*") != 0)
							{
								sb.AppendFormat(" and (tw_Symbol like '%{0}%' or tw_Nazwa like '%{0}%')",
									dataMan.ValidParam(symbolPattern));
							}
							sb.Append(" order by tw_Nazwa");
							twListDT = dataMan.FillDataTable(sb.ToString());
							int i=0;
							
							foreach(DataRow row in twListDT.Rows)
							{
								StringBuilder sb2 = new StringBuilder();
								// Each entry has the form "Name (Symbol)", which
								// OnListOrComboSelectChange parses back.
								sb2.AppendFormat("{0} ({1})", (string)row[1], (string) row[0]);
								List.SetValue(sb2.ToString(), i);
								// Restores the highlight for a symbol chosen by prefix match;
								// positions are stored counting from 1.
								if (selectedItem==-1 && selectedSymbol!=null &&
									selectedSymbol==(string)row[0])
								{
									selectedItem = i + 1;
								}
								i++;
							}
						}
						Count= iRowCount;
						// -1 leaves nothing selected.
						InitialSelected = selectedItem;
						break;
				}// switch
			}// try
			catch(Exception exc)
			{
				excMan.Publish(exc);
			} // catch
		} // PopulateListOrComboContent
		#endregion

		/// <summary>
		/// Hides the base method, calls it first, then adds this solution's logging, dialog and
		/// connection.
		/// </summary>
		public new void SmartDocInitialize(
			string ApplicationName,
			object Document,
			string SolutionPath,
			string SolutionRegKeyRoot)
		{
			base.SmartDocInitialize(ApplicationName, Document, SolutionPath, SolutionRegKeyRoot);
			solutionPath = SolutionPath;

			// The XML error log is added only when the configuration names a file for it.
			string errLogFile= cfgMan["/cfg/smartoffer/errorlog"];
			if (errLogFile!=null)
			{
				excMan.Append(new XmlLogPublisher("ZenleZa.GT.SmartDocs.SmartOffer",
					errLogFile, false));
			}
			excMan.Append(this);

			twDlg = new TWFilterForm(this);

			try
			{
				ActiveDoc.Application.StatusBar = 
					"Logowanie do systemu ZenleZa GT, proszę czekać...";
				// GT rights the logged-in user must hold for this solution.
				int[] rights= new int[] { 
					(int)Consts.RightsGT.AtWybRaportu, 
					(int)Consts.RightsGT.AtImportE,	
					(int)Consts.RightsGT.AtEDOK,		   
					(int)Consts.RightsGT.AtWysylEmail,
					(int)Consts.RightsGT.AtEksportXML };
				cfgMan.SetRequiredRights(rights);
				// A failed login or connection is published, and the pane still loads.
				dataMan.CreateConnection();
			}
			catch(Exception exc)
			{
				excMan.Publish(exc);
			}
		} // SmartDocInitialize

		private void FillDocument()
		{
			#region SQLString
			StringBuilder sb = new StringBuilder();
			sb.Append("select tw_Nazwa, tw_Opis, grt_Nazwa, tw_JednMiary, ");
			sb.Append("tw_PKWiu, tw_SWW, tw_WWW, ");
			// The basic barcode is used when it is non-empty; otherwise the first code in the
			// barcode table for the product is used.
			sb.Append("CASE WHEN tw_PodstKodKresk IS NOT NULL AND tw_PodstKodKresk<>'' THEN tw_PodstKodKresk ELSE ");
			sb.Append("(select top 1 kk_Kod  from dbo.tw_KodKreskowy where kk_IdTowar = tw_Id) ");
			sb.Append("END AS Kod ");  
			sb.Append("from tw__Towar left join sl_GrupaTw on ");
			sb.AppendFormat("tw_IdGrupa = grt_Id where tw_Symbol = '{0}'", 
				dataMan.ValidParam(selectedSymbol));
			// nazwa
			// opis
			// grupa
			// jedn. miary
			// pkwiu, 
			// sww
			// adres WWW
			// kod kreskowy
			#endregion
			DataTable dtTW = dataMan.FillDataTable(sb.ToString());
			
			// With no matching product, Rows[0] throws and the exception reaches InvokeControl's
			// handler. Direct casts need non-null columns, while Convert.ToString turns DBNull
			// into "".
			ZenlezaValue2Doc("name", (string)dtTW.Rows[0][0]);
			ZenlezaValue2Doc("shortdesc", Convert.ToString(dtTW.Rows[0][1]));
			ZenlezaValue2Doc("unit", (string)dtTW.Rows[0][3]);
			ZenlezaValue2Doc("pkwiu", Convert.ToString(dtTW.Rows[0][4]));
			ZenlezaValue2Doc("sww", Convert.ToString(dtTW.Rows[0][5]));
			ZenlezaValue2Doc("url", Convert.ToString(dtTW.Rows[0][6]));
			ZenlezaValue2Doc("group", Convert.ToString(dtTW.Rows[0][2]));
			if (dtTW.Rows[0][7] != DBNull.Value)
			{
				ZenlezaValue2Doc("barcode", (string)dtTW.Rows[0][7]);
			}
			else
			{
				ZenlezaValue2Doc("barcode", "");
			}

			#region price
			StringBuilder sb2 = new StringBuilder();
			sb2.AppendFormat("xmlns:x=\"{0}\"", NAMESPACE);
			// All price nodes anywhere in the document, found through the solution's namespace
			// prefix.
			Word.XMLNodes nodes = ActiveDoc.SelectNodes("//x:price",
				sb2.ToString(), false);
			// Word collections count from 1.
			for(int i=1; i<=nodes.Count; i++)
			{
				Word.XMLNode node = nodes[i];
				// Without a type attribute, "0" is looked up, which matches no configured price
				// name unless one is called "0", so the price written is 0.
				string priceName = "0";
				bool bNetto = false;
				foreach(Word.XMLNode attrNode in node.Attributes)
				{
					if (attrNode.BaseName.ToLower()=="type")
					{
						priceName = attrNode.NodeValue;
					}
					if (attrNode.BaseName.ToLower()=="netto")
					{
						// The attribute must read "true" or "false" in any case, or
						// Convert.ToBoolean throws.
						bNetto = Convert.ToBoolean(attrNode.NodeValue);
					}
				}
				decimal price = GetPriceValue(priceName, bNetto);
				// Formatted as currency in the current culture.
				node.Text =price.ToString("C");
			}
			#endregion

			#region fulldesc
			string tempPath = null;
			Word.XMLNode fulldescNode = FindNode(ActiveDoc.XMLNodes,"fulldesc");
			if (fulldescNode != null)
			{
				try
				{
					object missing = Type.Missing;
					// Deleting the selected range can remove the node itself, so it is looked up
					// again and re-created empty at the selection if gone.
					fulldescNode.Range.Select();
					ActiveDoc.Application.Selection.Delete(ref missing, 
						                                                ref missing);
					if (FindNode(ActiveDoc.XMLNodes,"fulldesc") == null)
					{
						fulldescNode = ActiveDoc.Application.Selection.XMLNodes.Add(
							"fulldesc", NAMESPACE, ref missing);
					}
					sb = new StringBuilder();
					sb.AppendFormat("select tw_Charakter from tw__Towar where tw_Symbol = '{0}'",
						dataMan.ValidParam(selectedSymbol));

					tempPath = Path.GetTempFileName();
					FileStream fs = new FileStream(tempPath, FileMode.Create,
						FileAccess.Write, FileShare.None, 100);

					Stream mstream = fs;
					// Writes the stored binary description into the temp file, which Word then
					// inserts as a file in place of the node's content.
					dataMan.GetBinaryData(sb.ToString(), ref mstream);

					fulldescNode.Range.Select();

					object missingConvRule = Type.Missing;
					object oFalse = false;
					ActiveDoc.Application.Selection.
						InsertFile(tempPath, ref missingConvRule, ref oFalse,
						ref oFalse, ref oFalse);
					File.Delete(tempPath);


				}
				catch(IndexOutOfRangeException exc)
				{
					// Only IndexOutOfRangeException is handled here, for example when no row
					// exists. It is logged for debugging, the temp file is removed and the node is
					// left empty; other exceptions propagate.
					excMan.Publish(exc, new DebugPublisher());
					if (tempPath != null && File.Exists(tempPath))
					{
						File.Delete(tempPath);
					}
					fulldescNode.Text = "";
				}
			}
			#endregion

			#region image
			Word.XMLNode imageNode = 
				FindNode(ActiveDoc.XMLNodes,
				"image");
			if (imageNode != null)
			{
				try
				{
					object missing = Type.Missing;
					imageNode.Range.Select();
					ActiveDoc.Application.Selection.Delete(ref missing, 
						                                                ref missing);
					if (FindNode(ActiveDoc.XMLNodes,"image") == null)
					{
						imageNode = ActiveDoc.Application.Selection.XMLNodes.Add(
							"image", NAMESPACE, ref missing);
					}


					tempPath = Path.GetTempFileName();
					sb = new StringBuilder();
					// Only the product's picture marked as main is used.
					sb.Append("select zd_Zdjecie from tw_ZdjecieTw inner join ");
					sb.Append("tw__Towar on tw_Id = zd_IdTowar ");
					sb.AppendFormat("where zd_Glowne = 1 and tw_Symbol = '{0}'",
						dataMan.ValidParam(selectedSymbol));

					FileStream fs = new FileStream(tempPath, FileMode.Create,
						FileAccess.Write, FileShare.None, 100);

					Stream mstream = fs;
					dataMan.GetBinaryData(sb.ToString(), ref mstream);

					object oLinkToFile = false;
					object oSaveWithDocument = true;
					object range = imageNode.Range;
					// Embedded in the document at the node's range rather than linked to the temp
					// file, so the file can be deleted afterwards.
					ActiveDoc.InlineShapes.AddPicture(tempPath,
						ref oLinkToFile, ref oSaveWithDocument, ref range);
					File.Delete(tempPath);
				}
				catch(IndexOutOfRangeException exc)
				{
					excMan.Publish(exc, new DebugPublisher());
					if (tempPath != null && File.Exists(tempPath))
					{
						File.Delete(tempPath);
					}
				}
			}
			#endregion
		} // FillDocument

		/// <summary>
		/// Maps a price name to one of ten numbered price columns and reads that price for the
		/// selected product.
		/// </summary>
		private decimal GetPriceValue(string priceName, bool netto)
		{
			DataTable dt = dataMan.FillDataTable("select * from tw_Parametr");
			// Columns 9 to 18 of the first tw_Parametr row hold the ten price names, compared
			// case-insensitively.
			for(int i= 9; i<19; i++ )
			{
				string sPName = dt.Rows[0][i] as string;
				if (sPName != null && sPName.ToLower()==priceName.ToLower())
				{
					string desc =(netto)?"Netto":"Brutto";
					StringBuilder sb = new StringBuilder();
					// Column i maps to price number i - 8. A match at column 11 with netto set
					// reads tc_CenaNetto3.
					sb.AppendFormat("select tc_Cena{0}{1} from tw_Cena", desc, i-8);
					sb.Append(" inner join tw__Towar on tw_Id = tc_IdTowar ");
					sb.AppendFormat(" where tw_Symbol = '{0}'", 
						dataMan.ValidParam(selectedSymbol));
					// A null or non-decimal result gives 0.
					return (dataMan.ExecuteScalar(sb.ToString()) as decimal?) ?? 0;
				}
			}
			// An unknown price name also gives 0.
			return 0;
		} // GetPriceValue
	} // class Actions
} // ZenleZa.GT.SmartDocs.SmartOffer
