using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using Microsoft.Office.Interop.SmartTag;
using Word = Microsoft.Office.Interop.Word;
using ZenleZa.GT.SmartDocs;
using ZenleZa.GT.Errors;
using ZenleZa.GT.DataAccess;
namespace ZenleZa.GT.SmartDocs.SmartLetter {
	///<summary>
	///Klasa udostępniająca funkcje Smart Tag obsługujące spersonalizowane pisma w programie Microsoft Word.
	///Klasa udostępnia implementację interfejsu ISmartDocument (IDispatNamespace).
	///</summary>
	public class Actions : WordSmartDocBase, Microsoft.Office.Interop.SmartTag.ISmartDocument {
		#region Stałe związane z rejestracją prezentowanych w programie Microsoft Word formantów.
		/// <summary>
		/// SHPODMIOT - grupa formantów związanych z podmiotem.
		/// </summary>
		private const int SHPODMIOT_ID = 1;
		/// <summary>
		/// SHKONTRAHENT - grupa formantów związanych z kontrahentami.
		/// </summary>
		private const int SHKONTRAHENT_ID = 2;
		/// <summary>
		/// SHZAWARTOSC - formanty wstawiania treści.
		/// </summary>
		private const int SHZAWARTOSC_ID = 3;
		private string SHZAWARTOSC = null;
		private int firstTemplateID = 301;
		private int lastTemplateID = 301;
		/// <summary>
		/// SHPODMIOT_NAZWA - nazwa podmiotu.
		/// </summary>
		private const int SHPODMIOT_NAZWA = 101;
		/// <summary>
		/// SHPODMIOT_NIP - NIP podmiotu.
		/// </summary>
		private const int SHPODMIOT_NIP = 102;
		/// <summary>
		/// SHPODMIOT_REGON - REGON podmiotu.
		/// </summary>
		private const int SHPODMIOT_REGON = 103;
		/// <summary>
		/// SHPODMIOT_ADRES - adres podmiotu.
		/// </summary>
		private const int SHPODMIOT_ADRES = 104;
		/// <summary>
		/// SHPODMIOT_KODPOCZTOWY - kod pocztowy podmiotu.
		/// </summary>
		private const int SHPODMIOT_KODPOCZTOWY = 105;
		/// <summary>
		/// SHPODMIOT_MIEJSCOWOSC - miejscowość podmiotu.
		/// </summary>
		private const int SHPODMIOT_MIEJSCOWOSC = 106;
		/// <summary>
		/// SHPODMIOT_PANSTWO - panstwo, w którym podmiot ma siedzibę.
		/// </summary>
		private const int SHPODMIOT_PANSTWO = 107;
		/// <summary>
		/// SHPODMIOT_TEL - telefon podmiotu.
		/// </summary>
		private const int SHPODMIOT_TEL = 108;
		/// <summary>
		/// SHPODMIOT_FAX - faks podmiotu.
		/// </summary>
		private const int SHPODMIOT_FAX = 109;
		/// <summary>
		/// SHPODMIOT_EMAIL - email podmiotu.
		/// </summary>
		private const int SHPODMIOT_EMAIL = 110;
		/// <summary>
		/// SHPODMIOT_WWW - adres strony internetowej podmiotu.
		/// </summary>
		private const int SHPODMIOT_WWW = 111;
		/// <summary>
		/// SHPODMIOT_BTWSTAW - wstawianie danych o podmiocie.
		/// </summary>
		private const int SHPODMIOT_BTWSTAW = 112;
		/// <summary>
		/// SHPODMIOT_SEP1 - pozioma linia oddzielająca.
		/// </summary>
		private const int SHPODMIOT_SEP1 = 113;
		/// <summary>
		/// SHPODMIOT_POMOC - uaktywnia stronę pomocy w przeglądarce dla formantów z grupy SHPODMIOT.
		/// </summary>
		private const int SHPODMIOT_POMOC = 114;
		/// <summary>
		/// SHKONTRAHENT_NAZWA -  nazwa filtra kontrahentów.
		/// </summary>
		private const int SHKONTRAHENT_NAZWA = 201;
		/// <summary>
		/// SHKONTRAHENT_FILTR - formant przycisku do otwarcia zaawansowanego filtra kontrahentów
		/// </summary>
		private const int SHKONTRAHENT_FILTR = 202;
		/// <summary>
		/// SHKONTRAHENT_NAZWAOK - przycisk uaktywniający filtrowanie kontrahenta.
		/// </summary>
		private const int SHKONTRAHENT_NAZWAOK = 203;
		/// <summary>
		/// SHKONTRAHENT_SELEKCJA - lista kontrahentów znajdujących się za wstawką SHKONTRAHENT_NAZWA
		/// </summary>
		private const int SHKONTRAHENT_SELEKCJA = 204;
		/// <summary>
		/// SHKONTRAHENT_SEP1 - pozioma linia oddzielająca.
		/// </summary>
		private const int SHKONTRAHENT_SEP1 = 205;
		/// <summary>
		/// SHKONTRAHENT_NAZWAPELNA - pełna nazwa kontrahenta.
		/// </summary>
		private const int SHKONTRAHENT_NAZWAPELNA = 206;
		/// <summary>
		/// SHKONTRAHENT_ADRES - adres kontrahenta.
		/// </summary>
		private const int SHKONTRAHENT_ADRES = 207;
		/// <summary>
		/// SHKONTRAHENT_KODPOCZTOWY - kod pocztowy kontrahenta.
		/// </summary>
		private const int SHKONTRAHENT_KODPOCZTOWY = 208;
		/// <summary>
		/// SHKONTRAHENT_MIEJSCOWOSC - miejscowość kontrahenta.
		/// </summary>
		private const int SHKONTRAHENT_MIEJSCOWOSC = 209;
		/// <summary>
		/// SHKONTRAHENT_PANSTWO - panstwo, w którym kontrahent ma siedzibę.
		/// </summary>
		private const int SHKONTRAHENT_PANSTWO = 210;
		/// <summary>
		/// SHKONTRAHENT_BTWSTAW - wstawianie danych o kontrahencie.
		/// </summary>
		private const int SHKONTRAHENT_BTWSTAW = 211;
		/// <summary>
		/// SHKONTRAHENT_SEP2 - pozioma linia oddzielająca.
		/// </summary>
		private const int SHKONTRAHENT_SEP2 = 212;
		/// <summary>
		/// SHKONTRAHENT_POMOC - uaktywnia stronę pomocy w przeglądarce dla formantów z grupy SHKONTRAHENT.
		/// </summary>
		private const int SHKONTRAHENT_POMOC = 213;
		#endregion
		private string khPattern = null;
		private bool doNotFillList = true;
		private DataTable khDT = null;
		private DataTable pdmDT = null;
		private int selectedKH = -1;
		private KHFilterForm khDlg = new KHFilterForm();

