/*
 * Collects the connection data and a licence NIP, checks the licence, then builds and shows the
 * main window. The connection data goes to the static DanePolaczeniaZeStartu before MainWindow is
 * built. When the window was created with dostosuj set, its Loaded handler first copies the
 * InsERT*.dll files from a chosen folder into the program folder. The Dostosuj button starts the
 * program again with that argument and ends this instance. The Closed handler shuts the
 * application down only while mainWindow is still null, which is the case until a MainWindow
 * constructor returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// StartWindow.xaml: the connection data and the licence, then the main window.
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Stays null until a MainWindow constructor succeeds, and startWindow_Closed reads it to
        /// decide whether to end the application.
        /// </summary>
        public MainWindow mainWindow;

        private bool dostosuj;

        public StartWindow(bool dostosuj)
        {
            InitializeComponent();
            this.dostosuj = dostosuj;
        }

        private void startWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Started with "dostosuj": the Sfera libraries of the installed nexo replace the
            // program's own, before anything connects.
            if (dostosuj)
            {
                MessageBox.Show("Wskaż folder instalacji programu nexo, z którego zostaną skopiowane biblioteki Sfery.", "Dostosuj do wersji podmiotu", MessageBoxButton.OK, MessageBoxImage.Information);
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            // Searches only the top level of the chosen folder, and the copy
                            // overwrites files of the same name; if one copy throws, the loop
                            // stops and any files copied before it stay in place.
                            foreach (var plik in Directory.GetFiles(fbd.SelectedPath, "InsERT*.dll"))
                            {
                                File.Copy(plik, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(plik)), true);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Błąd podczas kopiowania bibliotek:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        private void startWindow_Closed(object sender, EventArgs e)
        {
            // A main window whose connection failed still counts as open, so closing the start
            // window without a main window ends the program here.
            if (mainWindow == null)
            {
                Application.Current.Shutdown();
            }
        }

        private void checkBoxAutentykacja_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the update while textBoxBazaUser is still null, as it is before
            // InitializeComponent has assigned the named controls.
            if (textBoxBazaUser == null)
            {
                return;
            }
            // IsChecked == false is false for both true and null, so the SQL user and password
            // boxes are enabled only when the check box is explicitly unchecked.
            textBoxBazaUser.IsEnabled = checkBoxAutentykacja.IsChecked == false;
            textBoxBazaPassword.IsEnabled = checkBoxAutentykacja.IsChecked == false;
        }

        private void buttonDostosuj_Click(object sender, RoutedEventArgs e)
        {
            // MainModule.FileName is the running executable's path, so the same program starts
            // again with the argument dostosuj while this instance shuts down.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName, "dostosuj");
            Application.Current.Shutdown();
        }

        private void buttonUruchom_Click(object sender, RoutedEventArgs e)
        {
            DanePolaczeniaZeStartu.Serwer = textBoxSerwer.Text;
            DanePolaczeniaZeStartu.Baza = textBoxBaza.Text;
            // Comparing with true turns an indeterminate (null) state into false.
            DanePolaczeniaZeStartu.Autentykacja = checkBoxAutentykacja.IsChecked == true;
            DanePolaczeniaZeStartu.BazaUser = textBoxBazaUser.Text;
            DanePolaczeniaZeStartu.BazaPassword = textBoxBazaPassword.Password;
            DanePolaczeniaZeStartu.LoginNexo = textBoxLoginNexo.Text;
            DanePolaczeniaZeStartu.HasloNexo = textBoxHasloNexo.Password;

            string nip = textBoxNip.Text;
            // Demo mode needs both boxes to hold the literal "demo", and then no licence is
            // requested; only the NIP is passed to the licence check, and the key is read only for
            // this pair.
            bool demo = nip == "demo" && textBoxKlucz.Text == "demo";
            // A refused licence does not stop the start: the program continues in demo mode after
            // the message.
            if (!demo && !UstawieniaGlobalne.CzyWaznaLicencja(nip))
            {
                demo = true;
                MessageBox.Show("Nie udało się pobrać danych licencji dla podanego NIP i klucza.\n\nProgram zostanie uruchomiony w trybie demo.", "Błąd pobrania licencji", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                // The static properties must be filled before this call, because MainWindow reads
                // the remaining connection data from DanePolaczeniaZeStartu.
                mainWindow = new MainWindow(demo, nip, DanePolaczeniaZeStartu.Baza, "");
            }
            catch (Exception ex)
            {
                // If the constructor throws, mainWindow keeps its earlier value and the start
                // window stays open for another attempt.
                MessageBox.Show(ex.Message, "Błąd połączenia z podmiotem", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The new window is shown before Close, so mainWindow is already set when
            // startWindow_Closed runs and the application is not shut down.
            mainWindow.Show();
            Close();
        }
    }
}
