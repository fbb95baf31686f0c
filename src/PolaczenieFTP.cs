using System;
using System.IO;
using System.Net;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Uploads the exported files to an FTP server. A file that is not on disk yet is first saved
    /// into the temp folder, which is cleared after a successful upload.
    /// </summary>
    public class PolaczenieFTP
    {
        private readonly string serwer;
        private readonly string uzytkownik;
        private readonly string haslo;
        private readonly bool ssl;
        private readonly string katalog;

        public PolaczenieFTP() : this("", "", "", false, "")
        {
        }

        public PolaczenieFTP(string serwer, string uzytkownik, string haslo, bool ssl, string katalog)
        {
            this.serwer = serwer;
            this.uzytkownik = uzytkownik;
            this.haslo = haslo;
            this.ssl = ssl;
            this.katalog = katalog;
        }

        /// <summary>
        /// The temp folder, ending in a separator, so that a file name can be appended.
        /// </summary>
        public string PobierzKatalogTemp()
        {
            return Path.Combine(Path.GetTempPath(), "Nexo_Import_Towarow_XLS_FTP") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Lists the remote folder; false when the server refuses the login or cannot be reached.
        /// </summary>
        public bool SprawdzPolaczenie()
        {
            try
            {
                using (WyslijZadanie("", WebRequestMethods.Ftp.ListDirectory, null))
                {
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void WyslijPlik(string sciezkaPliku, string nazwaNaSerwerze)
        {
            using (WyslijZadanie(nazwaNaSerwerze, WebRequestMethods.Ftp.UploadFile, File.ReadAllBytes(sciezkaPliku)))
            {
            }
        }

        public void WyczyscTemp()
        {
            var temp = new DirectoryInfo(PobierzKatalogTemp());
            if (!temp.Exists)
            {
                return;
            }
            foreach (var plik in temp.GetFiles())
            {
                plik.Delete();
            }
        }

        private FtpWebResponse WyslijZadanie(string nazwaPliku, string metoda, byte[] dane)
        {
            string adres = serwer.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? serwer : "ftp://" + serwer;
            string sciezka = string.IsNullOrEmpty(katalog) ? nazwaPliku : katalog.Trim('/') + "/" + nazwaPliku;
            var zadanie = (FtpWebRequest)WebRequest.Create(adres.TrimEnd('/') + "/" + sciezka);
            zadanie.Method = metoda;
            zadanie.Credentials = new NetworkCredential(uzytkownik, haslo);
            zadanie.EnableSsl = ssl;
            if (dane != null)
            {
                using (var strumien = zadanie.GetRequestStream())
                {
                    strumien.Write(dane, 0, dane.Length);
                }
            }
            return (FtpWebResponse)zadanie.GetResponse();
        }
    }
}
