namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The connection data typed in the start window, read by MainWindow's constructor.
    /// </summary>
    public static class DanePolaczeniaZeStartu
    {
        public static string Serwer { get; set; }
        public static string Baza { get; set; }
        public static string LoginNexo { get; set; }
        public static string HasloNexo { get; set; }
        public static bool Autentykacja { get; set; }
        public static string BazaUser { get; set; }
        public static string BazaPassword { get; set; }
    }
}
