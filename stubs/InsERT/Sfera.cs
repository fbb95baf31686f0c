// Stand-in for InsERT's Sfera API (the nexo ERP is a host program and is not rebuilt): connecting to
// a podmiot and logging in. The podmiot is kept in memory, read from "<serwer>\<baza>.xml".
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using InsERT.Mox.Product;

namespace InsERT.Mox.Product
{
    public enum ProductId
    {
        Subiekt
    }
}

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        public string Serwer { get; private set; }
        public string Baza { get; private set; }

        /// <summary>
        /// The stand-in has no SQL Server, so the authentication and the SQL login are not used.
        /// </summary>
        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindows, string uzytkownik = null, string haslo = null)
        {
            return new DanePolaczenia { Serwer = serwer, Baza = baza };
        }
    }

    public class MenedzerPolaczen
    {
        /// <summary>
        /// Reads the podmiot from the file named after the database in the folder given as the server.
        /// </summary>
        public Uchwyt Polacz(DanePolaczenia dane, ProductId produkt)
        {
            string sciezka = Path.Combine(dane.Serwer, dane.Baza + ".xml");
            if (!File.Exists(sciezka))
            {
                throw new InvalidOperationException("Nie znaleziono podmiotu \"" + dane.Baza + "\" na serwerze \"" + dane.Serwer + "\".");
            }
            using (var plik = File.OpenRead(sciezka))
            {
                var podmiot = (PlikPodmiotu)new XmlSerializer(typeof(PlikPodmiotu)).Deserialize(plik);
                podmiot.PowiazObiekty();
                return new Uchwyt(dane, podmiot);
            }
        }
    }

    public class Uchwyt : IDisposable
    {
        private readonly DanePolaczenia dane;
        private readonly PlikPodmiotu podmiot;
        private readonly MenedzeryPodmiotu menedzery;

        internal Uchwyt(DanePolaczenia dane, PlikPodmiotu podmiot)
        {
            this.dane = dane;
            this.podmiot = podmiot;
            this.menedzery = new MenedzeryPodmiotu(podmiot);
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return podmiot.Operatorzy.Any(x => x.Login == login && x.Haslo == (haslo ?? ""));
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return SprawdzHaslo(login, haslo);
        }

        /// <summary>
        /// The podmiot's managers; a type that the stand-in does not hold throws InvalidCastException.
        /// </summary>
        public T PodajObiektTypu<T>()
        {
            return (T)(object)menedzery;
        }

        public PolaczenieBazy PodajPolaczenie()
        {
            return new PolaczenieBazy(dane.Baza);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The podmiot's database connection; the stand-in's data is already in memory, so Close has nothing to do.
    /// </summary>
    public class PolaczenieBazy
    {
        internal PolaczenieBazy(string baza)
        {
            Database = baza;
        }

        public string Database { get; private set; }

        public void Close()
        {
        }
    }
}