		DocFragmentCollection docTemp;
		/// <summary>
		/// Metoda inicjalizuje definicję formantów na podstawie zasobu XML.
		/// </summary>
		protected override void InitXmlDesc() {
			System.Reflection.Assembly _assembly;
			//wczytanie zasobu z definicją formantów
			_assembly = System.Reflection.Assembly.GetExecutingAssembly();
			using (System.IO.Stream stream = _assembly.GetManifestResourceStream("ZenleZa.GT.SmartDocs.SmartLetter.SmartLetterDef.xml"))
				//ustawienie zasobu XML jako źródła formantów
				xmlDesc.Load(stream);
		}
		/// <summary>
		/// Funkcja udostepnia nazwy formantów, tak by moga byc wyswietlone w panelu Smart Tag.
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="LocaleID">Locale ID wywołującej aplikacji.</param>
		/// <param name="Text">Tekst słowa, z którym związana jest aplikacja Smart Tag.</param>
		/// <param name="Xml">Dane XML dla słówa, z którym związana jest aplikacja Smart Tag (Document Data).</param>
		/// <param name="Target">Obiekt, związany z aplikacją Smart Tag.</param>
		/// <returns>Nazwy dla formantów w panelu Smart Tag.</returns>
		public string get_ControlCaptionFromID(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target) {
			if (ControlID < firstTemplateID)
				return base.get_ControlCaptionFromID(ControlID, ApplicationName, LocaleID, Text, Xml, Target);

			if ((ControlID >= firstTemplateID) && (ControlID <= lastTemplateID))
				return docTemp[ControlID - firstTemplateID].Title;

			return "";
		}

