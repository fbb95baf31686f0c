/*
 * Reads stock items from a Subiekt nexo database through the Sfera session and exports a chosen
 * set, with chosen columns and summed warehouse stock, as an Excel workbook and/or an XML file,
 * saved to a folder and/or uploaded over FTP. The constructor opens the session, ContentRendered
 * checks the licence mode and NIP, loads the lists that the saved settings refer to, and only then
 * restores those settings. An export runs on a BackgroundWorker: the click handler validates and
 * starts it, DoWork builds the rows, and RunWorkerCompleted writes the files on the UI thread. A
 * one-second timer can repeat exports, and closing can hide the window instead.
 */
using H.NotifyIcon;
using H.NotifyIcon.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Navigation;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Product;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.Sfera;
using OfficeOpenXml;
using ApiNexoDodatki;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Zmienne

        //timer
        static string opisPrac = "";
        /// <summary>
        /// Static one-second timer. System.Timers.Timer raises Elapsed on a thread-pool thread, so
        /// timer1_Tick reaches controls only through the Dispatcher. It is switched off while an
        /// export runs and switched back on in RunWorkerCompleted when automatic export is set.
        /// </summary>
        private static System.Timers.Timer timer1 = new System.Timers.Timer(1000);
        /// <summary>
        /// Seconds counted since the last automatic export or since the countdown was restarted. It
        /// is reset to 0 when the count reaches the interval and whenever the timer checkbox
        /// changes.
        /// </summary>
        static int SekundUplynelo = 0;
        /// <summary>
        /// Automatic-export interval in minutes. It is copied from the saved settings only when the
        /// timer checkbox becomes checked. The interval box is disabled while the timer is on, so
        /// this value and the box cannot disagree during a countdown.
        /// </summary>
        static int Minut_Ustawiono = 1;
        /// <summary>
        /// Set by the export button when it cancels a running export, and cleared at the start of
        /// DoWork. RunWorkerCompleted reads it to log a stop instead of writing any files.
        /// </summary>
        static bool Zatrzymano = false;
        /// <summary>
        /// NIP entered at startup. The constructor overwrites it, and ContentRendered strips
        /// hyphens before comparing it with the company's NIP in the database.
        /// </summary>
        private string nip = "demo";

        /// <summary>
        /// Sfera session opened in the constructor. Every data read goes through it, and the
        /// full-exit path of the closing handler closes its connection and disposes it.
        /// </summary>
        private Uchwyt sfera;

        /// <summary>
        /// Demo mode limits DoWork to five filled item rows. It starts from the constructor
        /// argument and is set again by the licence check before each export.
        /// </summary>
        private bool demo = false;

        public bool bladSubiekta = false;

        /// <summary>
        /// When true, closing the window ends the process; when false, closing only hides it. It is
        /// set by the closing handler itself when background work is unchecked, and by WylaczApke.
        /// </summary>
        private bool WylaczFull = false;

        //zmienne do eksportu
        public TaskbarIcon taskBarIcon;
        /// <summary>
        /// Lists loaded from Sfera in ContentRendered. UI_WczytajUstawienia matches saved names,
        /// ids and symbols against them, so they must be filled before the settings are read.
        /// </summary>
        public List<Magazyn> magazyny = new List<Magazyn>();
        public List<CechaAsortymentu> cechy = new List<CechaAsortymentu>();
        public List<GrupaAsortymentu> grupy = new List<GrupaAsortymentu>();
        public List<Cennik> cenniki = new List<Cennik>();
        /// <summary>
        /// One row per warehouse for the Magazyny grid, each wrapping a Magazyn with a Wybrany
        /// flag. It is rebuilt from magazyny on every settings load and saved back as the symbols
        /// of the ticked rows.
        /// </summary>
        public List<WybranyMagazyn> wybraneMagazyny = new List<WybranyMagazyn>();

        /// <summary>
        /// Runs the export off the UI thread. It reports log messages and progress to the UI and
        /// can be cancelled from the export button.
        /// </summary>
        BackgroundWorker backgroundWorker1 = new BackgroundWorker();
        /// <summary>
        /// Guard against saving while controls are being filled from the settings file. Every
        /// change handler checks it; without it, each IsChecked assignment made during the load
        /// would write a half-restored state back to disk. It is true from construction until the
        /// first load ends.
        /// </summary>
        bool UI_Ladowanie = true;
        /// <summary>
        /// In-memory copy of the settings file. A load replaces it, every save overwrites it field
        /// by field from the controls, and the export code reads it as the source of all options.
        /// </summary>
        UstawieniaUI uiSettings = new UstawieniaUI();

        //dodatkowe zmienne
        private bool czyJestNowszaWersja = false;

        /// <summary>
        /// Replaced by a new connection built from the current settings before each FTP test and
        /// each upload.
        /// </summary>
        private PolaczenieFTP polaczenieFTP = new PolaczenieFTP();
        /// <summary>
        /// Workbook built by DoWork and saved or uploaded by RunWorkerCompleted. A new one is
        /// created for each export and disposed when the export completes.
        /// </summary>
        private ExcelPackage excel;
        private ExcelPackage excelKomplety;
        /// <summary>
        /// Ids of the items chosen for the current export, in symbol order. RunWorkerCompleted
        /// writes files only when this list is not empty.
        /// </summary>
        List<int> idsTw = new List<int>();
        /// <summary>
        /// XML counterpart of the workbook. DoWork appends one Produkt per exported item, and
        /// RunWorkerCompleted serializes the whole list.
        /// </summary>
        PlikXml plikXml;
        /// <summary>
        /// Item manager taken once from the session. It lists items for selection and loads each
        /// item during export.
        /// </summary>
        IAsortymenty asorManager;

        #endregion

        /// <summary>
        /// Opens the Sfera session with the connection data from startup before anything else,
        /// because the item manager and all later lookups need it. If connecting or logging in
        /// fails, the exception from UruchomSfere leaves the constructor and the window is not
        /// constructed.
        /// </summary>
        public MainWindow(bool demo, string nip, string nazwaPodmiotu = "", string wersjaNexo = "")
        {
            InitializeComponent();
            labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;
            this.sfera = UruchomSfere(DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.LoginNexo, DanePolaczeniaZeStartu.HasloNexo, DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword);
            // Kept for getTwDoEksportu and DoWork, which both read items through it.
            this.asorManager = sfera.PodajObiektTypu<IAsortymenty>();

            this.demo = demo;

            this.nip = nip;

            // The worker events are wired once here. Progress reporting and cancellation must be
            // enabled, or ReportProgress and CancelAsync throw InvalidOperationException.
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            // The tick handler is attached here, but the timer stays off until the timer checkbox
            // or a finished export enables it.
            timer1.Elapsed += new ElapsedEventHandler(timer1_Tick);

            // Version strings are compared as integers after their dots are removed. For example,
            // 1.2.0 and 1.2.1 become 120 and 121, so the label turns dark red and names the newer
            // version. Equal numbers turn it green, and a higher local number leaves the colour as
            // it is. A string that does not parse is ignored by the empty catch.
            if (UstawieniaGlobalne.InfoOWersji != null && UstawieniaGlobalne.InfoOWersji[0] != null)
            {
                try
                {
                    int ver1 = int.Parse(UstawieniaGlobalne.Wersja.Replace(".", ""));
                    int ver2 = int.Parse(UstawieniaGlobalne.InfoOWersji[0].Replace(".", ""));
                    if (ver2 == ver1)
                    {
                        labelWersja.Foreground = Brushes.DarkGreen;
                    }
                    else if (ver1 < ver2)
                    {
                        labelWersja.Foreground = Brushes.DarkRed;
                        labelWersja.Text += " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";
                        this.czyJestNowszaWersja = true;
                    }
                }
                catch { }
            }

            try
            {
                // Adds the company name and the nexo version given by the caller to the window
                // title.
                Title += " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
            }
            catch (Exception) { }
            // The tray icon is a window resource named NotifyIcon. The closing handler and the
            // export error paths use it for balloon notifications.
            taskBarIcon = (TaskbarIcon)this.FindResource("NotifyIcon");
            // WyslijLog is async but contains no await, so it runs to completion here, on the
            // constructor's thread, before the constructor returns.
            WyslijLog();
        }

        /// <summary>
        /// Counts seconds and starts an export when the interval is reached. With a 5-minute
        /// interval the limit is 300 seconds. After the first tick 299 remain, and the label shows
        /// 00g:04m:59s. On the 300th tick the export click is queued with null arguments, which
        /// makes it log problems instead of showing message boxes, and the count restarts.
        /// </summary>
        private void timer1_Tick(object sender, ElapsedEventArgs e)
        {
            SekundUplynelo++;
            try
            {
                if (SekundUplynelo >= Minut_Ustawiono * 60)
                {
                    // buttonEksportuj_Click touches controls, so it must run on the UI thread.
                    // BeginInvoke queues it without blocking the timer thread.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        buttonEksportuj_Click(null, null);
                    }));
                    SekundUplynelo = 0;
                }
                // Remaining time is the interval in seconds minus the seconds counted, split into
                // hours, minutes and seconds for the label.
                System.TimeSpan t = TimeSpan.FromSeconds((Minut_Ustawiono * 60) - SekundUplynelo);
                string pozostaloCzasu = string.Format("{0:D2}g:{1:D2}m:{2:D2}s",
                    t.Hours,
                    t.Minutes,
                    t.Seconds);

                // The label update is also marshalled to the UI thread. The surrounding catch
                // drops any failure so that a tick never throws on the timer thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    labelPozostaloCzasu.Content = pozostaloCzasu;
                }));
            }
            catch (Exception)
            {
                //blad
            }
        }

        /// <summary>
        /// Runs after the window is first drawn. In demo mode it only warns and shows the buy link.
        /// Otherwise the entered NIP must match the company in the database, or the process exits.
        /// It then loads each list in its own try, so one failed list does not stop the rest, and
        /// names the custom-field checkboxes. The saved settings are restored last because they
        /// select items in those lists.
        /// </summary>
        private void kreatorWindow_ContentRendered(object sender, EventArgs e)
        {

            if (this.demo == true)
            {
                MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że można importować / aktualizować do 5 towarów. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję.", "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Warning);
                kupLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // Hyphens are removed here, and spaces and hyphens again inside czyNipPoprawny, so
                // a NIP typed with separators still matches.
                nip = nip.Replace("-", "");
                if (!czyNipPoprawny(nip))
                {
                    MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu w Subiekcie nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Environment.Exit ends the process at once, so nothing after this point runs
                    // when the NIP is wrong.
                    System.Environment.Exit(0);
                }
            }

            // Not awaited: the navigation is only queued on the dispatcher, and loading continues
            // at once.
            ZaladujPromoLink();

            try
            {
                PobierzMagazyny();
                // The warehouse combo shows symbols and gives the warehouse Id as its selected
                // value.
                comboBoxTwMagazyny.ItemsSource = magazyny;
                comboBoxTwMagazyny.DisplayMemberPath = "Symbol";
                comboBoxTwMagazyny.SelectedValuePath = "Id";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd ładowania magazynów:\n\n" + ex.Message);
            }

            try
            {
                PobierzCechy();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd ładowania cech:\n\n" + ex.Message);
            }

            try
            {
                PobierzGrupy();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd ładowania grup:\n\n" + ex.Message);
            }

            try
            {
                PobierzCenniki();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd ładowania cenników:\n\n" + ex.Message);
            }

            try
            {
                // Up to eight custom item fields are read in the order returned. Field n labels
                // checkbox n, and checkboxes beyond the number of fields keep their XAML text.
                // NazwaPwWgIdx reads the same list in the same order for the Excel headers, so
                // labels and headers agree.
                IPolaWlasnePodstawowe polaWlasnePodstawowe = sfera.PodajObiektTypu<IPolaWlasnePodstawowe>();
                var list = polaWlasnePodstawowe.PobierzProstePolaWlasne<Asortyment>().ToList();

                if (list.Count > 0)
                {
                    this.checkBoxTwPole1.Content = list[0].NazwaPola;
                }

                if (list.Count > 1)
                {
                    this.checkBoxTwPole2.Content = list[1].NazwaPola;
                }

                if (list.Count > 2)
                {
                    this.checkBoxTwPole3.Content = list[2].NazwaPola;
                }

                if (list.Count > 3)
                {
                    this.checkBoxTwPole4.Content = list[3].NazwaPola;
                }

                if (list.Count > 4)
                {
                    this.checkBoxTwPole5.Content = list[4].NazwaPola;
                }

                if (list.Count > 5)
                {
                    this.checkBoxTwPole6.Content = list[5].NazwaPola;
                }

                if (list.Count > 6)
                {
                    this.checkBoxTwPole7.Content = list[6].NazwaPola;
                }

                if (list.Count > 7)
                {
                    this.checkBoxTwPole8.Content = list[7].NazwaPola;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas pobierania pól własnych towarów z Subiekta:\n\n" + ex.Message);
            }

            // Runs after all lists exist. It also sets UI_Ladowanie to false, which turns the
            // change handlers on.
            UI_WczytajUstawienia();
            // Warns only when the saved warehouse list exists but is empty. A null list makes the
            // comparison false, so no warning is shown.
            if (uiSettings.TwStany_Magazyny?.Count == 0)
            {
                MessageBox.Show("Uwaga!\n\nOd wersji 1.2.0 został zmieniony mechanizm wyboru magazynów, dlatego należy je ponownie wybrać w nowej zakładce \"Magazyny\".", "Wybierz ponownie magazyny", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Restores every control from the settings XML. If the folder or file is missing, the
        /// in-memory defaults are written first, so the read that follows finds a file.
        /// UI_Ladowanie stays true during the load, so handlers fired by the assignments do not
        /// save. Any failure shows one message and leaves the remaining controls unchanged. At the
        /// end the timer handler that matches the checkbox is called to start or stop the
        /// countdown.
        /// </summary>
        private void UI_WczytajUstawienia()
        {
            this.UI_Ladowanie = true;
            try
            {
                //stworz plik, jezeli nie istnieje
                try
                {
                    if (!Directory.Exists(UstawieniaGlobalne.FolderUstawienUI))
                    {
                        Directory.CreateDirectory(UstawieniaGlobalne.FolderUstawienUI);
                    }
                    if (!File.Exists(UstawieniaGlobalne.SciezkaUstawienUI))
                    {
                        // Writes the defaults that uiSettings holds from construction, creating
                        // the file that the read below opens.
                        XmlSerializer writer = new XmlSerializer(typeof(UstawieniaUI));
                        using (FileStream file = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Create))
                        {
                            writer.Serialize(file, uiSettings);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rewrapping turns any IO error into the message box of the outer catch.
                    throw new Exception("Błąd podczas tworzenia pliku ustawień interfejsu: " + ex.Message);
                }

                //wczytaj
                if (Directory.Exists(UstawieniaGlobalne.FolderUstawienUI))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(UstawieniaUI));
                    // Read file   
                    using (FileStream myFileStream = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Open))
                    {
                        // Replaces uiSettings with a new object read from disk. Elements missing
                        // from the file keep the values set by UstawieniaUI's constructor.
                        uiSettings = (UstawieniaUI)ser.Deserialize(myFileStream);

                        this.checkBoxTimer.IsChecked = uiSettings.UruchamiajEksportAutomatycznie;
                        this.numericUpDownAutoImport.Text = uiSettings.UruchamiajEksportAutomatycznie_Minuty.ToString();
                        this.checkBoxNieNadpisuj.IsChecked = uiSettings.NieNadpisujPlikow;
                        this.checkBoxNieEksportujZerowych.IsChecked = uiSettings.NieEksportujZerowych;
                        this.checkBoxPracujWTlePoWylaczeniu.IsChecked = uiSettings.PracujWTlePoWylaczeniu;

                        //kartoteki
                        this.radioButtonExpWszystkie.IsChecked = uiSettings.ExpWszystkie;
                        this.radioButtonExpDoSklepu.IsChecked = uiSettings.ExpDoSklepu;
                        this.radioButtonExpDoSerwisuAukcyjnego.IsChecked = uiSettings.ExpDoSerwisuAukcyjnego;
                        this.radioButtonExpDoMobilnej.IsChecked = uiSettings.ExpDoMobilnej;
                        this.radioButtonExpCecha.IsChecked = uiSettings.ExpCecha;
                        // Saved feature and group names are matched case-insensitively against the
                        // loaded lists. A name that no longer exists selects the first entry, and
                        // a null name leaves the combo as it is.
                        if (uiSettings?.ExpCechaNazwa != null)
                        {
                            var cecha = cechy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpCechaNazwa?.ToLower());
                            if (cecha != null)
                            {
                                this.comboBoxCechyTw.SelectedItem = cecha;
                            }
                            else
                            {
                                this.comboBoxCechyTw.SelectedIndex = 0;
                            }
                        }
                        this.radioButtonExpGrupa.IsChecked = uiSettings.ExpGrupa;
                        if (uiSettings?.ExpGrupaNazwa != null)
                        {
                            var grupa = grupy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpGrupaNazwa?.ToLower());
                            if (grupa != null)
                            {
                                this.comboBoxGrupyTw.SelectedItem = grupa;
                            }
                            else
                            {
                                this.comboBoxGrupyTw.SelectedIndex = 0;
                            }
                        }

                        //towary
                        this.checkBoxTwSymbol.IsChecked = uiSettings.TwSymbol;
                        this.checkBoxTwNazwa.IsChecked = uiSettings.TwNazwa;
                        this.checkBoxTwOpis.IsChecked = uiSettings.TwOpis;
                        this.checkBoxTwCharakterystyka.IsChecked = uiSettings.TwCharakterystyka;
                        this.checkBoxTwGrupa.IsChecked = uiSettings.TwGrupa;
                        this.checkBoxTwUwagi.IsChecked = uiSettings.TwUwagi;
                        this.checkBoxTwSymbolUDostawcy.IsChecked = uiSettings.TwSymbolUDostawcy;
                        this.checkBoxTwSymbolUProducenta.IsChecked = uiSettings.TwSymbolUProducenta;
                        this.checkBoxTwDostawca.IsChecked = uiSettings.TwDostawca;
                        this.checkBoxTwProducent.IsChecked = uiSettings.TwProducent;

                        this.checkBoxMagazynyPomniejszajORezerwacje.IsChecked = uiSettings.TwStany_PomniejszajORezerwacje;
                        this.checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsChecked = uiSettings.TwStany_TylkoInfo;

                        // The grid rows are rebuilt from every loaded warehouse, and rows whose
                        // symbol is in the saved list are ticked. Saved symbols with no matching
                        // warehouse are dropped without notice, and the next save writes back only
                        // the ticked rows.
                        wybraneMagazyny = magazyny.Select(x => new WybranyMagazyn { Magazyn = x }).ToList();
                        foreach (var wybrany in uiSettings.TwStany_Magazyny)
                        {
                            var mag = wybraneMagazyny.FirstOrDefault(x => x.Magazyn.Symbol == wybrany);
                            if (mag != null)
                            {
                                mag.Wybrany = true;
                            }
                        }
                        // ItemsSource is cleared before Items.Clear because WPF does not allow
                        // Items to be changed while ItemsSource is set. The new list is bound
                        // afterwards.
                        dgvMagazyny.AutoGenerateColumns = false;
                        dgvMagazyny.ItemsSource = null;
                        dgvMagazyny.Items.Clear();
                        dgvMagazyny.ItemsSource = wybraneMagazyny;

                        this.checkBoxTwJm.IsChecked = uiSettings.TwJm;
                        this.checkBoxTwStawkaVAT.IsChecked = uiSettings.TwStawkaVAT;
                        this.checkBoxTwKodKreskowy.IsChecked = uiSettings.TwKodKreskowy;
                        this.checkBoxTwMasa.IsChecked = uiSettings.TwMasa;
                        this.checkBoxTwObjetosc.IsChecked = uiSettings.TwObjetosc;
                        this.checkBoxTwCenaEwidencyjna.IsChecked = uiSettings.TwCenaKartotekowa;

                        this.checkBoxTwCena1.IsChecked = uiSettings.TwCena1;
                        // A saved price list that no longer exists falls back to the first list in
                        // the combo, so UI_ZapiszUstawienia has a value to read.
                        if (cenniki.Any(x => x.Id == uiSettings.TwCena1_Id))
                        {
                            // The combo's SelectedValuePath is Id, so setting the saved Id selects
                            // the matching price list.
                            this.comboBoxTwCena1.SelectedValue = uiSettings.TwCena1_Id;
                        }
                        else
                        {
                            comboBoxTwCena1.SelectedIndex = 0;
                        }
                        // The combo is usable only when its price checkbox is on. The Checked
                        // handler that normally does this is muted during the load.
                        comboBoxTwCena1.IsEnabled = uiSettings.TwCena1;

                        this.checkBoxTwCena2.IsChecked = uiSettings.TwCena2;
                        if (cenniki.Any(x => x.Id == uiSettings.TwCena2_Id))
                        {
                            this.comboBoxTwCena2.SelectedValue = uiSettings.TwCena2_Id;
                        }
                        else
                        {
                            comboBoxTwCena2.SelectedIndex = 0;
                        }
                         comboBoxTwCena2.IsEnabled = uiSettings.TwCena2;

                        this.checkBoxTwPole1.IsChecked = uiSettings.TwPole1;
                        this.checkBoxTwPole2.IsChecked = uiSettings.TwPole2;
                        this.checkBoxTwPole3.IsChecked = uiSettings.TwPole3;
                        this.checkBoxTwPole4.IsChecked = uiSettings.TwPole4;
                        this.checkBoxTwPole5.IsChecked = uiSettings.TwPole5;
                        this.checkBoxTwPole6.IsChecked = uiSettings.TwPole6;
                        this.checkBoxTwPole7.IsChecked = uiSettings.TwPole7;
                        this.checkBoxTwPole8.IsChecked = uiSettings.TwPole8;

                        //eksport - dysk
                        this.checkBoxEksportujNaDysk.IsChecked = uiSettings.EksportDysk;
                        this.textBoxFolderDysk.Text = uiSettings.EksportDysk_Folder;
                        this.textBoxNazwaPlikuDysk.Text = uiSettings.EksportDysk_NazwaPliku;
                        this.checkBoxDyskFormatExcel.IsChecked = uiSettings.EksportDysk_Excel;
                        this.checkBoxDyskFormatXml.IsChecked = uiSettings.EksportDysk_Xml;

                        // Sets the disk-target controls to match the restored checkbox, because
                        // the Checked handler that normally does this is muted during the load.
                        ZmienStanDysk(uiSettings.EksportDysk);

                        //eksport - ftp
                        this.checkBoxEksportujNaFTP.IsChecked = uiSettings.EksportFTP;
                        this.textBoxFTP_Serwer.Text = uiSettings.EksportFTP_Serwer;
                        this.textBoxFTP_Uzytkownik.Text = uiSettings.EksportFTP_Uzytkownik;
                        this.textBoxFTP_Haslo.Password = uiSettings.EksportFTP_Haslo;
                        this.textBoxFTP_Plik.Text = uiSettings.EksportFTP_NazwaPliku;
                        this.checkBoxFTP_SSL.IsChecked = uiSettings.EksportFTP_SSL;
                        this.checkBoxFtpFormatExcel.IsChecked = uiSettings.EksportFTP_Excel;
                        this.checkBoxFtpFormatXml.IsChecked = uiSettings.EksportFTP_Xml;
                        // Same for the FTP controls, including the connection-test button.
                        ZmienStanFTP(uiSettings.EksportFTP);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas wczytywania schematów:\n\n" + ex.Message, "Błąd wczytywania schematów", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // From here on, every control change saves at once.
            this.UI_Ladowanie = false;

            // Calling the timer handlers directly applies the restored state, because the Checked
            // events raised during the load were ignored.
            if (checkBoxTimer.IsChecked == true)
            {
                checkBoxTimer_Checked(null, null);
            }
            else
            {
                checkBoxTimer_Unchecked(null, null);
            }
        }

        /// <summary>
        /// Copies every control into uiSettings and rewrites the whole settings file. Almost every
        /// change handler and the export button call it, so the file follows the form. File names
        /// are cleaned of characters not allowed in file names, and the cleaned text is written
        /// back to its box. Any exception, including one from a checkbox whose IsChecked is null,
        /// is swallowed, and the previous file then stays on disk.
        /// </summary>
        private void UI_ZapiszUstawienia()
        {
            try
            {
                //ogolne
                this.uiSettings.UruchamiajEksportAutomatycznie = checkBoxTimer.IsChecked.Value;
                // An empty or unreadable interval box keeps the interval saved before.
                if (Int32.TryParse(this.numericUpDownAutoImport.Text, out int minuty)) this.uiSettings.UruchamiajEksportAutomatycznie_Minuty = minuty;
                this.uiSettings.PracujWTlePoWylaczeniu = this.checkBoxPracujWTlePoWylaczeniu.IsChecked.Value;
                this.uiSettings.NieNadpisujPlikow = checkBoxNieNadpisuj.IsChecked.Value;
                this.uiSettings.NieEksportujZerowych = checkBoxNieEksportujZerowych.IsChecked.Value;

                //kartoteki
                this.uiSettings.ExpWszystkie = radioButtonExpWszystkie.IsChecked.Value;
                this.uiSettings.ExpDoSklepu = radioButtonExpDoSklepu.IsChecked.Value;
                this.uiSettings.ExpDoSerwisuAukcyjnego = radioButtonExpDoSerwisuAukcyjnego.IsChecked.Value;
                this.uiSettings.ExpDoMobilnej = radioButtonExpDoMobilnej.IsChecked.Value;
                this.uiSettings.ExpCecha = radioButtonExpCecha.IsChecked.Value;
                // The saved feature or group name changes only when its combo holds an item of the
                // right type, so an empty combo keeps the previous name.
                if (comboBoxCechyTw.SelectedItem is CechaAsortymentu)
                {
                    this.uiSettings.ExpCechaNazwa = (comboBoxCechyTw.SelectedItem as CechaAsortymentu).Nazwa;
                }
                this.uiSettings.ExpGrupa = radioButtonExpGrupa.IsChecked.Value;
                if (comboBoxGrupyTw.SelectedItem is GrupaAsortymentu)
                {
                    this.uiSettings.ExpGrupaNazwa = (comboBoxGrupyTw.SelectedItem as GrupaAsortymentu).Nazwa;
                }

                //towary - informacje
                this.uiSettings.TwSymbol = checkBoxTwSymbol.IsChecked.Value;
                this.uiSettings.TwNazwa = checkBoxTwNazwa.IsChecked.Value;
                this.uiSettings.TwOpis = checkBoxTwOpis.IsChecked.Value;
                this.uiSettings.TwCharakterystyka = checkBoxTwCharakterystyka.IsChecked.Value;
                this.uiSettings.TwGrupa = checkBoxTwGrupa.IsChecked.Value;
                this.uiSettings.TwUwagi = checkBoxTwUwagi.IsChecked.Value;
                this.uiSettings.TwSymbolUDostawcy = checkBoxTwSymbolUDostawcy.IsChecked.Value;
                this.uiSettings.TwDostawca = checkBoxTwDostawca.IsChecked.Value;
                this.uiSettings.TwSymbolUProducenta = checkBoxTwSymbolUProducenta.IsChecked.Value;
                this.uiSettings.TwProducent = checkBoxTwProducent.IsChecked.Value;

                //towary - stany

                uiSettings.TwStany_Magazyny = wybraneMagazyny.Where(x => x.Wybrany).Select(x => x.Magazyn.Symbol).ToList();
                this.uiSettings.TwStany_PomniejszajORezerwacje = checkBoxMagazynyPomniejszajORezerwacje.IsChecked.Value;
                this.uiSettings.TwStany_TylkoInfo = checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsChecked.Value;

                //towary - informacje dodatkowe
                this.uiSettings.TwJm = checkBoxTwJm.IsChecked.Value;
                this.uiSettings.TwStawkaVAT = checkBoxTwStawkaVAT.IsChecked.Value;
                this.uiSettings.TwKodKreskowy = checkBoxTwKodKreskowy.IsChecked.Value;
                this.uiSettings.TwMasa = checkBoxTwMasa.IsChecked.Value;
                this.uiSettings.TwObjetosc = checkBoxTwObjetosc.IsChecked.Value;
                this.uiSettings.TwCenaKartotekowa = checkBoxTwCenaEwidencyjna.IsChecked.Value;
                this.uiSettings.TwCena1 = checkBoxTwCena1.IsChecked.Value;
                // A combo with no selection keeps the price list saved before.
                this.uiSettings.TwCena1_Id = comboBoxTwCena1.SelectedValue as int? ?? this.uiSettings.TwCena1_Id;
                this.uiSettings.TwCena2 = checkBoxTwCena2.IsChecked.Value;
                this.uiSettings.TwCena2_Id = comboBoxTwCena2.SelectedValue as int? ?? this.uiSettings.TwCena2_Id;
                this.uiSettings.TwPole1 = checkBoxTwPole1.IsChecked.Value;
                this.uiSettings.TwPole2 = checkBoxTwPole2.IsChecked.Value;
                this.uiSettings.TwPole3 = checkBoxTwPole3.IsChecked.Value;
                this.uiSettings.TwPole4 = checkBoxTwPole4.IsChecked.Value;
                this.uiSettings.TwPole5 = checkBoxTwPole5.IsChecked.Value;
                this.uiSettings.TwPole6 = checkBoxTwPole6.IsChecked.Value;
                this.uiSettings.TwPole7 = checkBoxTwPole7.IsChecked.Value;
                this.uiSettings.TwPole8 = checkBoxTwPole8.IsChecked.Value;

                //export - dysk
                this.uiSettings.EksportDysk = this.checkBoxEksportujNaDysk.IsChecked.Value;
                this.uiSettings.EksportDysk_Folder = this.textBoxFolderDysk.Text;
                // For example, a typed name stany:dzis is stored and shown as stany_dzis.
                this.uiSettings.EksportDysk_NazwaPliku = CleanFileName(this.textBoxNazwaPlikuDysk.Text);
                this.textBoxNazwaPlikuDysk.Text = uiSettings.EksportDysk_NazwaPliku;
                this.uiSettings.EksportDysk_Excel = this.checkBoxDyskFormatExcel.IsChecked.Value;
                this.uiSettings.EksportDysk_Xml = this.checkBoxDyskFormatXml.IsChecked.Value;

                //export - ftp
                this.uiSettings.EksportFTP = this.checkBoxEksportujNaFTP.IsChecked.Value;
                this.uiSettings.EksportFTP_Serwer = this.textBoxFTP_Serwer.Text;
                this.uiSettings.EksportFTP_Uzytkownik = this.textBoxFTP_Uzytkownik.Text;
                this.uiSettings.EksportFTP_Haslo = textBoxFTP_Haslo.Password;
                this.uiSettings.EksportFTP_NazwaPliku = CleanFileName(this.textBoxFTP_Plik.Text);
                this.textBoxFTP_Plik.Text = uiSettings.EksportFTP_NazwaPliku;
                this.uiSettings.EksportFTP_SSL = this.checkBoxFTP_SSL.IsChecked.Value;
                this.uiSettings.EksportFTP_Excel = this.checkBoxFtpFormatExcel.IsChecked.Value;
                this.uiSettings.EksportFTP_Xml = this.checkBoxFtpFormatXml.IsChecked.Value;

                //zapisz plik
                Directory.CreateDirectory(UstawieniaGlobalne.FolderUstawienUI);
                XmlSerializer writer = new XmlSerializer(typeof(UstawieniaUI));
                // FileMode.Create truncates an existing file, so a shorter XML leaves no old
                // content at its end.
                using (FileStream file = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Create))
                {
                    writer.Serialize(file, uiSettings);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Enables or disables all disk-target inputs together. The disk checkbox is not in this
        /// list, so it stays usable and can switch them back on.
        /// </summary>
        private void ZmienStanDysk(bool stan)
        {
            this.textBoxFolderDysk.IsEnabled = stan;
            this.textBoxNazwaPlikuDysk.IsEnabled = stan;
            this.buttonWybierzFolder.IsEnabled = stan;
            this.checkBoxDyskFormatExcel.IsEnabled = stan;
            this.checkBoxDyskFormatXml.IsEnabled = stan;
        }

        /// <summary>
        /// Enables or disables all FTP inputs and the connection-test button together. The FTP
        /// checkbox is not in this list, so it stays usable.
        /// </summary>
        private void ZmienStanFTP(bool stan)
        {
            this.textBoxFTP_Serwer.IsEnabled = stan;
            this.textBoxFTP_Uzytkownik.IsEnabled = stan;
            this.textBoxFTP_Haslo.IsEnabled = stan;
            this.textBoxFTP_Plik.IsEnabled = stan;
            this.buttonFTP_Polacz.IsEnabled = stan;
            this.checkBoxFTP_SSL.IsEnabled = stan;
            this.checkBoxFtpFormatExcel.IsEnabled = stan;
            this.checkBoxFtpFormatXml.IsEnabled = stan;
        }

        /// <summary>
        /// Sends a usage record with the add-on symbol, NIP, version, IP address, host name and
        /// database name. The public IP comes from ApiZenrilor. If that call throws, the first IPv4
        /// address of the local host is used, and if neither gives one the text nie pobrano stays.
        /// When the company's formatted NIP differs from the entered one, it is added in brackets
        /// to the database name. Failures after the IP step are swallowed.
        /// </summary>
        private async void WyslijLog()
        {
            string ipZewnetrzny = "nie pobrano";
            try
            {
                ipZewnetrzny = ApiZenrilor.GetPublicIP();
            }
            catch
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                var ip = host.AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                if (ip != null)
                {
                    ipZewnetrzny = ip.ToString();
                }
            }

            try
            {
                var currentHostEntry = Dns.GetHostEntry(System.Net.Dns.GetHostName());
                string server = sfera.PodajPolaczenie().Database;
                try
                {
                    var nipPodmiotu = this.sfera.PodajObiektTypu<IPodmioty>().ZnajdzMojaFirme().Dane.NIPSformatowany;
                    if (nipPodmiotu != this.nip)
                    {
                        server += "(" + nipPodmiotu + ")";
                    }
                }
                catch { }

                ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nip, UstawieniaGlobalne.Wersja, ipZewnetrzny, currentHostEntry.HostName, server);
            }
            catch
            { }
        }

        /// <summary>
        /// Navigates the embedded browser to the promo link through the dispatcher.
        /// </summary>
        private async Task ZaladujPromoLink()
        {
            await Dispatcher.InvokeAsync(() => webBrowser.Navigate(UstawieniaGlobalne.PromoLink));
        }

        //gdy formatka zamknie sie! ważne
        private void kreatorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (checkBoxPracujWTlePoWylaczeniu.IsChecked == false)
            {
                WylaczFull = true;
            }

            // The event args are used only on the hide path, so WylaczApke can pass null when it
            // forces the exit path.
            if (!WylaczFull)
            {
                e.Cancel = true;
                this.Hide();
                taskBarIcon.ShowNotification("Aplikacja działa w tle", "Eksporter stanów będzie teraz działał w tle", NotificationIcon.Info);  //ikona w tasku komunikat
            }
            else
            {
                try
                {
                    if (sfera != null)
                    {
                        // The connection is closed before the session is disposed. An exception
                        // here is ignored, so the settings are still saved and the application
                        // still exits.
                        sfera.PodajPolaczenie().Close();
                        sfera.Dispose();
                    }
                }
                catch { }

                // The save reads only controls and writes a file, so it can run after the session
                // is closed.
                UI_ZapiszUstawienia();

                taskBarIcon.Dispose(); //the icon would clean up automatically, but this is cleaner

                try
                {
                    Application.Current.Shutdown();
                }
                catch { }

                try
                {
                    System.Environment.Exit(0);
                }
                catch { }
            }
        }

        #region Nexo

        /// <summary>
        /// Returns true when the entered NIP, without spaces and hyphens, occurs anywhere in the
        /// company's NIP or EU NIP. This is a substring test, so a stored value with extra
        /// characters around the digits still matches.
        /// </summary>
        private bool czyNipPoprawny(string nip)
        {
            IPodmioty podmioty = this.sfera.PodajObiektTypu<IPodmioty>();
            nip = nip.Replace(" ", "").Replace("-", "");
            IMojaFirma mojaFirma = podmioty.ZnajdzMojaFirme();
            if (mojaFirma.Dane.NIP.Contains(nip) || mojaFirma.Dane.NIPUE.Contains(nip))
                return true;

            return false;
        }

        /// <summary>
        /// Connects to the database for Subiekt and logs the operator in. The authentication flag
        /// picks the DanePolaczenia form without a database user or the one that passes user and
        /// password. Any connection failure is rethrown with a hint to adapt the program to the
        /// company's version. The password is checked first, and then an empty password is turned
        /// into null for the login call. A failed check or login throws ArgumentException.
        /// </summary>
        public static Uchwyt UruchomSfere(string serwer, string baza, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            DanePolaczenia danePolaczenia;
            Uchwyt uchwyt;

            try
            {
                if (autentykacja)
                {
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza, true);
                }
                else
                {
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza, false, user, pass);
                }
                uchwyt = new MenedzerPolaczen().Polacz(danePolaczenia, ProductId.Subiekt);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\n\nSpróbuj dostosować program do wybranego podmiotu.\nKliknij w przycisk \"Dostosuj do wersji podmiotu\".");
            }

            if (!uchwyt.SprawdzHaslo(login, loginPass))
                throw new ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika.");

            if (loginPass == "")
                loginPass = null;

            if (!uchwyt.ZalogujOperatora(login, loginPass))
                throw new ArgumentException("Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono liczbę stanowisk.");

            return uchwyt;

        }

        /// <summary>
        /// Loads all warehouses, ordered by their MagazynGlowny value first and then by symbol.
        /// </summary>
        public void PobierzMagazyny()
        {
            magazyny = new List<Magazyn>();

            IMagazyny manager = sfera.PodajObiektTypu<IMagazyny>();

            magazyny = manager.Dane.Wszystkie().OrderBy(x => x.MagazynGlowny).ThenBy(x => x.Symbol).ToList();
        }

        /// <summary>
        /// Loads the features sorted by name and rebinds the combo, setting null first so the new
        /// list is picked up. It then reselects the saved feature by case-insensitive name. At the
        /// first load uiSettings still holds defaults, so UI_WczytajUstawienia repeats the
        /// selection after reading the file.
        /// </summary>
        public void PobierzCechy()
        {
            cechy = new List<CechaAsortymentu>();

            ICechyAsortymentu manager = sfera.PodajObiektTypu<ICechyAsortymentu>();

            cechy = manager.Dane.Wszystkie().OrderBy(x => x.Nazwa).ToList();

            comboBoxCechyTw.ItemsSource = null;
            comboBoxCechyTw.ItemsSource = cechy;
            comboBoxCechyTw.DisplayMemberPath = "Nazwa";

            if (uiSettings?.ExpCechaNazwa != null)
            {
                var wybranaCecha = cechy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpCechaNazwa?.ToLower());
                if (wybranaCecha != null)
                {
                    comboBoxCechyTw.SelectedItem = wybranaCecha;
                }
            }
        }

        /// <summary>
        /// Same as PobierzCechy for the item groups: the list is sorted by name, rebound, and the
        /// saved group is reselected by case-insensitive name.
        /// </summary>
        public void PobierzGrupy()
        {
            grupy = new List<GrupaAsortymentu>();

            IGrupyAsortymentu manager = sfera.PodajObiektTypu<IGrupyAsortymentu>();

            grupy = manager.Dane.Wszystkie().OrderBy(x => x.Nazwa).ToList();

            comboBoxGrupyTw.ItemsSource = null;
            comboBoxGrupyTw.ItemsSource = grupy;
            comboBoxGrupyTw.DisplayMemberPath = "Nazwa";

            if (uiSettings?.ExpGrupaNazwa != null)
            {
                var wybranaGrupa = grupy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpGrupaNazwa?.ToLower());
                if (wybranaGrupa != null)
                {
                    comboBoxGrupyTw.SelectedItem = wybranaGrupa;
                }
            }
        }

        /// <summary>
        /// Each price combo is bound to its own copy of the list. Each shows the title and gives
        /// the price-list Id, which the settings store and which the export matches against each
        /// item's price rows.
        /// </summary>
        public void PobierzCenniki()
        {
            cenniki = new List<Cennik>();

            ICenniki manager = sfera.PodajObiektTypu<ICenniki>();

            cenniki = manager.Dane.Wszystkie().ToList();
            comboBoxTwCena1.ItemsSource = cenniki.ToList();
            comboBoxTwCena1.DisplayMemberPath = "Tytul";
            comboBoxTwCena1.SelectedValuePath = "Id";

            comboBoxTwCena2.ItemsSource = cenniki.ToList();
            comboBoxTwCena2.DisplayMemberPath = "Tytul";
            comboBoxTwCena2.SelectedValuePath = "Id";
        }

        #endregion

        #region Eksportowanie

        /// <summary>
        /// Works as both start and stop. While the worker runs, a click requests cancellation and
        /// marks the run as stopped. Otherwise it saves the settings, checks the targets and starts
        /// the worker. sender is null when the timer calls it, and every problem is then written to
        /// the log instead of a message box.
        /// </summary>
        private void buttonEksportuj_Click(object sender, RoutedEventArgs e)
        {
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
                Zatrzymano = true;
                return;
            }
            try
            {
                UI_ZapiszUstawienia();
                bool ready = true;

                if (uiSettings.EksportDysk)
                {
                    // A folder shorter than three characters is rejected. For example, the bare
                    // drive C: (2 characters) fails, while C:\ (3 characters) passes.
                    if (this.uiSettings.EksportDysk_Folder.Length < 3)
                    {
                        ready = false;
                        if (sender != null)
                        {
                            MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wybierz folder, do którego ma zostać zapisany wyeksportowany plik.", "Nie wybrano folderu do eksportu", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            DodajLog(new WiadomoscLoga("Nie wybrano folderu do eksportu", ERodzajInfo.Blad));
                        }
                    }
                    else if (this.uiSettings.EksportDysk_NazwaPliku.Length < 1)
                    {
                        ready = false;
                        if (sender != null)
                        {
                            MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wpisz nazwę, jaką ma mieć eksportowany plik na dysku.", "Nie wpisano nazwy eksportowanego pliku na dysku", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            DodajLog(new WiadomoscLoga("Nie wpisano nazwy eksportowanego pliku na dysku", ERodzajInfo.Blad));
                        }
                    }
                }

                // The FTP name is checked only when FTP is on. The server is not tested here; a
                // connection failure shows up later, during the upload.
                if (uiSettings.EksportFTP && this.uiSettings.EksportFTP_NazwaPliku.Length < 1)
                {
                    ready = false;
                    if (sender != null)
                    {
                        MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wpisz nazwę, jaką ma mieć eksportowany plik na serwerze FTP.", "Nie wpisano nazwy eksportowanego pliku", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        DodajLog(new WiadomoscLoga("Nie wpisano nazwy eksportowanego pliku na serwerze FTP", ERodzajInfo.Blad));
                    }
                }

                // With neither target chosen nothing would be written, so the run does not start.
                if (!uiSettings.EksportFTP && !uiSettings.EksportDysk)
                {
                    ready = false;
                    if (sender != null)
                    {
                        MessageBox.Show("Nie wybrano żadnego miejsca docelowego do eksportu pliku.\n\nPrzejdź do zakładki \"Miejsca docelowe eksportu\" i wybierz minimum jedno miejsce eksportu (dysk lub serwer FTP).", "Nie wybrano miejsca docelowego eksportu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        DodajLog(new WiadomoscLoga("Nie wybrano żadnego miejsca docelowego eksportu", ERodzajInfo.Blad));
                    }
                }

                if (ready)
                {
                    this.listBoxLogi.Items.Clear();

                    // A new workbook and a new XML list are created for every run, so rows from
                    // the previous export never carry over.
                    this.excel = new ExcelPackage();
                    this.excelKomplety = new ExcelPackage();

                    this.plikXml = new PlikXml();

                    // Creates the image folder when image export is set. A failure stops the start
                    // through the outer catch.
                    if (uiSettings.TwZdjecia)
                    {
                        try
                        {
                            if (!Directory.Exists(uiSettings.EksportDysk_ZdjeciaFolder))
                            {
                                Directory.CreateDirectory(uiSettings.EksportDysk_ZdjeciaFolder);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd przy tworzeniu folderu: " + ex.Message);
                        }
                    }

                    // The licence is checked again on every run. A failure switches to demo mode,
                    // which limits the run to five items, and a success ends demo mode.
                    if (!UstawieniaGlobalne.CzyWaznaLicencja(nip))
                    {
                        demo = true;
                        kupLabel.Visibility = Visibility.Visible;
                        if (sender != null)
                        {
                            MessageBox.Show("Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym / serwerem licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd pobrania licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            DodajLog(new WiadomoscLoga("Błąd pobierania licencji. Program przechodzi w tryb demonstracyjny.", ERodzajInfo.Blad));
                        }
                    }
                    else
                    {
                        demo = false;
                        kupLabel.Visibility = Visibility.Hidden;
                    }

                    // The timer is stopped for the run so that a tick cannot queue another start,
                    // and RunWorkerCompleted turns it back on. Disabling the UI turns the export
                    // button into a stop button.
                    timer1.Enabled = false;
                    this.backgroundWorker1.RunWorkerAsync();
                    ZmienStanUI(false);
                }
            }
            catch (Exception ex)
            {
                if (sender != null)
                {
                    MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    DodajLog(new WiadomoscLoga("Błąd: " + ex.Message, ERodzajInfo.Blad));
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and never touches controls directly: every message goes through
        /// ReportProgress. It picks the item ids, writes the header row, and then for each id loads
        /// the item, computes its stock, and fills one sheet row and one Produkt. A failed field is
        /// logged and its column skipped, a failed item is logged and passed over, and cancellation
        /// is checked only between items.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Zatrzymano = false;
            this.idsTw = new List<int>();
            backgroundWorker1.ReportProgress(0, new WiadomoscLoga("=== Rozpoczeto ===", ERodzajInfo.Naglowek));

            try
            {
                // A failure here leaves idsTw empty, so the run logs zero items and ends without
                // files.
                this.idsTw = getTwDoEksportu();
            }
            catch (Exception ex)
            {
                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas pobierania towarów: " + ex.Message, ERodzajInfo.Blad));
            }

            backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Ilość kartotek do eksportu: " + idsTw.Count.ToString(), ERodzajInfo.Sukces));

            // Nothing is written when no item qualifies, and RunWorkerCompleted then skips all
            // saving.
            if (idsTw.Count > 0)
            {
                this.excel.Workbook.Worksheets.Add("Arkusz 1");
                var workSheet = this.excel.Workbook.Worksheets[1];
                workSheet.Name = "Arkusz 1";

                // Header columns come in a fixed order, and only for enabled fields. The item loop
                // must add cells in exactly the same order and under the same flags, or values
                // land under the wrong headers. Stan always follows the optional columns.
                int row = 1;
                int col = 1;
                //nazwy kolumn
                if (uiSettings.TwSymbol) workSheet.Cells[row, col++].Value = "Symbol";
                if (uiSettings.TwNazwa) workSheet.Cells[row, col++].Value = "Nazwa";
                if (uiSettings.TwOpis) workSheet.Cells[row, col++].Value = "Opis";
                if (uiSettings.TwCharakterystyka) workSheet.Cells[row, col++].Value = "Charakterystyka";
                if (uiSettings.TwGrupa) workSheet.Cells[row, col++].Value = "Grupa";
                if (uiSettings.TwUwagi) workSheet.Cells[row, col++].Value = "Uwagi";
                if (uiSettings.TwSymbolUDostawcy) workSheet.Cells[row, col++].Value = "Symbol u dostawcy";
                if (uiSettings.TwDostawca) workSheet.Cells[row, col++].Value = "Dostawca";
                if (uiSettings.TwSymbolUProducenta) workSheet.Cells[row, col++].Value = "Symbol u producenta";
                if (uiSettings.TwProducent) workSheet.Cells[row, col++].Value = "Producent";
                if (uiSettings.TwJm) workSheet.Cells[row, col++].Value = "Jm";
                if (uiSettings.TwStawkaVAT) workSheet.Cells[row, col++].Value = "Stawka VAT";
                if (uiSettings.TwKodKreskowy) workSheet.Cells[row, col++].Value = "Kod kreskowy";
                if (uiSettings.TwMasa) workSheet.Cells[row, col++].Value = "Masa";
                if (uiSettings.TwObjetosc) workSheet.Cells[row, col++].Value = "Objętość";
                if (uiSettings.TwCenaKartotekowa) workSheet.Cells[row, col++].Value = "Cena ewidencyjna";
                if (uiSettings.TwCena1) workSheet.Cells[row, col++].Value = NazwaCenyWgId(uiSettings.TwCena1_Id);
                if (uiSettings.TwCena2) workSheet.Cells[row, col++].Value = NazwaCenyWgId(uiSettings.TwCena2_Id);
                if (uiSettings.TwPole1) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(1);
                if (uiSettings.TwPole2) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(2);
                if (uiSettings.TwPole3) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(3);
                if (uiSettings.TwPole4) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(4);
                if (uiSettings.TwPole5) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(5);
                if (uiSettings.TwPole6) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(6);
                if (uiSettings.TwPole7) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(7);
                if (uiSettings.TwPole8) workSheet.Cells[row, col++].Value = NazwaPwWgIdx(8);
                // After Stan, col points at the last header column. It holds the export time only
                // in the first item row, because item rows stop at the Stan column.
                workSheet.Cells[row, col++].Value = "Stan";
                workSheet.Cells[row, col].Value = "Data eksportu";
                row++;
                // row is now 2, the first item row.
                workSheet.Cells[row, col].Value = System.DateTime.Now.ToString();

                //towary
                Asortyment tw = null;

                // Cells are filled only when some target wants Excel, and Produkt fields only when
                // some target wants XML. The column cursor advances only when a cell is written.
                bool expExcel = uiSettings.EksportDysk_Excel || uiSettings.EksportFTP_Excel;
                bool expXml = uiSettings.EksportDysk_Xml || uiSettings.EksportFTP_Xml;

                for (int p = 0; p < idsTw.Count; p++)
                {
                    try
                    {
                        // Stopping here leaves the rows done so far. RunWorkerCompleted sees
                        // Zatrzymano and writes no file.
                        if (backgroundWorker1.CancellationPending == true)
                        {
                            break;
                        }

                        // Demo limit: item rows start at 2, so rows 2 to 6 hold the first five
                        // items. From row 7 on, each remaining id writes only the word Demo in
                        // column 1 and adds no Produkt to the XML.
                        if (demo && row >= 7)
                        {
                            workSheet.Cells[row, 1].Value = "Demo";
                        }
                        else
                        {
                            decimal stanSgt = -1;

                            //LOAD DANYCH TW
                            try
                            {
                                int idTw = idsTw[p];
                                // Each item is looked up by id among all items. A missing item
                                // becomes an error that the outer catch logs for this id.
                                tw = asorManager.Dane.Wszystkie().FirstOrDefault(x => x.Id == idTw);
                                if (tw == null)
                                {
                                    throw new Exception("Nie znaleziono asortymentu o ID:" + idsTw[p].ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Błąd podczas wczytywania towaru z Subiekta - " + ex.Message);
                            }

                            // Stock is summed over the warehouse symbols selected in settings.
                            // With no warehouse selected it is 0.
                            stanSgt = WczytajStanSgt(tw, uiSettings.TwStany_Magazyny);

                            // Skipping a zero-stock item: row is decreased here because the
                            // finally block below increases it on every pass, so the next item
                            // reuses this row. For example, at row 4 a zero item makes row 3, and
                            // finally makes it 4 again. Skipped items therefore do not count
                            // toward the demo limit.
                            if (stanSgt == 0 && uiSettings.NieEksportujZerowych)
                            {
                                row--;
                                continue;
                            }

                            Produkt produkt = new Produkt();

                            // column restarts at 1 for every item and follows the header order.
                            int column = 1;
                            if (uiSettings.TwSymbol)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.Symbol;
                                if (expXml) produkt.Symbol = tw.Symbol;
                            }

                            if (uiSettings.TwNazwa)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.Nazwa;
                                if (expXml) produkt.Nazwa = tw.Nazwa;
                            }

                            if (uiSettings.TwOpis)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.Opis;
                                if (expXml) produkt.Opis = tw.Opis;
                            }

                            if (uiSettings.TwCharakterystyka)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PelnaCharakterystyka;
                                if (expXml) produkt.Charakterystyka = tw.PelnaCharakterystyka;
                            }

                            // Fields read through related objects each have their own try. On
                            // failure the error is logged and column is advanced by one, so the
                            // values after it stay under their headers.
                            try
                            {
                                if (uiSettings.TwGrupa)
                                {
                                    // An item without a group gets an empty cell instead of a
                                    // skipped column.
                                    if (tw.Grupa != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = tw.Grupa.Nazwa;
                                        if (expXml) produkt.Grupa = tw.Grupa.Nazwa;
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = "";
                                        if (expXml) produkt.Grupa = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania nazwy grupy kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            if (uiSettings.TwUwagi)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.Uwagi;
                                if (expXml) produkt.Uwagi = tw.Uwagi;
                            }

                            try
                            {
                                if (uiSettings.TwSymbolUDostawcy)
                                {
                                    if (tw.DaneAsortymentuDostawcyPodstawowego != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = tw.DaneAsortymentuDostawcyPodstawowego.Symbol;
                                        if (expXml) produkt.SymbolUDostawcy = tw.DaneAsortymentuDostawcyPodstawowego.Symbol;
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = "";
                                        if (expXml) produkt.SymbolUDostawcy = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u dostawcy kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwDostawca)
                                {
                                    if (tw.DaneAsortymentuDostawcyPodstawowego != null)
                                    {
                                        // The signature is reached through null-conditional steps,
                                        // so a supplier entry without a subject gives an empty
                                        // cell instead of an error.
                                        if (expExcel) workSheet.Cells[row, column++].Value = tw.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura;
                                        if (expXml) produkt.Dostawca = tw.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura;
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = "";
                                        if (expXml) produkt.Dostawca = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania dostawcy kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwSymbolUProducenta)
                                {
                                    // tw.Producent() gives the producer entry. null gives an empty
                                    // cell and an empty XML value.
                                    DaneAsortymentuDlaPodmiotu producent = tw.Producent();
                                    if (producent != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = producent.Symbol;
                                        if (expXml) produkt.SymbolUProducenta = producent.Symbol;
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = "";
                                        if (expXml) produkt.SymbolUProducenta = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u producenta kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwProducent)
                                {
                                    DaneAsortymentuDlaPodmiotu producent = tw.Producent();
                                    if (producent != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = producent.Podmiot?.Sygnatura?.PelnaSygnatura;
                                        if (expXml) produkt.Producent = producent.Podmiot?.Sygnatura?.PelnaSygnatura;
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = "";
                                        if (expXml) produkt.Producent = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania producenta kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            // Unit, VAT rate, mass and volume use plain member access, so a
                            // missing part throws and is logged. The bar code uses
                            // null-conditional steps and gives an empty cell instead.
                            try
                            {
                                if (uiSettings.TwJm)
                                {
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol;
                                    if (expXml) produkt.Jm = tw.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol;
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania jednostki miary kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwStawkaVAT)
                                {
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.StawkaVatSprzedaz.Symbol;
                                    if (expXml) produkt.StawkaVAT = tw.StawkaVatSprzedaz.Symbol;
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania stawki VAT kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwKodKreskowy)
                                {
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod;
                                    if (expXml) produkt.KodKreskowy = tw.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod;
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania kodu kreskowego kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwMasa)
                                {
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.PodstawowaJednostkaMiaryAsortymentu.Masa;
                                    // Masa may be null. The cell then gets null, and the XML value
                                    // becomes null through ?.ToString().
                                    if (expXml) produkt.Masa = tw.PodstawowaJednostkaMiaryAsortymentu.Masa?.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania masy kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwObjetosc)
                                {
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.PodstawowaJednostkaMiaryAsortymentu.Objetosc;
                                    if (expXml) produkt.Objetosc = tw.PodstawowaJednostkaMiaryAsortymentu.Objetosc?.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania objętości kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwCenaKartotekowa)
                                {
                                    // The workbook cell keeps the number, while the XML gets its
                                    // default ToString text.
                                    if (expExcel) workSheet.Cells[row, column++].Value = tw.CenaEwidencyjna;
                                    if (expXml) produkt.CenaKartotekowa = tw.CenaEwidencyjna.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny ewidencyjnej kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwCena1)
                                {
                                    // The net price is taken from the item's row in the price list
                                    // chosen in settings. An item missing from that list gets 0 in
                                    // both outputs.
                                    PozycjaCennika pozCennik = tw.PozycjeCennika.Where(x => x.Cennik.Id == uiSettings.TwCena1_Id).FirstOrDefault();
                                    if (pozCennik != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = pozCennik.CenaNetto;
                                        if (expXml) produkt.Cena1 = pozCennik.CenaNetto.ToString();
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = 0;
                                        if (expXml) produkt.Cena1 = "0";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 1 kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            try
                            {
                                if (uiSettings.TwCena2)
                                {
                                    PozycjaCennika pozCennik = tw.PozycjeCennika.Where(x => x.Cennik.Id == uiSettings.TwCena2_Id).FirstOrDefault();
                                    if (pozCennik != null)
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = pozCennik.CenaNetto;
                                        if (expXml) produkt.Cena2 = pozCennik.CenaNetto.ToString();
                                    }
                                    else
                                    {
                                        if (expExcel) workSheet.Cells[row, column++].Value = 0;
                                        if (expXml) produkt.Cena2 = "0";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 2 kartoteki \"" + tw.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
                                column++;
                            }

                            // Custom fields are not guarded. An exception here falls to the
                            // per-item catch, which leaves the whole item out of the XML and
                            // leaves its row filled only up to this point.
                            if (uiSettings.TwPole1)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne1;
                                if (expXml) produkt.Pole1 = tw.PolaWlasne.PoleWlasne1;
                            }
                            if (uiSettings.TwPole2)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne2;
                                if (expXml) produkt.Pole2 = tw.PolaWlasne.PoleWlasne2;
                            }
                            if (uiSettings.TwPole3)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne3;
                                if (expXml) produkt.Pole3 = tw.PolaWlasne.PoleWlasne3;
                            }
                            if (uiSettings.TwPole4)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne4;
                                if (expXml) produkt.Pole4 = tw.PolaWlasne.PoleWlasne4;
                            }
                            if (uiSettings.TwPole5)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne5;
                                if (expXml) produkt.Pole5 = tw.PolaWlasne.PoleWlasne5;
                            }
                            if (uiSettings.TwPole6)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne6;
                                if (expXml) produkt.Pole6 = tw.PolaWlasne.PoleWlasne6;
                            }
                            if (uiSettings.TwPole7)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne7;
                                if (expXml) produkt.Pole7 = tw.PolaWlasne.PoleWlasne7;
                            }
                            if (uiSettings.TwPole8)
                            {
                                if (expExcel) workSheet.Cells[row, column++].Value = tw.PolaWlasne.PoleWlasne8;
                                if (expXml) produkt.Pole8 = tw.PolaWlasne.PoleWlasne8;
                            }


                            // Stock is written as decimal text. With TwStany_TylkoInfo it is
                            // written as Dostepny for a positive sum and Niedostepny otherwise. A
                            // sum of 0 is still exported unless NieEksportujZerowych removed the
                            // item earlier.
                            string stanS = stanSgt.ToString();
                            if (uiSettings.TwStany_TylkoInfo)
                            {
                                stanS = (stanSgt > 0) ? "Dostepny" : "Niedostepny";
                            }
                            if (expExcel) workSheet.Cells[row, column++].Value = stanS;
                            if (expXml) produkt.Stan = stanS;

                            // The Produkt is added even when only Excel is wanted; its fields are
                            // then left unset.
                            this.plikXml.Lista.Add(produkt);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed item is logged with its id. The finally block still advances
                        // row, so the sheet keeps that row as far as it was filled.
                        backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd eksportu przy ID=" + idsTw[p] + ": " + ex.Message, ERodzajInfo.Blad));
                        continue;
                    }
                    finally
                    {
                        // Progress is the share of ids processed, truncated. With 3 ids, after the
                        // first the value is 1/3 × 100 = 33.33, reported as 33, and after the last
                        // it is 100.
                        row++;
                        decimal procentowoDlaPasaProgresu = (decimal.Divide(p + 1, idsTw.Count));
                        backgroundWorker1.ReportProgress(decimal.ToInt32(procentowoDlaPasaProgresu * 100)); //zapisywanie procentowo
                        tw = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. Percentages outside 0 to 100 are ignored, and a non-empty
        /// WiadomoscLoga in UserState becomes a log line.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > -1 && e.ProgressPercentage <= 100)
            {
                this.progressBar1.Value = e.ProgressPercentage;
            }
            if (e.UserState != null)
            {
                var wiadLoga = e.UserState as WiadomoscLoga;

                if (wiadLoga != null && !String.IsNullOrEmpty(wiadLoga.Wiadomosc))
                {
                    DodajLog(wiadLoga);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork, also after cancellation. Unless stopped, and only
        /// when items were chosen, it writes the disk files first and then uploads to FTP, so an
        /// upload can reuse a file just saved on disk. Each of the four outputs has its own try, so
        /// one failing target does not stop the others. Failures are logged and shown as tray
        /// balloons. The workbook is then disposed and the timer enabled again when automatic
        /// export is on.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ZmienStanUI(true);

            if (Zatrzymano)
            {
                DodajLog(new WiadomoscLoga("Operację zatrzymano", ERodzajInfo.Ostrzezenie));
            }
            else if (this.idsTw.Count > 0)
            {
                // With NieNadpisujPlikow, a UTC timestamp from year to second followed by an
                // underscore starts every file name, on disk and on FTP, so each run makes new
                // files. Otherwise the same names are overwritten.
                string przedrostekNazwyPliku = this.uiSettings.NieNadpisujPlikow ? DateTimeOffset.UtcNow.ToString("yyyyMMddHHmmss") + "_" : "";
                //dysk
                bool eksportDyskExcel = false;
                // Both disk paths share the folder, prefix and base name and differ only in
                // extension.
                string plikSciezkaExcel = this.uiSettings.EksportDysk_Folder + @"\" + przedrostekNazwyPliku + this.uiSettings.EksportDysk_NazwaPliku + ".xlsx";

                bool eksportDyskXml = false;
                string plikSciezkaXml = this.uiSettings.EksportDysk_Folder + @"\" + przedrostekNazwyPliku + this.uiSettings.EksportDysk_NazwaPliku + ".xml";

                if (uiSettings.EksportDysk)
                {
                    if (uiSettings.EksportDysk_Excel)
                    {
                        try
                        {
                            DodajLog(new WiadomoscLoga("Rozpoczęto zapisywanie pliku Excel na dysku", ERodzajInfo.Sukces));
                            // Creates the target folder if it was removed since it was chosen.
                            if (!Directory.Exists(Path.GetDirectoryName(plikSciezkaExcel)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(plikSciezkaExcel));
                            }
                            // SaveAs writes the workbook built in DoWork. On success the flag lets
                            // the FTP step upload this same file.
                            this.excel.SaveAs(new FileInfo(plikSciezkaExcel));
                            eksportDyskExcel = true;
                            DodajLog(new WiadomoscLoga("Zapisano plik Excel na dysku", ERodzajInfo.Sukces));
                        }
                        catch (Exception ex)
                        {
                            string komunikat = ex.Message;
                            // The inner exception's message, when present, is added to the log
                            // text. The balloon shows only the outer message.
                            if (ex.InnerException != null) komunikat += ". " + ex.InnerException.Message;
                            DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku Excel na dysku: " + komunikat, ERodzajInfo.Blad));
                            this.taskBarIcon?.ShowNotification("Wystąpił błąd eksportu pliku Excel na dysk", ex.Message, NotificationIcon.Error);
                        }
                    }

                    if (uiSettings.EksportDysk_Xml)
                    {
                        try
                        {
                            DodajLog(new WiadomoscLoga("Rozpoczęto zapisywanie pliku XML na dysku", ERodzajInfo.Sukces));
                            if (!Directory.Exists(Path.GetDirectoryName(plikSciezkaXml)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(plikSciezkaXml));
                            }

                            XmlSerializer writer = new XmlSerializer(typeof(PlikXml));
                            using (FileStream file = new FileStream(plikSciezkaXml, FileMode.Create))
                            {
                                writer.Serialize(file, this.plikXml);
                            }
                            eksportDyskXml = true;
                            DodajLog(new WiadomoscLoga("Zapisano plik XML na dysku", ERodzajInfo.Sukces));
                        }
                        catch (Exception ex)
                        {
                            string komunikat = ex.Message;
                            if (ex.InnerException != null) komunikat += ". " + ex.InnerException.Message;
                            DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku XML na dysku: " + komunikat, ERodzajInfo.Blad));
                            this.taskBarIcon?.ShowNotification("Wystąpił błąd eksportu pliku XML na dysk", ex.Message, NotificationIcon.Error);
                        }
                    }
                }

                //ftp
                if (uiSettings.EksportFTP)
                {
                    if (uiSettings.EksportFTP_Excel)
                    {
                        try
                        {
                            // Each FTP upload builds its own connection object from the saved
                            // settings.
                            this.polaczenieFTP = new PolaczenieFTP(uiSettings.EksportFTP_Serwer, uiSettings.EksportFTP_Uzytkownik, uiSettings.EksportFTP_Haslo, uiSettings.EksportFTP_SSL, "");
                            DodajLog(new WiadomoscLoga("Rozpoczęto wysyłanie pliku Excel na serwer FTP", ERodzajInfo.Sukces));
                            if (!Directory.Exists(polaczenieFTP.PobierzKatalogTemp()))
                            {
                                Directory.CreateDirectory(polaczenieFTP.PobierzKatalogTemp());
                            }
                            string sciezkaPlikuDoWyslania = polaczenieFTP.PobierzKatalogTemp() + uiSettings.EksportFTP_NazwaPliku + ".xlsx";
                            // The upload source is the disk file when that save succeeded.
                            // Otherwise the workbook is first saved into the connection's temp
                            // folder.
                            if (eksportDyskExcel)
                            {
                                //wyslij z eksportu dyskowego
                                sciezkaPlikuDoWyslania = plikSciezkaExcel;
                            }
                            else
                            {
                                //tworz plik tymczasowy
                                this.excel.SaveAs(new FileInfo(sciezkaPlikuDoWyslania));
                            }
                            // A failed connection check is turned into an exception, so it is
                            // logged and notified like any other upload error. The temp folder is
                            // cleared only after a successful upload.
                            if (polaczenieFTP.SprawdzPolaczenie())
                            {
                                // The remote name gets the same timestamp prefix as the disk file.
                                polaczenieFTP.WyslijPlik(sciezkaPlikuDoWyslania, przedrostekNazwyPliku + uiSettings.EksportFTP_NazwaPliku + ".xlsx");
                                DodajLog(new WiadomoscLoga("Zapisano plik Excel na serwerze FTP", ERodzajInfo.Sukces));
                                polaczenieFTP.WyczyscTemp();
                            }
                            else
                            {
                                throw new Exception("Nie udało się ustanowić połaczenia z serwerem FTP");
                            }
                        }
                        catch (Exception ex)
                        {
                            DodajLog(new WiadomoscLoga("Błąd podczas wysyłania pliku Excel na serwer FTP: " + ex.Message, ERodzajInfo.Blad));
                            this.taskBarIcon?.ShowNotification("Wystąpił błąd eksportu pliku Excel na serwer FTP", ex.Message, NotificationIcon.Error);
                        }
                    }

                    if (uiSettings.EksportFTP_Xml)
                    {
                        try
                        {
                            this.polaczenieFTP = new PolaczenieFTP(uiSettings.EksportFTP_Serwer, uiSettings.EksportFTP_Uzytkownik, uiSettings.EksportFTP_Haslo, uiSettings.EksportFTP_SSL, "");
                            DodajLog(new WiadomoscLoga("Rozpoczęto wysyłanie pliku XML na serwer FTP", ERodzajInfo.Sukces));
                            if (!Directory.Exists(polaczenieFTP.PobierzKatalogTemp()))
                            {
                                Directory.CreateDirectory(polaczenieFTP.PobierzKatalogTemp());
                            }
                            string sciezkaPlikuDoWyslania = polaczenieFTP.PobierzKatalogTemp() + uiSettings.EksportFTP_NazwaPliku + ".xml";
                            // As for Excel, the disk XML is reused when it was written. Otherwise
                            // the list is serialized again into the temp folder.
                            if (eksportDyskXml)
                            {
                                //wyslij z eksportu dyskowego
                                sciezkaPlikuDoWyslania = plikSciezkaXml;
                            }
                            else
                            {
                                //tworz plik tymczasowy
                                XmlSerializer writer = new XmlSerializer(typeof(PlikXml));
                                using (FileStream file = new FileStream(sciezkaPlikuDoWyslania, FileMode.Create))
                                {
                                    writer.Serialize(file, this.plikXml);
                                }
                            }
                            if (polaczenieFTP.SprawdzPolaczenie())
                            {
                                polaczenieFTP.WyslijPlik(sciezkaPlikuDoWyslania, przedrostekNazwyPliku + uiSettings.EksportFTP_NazwaPliku + ".xml");
                                DodajLog(new WiadomoscLoga("Zapisano plik XML na serwerze FTP", ERodzajInfo.Sukces));
                                polaczenieFTP.WyczyscTemp();
                            }
                            else
                            {
                                throw new Exception("Nie udało się ustanowić połaczenia z serwerem FTP");
                            }
                        }
                        catch (Exception ex)
                        {
                            DodajLog(new WiadomoscLoga("Błąd podczas wysyłania pliku XML na serwer FTP: " + ex.Message, ERodzajInfo.Blad));
                            this.taskBarIcon?.ShowNotification("Wystąpił błąd eksportu pliku XML na serwer FTP", ex.Message, NotificationIcon.Error);
                        }
                    }
                }
            }

            try
            {
                // The workbook is disposed also after a cancelled or empty run. The next click
                // creates a new one.
                excel.Dispose();
            }
            catch (Exception)
            {

            }

            // Restarts the countdown that the click handler stopped. SekundUplynelo is not reset
            // here, so counting resumes from its current value.
            if (uiSettings.UruchamiajEksportAutomatycznie)
            {
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Adds a log line with the time, coloured by message kind. Errors, warnings and successes
        /// get the colours from UstawieniaGlobalne, headers are bold, and other kinds keep the
        /// default look. Above 10,000 lines the oldest line is removed first, so the list holds at
        /// most 10,001 lines. The view scrolls to the newest line. It touches controls, so the
        /// worker thread reaches it only through ReportProgress.
        /// </summary>
        public void DodajLog(WiadomoscLoga log)
        {
            if (this.listBoxLogi.Items.Count > 10000)
            {
                this.listBoxLogi.Items.RemoveAt(0);
            }

            var wiadomosc = new ListBoxItem();
            wiadomosc.Content = System.DateTime.Now.ToString() + ": " + log.Wiadomosc;
            switch (log.RodzajInfo)
            {
                case ERodzajInfo.Blad:
                    wiadomosc.Foreground = UstawieniaGlobalne.KolorBledu;
                    break;
                case ERodzajInfo.Ostrzezenie:
                    wiadomosc.Foreground = UstawieniaGlobalne.KolorOstrzezenia;
                    break;
                case ERodzajInfo.Sukces:
                    wiadomosc.Foreground = UstawieniaGlobalne.KolorSukces;
                    break;
                case ERodzajInfo.Naglowek:
                    wiadomosc.FontWeight = FontWeights.Bold;
                    break;
            }
            this.listBoxLogi.Items.Add(wiadomosc);
            this.listBoxLogi.ScrollIntoView(this.listBoxLogi.Items[this.listBoxLogi.Items.Count - 1]);
        }

        /// <summary>
        /// Locks the settings groups during an export and relabels the export button as a stop
        /// button. The button itself stays enabled, so a click can cancel.
        /// </summary>
        private void ZmienStanUI(bool stan)
        {
            this.groupBoxEksportKartoteki.IsEnabled = stan;
            this.groupBoxDaneTowarow.IsEnabled = stan;
            this.groupBoxExpDysk.IsEnabled = stan;
            this.groupBoxExpFtp.IsEnabled = stan;
            this.groupBoxMagazyny.IsEnabled = stan;
            if (!stan)
                this.buttonEksportuj.Content = "Zatrzymaj";
            else
                this.buttonEksportuj.Content = "EKSPORTUJ";
        }

        /// <summary>
        /// Replaces each character that is not allowed in a file name with an underscore, one
        /// forbidden character at a time.
        /// </summary>
        private static string CleanFileName(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), "_"));
        }

        #endregion

        #region Pobierz dane z SGT

        /// <summary>
        /// Stops the embedded browser from opening its own window for a link. Instead it opens the
        /// address shown in the status text with the system default handler, but only for http,
        /// https or mailto addresses; anything else is dropped.
        /// </summary>
        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var browser = sender as System.Windows.Forms.WebBrowser;
            if (browser != null)
            {
                e.Cancel = true;
                Uri adres;
                if (Uri.TryCreate(browser.StatusText, UriKind.Absolute, out adres)
                    && (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps || adres.Scheme == Uri.UriSchemeMailto))
                {
                    System.Diagnostics.Process.Start(adres.AbsoluteUri);
                }
            }
        }

        #region UstawieniaZmiana
        /// <summary>
        /// Starts the countdown: it locks the interval box, saves the settings so the minutes are
        /// stored, copies the interval into Minut_Ustawiono, and resets the count. It does nothing
        /// while settings load, while a run is active, or while a run is being cancelled.
        /// </summary>
        private void checkBoxTimer_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                if (backgroundWorker1.IsBusy != true && backgroundWorker1.CancellationPending != true)
                {
                    this.numericUpDownAutoImport.IsEnabled = false;

                    UI_ZapiszUstawienia();

                    Minut_Ustawiono = uiSettings.UruchamiajEksportAutomatycznie_Minuty;
                    timer1.Enabled = true;
                    SekundUplynelo = 0;
                }
            }
        }

        /// <summary>
        /// Stops the countdown and unlocks the interval box so the minutes can be changed. The
        /// count starts again from zero the next time.
        /// </summary>
        private void checkBoxTimer_Unchecked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.numericUpDownAutoImport.IsEnabled = true;

                UI_ZapiszUstawienia();

                timer1.Enabled = false;
                SekundUplynelo = 0;
            }
        }

        /// <summary>
        /// Picks the item ids to export by the first rule that applies, in this order: feature,
        /// group, auction service, online shop, mobile sales, all items. The feature and group
        /// rules need a non-blank name. A name that no longer exists gives an empty list rather
        /// than falling through to a later rule. Results are sorted by symbol, and with no rule set
        /// the list is empty.
        /// </summary>
        private List<int> getTwDoEksportu()
        {
            List<int> idsDoEksportu = new List<int>();

            //1. cechy
            if (uiSettings.ExpCecha && !string.IsNullOrWhiteSpace(uiSettings.ExpCechaNazwa))
            {
                var cechaId = PobierzIdCechy(uiSettings.ExpCechaNazwa);
                if (cechaId > 0)
                {
                    idsDoEksportu = asorManager.Dane.Wszystkie().Where(x => x.Cechy.Any(c => c.Id == cechaId)).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
                }
            }
            //2. grupa
            else if (uiSettings.ExpGrupa && !string.IsNullOrWhiteSpace(uiSettings.ExpGrupaNazwa))
            {
                var grupaId = PobierzIdGrupy(uiSettings.ExpGrupaNazwa);
                if (grupaId > 0)
                {
                    idsDoEksportu = asorManager.Dane.Wszystkie().Where(x => x.Grupa.Id == grupaId).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
                }
            }
            //3.sa. aukcji
            else if (uiSettings.ExpDoSerwisuAukcyjnego)
            {
                idsDoEksportu = asorManager.Dane.Wszystkie().Where(x => x.SerwisAukcyjny).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            //4.sklep int
            else if (uiSettings.ExpDoSklepu)
            {
                idsDoEksportu = asorManager.Dane.Wszystkie().Where(x => x.SklepInternetowy).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            //5. mobilna
            else if (uiSettings.ExpDoMobilnej)
            {
                idsDoEksportu = asorManager.Dane.Wszystkie().Where(x => x.SprzedazMobilna).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            //6. wszystkie
            else if (uiSettings.ExpWszystkie)
            {
                idsDoEksportu = asorManager.Dane.Wszystkie().OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }


            return idsDoEksportu;
        }

        /// <summary>
        /// Finds a feature id by case-insensitive name. -1 means not found, and any error also
        /// returns -1, which getTwDoEksportu treats as no items.
        /// </summary>
        public int PobierzIdCechy(string nazwa)
        {
            try
            {
                var cecha = sfera.PodajObiektTypu<ICechyAsortymentu>().Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == nazwa.ToLower()).FirstOrDefault();
                if (cecha != null)
                {
                    return cecha.Id;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
            }
            return -1;
        }

        /// <summary>
        /// Finds a group id by case-insensitive name, returning -1 when nothing matches or the
        /// lookup fails, just as PobierzIdCechy does.
        /// </summary>
        public int PobierzIdGrupy(string nazwa)
        {
            try
            {
                var grupa = sfera.PodajObiektTypu<IGrupyAsortymentu>().Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == nazwa.ToLower()).FirstOrDefault();
                if (grupa != null)
                {
                    return grupa.Id;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
            }
            return -1;
        }

        /// <summary>
        /// Gives the title of the price list with this id for the Excel header. An id that no
        /// longer exists gives an empty header.
        /// </summary>
        private string NazwaCenyWgId(int id)
        {
            var cena = sfera.PodajObiektTypu<ICenniki>().Dane.Wszystkie().Where(x => x.Id == id).FirstOrDefault();
            if (cena == null)
                return "";
            else
                return cena.Tytul;
        }

        /// <summary>
        /// Header text for custom field idx, counted from 1 in the same order as the checkbox
        /// labels. With two fields defined, idx 2 gives the second field's name and idx 3 gives
        /// Pole 3.
        /// </summary>
        private string NazwaPwWgIdx(int idx)
        {
            IPolaWlasnePodstawowe polaWlasnePodstawowe = sfera.PodajObiektTypu<IPolaWlasnePodstawowe>();

            var list = polaWlasnePodstawowe.PobierzProstePolaWlasne<Asortyment>().ToList();

            if (list.Count >= idx)
            {
                return list[idx - 1].NazwaPola;
            }

            return "Pole " + idx.ToString();
        }

        #region Stany SGT

        /// <summary>
        /// Stock of one item. For a positive warehouse id it is the available quantity in that
        /// warehouse, or 0 when the item has no stock row there. For 0 or a negative id it is the
        /// sum of that value over every loaded warehouse with a positive id, found by calling
        /// itself for each one.
        /// </summary>
        private decimal WczytajStanSgt(Asortyment tw, int idMag)
        {
            decimal iloscSgt = -1;
            if (idMag > 0)
            {
                var stan = tw.StanyMagazynowe.Where(x => x.Magazyn.Id == idMag).FirstOrDefault();
                if (stan != null)
                {
                    iloscSgt = stan.IloscDostepna;
                }
                else
                {
                    iloscSgt = 0;
                }
            }
            else
            {
                //kazdy
                List<decimal> stany = new List<decimal>();
                for (int i = 0; i < magazyny.Count; i++)
                {
                    if (magazyny[i].Id > 0)
                    {
                        var stan = this.WczytajStanSgt(tw, magazyny[i].Id);
                        stany.Add(stan);
                    }
                }
                return stany.Sum();
            }

            return iloscSgt;
        }

        /// <summary>
        /// Stock summed over the warehouse symbols selected in settings. Without reservations each
        /// warehouse adds its available quantity. With PomniejszajORezerwacje each warehouse adds
        /// available minus both reserved quantities, and a negative result adds nothing. For
        /// example, 10 − 3 − 2 adds 5, while 10 − 8 − 4 = −2 adds 0. Symbols with no stock row add
        /// nothing, and an empty selection gives 0.
        /// </summary>
        private decimal WczytajStanSgt(Asortyment tw, List<string> wybraneMagazyny)
        {
            decimal iloscSgt = 0;

            foreach (var mag in wybraneMagazyny)
            {
                var stan = tw.StanyMagazynowe.Where(x => x.Magazyn.Symbol == mag).FirstOrDefault();
                if (stan != null)
                {
                    if (this.uiSettings.TwStany_PomniejszajORezerwacje)
                    {
                        var sumaStan = (stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo);
                        if (sumaStan >= 0)
                            iloscSgt += sumaStan;
                    }
                    else
                    {
                        iloscSgt += stan.IloscDostepna;
                    }
                }
            }

            return iloscSgt;

        }

        #endregion
        #endregion 
        #endregion

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // This rejects any typed character that is not a digit. Pasted text is not filtered,
            // so the save can still meet a box it cannot read.
            Regex regex = new Regex("[^0-9]+");
            // Setting Handled cancels the typed input, so a letter never reaches the box.
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Saves only when the box holds a whole number, so clearing it while typing writes
        /// nothing.
        /// </summary>
        private void numericUpDownAutoImport_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (UI_Ladowanie == false && Int32.TryParse(numericUpDownAutoImport.Text, out _))
            {
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// Shared handler for plain option checkboxes; it only saves, and only after the settings
        /// load has finished.
        /// </summary>
        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// The feature and group combos are each enabled only while their radio button is selected;
        /// a null IsChecked counts as off.
        /// </summary>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                comboBoxGrupyTw.IsEnabled = this.radioButtonExpGrupa.IsChecked.HasValue ? this.radioButtonExpGrupa.IsChecked.Value : false;
                comboBoxCechyTw.IsEnabled = this.radioButtonExpCecha.IsChecked.HasValue ? this.radioButtonExpCecha.IsChecked.Value : false;

                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// Saves the new group selection. UI_ZapiszUstawienia reads the stored name from the combo.
        /// </summary>
        private void comboBoxGrupyTw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// The price-list combo follows its checkbox, matching what the settings load sets.
        /// </summary>
        private void checkBoxTwCena1_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.comboBoxTwCena1.IsEnabled = this.checkBoxTwCena1.IsChecked.Value;
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// Same as for the first price: the second combo follows its checkbox before the save.
        /// </summary>
        private void checkBoxTwCena2_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.comboBoxTwCena2.IsEnabled = this.checkBoxTwCena2.IsChecked.Value;
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// The warehouse combo and the available/unavailable option follow the stock checkbox.
        /// </summary>
        private void checkBoxTwStany_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                this.comboBoxTwMagazyny.IsEnabled = this.checkBoxTwStany.IsChecked.Value;
                this.checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsEnabled = this.checkBoxTwStany.IsChecked.Value;
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// The disk inputs follow the disk checkbox, and then the choice is saved.
        /// </summary>
        private void checkBoxEksportujNaDysk_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                ZmienStanDysk(this.checkBoxEksportujNaDysk.IsChecked.Value);
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// The FTP inputs follow the FTP checkbox, and then the choice is saved.
        /// </summary>
        private void checkBoxEksportujNaFTP_Checked(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                ZmienStanFTP(this.checkBoxEksportujNaFTP.IsChecked.Value);
                this.UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// Only fills the folder box. The path is stored by the next settings save, at the latest
        /// when an export starts.
        /// </summary>
        private void buttonWybierzFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.textBoxFolderDysk.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Saves first, so the test uses exactly what is typed, and keeps the new connection in
        /// polaczenieFTP.
        /// </summary>
        private void buttonFTP_Polacz_Click(object sender, RoutedEventArgs e)
        {
            this.UI_ZapiszUstawienia();
            this.polaczenieFTP = new PolaczenieFTP(uiSettings.EksportFTP_Serwer, uiSettings.EksportFTP_Uzytkownik, uiSettings.EksportFTP_Haslo, uiSettings.EksportFTP_SSL, "");
            try
            {
                if (this.polaczenieFTP.SprawdzPolaczenie())
                {
                    MessageBox.Show("Połączeno pomyślnie z serwerem FTP", "Ustanowiono połączenie", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Nie udało się połaczyć z serwerem FTP. Sprawdź poprawność danych.", "Połączenie nieudane", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wystąpił błąd podczas połączenia z serwerem FTP:\n\n" + ex.Message, "Błąd podczas łączenia z serwerem FTP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the default mail client with a prefilled subject.
        /// </summary>
        private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("mailto:kontakt@producent.example?subject=W sprawie programu Subiekt Nexo PRO - Eksporter stanów magazynowych");
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {

        }

        private void Strona_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("https://www.producent.example");
        }

        /// <summary>
        /// Shows the suggestion dialog modally, passing the NIP and the add-on data.
        /// </summary>
        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var sugestie = new ApiNexoDodatki.ZglosSugestieWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "");
            sugestie.ShowDialog();
        }

        /// <summary>
        /// Bug reports are refused while the constructor has found a newer version; the user is
        /// asked to update first.
        /// </summary>
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.czyJestNowszaWersja)
            {
                MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                try
                {
                    var blad = new ApiNexoDodatki.ZglosBladWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "");
                    blad.ShowDialog();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void Pobierz_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(UstawieniaGlobalne.LinkPobierz);
        }

        private void Kup_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(UstawieniaGlobalne.LinkKup);
        }

        /// <summary>
        /// Keeps at least one disk format selected: unticking the last one shows a warning and
        /// ticks Excel again.
        /// </summary>
        private void checkBoxDyskFormatPliku_Unchecked(object sender, RoutedEventArgs e)
        {
            if (checkBoxDyskFormatExcel.IsChecked == false && checkBoxDyskFormatXml.IsChecked == false)
            {
                MessageBox.Show("Oba formaty nie mogą być odznaczone.", "Należy zaznaczyć chociaż jeden format", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.checkBoxDyskFormatExcel.IsChecked = true;
            }
        }

        /// <summary>
        /// Same rule for the FTP formats: unticking the last one shows a warning and ticks Excel
        /// again.
        /// </summary>
        private void checkBoxFtpFormatPliku_Unchecked(object sender, RoutedEventArgs e)
        {
            if (checkBoxFtpFormatExcel.IsChecked == false && checkBoxFtpFormatXml.IsChecked == false)
            {
                MessageBox.Show("Oba formaty nie mogą być odznaczone.", "Należy zaznaczyć chociaż jeden format", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.checkBoxFtpFormatExcel.IsChecked = true;
            }
        }

        /// <summary>
        /// Forces the exit path of the closing handler. It passes null args, which that path never
        /// reads.
        /// </summary>
        public void WylaczApke()
        {
            WylaczFull = true;
            kreatorWindow_Closing(null, null);
        }

        /// <summary>
        /// Shows the window again after it was hidden to the tray.
        /// </summary>
        public void PokazApke()
        {
            this.Show();
        }

        /// <summary>
        /// Saves after a grid cell edit ends, so the warehouse choices are stored.
        /// </summary>
        private void dgvMagazyny_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// Saves when a warehouse checkbox in the grid changes, so the ticked symbols reach the
        /// settings file.
        /// </summary>
        private void checkBoxMagazyny_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (UI_Ladowanie == false)
            {
                UI_ZapiszUstawienia();
            }
        }
    }
}
