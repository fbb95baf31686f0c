using System;
using System.IO;
using System.Windows.Media;
using ApiNexoDodatki;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The program's version, links, settings paths and the colours of the log list.
    /// </summary>
    public static class UstawieniaGlobalne
    {
        public static string Wersja = "1.2.0";

        /// <summary>
        /// The newest version from the maker's update server. Nothing here can ask it, so it stays null.
        /// </summary>
        public static string[] InfoOWersji = null;

        public static string FolderUstawienUI = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Nexo_Import_Towarow_XLS");
        public static string SciezkaUstawienUI = Path.Combine(FolderUstawienUI, "UstawieniaUI.xml");

        public static string PromoLink = "https://www.producent.example";
        public static string LinkPobierz = "https://www.producent.example";
        public static string LinkKup = "https://www.producent.example";

        // The brushes are properties, so that loading this class does not need WPF.
        public static Brush KolorBledu => Brushes.Red;
        public static Brush KolorOstrzezenia => Brushes.DarkOrange;
        public static Brush KolorSukces => Brushes.Green;

        public static DaneDodatku Pobierz_DaneDodatku()
        {
            return new DaneDodatku { Symbol = "Nexo_Import_Towarow_XLS" };
        }

        /// <summary>
        /// Asks the maker's licence server, through the add-on library, whether the NIP holds a licence.
        /// </summary>
        public static bool CzyWaznaLicencja(string nip)
        {
            return ApiZenrilor.CzyWaznaLicencja(Pobierz_DaneDodatku(), nip);
        }
    }
}