		/// <summary>
		/// Funkcja udostepnia ilość wszystkich formantów w sekcji, tak by na ich podstawie można było skonstruować panel Smart Tag.
		/// </summary>
		/// <param name="SmartDocName">Nazwa sekcji smart tag w Dispatch Namespace.</param>
		/// <returns>Ilość formantów w panelu Smart Tag dla danej sekcji.</returns>
		public int get_ControlCount(string SmartDocName) {
			if (SmartDocName == SHZAWARTOSC)
				return docTemp == null ? 0 : docTemp.Length;

			return base.get_ControlCount(SmartDocName);
		}
		/// <summary>
		/// Funkcja udostepnia nazwy formantów dla panelu Smart Tag.
		/// </summary>
		/// <param name="ControlID">ID wstawki, z którego należy pobrać nazwę.</param>
		/// <returns>Nazwa formantu dla panelu Smart Tag.</returns>
		public string get_ControlNameFromID(int ControlID) {
			if ((ControlID >= firstTemplateID) && (ControlID <= lastTemplateID))
				return SHZAWARTOSC + ControlID;

			return base.get_ControlNameFromID(ControlID);
		}
		/// <summary>
		/// Funkcja udostepnia typy formantów z zarejestrowanego instrumentu Dispatch Namespace.
		/// </summary>
		/// <param name="ControlID">ID formantu.</param>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="Locale">Locale ID wywołującej aplikacji.</param>
		/// <returns>Typ wskazanego formantu.</returns>
		public C_TYPE get_ControlTypeFromID(int ControlID, string ApplicationName, int Locale) {
			if ((ControlID >= firstTemplateID) && (ControlID <= lastTemplateID))
				return C_TYPE.C_TYPE_DOCUMENTFRAGMENTURL;
			
			return base.get_ControlTypeFromID(ControlID, ApplicationName, Locale);
		}

