/*
 * Loads one sheet of an Excel workbook into a DataTable, pairs each of its columns with a target
 * field from a fixed list, and turns every sheet row into a VAT register entry through the
 * RewNexoHelper session opened in the constructor. A file is read with OleDb for .xls names and
 * with EPPlus for .xlsx names, and the result lands in dTable. PrzyporzadkujPolaDoKolumn then
 * binds one DGVRow per column to the grid, guessing each field from the header text; the user can
 * change the picks, save them as a one-line schema file or load one back by column position. The
 * import button copies the form choices into the static WyszukiwaczUstawienia, then a
 * BackgroundWorker walks dTable row by row using the grid's picks and hands a WynikOperacji per
 * row to the progress handler, which counts it and adds it to the report window. GenerujListy has
 * to fill the field list before any mapping, and saved UI choices are restored before
 * UI_Zaladowane is set so that restoring them does not write them back.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Data.OleDb;
using System.Windows.Input;
using ApiNexoDodatki;
using OfficeOpenXml;
using System.Windows.Controls;
using Nexo_Importer.Properties;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Media;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.EwidencjaVAT;
using InsERT.Moria.Klienci;
using System.Net;
using System.Windows.Navigation;
using GenericParsing;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace Nexo_Importer
{
    public partial class MainWindow : Window
    {
        //Ustawienia
        private static bool Wczytano = false;

        //Schemat
        private static bool ZapisanoSchematLokalnie = false;
        /// <summary>
        /// Default CSV settings: column delimiter, text qualifier, encoding name and header flag;
        /// otworzSchematButton_Click passes literal values rather than reading these fields.
        /// </summary>
        private static char CsvKolumna = ';';
        private static char CsvSeparator = '\"';
        private static string CsvKodowanie = "UTF-8";
        private static bool CsvPierwszyHeader = true;
        /// <summary>
        /// Last schema file read by otworzSchematButton_Click; its single data row holds one field
        /// name per column, which WczytajSchematNaDGV applies to the grid.
        /// </summary>
        private static DataTable wczytanySchematDT = null;
        public static decimal Precision = 1.00000000000000m;
        /// <summary>
        /// Filled by PobierzSchematImportu just before the worker starts: the grid rows in
        /// sheet-column order, so index i describes dTable column i.
        /// </summary>
        private static List<DGVRow> SchematImportu = new List<DGVRow>();

        //Program
        private OleDbConnection excelConn;
        /// <summary>
        /// When true the worker stops after five rows; it can also become true mid-session when the
        /// license check in importButton_Click fails.
        /// </summary>
        private bool demo;
        public bool bladSubiekta;
        /// <summary>
        /// Created anew for every import, filled row by row from the progress handler and shown
        /// when the worker finishes; pokazButton_Click reopens the last one.
        /// </summary>
        public RaportWindow raportWindow;
        /// <summary>
        /// One DGVRow per column of dTable, in the same order, rebuilt on every sheet load and
        /// bound to the grid; each row's schemat.WybranePole is the field chosen for that column.
        /// </summary>
        public List<DGVRow> wiersze { get; set; }
        
        //WSZELKIE GLOBALE
        DataTable dTable = new DataTable();
        /// <summary>
        /// Target field names offered in every grid row; filled by GenerujListy and shared by
        /// reference by every SchematRow.
        /// </summary>
        List<string> ComboboxLista = new List<string>();
        /// <summary>
        /// Field chosen for each column at import time, indexed by column; with 350 slots it
        /// assumes a sheet of at most 350 columns.
        /// </summary>
        string[] schemat = new string[350];
        List<string> ceny = new List<string>();
        /// <summary>
        /// File name of the last picked workbook without its folder; used to build the default
        /// schema file name.
        /// </summary>
        string nazwaWczytanegoPliku = "";
        /// <summary>
        /// Set after the first render; until then selection changes must not save settings, because
        /// UI_Wczytaj changes the same controls while restoring them.
        /// </summary>
        private bool UI_Zaladowane;
        /// <summary>
        /// Set when the version check in the constructor finds a newer release;
        /// labelZglosBlad_MouseUp then refuses to open the bug report window.
        /// </summary>
        private bool czyJestNowszaWersja = false;
        private RewNexoHelper nexoHelper = new RewNexoHelper();
        /// <summary>
        /// NIP entered at start, replaced by the constructor argument; in the non-demo path it is
        /// stripped of dashes before being checked against the company data.
        /// </summary>
        string nip = "demo";
        /// <summary>
        /// Runs the import off the UI thread; DoWork produces one WynikOperacji per row, while
        /// ProgressChanged and RunWorkerCompleted run back on the UI thread to update the form.
        /// </summary>
        private BackgroundWorker importWorker = new BackgroundWorker();
        

        /// <summary>
        /// Opens the session first, so a failing connection aborts window creation with a prefixed
        /// message before any handler is wired or setting restored. After that it wires the worker,
        /// marks an outdated version on the label, adds the company name and version to the title,
        /// restores saved control choices and sends the usage log.
        /// </summary>
        public MainWindow(bool demo, string nip, string nazwaPodmiotu = "", string wersjaNexo = "")
        {
            InitializeComponent();

            labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;

            try
            {
                nexoHelper.UruchomSfere(DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.Program, DanePolaczeniaZeStartu.LoginNexo, DanePolaczeniaZeStartu.HasloNexo, DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword);
            }
            catch (Exception a)
            {
                // Only the caught exception's message is copied into the new one; the caught
                // exception is not attached as InnerException.
                throw new Exception("Błąd uruchamiania nexo:\n\n" + a.Message);
            }
            

            this.demo = demo;
            this.nip = nip;

            // The worker is wired once here; importButton_Click only starts it.
            importWorker.DoWork += importWorker_DoWork;
            importWorker.RunWorkerCompleted += importWorker_RunWorkerCompleted;
            importWorker.ProgressChanged += importWorker_ProgressChanged;
            importWorker.WorkerReportsProgress = true;
            importWorker.WorkerSupportsCancellation = true;

            // Runs only when version info was fetched and its first entry is present; entry 0 is
            // taken as the newest published version string.
            if(UstawieniaGlobalne.InfoOWersji != null && UstawieniaGlobalne.InfoOWersji[0] != null)
            {
                try
                {
                    // Versions are compared part by part, so "1.2.10" is newer than "1.2.9".
                    // Any parse failure is swallowed and the label keeps its default colour.
                    Version wersja = new Version(UstawieniaGlobalne.Wersja);
                    Version nowa = new Version(UstawieniaGlobalne.InfoOWersji[0]);

                    // Equal versions mark the label green; an older running version turns it red,
                    // appends the newer number and sets czyJestNowszaWersja; a running version
                    // newer than the published one leaves the label unchanged.
                    if (nowa == wersja)
                        labelWersja.Foreground = Brushes.DarkGreen;
                    else if (wersja < nowa)
                    {
                        labelWersja.Foreground = Brushes.DarkRed;

                        labelWersja.Text = labelWersja.Text + " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";
                        czyJestNowszaWersja = true;
                    }
                }
                catch { }
            }

            try
            {
                this.Title = this.Title + " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
            }
            catch (Exception) { }

            // Runs while UI_Zaladowane is still false, so the SelectionChanged events raised by
            // restoring indexes do not call UI_Zapisz.
            UI_Wczytaj();

            Wczytano = true;
            // WyslijLog is marked async but contains no await, so it runs to its end synchronously
            // here and its network and DNS calls happen before the constructor returns.
            WyslijLog();
            
        }

        /// <summary>
        /// Handles ContentRendered. In demo mode it warns about the five-entry limit and shows the
        /// buy link; otherwise it ends the process when the entered NIP does not match the open
        /// company. Only after that check does it load the promo page and set UI_Zaladowane, which
        /// lets later control changes be saved.
        /// </summary>
        private void kreatorWindow_ContentRendered(object sender, EventArgs e)
        {
            if(demo)
            {
                MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że można importować do 5 wpisów ewidencji. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję.", "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Warning);
                kupLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // Dashes are removed here and czyNipPoprawny also drops spaces, so "123-456-32-18"
                // and "123 456 32 18" both become "1234563218".
                nip = nip.Replace("-", "");
                if (!czyNipPoprawny(nip))
                {
                    MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Ends the process at once with exit code 0.
                    Environment.Exit(0);
                }
            }

            // Zaladuj is not awaited; it only queues the navigation on the dispatcher, so this
            // handler returns without waiting for the page.
            Zaladuj();
            UI_Zaladowane = true;
        }

        /// <summary>
        /// Sends one usage record with the add-on symbol, entered NIP, program version, an IP
        /// address, host name and database name. The IP comes from a public-IP service; when that
        /// throws, the first IPv4 address of the local host is used, and when there is none the
        /// placeholder text stays. Failures in the second block, from the host lookup to the send,
        /// are swallowed.
        /// </summary>
        private async void WyslijLog()
        {
            string ip = "nie pobrano";
            try
            {
                ip = ApiZenrilor.GetPublicIP();
            }
            catch
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());

                var ipAddress = host.AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                if (ipAddress != null)
                {
                    ip = ipAddress.ToString();
                }
            }

            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());

                // The database name gets the company's formatted NIP in parentheses whenever it
                // differs from the NIP entered at start, e.g. "Baza(123-456-32-18)"; a failing
                // company lookup leaves the plain name.
                string nazwaBazy = nexoHelper.sfera.PodajPolaczenie().Database;
                try
                {
                    string nip = nexoHelper.managerPodmiotow.ZnajdzMojaFirme().Dane.NIPSformatowany;
                    if (nip != this.nip)
                        nazwaBazy += "(" + nip + ")";
                }
                catch { }

                // The nip here is the field entered at start, since the local nip above exists
                // only inside the inner try block.
                ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nip, UstawieniaGlobalne.Wersja, ip, host.HostName, nazwaBazy);
            }
            catch { }
        }

        /// <summary>
        /// Navigates the embedded browser to the promo address through the dispatcher; the returned
        /// task completes when the queued navigation call has run.
        /// </summary>
        private async Task Zaladuj()
        {
            await Dispatcher.InvokeAsync(() =>
            {
                webBrowser.Navigate(UstawieniaGlobalne.PromoLink);
            });
        }

        /// <summary>
        /// Closes the helper session and the workbook connection, then ends the process, so closing
        /// this window also closes every other window such as the report.
        /// </summary>
        private void kreatorWindow_Closing(object sender, CancelEventArgs e)
        {
            nexoHelper.Zamknij();

            if (excelConn != null)
            {
                excelConn.Dispose();
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// True when the entered NIP, with spaces and dashes removed, occurs anywhere inside the
        /// company's NIP or EU NIP. The check is containment, not equality: "1234563218" matches an
        /// EU NIP "PL1234563218", and an input that strips down to the empty string matches any
        /// company.
        /// </summary>
        private bool czyNipPoprawny(string nip)
        {
            nip = nip.Replace(" ", "").Replace("-", "");

            IMojaFirma mojaFirma = nexoHelper.managerPodmiotow.ZnajdzMojaFirme();
            if (mojaFirma.Dane.NIP.Contains(nip) || mojaFirma.Dane.NIPUE.Contains(nip))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lets the user pick a workbook, clears the sheet list so it is rebuilt for the new file,
        /// and loads the first sheet by calling wczytajButton_Click with a non-null sender, which
        /// enables error messages and fills the field list on first use.
        /// </summary>
        private void przegladajButton_Click(object sender, RoutedEventArgs e)
        {
            Stream myStream = null;
            var openFileDialog1 = new Microsoft.Win32.OpenFileDialog();

            openFileDialog1.Filter = "Wszystkie dostępne |*.xlsx;*.xls| Skoroszyt Excel (*.xlsx)|*.xlsx| Skoroszyt Excel 97-2003 (*.xls)|*.xls";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == true)
            {
                try
                {
                    sciezkaTextBox.Text = openFileDialog1.FileName;
                    nazwaWczytanegoPliku = openFileDialog1.SafeFileName;
                    wczytajButton.IsEnabled = true;

                    // Opening the stream here only proves the file can be read; loading itself
                    // goes by path, and the stream is closed in finally.
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        arkuszeCombo.Items.Clear();

                        wczytajButton_Click(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Check this again, since we need to make sure we didn't throw an exception on open.
                    if (myStream != null)
                    {
                        myStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the sheet selected in arkuszeCombo from the path in the text box into dTable and
        /// rebuilds the grid. A non-null sender means a user action: errors are shown and the field
        /// list is generated if still empty. A null sender, as from arkuszeCombo_SelectionChanged,
        /// reloads silently.
        /// </summary>
        private void wczytajButton_Click(object sender, RoutedEventArgs e)
        {
            bool wyswietlajMessageBox = sender != null;

            try
            {
                string source = sciezkaTextBox.Text.ToLower();
               
                if (sender != null && ComboboxLista.Count() == 0)
                {
                    GenerujListy();
                }

                // The reader is chosen by the last character of the lowercased path: "data.xls"
                // ends in 's' and goes to OleDb, "data.xlsx" ends in 'x' and goes to EPPlus, and
                // any other ending loads nothing. An empty path throws on the index and lands in
                // the catch.
                if (source[source.Length - 1].Equals('s'))
                    wczytajXLS(source, wyswietlajMessageBox);
                else if (source[source.Length - 1].Equals('x'))
                    wczytajXLSX(source, wyswietlajMessageBox);

                // The schema buttons are enabled even when loading failed, since both readers
                // catch their own errors.
                zapiszSchematButton.IsEnabled = true;
                otworzSchematButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                if (sender != null)
                    MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies an EPPlus worksheet into a DataTable of strings: sheet row 1 gives column names,
        /// each later row gives one DataRow, and empty cells become "". Reading stops after sheet
        /// row 120001, so at most 120000 data rows are kept. An empty sheet has no Dimension and
        /// throws, which wczytajXLSX reports.
        /// </summary>
        private DataTable WorksheetToDataTable(ExcelWorksheet oSheet)
        {
            int totalRows = oSheet.Dimension.End.Row;
            int totalCols = oSheet.Dimension.End.Column;
            // Suffix counter shared by all header cells of the sheet, so suffixes keep rising
            // across different repeated names.
            int col = 1;
            DataTable dt = new DataTable(oSheet.Name);
            DataRow dr = null;

            for (int rowCount = 1; rowCount <= totalRows; rowCount++)
            {
                if (rowCount > 1)
                    dr = dt.Rows.Add();

                for (int colCount = 1; colCount <= totalCols; colCount++)
                {
                    if (rowCount == 1)
                    {
                        // An empty header cell adds a column with an empty name, for which
                        // DataTable picks its own default name.
                        if (oSheet.Cells[rowCount, colCount].Value != null)
                        {
                            string nazwaKolumny = oSheet.Cells[rowCount, colCount].Value.ToString();
                            // Repeated header names get a numeric suffix: with headers "Kwota",
                            // "Kwota", "Kwota" the second becomes "Kwota_2" and the third
                            // "Kwota_3". Replace strips the previous suffix before the next is
                            // added, and the loop repeats until the name is free.
                            while (dt.Columns.Contains(nazwaKolumny))
                            {
                                nazwaKolumny = nazwaKolumny.Replace("_" + col, "") + "_" + ++col;
                            }
                            dt.Columns.Add(nazwaKolumny);
                        }
                        else
                            dt.Columns.Add("");
                    }
                    else
                    {
                        // DataRow cells are indexed from 0 while sheet columns start at 1, hence
                        // colCount - 1.
                        if (oSheet.Cells[rowCount, colCount].Value != null)
                            dr[colCount - 1] = oSheet.Cells[rowCount, colCount].Value.ToString();
                        else
                            dr[colCount - 1] = "";
                    }
                }
                if (rowCount > 120000)
                    break;
            }

            return dt;
        }

        /// <summary>
        /// Reads a .xls workbook through the Jet OLE DB provider; HDR=YES takes the first sheet row
        /// as column names and IMEX=1 reads mixed-type columns as text. The sheet list comes from
        /// the provider's table schema only when the combo is empty, then the selected sheet is
        /// queried with select * and the result becomes dTable.
        /// </summary>
        private void wczytajXLS(string source, bool wyswietlajMessageBox = true)
        {
            dataGridView1.ItemsSource = null;

            DataTable dt = null;

            try
            {
                string stConnectionString = "Provider=Microsoft.Jet.OleDb.4.0; data source=" + source + "; Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";

                // Only one workbook connection is kept; a previous one is disposed before the new
                // path is opened.
                if (excelConn != null)
                    excelConn.Dispose();
                excelConn = new System.Data.OleDb.OleDbConnection(stConnectionString);
                excelConn.Open();

                dt = excelConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (arkuszeCombo.Items.Count == 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        arkuszeCombo.Items.Add(dt.Rows[i]["TABLE_NAME"].ToString());
                    }
                    arkuszeCombo.SelectedIndex = 0;
                }
                // The combo text is the provider's table name, used in brackets both in the query
                // and as the DataSet table name that fetches the result back.
                var nazwaArkusza = arkuszeCombo.Text;

                var oleDbAdapter = new OleDbDataAdapter("select * from [" + nazwaArkusza + "]", excelConn);
                var ds = new DataSet();
                oleDbAdapter.Fill(ds, "[" + nazwaArkusza + "]");

                excelConn.Close();
                dTable = ds.Tables["[" + nazwaArkusza + "]"];
                PrzyporzadkujPolaDoKolumn();
            }
            catch (Exception ex)
            {
                if (excelConn != null)
                    excelConn.Close();
                if (wyswietlajMessageBox)
                    MessageBox.Show(ex.Message);
            }
        }
    
        /// <summary>
        /// Reads a .xlsx workbook with EPPlus; the package is disposed when done, so no file handle
        /// stays open between loads. Worksheets are addressed here from 1, so combo index 0 is
        /// worksheet 1.
        /// </summary>
        private void wczytajXLSX(string source, bool wyswietlajMessageBox = true)
        {
            dataGridView1.ItemsSource = null;
            
            try
            {
                using (var package = new ExcelPackage(new FileInfo(source)))
                {
                    if (arkuszeCombo.Items.Count == 0)
                    {
                        for (int i = 0; i < package.Workbook.Worksheets.Count; i++)
                        {
                            arkuszeCombo.Items.Add(package.Workbook.Worksheets[i + 1].Name);
                        }
                        arkuszeCombo.SelectedIndex = 0;
                    }

                    dTable = WorksheetToDataTable(package.Workbook.Worksheets[arkuszeCombo.SelectedIndex + 1]);
                    PrzyporzadkujPolaDoKolumn();
                }
            }
            catch (Exception ex)
            {
                if (wyswietlajMessageBox)
                    MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Collects the grid rows for the columns of dTable into SchematImportu, assuming the grid
        /// holds at least as many rows as dTable has columns, which is the case right after
        /// PrzyporzadkujPolaDoKolumn.
        /// </summary>
        private List<DGVRow> PobierzSchematImportu()
        {
            SchematImportu = new List<DGVRow>();
            for(int i = 0; i < dTable.Columns.Count; i++)
            {
                SchematImportu.Add((dataGridView1.Items[i] as DGVRow));
            }

            return SchematImportu;
        }

        /// <summary>
        /// Builds one grid row per dTable column and guesses its field in three case-insensitive
        /// steps: an option equal to the header; else the shortest option containing the header;
        /// else the longest option the header contains. "Data" takes "Data dostawy" over "Data
        /// wystawienia" as the shorter, and "Wartość netto zł" takes "Wartość netto". With no match
        /// the first entry of the sorted list is used, so the list must already be filled, or
        /// ListaPolTw[0] throws.
        /// </summary>
        private void PrzyporzadkujPolaDoKolumn()
        {
            wiersze = new List<DGVRow>();
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                SchematRow schematik = new SchematRow();

                // Every row receives the same list instance, not a copy.
                schematik.ListaPolTw = ComboboxLista;

                var dopasowanie = ComboboxLista.Where(c => c.ToLower() == dTable.Columns[i].ColumnName.ToLower()).FirstOrDefault();
                if (dopasowanie == null)
                    dopasowanie = ComboboxLista.OrderBy(c => c.Length).Where(c => c.ToLower().Contains(dTable.Columns[i].ColumnName.ToLower())).FirstOrDefault();
                if (dopasowanie == null)
                    dopasowanie = ComboboxLista.OrderByDescending(c => c.Length).Where(c => dTable.Columns[i].ColumnName.ToLower().Contains(c.ToLower())).FirstOrDefault();

                if (dopasowanie != null)
                    schematik.WybranePole = dopasowanie;
                else
                {
                    schematik.WybranePole = schematik.ListaPolTw[0];
                }

                DGVRow wiersz = new DGVRow
                {
                    ColExcel = dTable.Columns[i].ColumnName,
                    schemat = schematik
                };
                wiersze.Add(wiersz);
                dopasowanie = null;
            }

            // Binding the new list replaces the grid contents, so picks made before a reload are
            // lost.
            dataGridView1.ItemsSource = wiersze;

        }

        /// <summary>
        /// Appends the fixed field names, including "---" for an unmapped column, and sorts them
        /// with the default string comparer. It appends without clearing, so callers run it only
        /// while the list is empty.
        /// </summary>
        private void GenerujListy()
        {
            ComboboxLista.Add("Rodzaj");
            ComboboxLista.Add("Dokument");
            ComboboxLista.Add("Data wystawienia");
            ComboboxLista.Add("Data dostawy");
            ComboboxLista.Add("Podmiot-NIP");
            ComboboxLista.Add("Podmiot-Symbol");
            ComboboxLista.Add("Podmiot-Nazwa");

            ComboboxLista.Add("Podmiot-Ulica");
            ComboboxLista.Add("Podmiot-Nr domu");
            ComboboxLista.Add("Podmiot-Nr lokalu");
            ComboboxLista.Add("Podmiot-Kod pocztowy");
            ComboboxLista.Add("Podmiot-Miejscowość");
            ComboboxLista.Add("Podmiot-Kraj");

            ComboboxLista.Add("Podmiot-REGON");
            ComboboxLista.Add("Podmiot-Email");
            ComboboxLista.Add("Podmiot-Telefon");
            ComboboxLista.Add("Podmiot-PW");

            ComboboxLista.Add("Miesiąc rozliczenia");
            ComboboxLista.Add("Wpływa na rozliczenie VAT");
            ComboboxLista.Add("Rodzaj zakupu");
            ComboboxLista.Add("Transakcja");
            ComboboxLista.Add("Rejestr");
            ComboboxLista.Add("Eksploatacja pojazdu-kwota brutto");
            ComboboxLista.Add("Eksploatacja pojazdu-nie dotyczy paliwa");
            ComboboxLista.Add("Procedury JPK");
            ComboboxLista.Add("Grupy asortymentu JPK");
            ComboboxLista.Add("Typ dokumentu JPK");

            ComboboxLista.Add("Waluta");
            ComboboxLista.Add("Waluta kurs");
            ComboboxLista.Add("Cel zakupu");

            ComboboxLista.Add("Stawka VAT");
            ComboboxLista.Add("Wartość netto");
            ComboboxLista.Add("Wartość vat");
            ComboboxLista.Add("Wartość brutto");
            ComboboxLista.Add("Stawka VAT-23-Wartość netto");
            ComboboxLista.Add("Stawka VAT-23-Wartość vat");
            ComboboxLista.Add("Stawka VAT-23-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-8-Wartość netto");
            ComboboxLista.Add("Stawka VAT-8-Wartość vat");
            ComboboxLista.Add("Stawka VAT-8-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-5-Wartość netto");
            ComboboxLista.Add("Stawka VAT-5-Wartość vat");
            ComboboxLista.Add("Stawka VAT-5-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-0-Wartość netto");
            ComboboxLista.Add("Stawka VAT-0-Wartość vat");
            ComboboxLista.Add("Stawka VAT-0-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-ZW-Wartość netto");
            ComboboxLista.Add("Stawka VAT-ZW-Wartość vat");
            ComboboxLista.Add("Stawka VAT-ZW-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-7-Wartość netto");
            ComboboxLista.Add("Stawka VAT-7-Wartość vat");
            ComboboxLista.Add("Stawka VAT-7-Wartość brutto");

            ComboboxLista.Add("Stawka VAT-NP-Wartość netto");
            ComboboxLista.Add("Stawka VAT-NP-Wartość vat");
            ComboboxLista.Add("Stawka VAT-NP-Wartość brutto");


            ComboboxLista.Add("Kategoria księgowa");
            ComboboxLista.Add("Opis");
            ComboboxLista.Add("Opis księgowy");
            ComboboxLista.Add("Status księgowy");

            ComboboxLista.Add("---"); //Brak

            ComboboxLista.Sort();
        }

        /// <summary>
        /// Reopens the report of the last import, if one has run.
        /// </summary>
        private void pokazButton_Click(object sender, RoutedEventArgs e)
        {
            if (raportWindow != null)
            {
                raportWindow.Show();
            }
        }

        /// <summary>
        /// Only requests cancellation; the worker checks it at the start of each row, so the row in
        /// progress still finishes.
        /// </summary>
        private void zatrzymajButton_Click(object sender, RoutedEventArgs e)
        {
            importWorker.CancelAsync();
        }

        /// <summary>
        /// Starts an import when at least one column is mapped to "Dokument"; no other field is
        /// required by this check. It resets the counters, copies form choices into
        /// WyszukiwaczUstawienia, locks the form, re-checks the license unless already in demo
        /// mode, then snapshots the mapping and runs the worker.
        /// </summary>
        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            bool czyPoprawnieWyznaczono = false;
            var wybrany = rozpoznajCombo.SelectedValue.ToString();

            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                schemat[i] = (dataGridView1.Items[i] as DGVRow).schemat.WybranePole;
                if (schemat[i] == "Dokument")
                    czyPoprawnieWyznaczono = true;
            }
            if (czyPoprawnieWyznaczono)
            {
                // Both IsBusy checks guard RunWorkerAsync, which throws when the worker is already
                // running.
                if (!importWorker.IsBusy)
                {
                    raportWindow = new RaportWindow();
                    pomyslnieLabel.Content = "0";
                    blednieLabel.Content = "0";

                    PobierzUstawieniaZGUI();
                    ZmienStanUI(false);


                    if (!demo)
                    {
                        // A failed license check switches this session to demo mode, and nothing
                        // here switches it back, so this and later imports stop after five rows;
                        // the message appears only for a user click.
                        if (!UstawieniaGlobalne.CzyWaznaLicencja(nip))
                        {
                            demo = true;
                            kupLabel.Visibility = Visibility.Visible;

                            if(sender != null)
                                MessageBox.Show("Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }

                    if (!importWorker.IsBusy)
                    {
                        PobierzSchematImportu();
                        importWorker.RunWorkerAsync();
                    }
                }
            }
            else
            {
                // Reached when no column is mapped to "Dokument"; a null sender suppresses the
                // message.
                if(sender != null)
                    MessageBox.Show("Nie wybrano wszystkich obowiązkowych pól: Dokument i Kwota.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs on the worker thread over dTable rows in order. For each row it builds a new VAT
        /// register entry: contractor data first, then kind, default and mapped features, default
        /// positions, amounts per VAT rate, an optional duplicate search and the save. An exception
        /// inside the row's try block is recorded on its WynikOperacji and the loop moves on;
        /// cancellation or the demo limit of five rows ends the loop early.
        /// </summary>
        private void importWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Import;
            for (int wiersz = 0; wiersz < dTable.Rows.Count; wiersz++)
            {
                if (importWorker.CancellationPending || (demo && wiersz >= 5))
                {
                    break;
                }
                // DataTable row 0 lies under the header row, so it is sheet row 2.
                WynikOperacji wynikOperacji = new WynikOperacji { WierszExcela = wiersz + 2 };

                IZapisWEwidencjiVAT zapisEwidVat = nexoHelper.managerEwidencjiVAT.Utworz();
                try
                {
                    //FIRMA
                    PreKontrahent preKontrahent = new PreKontrahent();
                    // Each column's field name and cell text go to WczytajDanePodmiotu, which
                    // fills preKontrahent; any messages it returns are collected on the row
                    // result.
                    for (int kol = 0; kol < dTable.Columns.Count; kol++) //uzupelnienie okreslonych pol typu kontrahent
                    {
                        string polWExcel = (dataGridView1.Items[kol] as DGVRow).schemat.WybranePole;
                        string wartoscWExcel = dTable.Rows[wiersz].ItemArray[kol].ToString();

                        wynikOperacji.DodajBledyPodOperacji(nexoHelper.WczytajDanePodmiotu(polWExcel, wartoscWExcel, preKontrahent));
                    }

                    Podmiot klient = null;
                    try
                    {
                        // An existing contractor found by the chosen key is updated with the sheet
                        // data; otherwise a new one is added. When this fails and
                        // ZezwalajNaBrakPodmiotu is set, the error is noted and the entry goes on
                        // without a contractor; otherwise the whole row fails.
                        klient = nexoHelper.ZnajdzPodmiot(preKontrahent, wynikOperacji.PW);
                        if (klient != null)
                        {
                            klient = nexoHelper.AktualizujPodmiot(klient, preKontrahent);
                            zapisEwidVat.UstawPodmiot(klient);
                        }
                        else
                        {
                            //Nowy klient
                            Podmiot nowyKontrahent = nexoHelper.DodajPodmiot(preKontrahent);
                            zapisEwidVat.UstawPodmiot(nowyKontrahent);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!WyszukiwaczUstawienia.ZezwalajNaBrakPodmiotu)
                        {
                            throw new Exception("Błąd podczas ustawiania podmiotu: " + ex.Message);
                        }
                        else
                        {
                            wynikOperacji.Bledy += "Błąd podczas ustawiania podmiotu: " + ex.Message;
                        }
                    }

                    //CECHY

                    bool czyPodanoRodzaj = false;
                    //RODZAJ

                    for (int kol = 0; kol < dTable.Columns.Count; kol++) //uzupelnienie okreslonych pol typu faktura
                    {
                        string polWExcel = (dataGridView1.Items[kol] as DGVRow).schemat.WybranePole;
                        string wartoscWExcel = dTable.Rows[wiersz].ItemArray[kol].ToString();
                        // Only columns mapped to "Rodzaj" set the register kind; when none is
                        // mapped, the default kind from the form is applied below.
                        if (polWExcel == "Rodzaj")
                        {
                            wynikOperacji.DodajBledyPodOperacji(nexoHelper.ZnajdzRodzaj(polWExcel, wartoscWExcel, zapisEwidVat));
                            czyPodanoRodzaj = true;
                        }
                    }

                    if (!czyPodanoRodzaj)
                        nexoHelper.ZnajdzRodzaj("Rodzaj", WyszukiwaczUstawienia.DomyslnyRodzajEwidencji.ToString(), zapisEwidVat);


                    
                    //STATUS KSIĘGOWY
                    nexoHelper.ZnajdzCeche("Status księgowy", WyszukiwaczUstawienia.DomyslnyStatusKsiegowy.ToString(), zapisEwidVat);

                    //OPIS
                    nexoHelper.ZnajdzCeche("Opis", WyszukiwaczUstawienia.DomyslnyOpis, zapisEwidVat);

                    //DATA WYSTAWIENIA
                    nexoHelper.ZnajdzCeche("Data wystawienia", WyszukiwaczUstawienia.DataZdefiniowana?.ToString(), zapisEwidVat);

                    //DATA DOSTAWY
                    nexoHelper.ZnajdzCeche("Data dostawy", WyszukiwaczUstawienia.DataZdefiniowana?.ToString(), zapisEwidVat);

                    // The form defaults, status, description, both dates from DataZdefiniowana and
                    // this purchase kind, are set before the per-column pass below, so a mapped
                    // column is applied after its default.
                    nexoHelper.ZnajdzCeche("Rodzaj zakupu", WyszukiwaczUstawienia.DomyslnyRodzajZakupu.ToString(), zapisEwidVat);

                    // Fixed for every imported entry: record kind 0 and no cash method.
                    zapisEwidVat.Dane.RodzajZapisu = 0;
                    zapisEwidVat.Dane.MetodaKasowa = false;

                    // Every column is now passed to ZnajdzCeche with its field name and cell text,
                    // the same call that set the defaults above.
                    for (int kol = 0; kol < dTable.Columns.Count; kol++) //uzupelnienie okreslonych pol typu faktura
                    {
                        string polWExcel = (dataGridView1.Items[kol] as DGVRow).schemat.WybranePole;
                        string wartoscWExcel = dTable.Rows[wiersz].ItemArray[kol].ToString();

                        wynikOperacji.DodajBledyPodOperacji(nexoHelper.ZnajdzCeche(polWExcel, wartoscWExcel, zapisEwidVat));
                    }

                    // Creates the default positions in Dane.Pozycje, where the amount blocks below
                    // look them up; a rate whose position is not found is skipped without a
                    // message.
                    zapisEwidVat.UtworzPozycjeDomyslne();
                    PrePozycje prePozycja = new PrePozycje();

                    // A second pass collects the amounts per rate into prePozycja without touching
                    // the entry yet.
                    for (int kol = 0; kol < dTable.Columns.Count; kol++) //uzupelnienie okreslonych pol typu faktura
                    {
                        string polWExcel = (dataGridView1.Items[kol] as DGVRow).schemat.WybranePole;
                        string wartoscWExcel = dTable.Rows[wiersz].ItemArray[kol].ToString();

                        wynikOperacji.DodajBledyPodOperacji(nexoHelper.ZnajdzDanePozycji(polWExcel, wartoscWExcel, prePozycja));
                    }

                    // A currency other than PLN needs a rate: with a zero rate the row fails,
                    // pointing to the Waluta-Kurs field.
                    bool czyObca = zapisEwidVat.Dane.Waluta.Symbol.ToUpper() != "PLN";
                    if (czyObca && zapisEwidVat.Dane.DaneDodatkowe.Kurs == 0m)
                        throw new Exception("Braku kursu waluty " + zapisEwidVat.Dane.Waluta.Symbol + " na dzień " + zapisEwidVat.Dane.DataWystawienia.ToShortDateString() + ". Dodaj go do nexo lub użyj pola Waluta-Kurs");


                    //STAWKI

                    if (prePozycja.StawkaVatId != null && (prePozycja.WartoscNetto != null || prePozycja.WartoscBrutto != null || prePozycja.WartoscVat != null))
                    {
                        // The generic Stawka VAT column selects its position by rate id. For each
                        // amount given, PLN entries get both the base and the currency fields,
                        // while foreign-currency entries get only the WWalucie fields; every
                        // amount is rounded by PobierzWartoscPrecyzja2.
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka_Id == prePozycja.StawkaVatId);

                        if (pozycja != null)
                        {
                            if(prePozycja.WartoscNetto != null)
                            {
                                if(!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.WartoscNetto.Value);
                            }

                            if (prePozycja.WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.WartoscVat.Value);
                            }

                            if (prePozycja.WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.WartoscBrutto.Value);
                            }
                        }
                    }

                    // Each per-rate block from here on finds its position by rate symbol ("0",
                    // "23", "5", "7", "8", "nieop." and "zw") and fills netto, VAT and brutto the
                    // same way as the generic block.
                    if (prePozycja.Vat0_WartoscNetto != null || prePozycja.Vat0_WartoscBrutto != null || prePozycja.Vat0_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "0");

                        if (pozycja != null)
                        {
                            if (prePozycja.Vat0_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscNetto.Value);
                            }

                            if (prePozycja.Vat0_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscVat.Value);
                            }

                            if (prePozycja.Vat0_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat0_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.Vat23_WartoscNetto != null || prePozycja.Vat23_WartoscBrutto != null || prePozycja.Vat23_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "23");

                        if (pozycja != null)
                        {
                            if (prePozycja.Vat23_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscNetto.Value);
                            }

                            if (prePozycja.Vat23_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscVat.Value);
                            }

                            if (prePozycja.Vat23_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat23_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.Vat5_WartoscNetto != null || prePozycja.Vat5_WartoscBrutto != null || prePozycja.Vat5_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "5");

                        if (pozycja != null)
                        {
                            if (prePozycja.Vat5_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscNetto.Value);
                            }

                            if (prePozycja.Vat5_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscVat.Value);
                            }

                            if (prePozycja.Vat5_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat5_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.Vat7_WartoscNetto != null || prePozycja.Vat7_WartoscBrutto != null || prePozycja.Vat7_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "7");

                        if (pozycja != null)
                        {
                            if (prePozycja.Vat7_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscNetto.Value);
                            }

                            if (prePozycja.Vat7_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscVat.Value);
                            }

                            if (prePozycja.Vat7_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat7_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.Vat8_WartoscNetto != null || prePozycja.Vat8_WartoscBrutto != null || prePozycja.Vat8_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "8");

                        if (pozycja != null)
                        {
                            if (prePozycja.Vat8_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscNetto.Value);
                            }

                            if (prePozycja.Vat8_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscVat.Value);
                            }

                            if (prePozycja.Vat8_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.Vat8_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.VatNP_WartoscNetto != null || prePozycja.VatNP_WartoscBrutto != null || prePozycja.VatNP_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "nieop.");

                        if (pozycja != null)
                        {
                            if (prePozycja.VatNP_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscNetto.Value);
                            }

                            if (prePozycja.VatNP_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscVat.Value);
                            }

                            if (prePozycja.VatNP_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatNP_WartoscBrutto.Value);
                            }
                        }
                    }

                    if (prePozycja.VatZW_WartoscNetto != null || prePozycja.VatZW_WartoscBrutto != null || prePozycja.VatZW_WartoscVat != null)
                    {
                        var pozycja = zapisEwidVat.Dane.Pozycje.FirstOrDefault(x => x.Stawka.Symbol == "zw");

                        if (pozycja != null)
                        {
                            if (prePozycja.VatZW_WartoscNetto != null)
                            {
                                if (!czyObca)
                                    pozycja.Netto = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscNetto.Value);
                                pozycja.NettoWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscNetto.Value);
                            }

                            if (prePozycja.VatZW_WartoscVat != null)
                            {
                                if (!czyObca)
                                    pozycja.VAT = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscVat.Value);
                                pozycja.VATWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscVat.Value);
                            }

                            if (prePozycja.VatZW_WartoscBrutto != null)
                            {
                                if (!czyObca)
                                    pozycja.Brutto = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscBrutto.Value);
                                pozycja.BruttoWWalucie = PobierzWartoscPrecyzja2(prePozycja.VatZW_WartoscBrutto.Value);
                            }
                        }
                    }

                    // Every position copies the entry-level transaction value.
                    foreach(var poz in zapisEwidVat.Dane.Pozycje)
                    {
                        poz.DaneDodatkowe.Transakcja = zapisEwidVat.Dane.DaneDodatkowe.Transakcja;
                    }

                    // The document number is recorded before the duplicate check, so a rejected
                    // row still shows its number in the report.
                    wynikOperacji.Dokument = zapisEwidVat.Dane.NumerDokumentu;

                    // Searches all existing register entries for the same trimmed document number,
                    // narrowed to the same contractor when one is set and to the same purchase
                    // kind when one is set. With a contractor set, " FV/1 " matches a stored
                    // "FV/1" of that contractor but not one of another contractor. A match fails
                    // the row.
                    if (WyszukiwaczUstawienia.KontrolaDuplikacji)
                    {
                        ZapisWEwidencjiVAT zapis = null;
                        if (zapisEwidVat.Dane.Podmiot != null)
                        {
                            if (zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu != null)
                                zapis = nexoHelper.managerEwidencjiVAT.Dane.Wszystkie().Where(x => x.NumerDokumentu.Trim() == zapisEwidVat.Dane.NumerDokumentu.Trim() && x.Podmiot.Id == zapisEwidVat.Dane.Podmiot.Id && x.DaneDodatkowe.RodzajZakupu == zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu).FirstOrDefault();
                            else
                                zapis = nexoHelper.managerEwidencjiVAT.Dane.Wszystkie().Where(x => x.NumerDokumentu.Trim() == zapisEwidVat.Dane.NumerDokumentu.Trim() && x.Podmiot.Id == zapisEwidVat.Dane.Podmiot.Id).FirstOrDefault();
                        }
                        else
                        {
                            if (zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu != null)
                                zapis = nexoHelper.managerEwidencjiVAT.Dane.Wszystkie().Where(x => x.NumerDokumentu.Trim() == zapisEwidVat.Dane.NumerDokumentu.Trim() && x.DaneDodatkowe.RodzajZakupu == zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu).FirstOrDefault();
                            else
                                zapis = nexoHelper.managerEwidencjiVAT.Dane.Wszystkie().Where(x => x.NumerDokumentu.Trim() == zapisEwidVat.Dane.NumerDokumentu.Trim()).FirstOrDefault();
                        }
                        
                        
                        if(zapis != null)
                        {
                            zapisEwidVat.Dispose();
                            throw new Exception("Kontrola duplikacji - istnieje już dokument o tym numerze: \"" + zapis.NumerDokumentu + "\"");
                        }
                    }

                    // A failed save gathers the entry's validation messages through WypiszBledy
                    // and Rozszerzenia.getBledy and turns them into the row error.
                    if (zapisEwidVat.Zapisz())
                    {
                        wynikOperacji.Status = EStatusOperacji.Dodano;
                    }
                    else
                    {
                        zapisEwidVat.WypiszBledy();
                        wynikOperacji.Bledy = Rozszerzenia.getBledy();
                        throw new Exception(wynikOperacji.Bledy);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is recorded on the result: the exception message followed by
                    // the collected validation messages, and a placeholder name when none was set.
                    if (string.IsNullOrEmpty(wynikOperacji.Nazwa))
                        wynikOperacji.Nazwa = "(---)";

                    if (zapisEwidVat != null)
                    {
                        zapisEwidVat.WypiszBledy();
                        wynikOperacji.Bledy = ex.Message + "\n" + Rozszerzenia.getBledy();
                    }
                    else
                    {
                        wynikOperacji.Bledy = ex.Message;
                    }
                    wynikOperacji.Status = EStatusOperacji.Blad;

                    if (zapisEwidVat != null)
                    {
                        zapisEwidVat.Dispose();
                    }

                    // The shared message buffer is cleared so the next row's messages start empty.
                    Rozszerzenia.bledy = null;
                }
                finally
                {
                    // The entry is disposed in finally for the success path; any exception from
                    // this disposal, which may follow an earlier one on the error paths, is
                    // ignored.
                    try
                    {
                        zapisEwidVat.Dispose();
                    }
                    catch { }
                }
                if (wynikOperacji != null)
                    wynikOperacji.WierszExcela = wiersz + 2; //Numer wiersza w excelu
                // Progress is the share of rows started: with 4 rows it reports 0, 25, 50 and 75,
                // and RunWorkerCompleted sets 100. An empty sheet never enters the loop, so no
                // division by zero occurs.
                importWorker.ReportProgress((wiersz * 100) / dTable.Rows.Count, wynikOperacji);
            }
        }

        /// <summary>
        /// Runs on the UI thread for each reported row. The counters live only in the label texts,
        /// reset to "0" by importButton_Click; any status other than Blad counts as a success.
        /// </summary>
        private void importWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            WynikOperacji wynikOperacji = (e.UserState as WynikOperacji);
            // Clamped so the bar never goes past 100.
            progressBar.Value = (e.ProgressPercentage >= 100 ? 100 : e.ProgressPercentage);

            if (wynikOperacji != null)
            {
                raportWindow.DodajInfo(wynikOperacji);
                if (wynikOperacji.Status != EStatusOperacji.Blad)
                {
                    int pom = int.Parse(pomyslnieLabel.Content.ToString());
                    pomyslnieLabel.Content = (pom + 1).ToString();
                }
                else
                {
                    int pom = int.Parse(blednieLabel.Content.ToString());
                    blednieLabel.Content = (pom + 1).ToString();
                }
            }

        }
        
        /// <summary>
        /// Runs after the last row, after cancellation or after the demo limit; it fills the bar,
        /// unlocks the form and shows the report.
        /// </summary>
        private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;

            ZmienStanUI(true);

            raportWindow.Show();
        }

        /// <summary>
        /// Turns the form's combo texts into the static settings read by the helper and the worker.
        /// A text that matches no branch leaves the previous static value unchanged, while the
        /// description and the two check boxes are copied every time.
        /// </summary>
        private void PobierzUstawieniaZGUI()
        {
            if (rodzajeCombo.Text == "Sprzedaż")
                WyszukiwaczUstawienia.DomyslnyRodzajEwidencji = ERodzajEwidencji.Sprzedaz;
            else if (rodzajeCombo.Text == "Zakup")
                WyszukiwaczUstawienia.DomyslnyRodzajEwidencji = ERodzajEwidencji.Zakup;

            if (rozpoznajCombo.Text == "NIP")
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.NIP;
            else if (rozpoznajCombo.Text == "Symbol")
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Symbol;
            else if (rozpoznajCombo.Text == "Nazwa")
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Nazwa;
            else if (rozpoznajCombo.Text == "Email")
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Email;
            else if (rozpoznajCombo.Text == "PW")
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.PW;

            if (comboBoxDomyslnyStatusKsiegowy.Text == "Opisany")
                WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = EStatusKsiegowy.Opisany;
            else if (comboBoxDomyslnyStatusKsiegowy.Text == "Nieopisany")
                WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = EStatusKsiegowy.Nieopisany;
            else if (comboBoxDomyslnyStatusKsiegowy.Text== "Nie podlega księgowaniu")
                WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = EStatusKsiegowy.NiePodlegaKsiegowaniu;
            else if (comboBoxDomyslnyStatusKsiegowy.Text == "Brak")
                WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = EStatusKsiegowy.Brak;

            if (comboBoxRodzajZakupu.Text == "Inwestycyjne")
                WyszukiwaczUstawienia.DomyslnyRodzajZakupu = ERodzajZakupu.Inwestycyjne;
            else if (comboBoxRodzajZakupu.Text == "Kosztowe")
                WyszukiwaczUstawienia.DomyslnyRodzajZakupu = ERodzajZakupu.Kosztowe;
            else if (comboBoxRodzajZakupu.Text == "Zaopatrzeniowe")
                WyszukiwaczUstawienia.DomyslnyRodzajZakupu = ERodzajZakupu.Zaopatrzeniowe;

            WyszukiwaczUstawienia.DomyslnyOpis = textBoxDomyslnyOpis.Text;
            WyszukiwaczUstawienia.KontrolaDuplikacji = checkBoxKontrolaDuplikacji.IsChecked.Value;
            WyszukiwaczUstawienia.ZezwalajNaBrakPodmiotu = checkBoxZezwalajNaBrakPodmiotu.IsChecked.Value;
        }

        /// <summary>
        /// Locks or unlocks the form around an import; zatrzymajButton is not in this list and
        /// stays usable, shown in bold while the import runs.
        /// </summary>
        private void ZmienStanUI(bool stan)
        {
            importButton.IsEnabled = stan;
            przegladajButton.IsEnabled = stan;
            wczytajButton.IsEnabled = stan;
            dataGridView1.IsEnabled = stan;
            rozpoznajCombo.IsEnabled = stan;
            if (stan == false)
                zatrzymajButton.FontWeight = FontWeights.Bold;
            else
                zatrzymajButton.FontWeight = FontWeights.Normal;

            pokazButton.IsEnabled = stan;

            rodzajeCombo.IsEnabled = stan;
            arkuszeCombo.IsEnabled = stan;
            comboBoxDomyslnyStatusKsiegowy.IsEnabled = stan;
            comboBoxRodzajZakupu.IsEnabled = stan;
            textBoxDomyslnyOpis.IsEnabled = stan;
            checkBoxKontrolaDuplikacji.IsEnabled = stan;
            checkBoxZezwalajNaBrakPodmiotu.IsEnabled = stan;
        }
        
        /// <summary>
        /// Rounds to two decimals with halves away from zero: 12.345 becomes 12.35, -12.345 becomes
        /// -12.35 and 12.344 becomes 12.34.
        /// </summary>
        private decimal PobierzWartoscPrecyzja2(decimal input)
        {
            return decimal.Round(input, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// This handler and the two below open fixed web or mail addresses with the shell, without
        /// using the clicked link's own address.
        /// </summary>
        private void Strona_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.dostawca.example");
        }

        private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:info@dostawca.example?subject=W sprawie programu Rewizor Nexo Import XLS - Rozrachunki");
        }

        private void Kup_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.dostawca.example/moduly/nexo/rewizor_import_rozrachunkow.html#kup");
        }

        /// <summary>
        /// Opens the clicked link's absolute address with the shell and marks the event handled; a
        /// failure is shown as a message.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the current picks as one line of quoted field names joined by ';' in column
        /// order; two columns mapped to Dokument and Opis give the line "Dokument";"Opis".
        /// otworzSchematButton_Click reads this format back.
        /// </summary>
        private void zapiszSchematButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            string text = "";

            if (wiersze == null || wiersze.Count == 0)
            {
                MessageBox.Show("Musisz wczytać plik, który chce importować");
                return;
            }

            for(int i = 0; i < wiersze.Count(); i++)
            {
                 text += "\"" +  wiersze.ElementAt(i).schemat.WybranePole + "\";";
            }
            // Drops the trailing ';' after the last field; the guard above ensures there is at
            // least one field.
            text = text.Remove(text.Length - 1);
            

            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "Pliki schematów|*.impsch";
            saveFileDialog1.Title = "Zapisz schemat importu";
            saveFileDialog1.FileName = "Schemat importu " + nazwaWczytanegoPliku + ".impsch";
            if (saveFileDialog1.ShowDialog() == true)
            {
                try
                {
                    path = saveFileDialog1.FileName;
                    File.WriteAllText(path, text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Loads a schema file once a sheet has been loaded. The file is parsed as ';'-separated,
        /// '"'-quoted UTF-8 text with no header, so the saved line becomes data row 0.
        /// </summary>
        private void otworzSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null)
            {
                var openFileDialog1 = new Microsoft.Win32.OpenFileDialog();

                openFileDialog1.Filter = "Plik schematu importu |*.impsch";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == true)
                {
                    try
                    {
                        if (openFileDialog1.FileName != null)
                        {
                            wczytanySchematDT = GetDataTableFromCsv(openFileDialog1.FileName, ';', '"', "utf-8", false);
                            WczytajSchematNaDGV();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                MessageBox.Show("Musisz wczytać plik, który chce importować");
            }
        }

        /// <summary>
        /// Applies the loaded schema by position: field i of the file sets the pick of grid row i.
        /// When counts differ the user may cancel; otherwise only the overlapping columns change,
        /// so a 5-field schema on a 3-column sheet sets the first 3 rows. With wyswietlajBledy
        /// false the count question is skipped.
        /// </summary>
        private void WczytajSchematNaDGV(bool wyswietlajBledy = true)
        {
            if (wczytanySchematDT != null)
            {
                int wczytaneKolumny = wczytanySchematDT.Columns.Count;

                bool czyZapisywac = true;

                if (wyswietlajBledy && wczytaneKolumny != wiersze.Count)
                {
                    if (MessageBox.Show("Ilość kolumn w pliku importu i w pliku schematu się nie zgadza. Czy chcesz otworzyć ten schemat mimo to?", "Czy na pewno chcesz otworzyć?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        czyZapisywac = false;
                }

                if (czyZapisywac)
                {
                    for (int i = 0; i < wczytaneKolumny; i++)
                    {
                        if (wiersze.Count > i && wczytanySchematDT.Columns.Count > i)
                        {
                            wiersze[i].schemat.WybranePole = wczytanySchematDT.Rows[0][i].ToString();
                        }
                    }

                    // Resetting ItemsSource makes the grid re-read the changed picks from the same
                    // list.
                    dataGridView1.ItemsSource = null;
                    dataGridView1.ItemsSource = wiersze;
                }
            }
        }

        /// <summary>
        /// Sets every grid row back to the first entry of the sorted field list.
        /// </summary>
        private void wyczyscSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null)
            {
                for (int i = 0; i < wiersze.Count; i++)
                {
                    wiersze[i].schemat.WybranePole = ComboboxLista.FirstOrDefault();
                }

                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = wiersze;
            }
        }

        /// <summary>
        /// Reads a delimited text file into a DataTable with GenericParsing, using the given
        /// delimiter, text qualifier, encoding name and header flag. An unknown encoding name makes
        /// Encoding.GetEncoding throw, and a file with no rows throws when row 0 is read.
        /// </summary>
        public DataTable GetDataTableFromCsv(string path, char column, char text, string kodowanie = "utf-8", bool firstRowHeader = true)
        {
            using (GenericParserAdapter parser = new GenericParserAdapter(path))
            {
                parser.MaxBufferSize = 98000;
                parser.MaxRows = 0;
                Encoding enc = Encoding.GetEncoding(kodowanie);
                parser.SetDataSource(path, enc);

                parser.ColumnDelimiter = column;
                parser.TextQualifier = text;
                parser.FirstRowHasHeader = firstRowHeader;

                DataTable dt = parser.GetDataTable();


                DataRow newRow = dt.NewRow();
                for(int i = 0; i < dt.Columns.Count;i++)
                {
                    newRow[i] = dt.Rows[0][i].ToString();
                }
                return dt;
            }
        }

        /// <summary>
        /// Opens the suggestion form modally with the entered NIP and add-on data.
        /// </summary>
        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosSugestieWindow okno = new ZglosSugestieWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku());
            okno.ShowDialog();

        }

        /// <summary>
        /// Refuses a bug report while a newer version is known, then opens the report form modally;
        /// a failure opening it is shown as a message.
        /// </summary>
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (czyJestNowszaWersja)
            {
                MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                ZglosBladWindow okno = new ZglosBladWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku());
                okno.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the newly selected sheet with a null sender, so load errors stay silent and the
        /// already filled sheet list is kept.
        /// </summary>
        private void arkuszeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            wczytajButton_Click(null, null);
        }

        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            // Only a Windows Forms browser sender is handled; for any other sender the event
            // passes unchanged.
            var webBrowser = sender as System.Windows.Forms.WebBrowser; 
            if (webBrowser != null)
            {
                e.Cancel = true; 
                // A new browser window is cancelled and an http(s) link from the status text is
                // opened in the default browser instead.
                if (Uri.TryCreate(webBrowser.StatusText, UriKind.Absolute, out Uri link) && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                    Process.Start(link.AbsoluteUri);
            }
        }
        

        



        #region Zapis i wczytywanie stanu UI

        /// <summary>
        /// Opens the instruction link by routing its address through Hyperlink_RequestNavigate.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink_RequestNavigate(sender, new RequestNavigateEventArgs(instrukcjaLink.NavigateUri, null));
        }

        /// <summary>
        /// Stores the form's selected indexes and check boxes in user settings, only after the
        /// first render; any failure, such as a null three-state check box making Value throw, is
        /// ignored.
        /// </summary>
        private void UI_Zapisz()
        {
            if (UI_Zaladowane)
            {
                try
                {
                    Settings.Default.UI_RodzajIdx = rodzajeCombo.SelectedIndex;
                    Settings.Default.UI_RozpoznawanieIdx = rozpoznajCombo.SelectedIndex;
                    Settings.Default.UI_StatusKsiegowy = comboBoxDomyslnyStatusKsiegowy.SelectedIndex;
                    Settings.Default.UI_KontrolaDuplikacji = checkBoxKontrolaDuplikacji.IsChecked.Value;
                    Settings.Default.UI_ZezwalajBrakPodmiotu = checkBoxZezwalajNaBrakPodmiotu.IsChecked.Value;
                    Settings.Default.UI_RodzajZakupuIdx = comboBoxRodzajZakupu.SelectedIndex;
                    Settings.Default.Save();
                }
                catch (Exception)
                {
                    
                }
            }

        }

        /// <summary>
        /// Restores the saved indexes and check boxes; an exception stops at the failing control,
        /// leaving it and the later controls at their earlier values.
        /// </summary>
        private void UI_Wczytaj()
        {
            try
            {
                rodzajeCombo.SelectedIndex = Settings.Default.UI_RodzajIdx;
                rozpoznajCombo.SelectedIndex = Settings.Default.UI_RozpoznawanieIdx;
                comboBoxDomyslnyStatusKsiegowy.SelectedIndex = Settings.Default.UI_StatusKsiegowy;
                checkBoxKontrolaDuplikacji.IsChecked = Settings.Default.UI_KontrolaDuplikacji;
                checkBoxZezwalajNaBrakPodmiotu.IsChecked = Settings.Default.UI_ZezwalajBrakPodmiotu;
                comboBoxRodzajZakupu.SelectedIndex = Settings.Default.UI_RodzajZakupuIdx;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Saves the form choices on each selection change once the window has rendered.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (UI_Zaladowane)
            {
                UI_Zapisz();
            }
        }

        #endregion
    }
}
