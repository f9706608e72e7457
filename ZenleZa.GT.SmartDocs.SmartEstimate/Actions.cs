/*
 * Drives a Word smart document task pane for an estimate document. Office calls the ISmartDocument
 * members to fill the pane's controls, to report text and list changes, and to run its buttons.
 * The two sections, SHKONTRAHENT_ID and SHZAWARTOSC_ID, work the same way. A pattern box and a
 * filter dialog feed a SQL query that fills a selection list, and picking an entry loads one
 * record into khListDT or twDT, which the Populate methods read back into the text boxes after
 * RefreshPane. Edits typed into those boxes are written back into the cached first row, and the
 * buttons copy control values into the document's XML nodes and table rows. SmartDocInitialize
 * must run first, because it creates both filter dialogs and opens the database connection that
 * every later query relies on.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

using Microsoft.Office.Interop.SmartTag;
using Word = Microsoft.Office.Interop.Word;

namespace ZenleZa.GT.SmartDocs.SmartEstimate
{
    /// <summary>
    /// Akcje dokumentu SmartEstimate.
    /// </summary>
    public class Actions : WordSmartDocBase, ISmartDocument
    {
        // Identyfikatory komponentow okienka panelu zadan.
        private const int SHKONTRAHENT_ID = 1;
        /// <summary>
        /// The two section IDs are passed as the first argument to GetValueFromControl, paired with
        /// one of the control IDs below.
        /// </summary>
        private const int SHZAWARTOSC_ID =  2;

        /// <summary>
        /// Controls of the first section use IDs in the 100 range. Every switch in this class
        /// dispatches on these values, so two controls sharing a number would land in the same
        /// case.
        /// </summary>
        private const int SHKONTRAHENT_NAZWA = 101;
        private const int SHKONTRAHENT_FILTR = 102;
        private const int SHKONTRAHENT_NAZWAOK = 103;
        private const int SHKONTRAHENT_SELEKCJA = 104;
        private const int SHKONTRAHENT_SEP1 = 105;
        private const int SHKONTRAHENT_LAB1 = 106;
        private const int SHKONTRAHENT_NAZWAPELNA = 107;
        private const int SHKONTRAHENT_ADRES = 108;
        private const int SHKONTRAHENT_KODPOCZTOWY = 109;
        private const int SHKONTRAHENT_MIEJSCOWOSC = 110;
        private const int SHKONTRAHENT_PANSTWO = 111;
        private const int SHKONTRAHENT_SEP2 = 112;
        private const int SHKONTRAHENT_CTLABEL = 113;
        private const int SHKONTRAHENT_CTNAME = 114;
        private const int SHKONTRAHENT_CTPHONE = 115;
        private const int SHKONTRAHENT_CTEMAIL = 116;
        private const int SHKONTRAHENT_BTWSTAW = 117;
        private const int SHKONTRAHENT_SEP3 = 118;
        private const int SHKONTRAHENT_POMOC = 119;

        /// <summary>
        /// Controls of the second section use the 200 range. The selection, price type and unit
        /// controls here reach OnListOrComboSelectChange, while the buttons reach InvokeControl.
        /// </summary>
        private const int SHZAWARTOSC_TOWAR = 201;
        private const int SHZAWARTOSC_FILTR = 202;
        private const int SHZAWARTOSC_TOWAROK = 203;
        private const int SHZAWARTOSC_SELEKCJA = 204;
        private const int SHZAWARTOSC_SEP1 = 205;
        private const int SHZAWARTOSC_LAB1 = 206;
        private const int SHZAWARTOSC_NAZWA = 207;
        private const int SHZAWARTOSC_ILOSC = 208;
        private const int SHZAWARTOSC_JEDNOSTKA = 209;
        private const int SHZAWARTOSC_CENA = 210;
        private const int SHZAWARTOSC_CENATYP = 211;
        private const int SHZAWARTOSC_WARTOSC = 212;
        private const int SHZAWARTOSC_BTWSTAW = 213;
        private const int SHZAWARTOSC_BTZMIEN = 214;
        private const int SHZAWARTOSC_BTUSUN = 215;
        private const int SHZAWARTOSC_SEP2 = 216;
        private const int SHZAWARTOSC_POMOC = 217;

        /// <summary>
        /// Loads the pane definition into xmlDesc from an XML file embedded in this assembly.
        /// GetManifestResourceStream returns null when the resource name, which includes the
        /// namespace prefix, does not match an embedded file exactly.
        /// </summary>
        protected override void InitXmlDesc()
        {
            // Skrypt tworzacy strukture katalogowa w pliku xml.
            System.Reflection.Assembly ass = System.Reflection.Assembly.GetExecutingAssembly();
            // The using block closes the resource stream as soon as Load has read it.
            using (System.IO.Stream defStream = ass.GetManifestResourceStream("ZenleZa.GT.SmartDocs.SmartEstimate.SmartEstimateDef.xml"))
                xmlDesc.Load(defStream);
        }
        /// <summary>
        /// Holds the record loaded by FillKHData, and only its first row is ever read or written.
        /// Columns are addressed by position in that query's select list: 0 adr_Adres, 1 adr_Kod, 2
        /// adr_Miejscowosc, 3 pa_Nazwa, 4 Pracownik, 5 pk_Telefon, 6 pk_EMail, 7 kh_Id, 8
        /// adr_NazwaPelna and 9 adr_Nazwa. It stays null until an entry is picked, and the filter
        /// button sets it back to null.
        /// </summary>
        private DataTable khListDT;
        /// <summary>
        /// Receives the rows that fill the second section's selection list. It is cleared each time
        /// that list is repopulated and set to null when the filter changes.
        /// </summary>
        private DataTable twListDT;
        /// <summary>
        /// Holds the row loaded by FillTowarData: 0 tw_Nazwa, 1 tw_JednMiary, 2 the chosen gross
        /// price column and 3 that price's currency column. It stays null until an entry is picked
        /// or typed.
        /// </summary>
        private DataTable twDT;

        /// <summary>
        /// Grows by twIlosc * twCena on each successful insert, and nothing in this class lowers
        /// it.
        /// </summary>
        decimal totalValue = 0;

        /// <summary>
        /// Parsed quantity of the current entry. Only edits to SHZAWARTOSC_ILOSC set it, and text
        /// that cannot be parsed resets it to 0.
        /// </summary>
        decimal twIlosc = 0;
        /// <summary>
        /// Current unit price, converted to the local currency by FillTowarData and overwritten by
        /// edits to SHZAWARTOSC_CENA. SHZAWARTOSC_WARTOSC always shows twIlosc * twCena.
        /// </summary>
        decimal twCena = 0;

        /// <summary>
        /// Set from dataMan.LoggedUser after the connection opens and written to the "createdby"
        /// node.
        /// </summary>
        private string documentCreator;
        //Wybrany element listy.
        private int selectedKH = -1;
        /// <summary>
        /// selectedTW, selectedPR and selectedJDN follow the same rule as selectedKH. Each keeps
        /// the Selected index Office reported and hands it back as InitialSelected, so a rebuilt
        /// list reopens on the same entry. -1 means nothing is chosen.
        /// </summary>
        private int selectedTW = -1;
        private int selectedPR = -1;
        private int selectedJDN = -1;
        /// <summary>
        /// Symbol cut from the chosen list entry or found by typing. It keys FillTowarData and the
        /// unit queries, and it must be non-null before the insert and change buttons act.
        /// </summary>
        private string selectedSymbol = null;
        /// <summary>
        /// Text of the chosen price type entry. GetPriceTypeFields compares it against tw_Parametr
        /// columns 9 to 18 to decide which price column to load.
        /// </summary>
        private string selectedPriceType = null;
        /// <summary>
        /// Both dialogs are created in SmartDocInitialize. Their Where text is pasted into every
        /// list and lookup query of its section, so it must be a valid SQL condition.
        /// </summary>
        private KHFilterForm khDlg;
        private TWFilterForm twDlg;
        /// <summary>
        /// Starts false and is set true after the first successful insert in the first section.
        /// From then on get_ControlCaptionFromID returns "Zmień" instead of "Wstaw".
        /// </summary>
        private bool isKHDataFilled = false;
        /// <summary>
        /// Text typed in SHKONTRAHENT_NAZWA. Null or blank shows the placeholder entry, and "*"
        /// lists every record the filter allows.
        /// </summary>
        private string khPattern = null;
        /// <summary>
        /// When true, PopulateListOrComboContent shows the placeholder instead of querying. The
        /// handlers in this class only ever clear it.
        /// </summary>
        private bool doNotFillListKH = false;
        private string twPattern = null;
        private bool doNotFillListTW = false;

        #region ISmartDocument Members
                
        /// <summary>
        /// Only SHKONTRAHENT_BTWSTAW gets a caption that depends on state. Every other control's
        /// caption comes from the base class.
        /// </summary>
        public string get_ControlCaptionFromID(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target)
        {
            if (ControlID == SHKONTRAHENT_BTWSTAW)
                if (!isKHDataFilled)
                    return "Wstaw";
                else
                    return "Zmień";
            else
                return base.get_ControlCaptionFromID(ControlID, ApplicationName, LocaleID, Text, Xml, Target);
        }

        /// <summary>
        /// Office calls this when a pane button is pressed. Hosts other than the version string
        /// checked below get no action at all, and any exception thrown inside the switch is passed
        /// to excMan.Publish.
        /// </summary>
        public void InvokeControl(int ControlID, string ApplicationName, object Target, string Text, string Xml, int LocaleID)
        {
            if (ApplicationName != "Word.Application.11")
                return;
            ActiveDoc.Application.StatusBar = "Pobieranie danych, proszę czekać...";
            try
            {
                switch (ControlID)
                {
                    // Filtr kontrahentow.
                    case SHKONTRAHENT_FILTR:
                        // Cancelling the dialog changes nothing. OK clears the selection and the
                        // cached record, then rebuilds the pane, so the list is queried again with
                        // the new khDlg.Where.
                        if (khDlg.ShowDialog() != DialogResult.OK)
                            break;
                        selectedKH = -1;
                        khListDT = null;
                        doNotFillListKH = false;
                        ActiveDoc.SmartDocument.RefreshPane();
                        break;
                    // Rebuilds the pane so PopulateListOrComboContent queries again with the
                    // pattern typed so far.
                    case SHKONTRAHENT_NAZWAOK:
                        doNotFillListKH = false;
                        ActiveDoc.SmartDocument.RefreshPane();
                        break;
                    // Filtr towarow.
                    case SHZAWARTOSC_FILTR:
                        // Same flow as the first filter button. twListDT is reset, but twDT and
                        // the detail boxes keep their current record.
                        if (twDlg.ShowDialog() != DialogResult.OK)
                            break;
                        selectedTW = -1;
                        twListDT = null;
                        doNotFillListTW = false;
                        ActiveDoc.SmartDocument.RefreshPane();
                        break;
                    case SHZAWARTOSC_TOWAROK:
                        doNotFillListTW = false;
                        ActiveDoc.SmartDocument.RefreshPane();
                        break;
                    case SHKONTRAHENT_BTWSTAW:
                        {
                            // Needs both a loaded record and a list index. Without them the
                            // document is left as it is.
                            if (khListDT == null || selectedKH == -1)
                            {
                                MessageBox.Show("Nie wybrano kontrahenta.", "ZenleZa GT");
                                break;
                            }
                            //Wypelnienie danych kontrahenta.
                            ZenlezaValue2Doc("customer/name", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_NAZWAPELNA));
                            ZenlezaValue2Doc("customer/address/street", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_ADRES));
                            ZenlezaValue2Doc("customer/address/postcode", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_KODPOCZTOWY));
                            ZenlezaValue2Doc("customer/address/city", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_MIEJSCOWOSC));

                            ZenlezaValue2Doc("customer/contact/name", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_CTNAME));
                            // A non-blank phone gets the label prefix, so "123 456" becomes
                            // "Telefon: 123 456". A blank one is written as an empty string, so no
                            // bare label appears.
                            string phone = GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_CTPHONE);
                            if (phone != null && phone.Trim().Length != 0)
                            {
                                phone = "Telefon: " + phone;
                                ZenlezaValue2Doc("customer/contact/phone", phone);
                            }
                            else
                                ZenlezaValue2Doc("customer/contact/phone", "");
                            ZenlezaValue2Doc("customer/contact/email", GetValueFromControl(SHKONTRAHENT_ID, SHKONTRAHENT_CTEMAIL));

                            // From now on the insert button reads "Zmień" (see
                            // get_ControlCaptionFromID).
                            isKHDataFilled = true;
                            break;
                        }
                    // Dodanie towaru do kosztorysu.
                    case SHZAWARTOSC_BTWSTAW:
                        {
                            // Inserting needs a loaded entry. A symbol chosen in the list or
                            // matched by typing satisfies this.
                            if (twDT == null || selectedSymbol == null)
                            {
                                MessageBox.Show("Nie wprowadzono danych towaru. Wybierz towar.", "Kosztorys", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                break;
                            }

                            // Target is cast to a Word range, and its first XML node is the row
                            // element. That node is used as is when the last item row is still
                            // empty.
                            Word.Range contentRange = (Word.Range)Target;
                            
                            // Pobieramy wkleja XML kosztorysu w miejscu kursora
                            Word.XMLNode selXMLNode = contentRange.XMLNodes[1];

                            // Pobieramy wartosci do dodania ze stanu rozgrywu programu
                            string twName = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_NAZWA);
                            // All four values are read from the pane controls, so anything the
                            // user changed in the boxes is what lands in the row.
                            string twUnit = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_JEDNOSTKA);
                            string twPrice = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_CENA);
                            
                            // A quantity of exactly zero asks for confirmation, and answering No
                            // leaves the document untouched.
                            string twQuantity = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_ILOSC);
                            // Convert.ToDecimal throws on text it cannot parse, which ends the
                            // insert through the outer catch.
                            if (Convert.ToDecimal(twQuantity) == 0)
                                if (MessageBox.Show("Ilość jednostek towaru wynosi 0,00. Kontynuować ?", "Kosztorys", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                    break;

                            // The value box is filled with ToString("C"), so the currency symbol
                            // is stripped before parsing. For example, "37,50 zł" becomes "37,50",
                            // which parses to 37.50 under a culture using zł and a comma decimal
                            // separator.
                            string twValue = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_WARTOSC);
                            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                            twValue = twValue.Replace(nfi.CurrencySymbol,"").Trim();
                            decimal twValueDec = Convert.ToDecimal(twValue);
                            // A zero value asks for confirmation in the same way, showing the
                            // amount in currency format.
                            if (twValueDec == 0)
                            {
                                StringBuilder message = new StringBuilder();
                                message.AppendFormat("Wartość towaru wynosi {0}. Kontynuować ?", twValueDec.ToString("C"));
                                if (MessageBox.Show(message.ToString(), "Kosztorys", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                    break;
                            }

                            // The row before the table's last row is the newest item row. With 5
                            // rows, row 4 is selected, and the last row is only refreshed further
                            // down.
                            Word.Selection currentSel = contentRange.Application.Selection;
                            //Maksymalnie ustawiamy sie na ostatni wiersz kosztorysu.
                            currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count - 1].Select();
                            Word.Row NewRow = currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count - 1];
                            // Word cell text ends with the end-of-cell mark "\a", which is removed
                            // after trimming. An empty first cell means the row is blank and is
                            // filled in place without inserting a new one.
                            string test = NewRow.Range.Cells[1].Range.Text.Trim();
                            test = test.Replace("\a","");
                            // Sprawdzamy czy test zawiera dane, jezeli nie zawiera danych wstawiamy od razu w te miejsce.

                            if (test.Length != 0)
                            {
                                // Wstawiamy wiersz ponizej. W nasz czyste miejsce.
                                Object rows = 1; //wartosc rows musi byc referencja !!!
                                // After the insert the new row becomes the row before the last
                                // one, and it is selected again below.
                                currentSel.InsertRowsBelow(ref rows);

                                // Ustawiamy sie na nowo wstawiony wiersz
                                currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count - 1].Select();
                                
                                // The new row's XML node is empty, so child nodes are added on
                                // cells 1 to 4 in the order name, quantity, unit, unitcost. The
                                // 1-based ChildNodes indexes used further down depend on that
                                // order.
                                selXMLNode = currentSel.Rows.Last.Range.XMLNodes[1];
                                // Wstawiamy nowe nody EMPTY tak jak dla reszty wstawionych wierszy.
                                Object nodeRange1 = currentSel.Rows[1].Cells[1].Range;
                                // Each Add takes its cell range by ref, as the COM interop
                                // signature requires an object reference.
                                selXMLNode.ChildNodes.Add("name", NAMESPACE, ref nodeRange1);
                                Object nodeRange2 = currentSel.Rows[1].Cells[2].Range;
                                selXMLNode.ChildNodes.Add("quantity", NAMESPACE, ref nodeRange2);
                                Object nodeRange3 = currentSel.Rows[1].Cells[3].Range;
                                selXMLNode.ChildNodes.Add("unit", NAMESPACE, ref nodeRange3);
                                Object nodeRange4 = currentSel.Rows[1].Cells[4].Range;
                                selXMLNode.ChildNodes.Add("unitcost", NAMESPACE, ref nodeRange4);
                                Object nodeRange5 = currentSel.Rows[1].Cells[5].Range;
                                
                                // Sprawdzamy czy istnieja dzieci wezla value.
                                bool flaga = false;
                                // Looks for an existing "value" child. If enumeration throws
                                // InvalidCastException, the exception goes to the debug publisher
                                // and the node counts as missing.
                                Word.Range rng = null;
                                try
                                {
                                    foreach (Word.XMLNode ch in selXMLNode.ChildNodes)
                                    {
                                        if (ch.BaseName == "value")
                                        {
                                            flaga = true;
                                            rng = ch.Range;
                                            break;
                                        }
                                    }
                                }
                                catch (InvalidCastException exc)
                                {
                                    excMan.Publish(exc, new Errors.DebugPublisher());
                                }
                                
                                // Jezeli wezel value nie istnieje to go stworz
                                if (!flaga)
                                {
                                   // A missing "value" node is created on cell 5, and its range is
                                   // where the formula field goes.
                                   rng = selXMLNode.ChildNodes.Add("value", NAMESPACE, ref nodeRange5).Range;
                                }
                                
                                /////////////////////////////////////////////////
                                // Tworzymy kod pola

                                int fieldRow = currentSel.Tables[1].Rows.Count - 1;                       //rzad 
                                // fieldRow is the new row's number. With fieldRow = 4 the code
                                // reads B4*D4, multiplying the quantity in column B by the unit
                                // cost in column D of the same row. The picture uses a
                                // non-breaking space as the thousands separator and puts negative
                                // amounts in parentheses.
                                StringBuilder code = new StringBuilder();                                 // wartosc
                                code.AppendFormat("B{0}*D{0} \\# \"#\u00A0##0,00 zł;(#\u00A0##0,00 zł)\" \\*MERGEFORMAT", fieldRow);

                                // A formula field is created with the preserve-format flag set, to
                                // keep the MERGEFORMAT switch in effect.
                                Object fieldType = Word.WdFieldType.wdFieldFormula;                       // Typ pola
                                Object fieldCode = code.ToString();
                                Object fieldPreserveFormat = true;

                                // The field goes into the value node when one was found or added,
                                // and otherwise into the row node's range.
                                if (rng != null)
                                    contentRange = rng;
                                else
                                    contentRange = selXMLNode.Range;

                                Object fieldPosition = Word.WdCollapseDirection.wdCollapseStart;
                                // Collapsing to the start makes Fields.Add insert the field at
                                // that point rather than replace the range's content.
                                contentRange.Collapse(ref fieldPosition);
                                selXMLNode.Range.Fields.Add(contentRange, ref fieldType, ref fieldCode, ref fieldPreserveFormat);
                            }

                            // Wstawiamy zmienne wartosci.
                            selXMLNode = currentSel.Rows.Last.Range.XMLNodes[1];
                            //Wpisujemy wartosci w puste Node'y.
                            selXMLNode.ChildNodes[1].Range.Text = twName;
                            // Quantity and price are written as the text shown in the pane, and
                            // the formula in cell 5 computes on these cells.
                            selXMLNode.ChildNodes[2].Range.Text = twQuantity;
                            selXMLNode.ChildNodes[3].Range.Text = twUnit;
                            selXMLNode.ChildNodes[4].Range.Text = twPrice;

                            // The running total uses the cached parsed numbers, not the text just
                            // written into the row.
                            totalValue += twIlosc * twCena;
                            
                            //Odswiezamy pola w dokuemncie
                            currentSel.Rows.Last.Range.Fields.Update();
                            // Rows is 1-based, so Rows.Count is the table's last row, and its
                            // fields are updated after the item row.
                            currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count].Range.Fields.Update();
                            break;
                        }
                    // Zmien dane towaru.
                    case SHZAWARTOSC_BTZMIEN:
                        {

                            // Editing needs a loaded entry, just like inserting.
                            if (twDT == null || selectedSymbol == null)
                            {
                                MessageBox.Show("Nie wprowadzono danych towaru. Wybierz towar.", "Kosztorys", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                break;
                            }
                            Word.Range contentRange = (Word.Range)Target;

                            Word.Selection currentSel = contentRange.Application.Selection;
                            // Only a selection inside one row is edited. That row must be neither
                            // the first nor the last row of the table, and its XML node must have
                            // exactly the five children of an item row. For example, in a 6-row
                            // table only rows 2 to 5 qualify.
                            if (currentSel.Rows.Count == 1)
                            {
                                Word.Row currentRow = currentSel.Rows[1];
                                if (currentRow != null)
                                {
                                    int index = currentRow.Index;
                                    if (index != 1 && index != currentSel.Tables[1].Rows.Count)
                                    {
                                        Word.XMLNode selXMLNode = currentRow.Range.XMLNodes[1];
                                        if (selXMLNode != null)
                                        {
                                            if (selXMLNode.ChildNodes.Count == 5)
                                            {
                                                #region Podstawienie danych do edytowanego wiersza

                                                // Pobieramy wartosci do dodania ze stanu rozgrywu programu
                                                string twName = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_NAZWA);
                                                string twUnit = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_JEDNOSTKA);
                                                string twPrice = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_CENA);

                                                string twQuantity = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_ILOSC);
                                                // Same zero-quantity and zero-value prompts as the
                                                // insert, and No leaves the row unchanged.
                                                if (Convert.ToDecimal(twQuantity) == 0)
                                                    if (MessageBox.Show("Ilość jednostek towaru wynosi 0,00. Kontynuować ?", "Kosztorys", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                                        break;

                                                string twValue = GetValueFromControl(SHZAWARTOSC_ID, SHZAWARTOSC_WARTOSC);
                                                NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                                                twValue = twValue.Replace(nfi.CurrencySymbol,"").Trim();
                                                decimal twValueDec = Convert.ToDecimal(twValue);
                                                if (twValueDec == 0)
                                                {
                                                    StringBuilder message = new StringBuilder();
                                                    message.AppendFormat("Wartość towaru wynosi {0}. Kontynuować ?", twValueDec.ToString("C"));
                                                    if (MessageBox.Show(message.ToString(), "Kosztorys", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                                        break;
                                                }

                                                
                                                //Wpisujemy wartosci w puste Node'y.
                                                selXMLNode.ChildNodes[1].Range.Text = twName;
                                                // The row's existing nodes are overwritten in place,
                                                // so its formula field keeps its row references.
                                                selXMLNode.ChildNodes[2].Range.Text = twQuantity;
                                                selXMLNode.ChildNodes[3].Range.Text = twUnit;
                                                selXMLNode.ChildNodes[4].Range.Text = twPrice;
                                                #endregion

                                                // Refreshes the edited row's fields and then the
                                                // last row's fields.
                                                currentSel.Rows.Last.Range.Fields.Update();
                                                currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count].Range.Fields.Update();

                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Usun towar.
                    case SHZAWARTOSC_BTUSUN:
                        {
                            // Deleting needs no loaded entry, but it applies the same single-row,
                            // position and five-child checks as editing.
                            Word.Range contentRange = (Word.Range)Target;

                            Word.Selection currentSel = contentRange.Application.Selection;
                            if (currentSel.Rows.Count == 1)
                            {
                                Word.Row currentRow = currentSel.Rows[1];
                                if (currentRow != null)
                                {
                                    int index = currentRow.Index;
                                    if (index != 1 && index != currentSel.Tables[1].Rows.Count)
                                    {
                                        Word.XMLNode selXMLNode = currentRow.Range.XMLNodes[1];
                                        if (selXMLNode != null)
                                        {
                                            if (selXMLNode.ChildNodes.Count == 5)
                                            {
                                                // The row is deleted unless it is the only item row,
                                                // which is row 2 of a 3-row table. That row is
                                                // emptied instead, so the table keeps one item row
                                                // with its nodes and field.
                                                if (currentSel.Tables[1].Rows.Count>3 || index != 2)
                                                {
                                                    currentSel.Tables[1].Rows[index].Delete();
                                                    // Deleting shifts the later rows up, so each formula
                                                    // that named its old row number is rebuilt. Deleting
                                                    // row 3 of 6 leaves 5 rows: rows 3 and 4 are
                                                    // rebuilt, and the loop stops before the last row.
                                                    for (int i = index; i < currentSel.Tables[1].Rows.Count; i++)
                                                    {
                                                        // The first field in cell 5 is dropped and a new
                                                        // formula field is added at the start of the cell.
                                                        currentSel.Tables[1].Rows[i].Cells[5].Range.Fields[1].Delete();

                                                        //Tworzenie pola 
                                                       
                                                        StringBuilder code = new StringBuilder();        // wartosc
                                                        // The code uses the row's current index i, for
                                                        // example B3*D3, with the same number format as on
                                                        // insert.
                                                        code.AppendFormat("B{0}*D{0} \\# \"#\u00A0##0,00 zł;(#\u00A0##0,00 zł)\" \\*MERGEFORMAT", i);
                                                        Object fieldType = Word.WdFieldType.wdFieldFormula;                       // Typ pola
                                                        Object fieldCode = code.ToString();
                                                        Object fieldPreserveFormat = true;
                                                        Object fieldPosition = Word.WdCollapseDirection.wdCollapseStart;
                                                        Word.Range tmp = currentSel.Tables[1].Rows[i].Cells[5].Range;

                                                        tmp.Collapse(ref fieldPosition);

                                                        currentSel.Tables[1].Rows[i].Cells[5].Range.Fields.Add(tmp, ref fieldType, ref fieldCode, ref fieldPreserveFormat);
                                                    }
                                                   
                                                }
                                                else
                                                {
                                                    // Only the four data nodes are emptied. The value
                                                    // node and its field stay in place.
                                                    selXMLNode.ChildNodes[1].Range.Text = ""; 
                                                    selXMLNode.ChildNodes[2].Range.Text = ""; 
                                                    selXMLNode.ChildNodes[3].Range.Text = "";
                                                    selXMLNode.ChildNodes[4].Range.Text = "";
                                                }
                                                // After either branch the last row's fields are
                                                // updated to take in the change.
                                                currentSel.Tables[1].Rows[currentSel.Tables[1].Rows.Count].Range.Fields.Update();
                                                
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    default: break;
                }
                ActiveDoc.Application.StatusBar = "";
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        /// <summary>
        /// Office calls this when a list or combo selection changes. Any exception is published.
        /// </summary>
        public void OnListOrComboSelectChange(int ControlID, object Target, int Selected, string Value)
        {
            ActiveDoc.Application.StatusBar = "Pobieranie danych, proszę czekać...";
            try
            {
                switch (ControlID)
                {
                    case SHKONTRAHENT_SELEKCJA:
                        {
                            // The placeholder entry is not a record and is ignored.
                            if (Value == "*** Wciśnij \"Pokaż listę\".***")
                                return;
                            selectedKH = Selected;
                            string symbol = Value;
                            // Entries are built as "name (symbol)", and the symbol lies between
                            // the last "(" and the final character. For "Firma (K01)", '(' is at
                            // index 6, so Substring(7, 11 - 6 - 2) gives "K01".
                            int x = symbol.LastIndexOf('(');
                            symbol = symbol.Substring(x + 1, symbol.Length - x - 2);
                            // FillKHData replaces khListDT, and RefreshPane makes the text boxes
                            // read the new row.
                            FillKHData(symbol);
                            ActiveDoc.SmartDocument.RefreshPane();
                            break;
                        }
                    case SHZAWARTOSC_SELEKCJA: 
                        {
                            if (Value == "*** Wciśnij \"Pokaż listę\".***")
                                return;
                            selectedTW = Selected;
                            selectedSymbol = Value;
                            int x = selectedSymbol.LastIndexOf('(');
                            // The same "name (symbol)" parsing as above, kept in selectedSymbol
                            // for the unit list and the buttons.
                            selectedSymbol = selectedSymbol.Substring(x + 1, selectedSymbol.Length - x - 2);
                            FillTowarData(selectedSymbol);
                            ActiveDoc.SmartDocument.RefreshPane();
                            break;
                        }
                    case SHZAWARTOSC_CENATYP: 
                        {
                            // Changing the price type reloads the current entry so twCena comes
                            // from the matching price column.
                            selectedPR = Selected;
                            selectedPriceType = Value;
                            FillTowarData(selectedSymbol);
                            ActiveDoc.SmartDocument.RefreshPane();
                            break;
                        }
                    // Only the index is kept, and PopulateListOrComboContent hands it back as
                    // InitialSelected.
                    case SHZAWARTOSC_JEDNOSTKA: selectedJDN = Selected; break;
                    case SHKONTRAHENT_CTNAME:
                        {
                            // The chosen contact name goes into column 4 of the cached row, where
                            // the contact list's preselection looks for it.
                            if (khListDT != null)
                                khListDT.Rows[0][4] = Value;
                            break;
                        }
                    default: break;
                }
                ActiveDoc.Application.StatusBar = "";
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        /// <summary>
        /// Runs after the pane has been rebuilt and updates the fields of every table in the
        /// document, so the formula cells reflect current cell values.
        /// </summary>
        public void OnPaneUpdateComplete(object Document)
        {
            foreach (Word.Table tab in ActiveDoc.Tables)
            {
                tab.Range.Fields.Update();
            }
        }

        /// <summary>
        /// Office calls this when a text box changes. Name-like boxes try a lookup, detail boxes
        /// write into the cached row, and numeric boxes update the parsed values.
        /// </summary>
        public void OnTextboxContentChange(int ControlID, object Target, string Value)
        {
            ActiveDoc.Application.StatusBar = "Pobieranie danych, proszę czekać...";
            try
            {
                switch (ControlID)
                {
                    case SHKONTRAHENT_NAZWA: 
                        {
                            // Only the pattern is stored. The list is queried again once NAZWAOK
                            // or the filter rebuilds the pane.
                            doNotFillListKH = false;
                            khPattern = Value;
                            break;
                        }
                    case SHKONTRAHENT_NAZWAPELNA:
                        {
                            // The text is treated as a symbol prefix. Exactly one non-null match
                            // loads that record and refreshes the pane. Otherwise, with a record
                            // loaded, the text is stored in column 8. For example, "K0" matching
                            // K01 and K02 gives two rows and is only stored.
                            if (Value.Trim().Length == 0)
                                return;
                            StringBuilder sql = new StringBuilder();
                            sql.Append("select kh_Symbol from kh__Kontrahent inner join adr__Ewid on adr_IdObiektu = kh__Kontrahent.kh_Id ");
                            sql.AppendFormat("where adr_TypAdresu = 1 and {0} ", khDlg.Where);
                            sql.AppendFormat(" and kh_Symbol like '{0}%'", dataMan.ValidParam(Value));
                            DataTable khTempDT = dataMan.FillDataTable(sql.ToString());
                            if (khTempDT.Rows.Count == 1 && !khTempDT.Rows[0].IsNull(0))
                            {
                                selectedKH = -1;
                                FillKHData(GetDTFieldVal(khTempDT, 0));
                                ActiveDoc.SmartDocument.RefreshPane();
                            }
                            else if (khListDT != null)
                                khListDT.Rows[0][8] = Value;
                            break;
                        }
                    case SHKONTRAHENT_ADRES:
                        {
                            // Each detail box writes to its column of the cached row, using the
                            // order set by FillKHData. Without a loaded record the edit is not
                            // kept.
                            if (khListDT != null)
                                khListDT.Rows[0][0] = Value;
                            break;
                        }
                    case SHKONTRAHENT_KODPOCZTOWY:
                        {
                            if (khListDT != null)
                                khListDT.Rows[0][1] = Value;
                            break;
                        }
                    case SHKONTRAHENT_MIEJSCOWOSC:
                        {
                            if (khListDT != null)
                                khListDT.Rows[0][2] = Value;
                            break;
                        }
                    case SHKONTRAHENT_PANSTWO:
                        {
                            if (khListDT != null)
                                khListDT.Rows[0][3] = Value;
                            break;
                        }
                    case SHKONTRAHENT_CTPHONE:
                        {
                            if (khListDT != null)
                                khListDT.Rows[0][5] = Value;
                            break;
                        }
                    case SHKONTRAHENT_CTEMAIL:
                        {
                            if (khListDT != null)
                                khListDT.Rows[0][6] = Value;
                            break;
                        }
                    case SHZAWARTOSC_TOWAR:
                        {
                            // Only the pattern is stored, and TOWAROK or the filter triggers the
                            // new query.
                            doNotFillListTW = false;
                            twPattern = Value;
                            break;
                        }
                    case SHZAWARTOSC_NAZWA:
                        {
                            // Works like the first section's name box. A single prefix match on
                            // tw_Symbol loads that entry, and otherwise the text goes into column
                            // 0 of twDT.
                            if (Value.Trim().Length == 0)
                                return;
                            StringBuilder sql = new StringBuilder();
                            sql.Append("select tw_Symbol from tw__Towar ");
                            sql.AppendFormat("where {0} ", twDlg.Where);
                            sql.AppendFormat(" and tw_Symbol like '{0}%'", dataMan.ValidParam(Value));
                            DataTable twTempDT = dataMan.FillDataTable(sql.ToString());
                            if (twTempDT.Rows.Count == 1 && !twTempDT.Rows[0].IsNull(0))
                            {
                                selectedSymbol = GetDTFieldVal(twTempDT, 0);
                                selectedTW = -1;
                                FillTowarData(selectedSymbol);
                                ActiveDoc.SmartDocument.RefreshPane();
                            }
                            else if (twDT != null)
                                twDT.Rows[0][0] = Value;
                            break;
                        }
                    case SHZAWARTOSC_ILOSC:
                        {
                            try
                            {
                                // The currency symbol is stripped before parsing, as the box may
                                // show formatted text. Success refreshes the pane so the value box
                                // shows the new product. Failure publishes a wrapped message and
                                // resets the quantity to 0.
                                NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                                Value = Value.Replace(nfi.CurrencySymbol, "").Trim();
                                twIlosc = Convert.ToDecimal(Value);
                                ActiveDoc.SmartDocument.RefreshPane();
                            }
                            catch (Exception exc)
                            {
                                excMan.Publish(new Exception("Niepoprawna wartość w polu ilość.", exc));
                                twIlosc = 0;
                            }
                            break;
                        }
                    case SHZAWARTOSC_CENA:
                        {
                            try
                            {
                                // The price box shows twCena.ToString("C"), so its currency symbol
                                // is removed before parsing, with the same success and failure
                                // handling as the quantity.
                                NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                                Value = Value.Replace(nfi.CurrencySymbol,"").Trim();
                                twCena = Convert.ToDecimal(Value);
                                ActiveDoc.SmartDocument.RefreshPane();
                            }
                            catch (Exception exc)
                            {
                                excMan.Publish(new Exception("Niepoprawna wartość w polu cena.", exc));
                                twCena = 0;
                            }
                            break;
                        }
                    default: break;
                }
                ActiveDoc.Application.StatusBar = "";
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        /// <summary>
        /// Sets bold font on the three label controls through the FontWeight property. Every other
        /// control keeps its defaults.
        /// </summary>
        public void PopulateOther(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props)
        {
            switch (ControlID)
            {
                case SHKONTRAHENT_LAB1:
                case SHKONTRAHENT_CTLABEL:
                case SHZAWARTOSC_LAB1:
                    {
                        Props.Write("FontWeight", "bold");
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Office calls this to fill a list or combo. List receives the entries, Count tells how
        /// many to show and InitialSelected tells which one to highlight. Any exception is
        /// published and leaves whatever the arguments already held.
        /// </summary>
        public void PopulateListOrComboContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref Array List, ref int Count, ref int InitialSelected)
        {
            try
            {
                switch (ControlID)
                {
                    case SHKONTRAHENT_SELEKCJA:
                        {
                            Props.Write("IsEditable", "False");
                            Props.Write("NumberOfLines", "12");
                            
                            // A suppressed or blank pattern yields the single placeholder entry
                            // with nothing selected. OnListOrComboSelectChange ignores that entry.
                            if (doNotFillListKH || khPattern == null || khPattern.Trim().Length == 0)
                            {
                                List = Array.CreateInstance(System.Type.GetType("System.String"), 2);
                                List.SetValue("*** Wciśnij \"Pokaż listę\".***", 0);
                                List.Initialize();
                                Count = 1;
                                InitialSelected = -1;
                                break;
                            }

                            // A count query runs first to size the array at count + 1, then the
                            // row query uses the same conditions. A pattern of "*" drops the LIKE
                            // condition. Any other pattern is matched anywhere in the symbol, the
                            // short name or the full name.
                            StringBuilder sql = new StringBuilder();
                            sql.Append("select count(kh_Symbol) ");
                            sql.Append(" from kh__Kontrahent inner join adr__Ewid ");
                            sql.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
                            sql.AppendFormat(" where adr_TypAdresu = 1 and {0}", khDlg.Where);
                            if (khPattern.Trim().CompareTo("*") != 0)
                                sql.AppendFormat(" and (kh_Symbol like '%{0}%' or adr_Nazwa like '%{0}%' or adr_NazwaPelna like '%{0}%')", dataMan.ValidParam(khPattern));

                            int count = (int)dataMan.ExecuteScalar(sql.ToString());
                            List = Array.CreateInstance(System.Type.GetType("System.String"), count + 1);
                            List.Initialize();
                            if (count > 0)
                            {
                                StringBuilder cmdBuilder = new StringBuilder();
                                cmdBuilder.Append("select kh_Symbol, adr_NazwaPelna, adr_Nazwa ");
                                cmdBuilder.Append(" from kh__Kontrahent inner join adr__Ewid ");
                                cmdBuilder.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
                                cmdBuilder.AppendFormat(" where adr_TypAdresu = 1 and {0}", khDlg.Where);
                                if (khPattern.Trim().CompareTo("*") != 0)
                                    cmdBuilder.AppendFormat(" and (kh_Symbol like '%{0}%' or adr_Nazwa like '%{0}%' or adr_NazwaPelna like '%{0}%')", dataMan.ValidParam(khPattern));

                                DataTable dt = dataMan.FillDataTable(cmdBuilder.ToString());
                                int i = 0;
                                foreach (DataRow row in dt.Rows)
                                {
                                    string symbol = (string)row[0];
                                    string companyName = Convert.ToString(row[1]);
                                    // Convert.ToString turns a null full name into an empty
                                    // string, and the entry then falls back to the short name.
                                    if (companyName.Length == 0)
                                        companyName = (string)row[2];

                                    StringBuilder sb = new StringBuilder();
                                    sb.AppendFormat("{0} ({1})", companyName, symbol);
                                    List.SetValue(sb.ToString(), i);
                                    i++;
                                }
                            }
                            Count = count;
                            // Restores the entry chosen before the pane was rebuilt.
                            InitialSelected = selectedKH;
                            break;
                        }
                    case SHZAWARTOSC_SELEKCJA: 
                        {
                            Props.Write("IsEditable", "False");
                            Props.Write("NumberOfLines", "12");

                            // The previous result is cleared before the placeholder check, so a
                            // suppressed list leaves twListDT empty.
                            if (twListDT != null)
                                twListDT.Clear();
                            if (doNotFillListTW || twPattern == null || twPattern.Trim().Length == 0)
                            {
                                List = Array.CreateInstance(System.Type.GetType("System.String"), 2);
                                List.SetValue("*** Wciśnij \"Pokaż listę\".***", 0);
                                List.Initialize();
                                Count = 1;
                                InitialSelected = -1;
                                break;
                            }

                            // The same count-then-fetch pattern as the first section, matching on
                            // tw_Symbol or tw_Nazwa and sorted by name.
                            StringBuilder sql = new StringBuilder();
                            sql.Append("select count(tw_Symbol) from tw__Towar ");
                            sql.AppendFormat("where {0}", twDlg.Where);
                            if (twPattern.Trim().CompareTo("*") != 0)
                                sql.AppendFormat(" and (tw_Symbol like '%{0}%' or tw_Nazwa like '%{0}%')", dataMan.ValidParam(twPattern));

                            int count = (int)dataMan.ExecuteScalar(sql.ToString());
                            List = Array.CreateInstance(System.Type.GetType("System.String"), count + 1);
                            List.Initialize();
                            if (count > 0)
                            {
                                StringBuilder cmdBuilder = new StringBuilder();
                                cmdBuilder.Append("select tw_Symbol, tw_Nazwa from tw__Towar ");
                                cmdBuilder.AppendFormat("where {0} ", twDlg.Where);
                                if (twPattern.Trim().CompareTo("*") != 0)
                                    cmdBuilder.AppendFormat(" and (tw_Symbol like '%{0}%' or tw_Nazwa like '%{0}%')", dataMan.ValidParam(twPattern));
                                cmdBuilder.Append(" order by tw_Nazwa ");

                                twListDT = dataMan.FillDataTable(cmdBuilder.ToString());

                                int i = 0;
                                foreach (DataRow row in twListDT.Rows)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.AppendFormat("{0} ({1})", (string)row[1], (string)row[0]);
                                    List.SetValue(sb.ToString(), i);
                                    i++;
                                }
                            }
                            Count = count;
                            InitialSelected = selectedTW;
                            break;
                        }
                    case SHZAWARTOSC_JEDNOSTKA: 
                        {
                            // An editable combo, so a unit not in the list can be typed. Without a
                            // symbol it gets an empty list.
                            Props.Write("IsEditable", "True");
                            if (selectedSymbol == null || selectedSymbol.Trim().Length == 0)
                            {
                                List = Array.CreateInstance(System.Type.GetType("System.String"), 1);
                                List.Initialize();
                                Count = 0;
                                InitialSelected = -1;
                                break;
                            }

                            StringBuilder sql = new StringBuilder();
                            sql.Append("select count(jm_IdJednMiary) from tw__Towar ");
                            sql.Append("inner join tw_JednMiary on tw_Id = jm_IdTowar ");
                            sql.AppendFormat("where tw_Symbol = '{0}' ", dataMan.ValidParam(selectedSymbol));

                            // The first entry is the base unit from twDT column 1, followed by the
                            // extra units. With base "szt" and two extra rows, Count is 3 and the
                            // array has room for 3.
                            int count = (int)dataMan.ExecuteScalar(sql.ToString());
                            List = Array.CreateInstance(System.Type.GetType("System.String"), count + 1);
                            List.Initialize();
                            int i = 0;
                            if (twDT != null && twDT.Rows.Count > 0)
                            {
                                List.SetValue(GetDTFieldVal(twDT, 1), i);
                                i++;
                            }
                            if (count > 0)
                            {
                                StringBuilder cmdBuilder = new StringBuilder();
                                cmdBuilder.Append("select jm_IdJednMiary from tw__Towar ");
                                cmdBuilder.Append("inner join tw_JednMiary on tw_Id = jm_IdTowar ");
                                cmdBuilder.AppendFormat("where tw_Symbol = '{0}' ", dataMan.ValidParam(selectedSymbol));
                                cmdBuilder.Append("order by tw_JednMiary");

                                DataTable dt = dataMan.FillDataTable(cmdBuilder.ToString());
                                foreach (DataRow row in dt.Rows)
                                {
                                    List.SetValue((string)row[0], i);
                                    i++;
                                }
                            }
                            InitialSelected = selectedJDN;
                            Count = i;

                            break;
                        }
                    case SHZAWARTOSC_CENATYP: 
                        {
                            // The first row of tw_Parametr holds up to ten price type names in
                            // columns 9 to 18. Non-empty names are listed in column order.
                            // GetPriceTypeFields reads the same columns to map the chosen name
                            // back to a price column.
                            Props.Write("IsEditable", "False");
                            List = Array.CreateInstance(System.Type.GetType("System.String"), 11);
                            List.Initialize();

                            DataTable dt = dataMan.FillDataTable("select * from tw_Parametr");
                            int i = 0;
                            for (int j = 9; j < 19; j++)
                            {
                                string name = GetDTFieldVal(dt, j);
                                if (name != null && name.Length != 0)
                                {
                                    List.SetValue(name, i);
                                    i++;
                                }
                            }
                            InitialSelected = selectedPR;
                            Count = i;
                            break;
                        }
                    case SHKONTRAHENT_CTNAME:
                        {
                            // An editable combo of the loaded record's employees, keyed by kh_Id
                            // in column 7. Without a loaded record, List and Count are left as
                            // received.
                            Props.Write("IsEditable", "True");
                            if (khListDT != null && khListDT.Rows.Count != 0)
                            {
                                StringBuilder sql = new StringBuilder();
                                sql.Append("select count(pk_Id) ");
                                sql.AppendFormat(" from kh_Pracownik where pk_IdKh = {0}", (int)khListDT.Rows[0][7]);

                                int count = (int)dataMan.ExecuteScalar(sql.ToString());
                                List = Array.CreateInstance(System.Type.GetType("System.String"), count + 1);
                                List.Initialize();
                                // x is the contact name currently in column 4, either from
                                // FillKHData or from an earlier choice in this combo.
                                string x = null;
                                if (!khListDT.Rows[0].IsNull(4))
                                    x = GetDTFieldVal(khListDT, 4);
                                InitialSelected = -1;
                                if (count > 0)
                                {
                                    StringBuilder cmdBuilder = new StringBuilder();
                                    cmdBuilder.Append("select pk_Imie + ' ' + pk_Nazwisko as Pracownik, pk_Podstaw ");
                                    cmdBuilder.AppendFormat(" from kh_Pracownik where pk_IdKh = {0}", (int)khListDT.Rows[0][7]);

                                    DataTable dt = dataMan.FillDataTable(cmdBuilder.ToString());
                                    int i = 0;
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        string pName = (string)row[0];
                                        List.SetValue(pName, i);
                                        // Positions are one-based here: the entry at array index i
                                        // is selected as i + 1. A stored name selects its exact
                                        // match. Without one, the employee flagged in pk_Podstaw
                                        // is chosen.
                                        if (x != null && x.Length > 0)
                                        {
                                            if (pName == x)
                                                InitialSelected = i + 1;
                                        }
                                        else
                                        {
                                            if ((bool)row[1])
                                                InitialSelected = i + 1;
                                        }
                                        i++;
                                    }
                                }
                                // A stored name missing from the list is appended and selected.
                                // With 3 employees it goes to index 3, Count becomes 4 and
                                // InitialSelected becomes 4.
                                if (x != null && x.Length > 0 && InitialSelected == -1)
                                {
                                    List.SetValue(x, count);
                                    count++;
                                    InitialSelected = count;
                                }
                                Count = count;
                            }
                            break;
                        }
                    default: break;
                }
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        /// <summary>
        /// Office calls this to get a text box's initial text. Cases that find no cached table
        /// leave Value as Office passed it.
        /// </summary>
        public void PopulateTextboxContent(int ControlID, string ApplicationName, int LocaleID, string Text, string Xml, object Target, ISmartDocProperties Props, ref string Value)
        {
            try
            {
                switch (ControlID)
                {
                    case SHKONTRAHENT_NAZWA:
                        {
                            // A blank pattern is stored as "*", so pressing OK without typing
                            // lists everything the filter allows.
                            if (khPattern == null || khPattern.Trim().Length == 0)
                                khPattern = "*";
                            Value = khPattern;
                            break;
                        }
                    case SHKONTRAHENT_NAZWAPELNA:
                        {
                            if (khListDT == null)
                                break;
                            // The full name from column 8 is preferred. When that leaves Value
                            // empty, the short name from column 9 is used.
                            if (!khListDT.Rows[0].IsNull(8))
                                Value = GetDTFieldVal(khListDT, 8);

                            if (Value.Length == 0)
                                Value = GetDTFieldVal(khListDT, 9);
                            break;
                        }
                    case SHKONTRAHENT_ADRES:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 0);
                            break;
                        }
                    case SHKONTRAHENT_KODPOCZTOWY:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 1);
                            break;
                        }
                    case SHKONTRAHENT_MIEJSCOWOSC:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 2);
                            break;
                        }
                    case SHKONTRAHENT_PANSTWO:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 3);
                            break;
                        }
                    case SHKONTRAHENT_CTPHONE:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 5);
                            break;
                        }
                    case SHKONTRAHENT_CTEMAIL:
                        {
                            if (khListDT == null)
                                break;
                            Value = GetDTFieldVal(khListDT, 6);
                            break;
                        }
                    case SHZAWARTOSC_TOWAR:
                        {
                            if (twPattern == null || twPattern.Trim().Length == 0)
                                twPattern = "*";
                            Value = twPattern;
                            break;
                        }
                    case SHZAWARTOSC_NAZWA: 
                        {
                            if (twDT == null)
                                break;
                            Value = GetDTFieldVal(twDT, 0);
                            break;
                        }
                    case SHZAWARTOSC_JEDNOSTKA: 
                        {
                            if (twDT == null)
                                break;
                            Value = GetDTFieldVal(twDT, 1);
                            break;
                        }
                    case SHZAWARTOSC_ILOSC:
                        {
                            // The quantity uses general format, so 3 shows as "3" and 2.5 as "2.5"
                            // or "2,5" depending on culture.
                            Value = twIlosc.ToString("G");
                            break;
                        }
                    case SHZAWARTOSC_CENA: 
                        {
                            if (twDT == null)
                                break;
                            // The price uses currency format of the current culture, which is why
                            // the change handlers strip CurrencySymbol before parsing.
                            Value = twCena.ToString("C");
                            break;
                        }
                    case SHZAWARTOSC_WARTOSC: 
                        {
                            decimal val = 0;
                            // The read-only value is quantity times price. For example, 3 × 12.50
                            // = 37.50, shown in currency format.
                            Props.Write("IsEditable", "False");
                            val = twIlosc * twCena;
                            Value = val.ToString("C");
                            break;
                        }
                    default: break;
                }
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        public void SmartDocInitialize(string ApplicationName, object Document, string SolutionPath, string SolutionRegKeyRoot)
        {
            // The base class runs first, because everything below uses ActiveDoc, cfgMan, dataMan
            // and excMan.
            base.SmartDocInitialize(ApplicationName, Document, SolutionPath, SolutionRegKeyRoot);
            ActiveDoc.Application.StatusBar = "Uruchamianie programu, proszę czekać...";
            // The XML error log is added only when the config key is set. The class itself is then
            // appended to excMan.
            string logFile = cfgMan["/cfg/smartestimate/errorlog"];
            if (logFile != null)
                excMan.Append(new Errors.XmlLogPublisher("ZenleZa.GT.SmartDocs.SmartEstimate", logFile, false));
            excMan.Append(this);
            // The dialogs are created before the login attempt, so they exist even if the
            // connection fails.
            khDlg = new KHFilterForm();
            twDlg = new TWFilterForm(this);
            try
            {
                ActiveDoc.Application.StatusBar = "Logowanie do systemu ZenleZa GT, proszę czekać...";
                // The rights list is handed to cfgMan before CreateConnection. A login failure is
                // published, and the status bar keeps the logging-in message.
                int[] rights = new int[] { 1 /*Odczyt kontrahenta*/, 
                                           2 /*Odczyt towaru*/,
                                           4 /*Odczyt jednostek miary towaru*/,
                                           10 /*Odczyt parametrow podstawowych towarow*/,
                                           1301 /*Odczyt tran. handlowych na zam. sprzedazy*/,
                                           1402};
                cfgMan.SetRequiredRights(rights);
                dataMan.CreateConnection();
                documentCreator = dataMan.LoggedUser;
                // The logged-in user name is written to the "createdby" node once per
                // initialization.
                ZenlezaValue2Doc("createdby", documentCreator);
                StringBuilder sb0 = new StringBuilder();
                sb0.AppendFormat("Zalogowany do systemu ZenleZa GT, Serwer: {0},  Podmiot: {1}", cfgMan.dbServerName, cfgMan.pdmName);
                ActiveDoc.Application.StatusBar = sb0.ToString();
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }

        #endregion

        /// <summary>
        /// Reads one column of the table's first row, so the table must have at least one row. A
        /// column outside the table throws, a null gives "", and any other value is cast to string.
        /// </summary>
        private string GetDTFieldVal(DataTable dt, int colNo)
        {
            if (colNo < 0 || colNo >= dt.Columns.Count)
                throw new Exception("Nieprawidłowa kolumna.");

            if (dt.Rows[0].IsNull(colNo))
                return "";
            return (string)dt.Rows[0][colNo];
        }

        #region TWFilterForm

        /// <summary>
        /// Returns a fixed price type name, whatever the current state.
        /// </summary>
        private string GetCurrentPriceType()
        {
            return "detaliczna";
        }

        /// <summary>
        /// Maps selectedPriceType to the column names that share a numeric suffix. Suffix 1 is used
        /// when no type is chosen, when tw_Parametr is empty, or when no column matches. A match in
        /// column i gives i - 8, so a name in column 11 yields tc_CenaBrutto3, twp_WalutaCeny3 and
        /// tc_KursWaluty3.
        /// </summary>
        private void GetPriceTypeFields(out string priceName, out string priceCurrency, out string priceRate)
        {
            if (selectedPriceType == null || selectedPriceType.Length == 0)
            {
                priceName = "tc_CenaBrutto1";
                priceCurrency = "twp_WalutaCeny1";
                priceRate = "tc_KursWaluty1";
                return;
            }
            DataTable dt = dataMan.FillDataTable("select * from tw_Parametr");
            if (dt.Rows.Count == 0)
            {
                priceName = "tc_CenaBrutto1";
                priceCurrency = "twp_WalutaCeny1";
                priceRate = "tc_KursWaluty1";
                return;
            }
            DataRow row = dt.Rows[0];
            int idx = 0;
            for (int i = 9; i < 19; i++)
                if ((row[i] as string) == selectedPriceType)
                {
                    idx = i - 8;
                    break;
                }
            if (idx == 0)
            {
                priceName = "tc_CenaBrutto1";
                priceCurrency = "twp_WalutaCeny1";
                priceRate = "tc_KursWaluty1";
                return;
            }

            priceName = "tc_CenaBrutto" + idx.ToString();
            priceCurrency = "twp_WalutaCeny" + idx.ToString();
            priceRate = "tc_KursWaluty" + idx.ToString();
        }

        /// <summary>
        /// Loads the record for one symbol using its type-1 address and country. The left join on
        /// kh_Pracownik returns one row per employee, or nulls in columns 4 to 6 when there are
        /// none. Only the first row is ever used.
        /// </summary>
        private void FillKHData(string symbol)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select adr_Adres, adr_Kod, adr_Miejscowosc, pa_Nazwa, ");
            sql.Append(" pk_Imie + ' ' + pk_Nazwisko as Pracownik, pk_Telefon, pk_EMail, kh_Id, ");
            sql.Append(" adr_NazwaPelna, adr_Nazwa from kh__Kontrahent inner join ");
            sql.Append(" (adr__Ewid inner join sl_Panstwo on adr_IdPanstwo = pa_Id) ");
            sql.Append(" on adr_IdObiektu = kh__Kontrahent.kh_Id ");
            sql.Append(" left join kh_Pracownik on pk_IdKh = kh_Id ");
            sql.AppendFormat(" where adr_TypAdresu = 1 and kh_Symbol = '{0}'", dataMan.ValidParam(symbol));

            khListDT = dataMan.FillDataTable(sql.ToString());
        }

        /// <summary>
        /// Loads the entry's name, base unit, chosen price and that price's currency, taking the
        /// currency from the tw_Parametr row with twp_Id = 1. A symbol with no rows sets the price
        /// to 0. Any exception is published, and twDT may already have been replaced.
        /// </summary>
        private void FillTowarData(string symbol)
        {
            try
            {
                string name, cur, rate;
                GetPriceTypeFields(out name, out cur, out rate);

                StringBuilder cmdBuilder = new StringBuilder();
                cmdBuilder.AppendFormat(" select tw_Nazwa, tw_JednMiary,{0},{1}", name, cur);
                cmdBuilder.Append(" from tw__Towar inner join tw_Cena ");
                cmdBuilder.Append(" on tc_IdTowar = tw_Id inner join tw_Parametr on twp_Id = 1");
                cmdBuilder.AppendFormat(" where tw_Symbol = '{0}'", dataMan.ValidParam(symbol));
                twDT = dataMan.FillDataTable(cmdBuilder.ToString());
                if (twDT.Rows.Count > 0)
                {
                    twCena = (decimal)twDT.Rows[0][2];
                    // A currency other than PLN, ignoring case, is converted with the most recent
                    // rate dated on or before today. A null currency reads as "", which also
                    // counts as non-PLN.
                    if (GetDTFieldVal(twDT, 3).ToUpper() != "PLN")
                    {
                        StringBuilder cmd = new StringBuilder();
                        cmd.AppendFormat("select top 1 {0}, wl_LiczbaJednostek, ", rate);
                        cmd.Append("wk_Zakup, wk_Sprzedaz, wk_Sredni ");
                        cmd.Append("from tw_Cena inner join tw__Towar on tc_IdTowar = tw_Id inner join tw_Parametr on twp_Id = 1 ");
                        cmd.AppendFormat("inner join sl_Waluta on {0} = wl_Symbol ", cur);
                        cmd.Append("left join sl_WalutaKurs on wk_IdWaluty = wl_Id ");
                        cmd.Append("where tw_Symbol = @symbol and wk_Data <= GETDATE() order by wk_Data desc");
                        DataTable tmpDT = dataMan.FillDataTable(cmd.ToString(), new System.Data.SqlClient.SqlParameter("@symbol", symbol));
                        if (tmpDT.Rows.Count == 1)
                        {
                            // Column 1 is wl_LiczbaJednostek and column 3 is wk_Sprzedaz, and the
                            // price is multiplied by their quotient. For example, 10.00 at a rate
                            // of 4.20 per 1 unit gives 42.00, and a rate of 150 per 100 units
                            // multiplies the price by 1.5.
                            decimal x = Convert.ToDecimal(tmpDT.Rows[0][1]);
                            decimal y = Convert.ToDecimal(tmpDT.Rows[0][3]);
                            y /= x;
                            twCena *= y;
                        }
                        else
                            twCena = 0;
                    }
                }
                else
                    twCena = 0;
            }
            catch (Exception exc)
            {
                excMan.Publish(exc);
            }
        }
        #endregion
    }
}