		/// <summary>
		/// Funkcja jest wykonywana w momencie kliknięcia przycisku Smart Tag.
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="Target">Obiekt, związany z klikniętym Smart Tagiem (np. aktualny dokument).</param>
		/// <param name="Text">Tekst słowa, z którym związana jest aplikacja Smart Tag.</param>
		/// <param name="Xml">Dane XML dla słówa, z którym związana jest aplikacja Smart Tag (Document Data).</param>
		/// <param name="LocaleID">Locale ID wywołującej aplikacji.</param>
		public void InvokeControl(int ControlID, string ApplicationName, object Target, string Text, string Xml, int LocaleID)
		{
			try
			{
				switch (ControlID)
				{
					case SHKONTRAHENT_NAZWAOK:
						//rozpoczęcie nowego filtrowania kontrahentów
						selectedKH = -1;
						khDT = null;
						doNotFillList = false;
						// odświeżanie panelu
						ActiveDoc.SmartDocument.RefreshPane();
						break;
					case SHPODMIOT_BTWSTAW:
						// ładowanie danych o podmiocie do formantów smart tag
						FillPdmData(false);
						break;
					case SHKONTRAHENT_BTWSTAW:
						if (khDT == null || selectedKH == -1)
							MessageBox.Show("Nie wybrano kontrahenta.", "ZenleZa GT");
						else
						{
							ZenlezaValue2Doc("customer/name", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_NAZWAPELNA));
							ZenlezaValue2Doc("customer/address/street", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_ADRES));
							ZenlezaValue2Doc("customer/address/postcode", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_KODPOCZTOWY));
							ZenlezaValue2Doc("customer/address/city", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_MIEJSCOWOSC));
						}
						break;
					case SHKONTRAHENT_FILTR:
						// uruchomienie dialogu zaawansowanego filtrowania
						if (khDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							// zerowanie wszystkich wartości, ktore były przefiltrowane
							selectedKH = -1;
							khDT = null;
							doNotFillList = false;
							// odświeżanie panelu
							ActiveDoc.SmartDocument.RefreshPane();
						}
						break;
				}
				
				if ((ControlID >= firstTemplateID) && (ControlID <= lastTemplateID))
				{
					ZenlezaValue2Doc("content", docTemp[ControlID - firstTemplateID].Content);
				}
			}
			catch (System.Exception ex)
			{
				excMan.Publish(ex);
			}
		}
		/// <summary>
		/// Funkcja wykonuje obsługę zmiany wybranego elementu na liście, lub kombo.
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="Target">Obiekt, związany z klikniętym Smart Tagiem (np. aktualny dokument).</param>
		/// <param name="Selected">Numer wybranego elementu.</param>
		/// <param name="Value">Wartość wybranego elementu.</param>
		public void OnListOrComboSelectChange(int ControlID, object Target, int Selected, string Value)
		{
			try
			{
				switch (ControlID)
				{
					case SHKONTRAHENT_SELEKCJA:
						if (Value == "*** Wciśnij \"Pokaż listę\".***")
							return;
						// zapamiętywanie zaznaczonego kontrahenta
						selectedKH = Selected;
						// odczyt id kontrahenta z drugiego od tyłu elementu
						string khid = Value;
						int i = khid.LastIndexOf('(');
						khid = khid.Substring(i + 1, khid.Length - i - 2);

						StringBuilder sql = new StringBuilder();
						sql.Append("select adr_Adres, adr_Kod, adr_Miejscowosc, pa_Nazwa, ");
						sql.Append(" adr_NazwaPelna, adr_Nazwa ");
						sql.Append(" from kh__Kontrahent inner join ");
						sql.Append(" (adr__Ewid inner join sl_Panstwo on adr_IdPanstwo = pa_Id) ");
						sql.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
						sql.AppendFormat(" where adr_TypAdresu = 1 and kh_Symbol = '{0}'", dataMan.ValidParam(khid));
						khDT = dataMan.FillDataTable(sql.ToString());

						// odświeżanie panelu
						ActiveDoc.SmartDocument.RefreshPane();
						break;
				}
			}
			catch (System.Exception ex)
			{
				excMan.Publish(ex);
			}
		}

		/// <summary>
		/// Funkcja wykonuje obsługę zmiany wartości w polu tekstowym.
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="Target">Obiekt, związany z klikniętym Smart Tagiem (np. aktualny dokument).</param>
		/// <param name="Value">Wartość wpisana w pole tekstowe.</param>
		public void OnTextboxContentChange(int ControlID, object Target, string Value)
		{
			switch (ControlID)
			{
				// podmiot
				case SHPODMIOT_NAZWA:
					if (pdmDT != null)
						pdmDT.Rows[0][0] = Value;				
					break;
				case SHPODMIOT_NIP:
					if (pdmDT != null)
						pdmDT.Rows[0][2] = Value;
					break;
				case SHPODMIOT_REGON:
					if (pdmDT != null)
						pdmDT.Rows[0][3] = Value;
					break;
				case SHPODMIOT_ADRES:
					if (pdmDT != null)
						pdmDT.Rows[0][4] = Value;
					break;
				case SHPODMIOT_KODPOCZTOWY:
					if (pdmDT != null)
						pdmDT.Rows[0][5] = Value;
					break;
				case SHPODMIOT_MIEJSCOWOSC:
					if (pdmDT != null)
						pdmDT.Rows[0][6] = Value;
					break;
				case SHPODMIOT_PANSTWO:
					if (pdmDT != null)
						pdmDT.Rows[0][7] = Value;
					break;
				case SHPODMIOT_TEL:
					if (pdmDT != null)
						pdmDT.Rows[0][8] = Value;
					break;
				case SHPODMIOT_FAX:
					if (pdmDT != null)
						pdmDT.Rows[0][9] = Value;
					break;
				case SHPODMIOT_EMAIL:
					if (pdmDT != null)
						pdmDT.Rows[0][10] = Value;
					break;
				case SHPODMIOT_WWW:
					if (pdmDT != null)
						pdmDT.Rows[0][11] = Value;
					break;
				// kontrahent
				case SHKONTRAHENT_NAZWAPELNA:
					if (khDT != null)
						khDT.Rows[0][4] = Value;
					break;
				case SHKONTRAHENT_ADRES:
					if (khDT != null)
						khDT.Rows[0][0] = Value;
					break;
				case SHKONTRAHENT_KODPOCZTOWY:
					if (khDT != null)
						khDT.Rows[0][1] = Value;
					break;
				case SHKONTRAHENT_MIEJSCOWOSC:
					if (khDT != null)
						khDT.Rows[0][2] = Value;
					break;
				case SHKONTRAHENT_PANSTWO:
					if (khDT != null)
						khDT.Rows[0][3] = Value;
					break;
				// kontrahent
				case SHKONTRAHENT_NAZWA:
					//zerowanie filtrowania
					doNotFillList = false;
					// wartość, po której należy przefiltrować kontrahentów
					khPattern = Value;
					break;
			}
		}

		/// <summary>
		/// Funkcja dostarczająca wartości wyświetlane w polu tekstowym.
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="LocaleID">Locale ID wywołującej aplikacji.</param>
		/// <param name="Text">Tekst słowa, z którym związana jest aplikacja Smart Tag.</param>
		/// <param name="Xml">Dane XML dla słówa, z którym związana jest aplikacja Smart Tag (Document Data).</param>
		/// <param name="Target">Obiekt, związany z klikniętym Smart Tagiem (np. aktualny dokument).</param>
		/// <param name="Props">Interfejs właściwości SmartTag.</param>
		/// <param name="Value">Wartości wyswietlane w polu tekstowym.</param>
		public void PopulateTextboxContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Value) {
			switch (ControlID) {
				// podmiot
				case SHPODMIOT_NAZWA:
					if (pdmDT != null) {
						Value = (string)pdmDT.Rows[0][0];
						if (Value.Length == 0)
							Value = (string)pdmDT.Rows[0][1]; // nazwaPelna jest pusta więc zapisuję w niej nazwę
					}
					break;
				case SHPODMIOT_NIP:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][2];
					break;
				case SHPODMIOT_REGON:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][3];
					break;
				case SHPODMIOT_ADRES:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][4];
					break;
				case SHPODMIOT_KODPOCZTOWY:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][5];
					break;
				case SHPODMIOT_MIEJSCOWOSC:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][6];
					break;
				case SHPODMIOT_PANSTWO:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][7];
					break;
				case SHPODMIOT_TEL:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][8];
					break;
				case SHPODMIOT_FAX:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][9];
					break;
				case SHPODMIOT_EMAIL:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][10];
					break;
				case SHPODMIOT_WWW:
					if (pdmDT != null)
						Value = (string)pdmDT.Rows[0][11];
					break;
				// kontrahent
				case SHKONTRAHENT_NAZWAPELNA:
					if (khDT != null) {
						if (!khDT.Rows[0].IsNull(4))
							Value = (string)khDT.Rows[0][4];
						if (Value.Length == 0)
							Value = (string)khDT.Rows[0][5]; // nazwaPelna jest pusta więc zapisuję w niej nazwę
					}
					break;
				case SHKONTRAHENT_ADRES:
					if (khDT != null)
						Value = (string)khDT.Rows[0][0];
					break;
				case SHKONTRAHENT_KODPOCZTOWY:
					if (khDT != null)
						Value = (string)khDT.Rows[0][1];
					break;
				case SHKONTRAHENT_MIEJSCOWOSC:
					if (khDT != null)
						Value = (string)khDT.Rows[0][2];
					break;
				case SHKONTRAHENT_PANSTWO:
					if (khDT != null)
						Value = (string)khDT.Rows[0][3];
					break;
				// kontrahent
				case SHKONTRAHENT_NAZWA:
					// jeśli nie mamy wartości w filtrze kontrahenta to wartością ma być domyślny "*"
					if (khPattern == null || khPattern.Trim().Length == 0)
						khPattern = "*";
					Value = khPattern;
					break;
			}
		}

		/// <summary>
		/// Funkcja wykonywana na rzecz wstawki szablonu
		/// </summary>
		/// <param name="ControlID">UniqueID instrumentu Dispatch Namespace</param>
		/// <param name="ApplicationName">Aplikacja wywołująca</param>
		/// <param name="LocaleID">Locale ID aplikacji wywołującej</param>
		/// <param name="Text">Tekst słowa, na podstawie którego zwrócono właściwość Smart Tag</param>
		/// <param name="Xml">Dane XML dla słówa, na podstawie którego zwrócono właściwość Smart Tag (Document Data).<para>Zawartość elementu Data dokumentu XML Actions:</para><para><code>&lt;Document CompareText="0"&gt;...&lt;/Document&gt;</code></para> 
		/// </param>
		/// <param name="Target">Obiekt związany z aplikacją (np. aktualny dokument)</param>
		/// <param name="Props">Interfejs właściwości ISmartDocProperties</param>
		/// <param name="DocumentFragment">XML fragment dokumentu</param>
		public void PopulateDocumentFragment(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string DocumentFragment) {
			if ((ControlID >= firstTemplateID) && (ControlID <= lastTemplateID))
				DocumentFragment = docTemp[ControlID - firstTemplateID].Description;
		}

		/// <summary>
		/// Funkcja dokładająca treści do dynamicznego formantu ListBox lub Combobox.
		/// Funkcja wywoływana jest w wyniku ponownego wywołania panelu Smart Tag
		/// </summary>
		/// <param name="ControlID">ID Formantu.</param>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="LocaleID">Locale ID wywołującej aplikacji.</param>
		/// <param name="Text">Tekst słowa, z którym związana jest aplikacja Smart Tag.</param>
		/// <param name="Xml">Dane XML dla słówa, na podstawie którego zwrócono właściwość Smart Tag (Document Data).<para>Zawartość elementu Data dokumentu XML Actions:</para><para><code>&lt;Document CompareText="0"&gt;...&lt;/Document&gt;</code></para> 
		/// </param>
		/// <param name="Target">Obiekt, związany z aplikacją Smart Tag (np. aktualny dokument).</param>
		/// <param name="Props">Interfejs właściwości SmartTag.</param>
		/// <param name="List">Lista wartości, które zostaną wyświetlone w formancie.</param>
		/// <param name="Count">Ilość elementów w formancie.</param>
		/// <param name="InitialSelected">Numer domyślnie wybranej wartości w formancie (początek listy = 0).</param>
		public void PopulateListOrComboContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref System.Array List, ref int Count, ref int InitialSelected)
		{
			try
			{
				switch (ControlID)
				{
					case SHKONTRAHENT_SELEKCJA:
						// gdy flaga ustawiona na true oznacza to, że wcześniej wyfiltrowaliśmy kontrahentów i zawartość tej listy musi istnieć w obiekcie wskazywanym za pomocą List
						if (doNotFillList || khPattern == null || khPattern.Trim().Length == 0)
						{
							List = System.Array.CreateInstance(System.Type.GetType("System.String"), 2);
							List.SetValue("*** Wciśnij \"Pokaż listę\".***", 0);
							List.Initialize();
							Count = 1;
							InitialSelected = -1;
							return;
						}
						Props.Write("IsEditable", "False");

						// liczenie kontrahentów, będących na starcie okna zawsze wszystkimi
						StringBuilder sql = new StringBuilder();
						sql.Append("select count(kh_Symbol) ");
						sql.Append(" from kh__Kontrahent inner join adr__Ewid ");
						sql.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
						sql.AppendFormat(" where adr_TypAdresu = 1 and {0}", khDlg.Where);
						if (khPattern.Trim().CompareTo("*") != 0)
							sql.AppendFormat(" and (kh_Symbol like '%{0}%' or adr_Nazwa like '%{0}%' or adr_NazwaPelna like '%{0}%')", dataMan.ValidParam(khPattern));

						int count = (int)dataMan.ExecuteScalar(sql.ToString());

						// zliczamy dodatkowy element na stringa wypisującego komunikat
						List = System.Array.CreateInstance(System.Type.GetType("System.String"), count + 1);
						List.Initialize();

						if (count > 0)
						{
							sql = new StringBuilder();
							sql.Append("select kh_Symbol, adr_NazwaPelna, adr_Nazwa ");
							sql.Append(" from kh__Kontrahent inner join adr__Ewid ");
							sql.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
							sql.AppendFormat(" where adr_TypAdresu = 1 and {0}", khDlg.Where);
							if (khPattern.Trim().CompareTo("*") != 0)
								sql.AppendFormat(" and (kh_Symbol like '%{0}%' or adr_Nazwa like '%{0}%' or adr_NazwaPelna like '%{0}%')", dataMan.ValidParam(khPattern));

							DataTable dt = dataMan.FillDataTable(sql.ToString());

							int index = 0;
							foreach (DataRow row in dt.Rows)
							{
								string symbol = (string)row[0];
								string name = Convert.ToString(row[1]);
								if (name.Length == 0)
									name = (string)row[2];
								StringBuilder sb = new StringBuilder();
								sb.AppendFormat("{0} ({1})", name, symbol);
								List.SetValue(sb.ToString(), index);
								index++;
							}
						}

						Count = count;
						InitialSelected = selectedKH;
						break;
					}
			}
			catch (System.Exception ex)
			{
				excMan.Publish(ex);
			}
		}
		/// <summary>
		/// Funkcja wywoływana w momencie załączenia instrumentu Dispatch Namespace. Funkcja
		/// inicjuje wartości formantów oraz podłączenie bazy danych.
		/// </summary>
		/// <param name="ApplicationName">Aplikacja wywołująca.</param>
		/// <param name="Document">Instancja rozwiązania Smart Tag.</param>
		/// <param name="SolutionPath">Ścieżka rozwiązania Smart Tag.</param>
		/// <param name="SolutionRegKeyRoot">Klucz rejestru rozwiązania Smart Tag.</param>
		public void SmartDocInitialize(string ApplicationName, object Document, string SolutionPath, string SolutionRegKeyRoot)
		{
			base.SmartDocInitialize(ApplicationName, Document, SolutionPath, SolutionRegKeyRoot);
			// ustalenie nazwy sekcji etykiet
			System.Xml.XmlNode node = xmlDesc.SelectSingleNode("//section[@id=\"" + SHZAWARTOSC_ID + "\"]");
			StringBuilder sb = new StringBuilder();
			if (node != null)
			{
				sb.Append(NAMESPACE);
				sb.Append("#");
				sb.Append(node.Attributes["name"].Value);
			}
			else
				sb.AppendFormat("{0}#content", NAMESPACE);
			SHZAWARTOSC = sb.ToString();

			// obsługa logowania błędów
			string log = cfgMan["/cfg/smartletter/errorlog"];
			if (log != null)
				excMan.Append(new ZenleZa.GT.Errors.XmlLogPublisher("ZenleZa.GT.SmartDocs.SmartLetter", log, false));
			excMan.Append(this);

			try
			{
				ActiveDoc.Application.StatusBar = "Logowanie do systemu ZenleZa GT, proszę czekać...";

				int[] ids = new int[] { 1, 2, 4, 10, 1301, 1402 };
				cfgMan.SetRequiredRights(ids);

				dataMan.CreateConnection();

				#region zapytania sql

				// pobranie danych podmiotu z bazy danych
				StringBuilder sql = new StringBuilder();
				sql.Append("select adr_NazwaPelna, adr_Nazwa, adr_NIP, pd_REGON, ");
				sql.Append(" adr_Adres, adr_Kod, adr_Miejscowosc, pa_Nazwa, ");
				sql.Append(" adr_Telefon, adr_Faks, pd_Email, pd_WWW ");
				sql.Append(" from pd__Podmiot inner join ");
				sql.Append(" (adr__Ewid inner join sl_Panstwo on adr_IdPanstwo = pa_ID) ");
				sql.Append(" on adr_IdObiektu = pd__Podmiot.pd_Id where adr_TypAdresu = 8");

				pdmDT = dataMan.FillDataTable(sql.ToString());

				#endregion

				StringBuilder info = new StringBuilder();
				info.AppendFormat("Zalogowany do systemu ZenleZa GT, Serwer: {0},  Podmiot: {1}",
					dataMan.ValidParam(cfgMan.dbServerName), dataMan.ValidParam(cfgMan.pdmName));
				ActiveDoc.Application.StatusBar = info.ToString();

				FillPdmData(true);

				// pobranie plików z treściami listów
				docTemp = new DocFragmentCollection("smartletter", SolutionPath);
				lastTemplateID = firstTemplateID + docTemp.Length - 1;

			}
			catch (System.Exception ex)
			{
				excMan.Publish(ex);
			}
		}

		private void FillPdmData(bool initial)
		{
			string name;
			if (initial)
			{
				name = (string)pdmDT.Rows[0][0];
				if (name.Length == 0)
					name = (string)pdmDT.Rows[0][1]; // nazwaPelna jest pusta więc zapisuję w niej nazwę
			}
			else
				name = GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_NAZWA);
			ZenlezaValue2Doc("organization/name", name);
			ZenlezaValue2Doc("organization/nip", initial ? (string)pdmDT.Rows[0][2] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_NIP));
			ZenlezaValue2Doc("organization/regon", initial ? (string)pdmDT.Rows[0][3] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_REGON));
			ZenlezaValue2Doc("organization/address/street", initial ? (string)pdmDT.Rows[0][4] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_ADRES));
			ZenlezaValue2Doc("organization/address/postcode", initial ? (string)pdmDT.Rows[0][5] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_KODPOCZTOWY));
			ZenlezaValue2Doc("organization/address/city", initial ? (string)pdmDT.Rows[0][6] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_MIEJSCOWOSC));
			ZenlezaValue2Doc("organization/address/country", initial ? (string)pdmDT.Rows[0][7] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_PANSTWO));
			ZenlezaValue2Doc("organization/phone", initial ? (string)pdmDT.Rows[0][8] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_TEL));
			ZenlezaValue2Doc("organization/fax", initial ? (string)pdmDT.Rows[0][9] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_FAX));
			ZenlezaValue2Doc("organization/email", initial ? (string)pdmDT.Rows[0][10] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_EMAIL));
			ZenlezaValue2Doc("organization/www", initial ? (string)pdmDT.Rows[0][11] : GetValueFromControl(SHPODMIOT_ID, SHPODMIOT_WWW));


		}
	}
}
