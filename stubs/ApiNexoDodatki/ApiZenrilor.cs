// Stand-in for the maker's add-on library and its servers (log, feedback, licence), which cannot
// be reached from here. Only the members that the program calls.
using System.Net;

namespace ApiNexoDodatki
{
    /// <summary>
    /// The add-on's data that the program hands to the library.
    /// </summary>
    public class DaneDodatku
    {
        public string Symbol { get; set; }
    }

    public static class ApiZenrilor
    {
        /// <summary>
        /// No outside service can be reached, so this always throws; the caller then takes the local address.
        /// </summary>
        public static string GetPublicIP()
        {
            throw new WebException("Usługa adresu publicznego jest niedostępna.");
        }

        public static void WyslijLog(string symbol, string nip, string wersja, string ip, string hostName, string server)
        {
            WyslijDoSerwera(string.Join(";", symbol, nip, wersja, ip, hostName, server));
        }

        /// <summary>
        /// The stand-in of the licence server always refuses: no NIP holds a licence here.
        /// </summary>
        public static bool CzyWaznaLicencja(DaneDodatku dodatek, string nip)
        {
            return false;
        }

        /// <summary>
        /// Plain stand-in for the maker's server: it takes the entry and sends it nowhere.
        /// </summary>
        internal static void WyslijDoSerwera(string wpis)
        {
        }
    }
}
