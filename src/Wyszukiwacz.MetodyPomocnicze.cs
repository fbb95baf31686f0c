/*
 * Helpers for a product import that run against the session held in sfera, which must be set
 * before any of them is called. A colon-separated text is resolved into a model property, found by
 * name or created, and features are found or created and linked to it from the feature side. Other
 * helpers normalise price text, parse yes/no values, delete the collected temporary image files
 * and return a custom field's dictionary, cast by its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using System.IO;
using InsERT.Moria.FSystem;
using InsERT.Moria.BibliotekaDokumentow;
using InsERT.Moria.BibliotekaDokumentow.Zapytania;
using InsERT.Mox.BibliotekaDokumentow;
using InsERT.Moria.Rejestry;
using InsERT.Moria.Dostawy;
using InsERT.Mox.Jezyki;
using System.Windows;
using InsERT.Moria.PolaWlasne2;
using InsERT.Mox.Data;
using InsERT.Moria.MetaSfera.UI;
using System.Windows.Controls;
using InsERT.Moria.ModelDanych.Atrybuty;
using InsERT.Moria.ModelDanych.Dokumenty.Tresc;
using InsERT.Moria.ModelDanych.Dokumenty.Wersja;
using InsERT.Moria.OcenaKontrahenta;
using System.Data;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Session handle from which every helper here obtains its business-object collections, so
        /// it must be assigned before the first call.
        /// </summary>
        public static Uchwyt sfera { get; set; }
        public static decimal Precision = 1.00000000000000m;
        static string WybranyMagazyn = "";
        /// <summary>
        /// Paths of temporary image files to delete; UsunZdjeciaTemp empties it after each cleanup.
        /// </summary>
        static List<String> ZdjeciaLocalPath = new List<string>();



        #region Metody pomocnicze
        /// <summary>
        /// Returns the Id of the property named in the first colon field; only fields 0, 1 and 4
        /// are read here, with 1 and 4 each naming a feature to link to it.
        /// </summary>
        private static Int32 Uzupelnij_Wlasciwosc(String daneWlasciwosci)
        {

            IWlasciwosci wlasciwosci = sfera.PodajObiektTypu<IWlasciwosci>();
            IWlasciwosc nowaWlasciwosc = null;


            List<string> wlasciwoscInfo = daneWlasciwosci.Split(':').ToList();

            if (wlasciwoscInfo.Count == 0) { throw new Exception("Błędny format Właściowści Modelu. Schemat podawania: Właściwość:Cecha:CzyUnikalna:CzyWymagana, np.: Rozmiar:L:Nie:Tak"); }

            if (wlasciwoscInfo.Count > 0)
            {
                string wlasciwoscS = wlasciwoscInfo[0];
                // The name is compared case-insensitively, so "rozmiar" reuses an existing
                // "Rozmiar" instead of creating a duplicate.
                Wlasciwosc wlasciwoscModelu = wlasciwosci.Dane.Wszystkie()
                    .Where(w => w.Nazwa.ToLower() == wlasciwoscS.ToLower()).FirstOrDefault();

                if (wlasciwoscModelu != null)
                { nowaWlasciwosc = wlasciwosci.Znajdz(wlasciwoscModelu); }
                else
                {
                    nowaWlasciwosc = wlasciwosci.Utworz();
                    // A new property gets the same text as both symbol and name; if saving fails,
                    // its errors are written out and the object is disposed before the exception
                    // is thrown.
                    nowaWlasciwosc.Dane.Symbol = wlasciwoscInfo[0];
                    nowaWlasciwosc.Dane.Nazwa = wlasciwoscInfo[0];
                    if (nowaWlasciwosc.Zapisz())
                    { }
                    else { nowaWlasciwosc.WypiszBledy(); nowaWlasciwosc.Dispose(); throw new Exception($"Błąd podczas dodawania właściwości modelu {wlasciwoscInfo[0]}: {Rozszerzenia.getBledy()}"); }
                }
            }
            if (wlasciwoscInfo.Count > 1) // Dodaj cechę
            {
                // Linking is saved through the feature object, so the property object is disposed
                // and opened again from its entity to carry on with a fresh object.
                DodajCecheDoWlasciwosci(wlasciwoscInfo[1], nowaWlasciwosc.Dane);
                Wlasciwosc w = (nowaWlasciwosc.Dane);

                nowaWlasciwosc.Dispose();
                nowaWlasciwosc = wlasciwosci.Znajdz(w);
            }
            if (wlasciwoscInfo.Count > 4)
            {
                DodajCecheDoWlasciwosci(wlasciwoscInfo[4], nowaWlasciwosc.Dane);
            }


            // The Id is read before Dispose, because the object is not used after it is released.
            var idWlasciwosci = nowaWlasciwosc.Dane.Id;
            if (nowaWlasciwosc != null) { nowaWlasciwosc.Dispose(); }

            return idWlasciwosci;
        }
        /// <summary>
        /// Finds the feature by case-insensitive name or creates it, then adds the property to the
        /// feature's property list and saves the feature, unless the property already lists a
        /// feature with that Id.
        /// </summary>
        private static void DodajCecheDoWlasciwosci(String nazwaCechy, Wlasciwosc wlasciwosc)
        {
            ICechyAsortymentu cechyAsortymentu = sfera.PodajObiektTypu<ICechyAsortymentu>();
            CechaAsortymentu szukanaCecha = cechyAsortymentu.Dane.Wszystkie()
                .Where(c => c.Nazwa.ToLower() == nazwaCechy.ToLower()).FirstOrDefault();
            ICechaAsortymentu cecha = null;

            if (szukanaCecha == null)
            {
                // An exception thrown on a failed save inside this block is caught just below and
                // thrown again with the "Dodawanie cechy" prefix added to its message.
                try
                {
                    cecha = cechyAsortymentu.Utworz();
                    cecha.Dane.Nazwa = nazwaCechy;
                    if (cecha.Zapisz()) { szukanaCecha = cecha.Dane; }
                    else { cecha.WypiszBledy(); cecha.Dispose(); throw new Exception(Rozszerzenia.getBledy()); }
                }
                catch (Exception e) { throw new Exception($"Dodawanie cechy niepowiodło się: {e.Message}"); }
            }
            else { cecha = cechyAsortymentu.Znajdz(szukanaCecha); }


            if (!wlasciwosc.CechyAsortymentu.Any(c => c.Id == szukanaCecha.Id))
            {
                // If adding fails, the feature object is disposed before the wrapped exception is
                // thrown, so it is not left open.
                try { cecha.Dane.Wlasciwosci.Add(wlasciwosc); }
                catch (Exception e)
                {
                    cecha.Dispose();
                    throw new Exception($"Błąd podczas dodawania cechy do właściwości {nazwaCechy}: {e.Message}");
                }
                if (!cecha.Zapisz())
                {
                    cecha.WypiszBledy();
                    cecha.Dispose();
                    throw new Exception($"Błąd podczas zapisywania właściwości modelu {wlasciwosc.Nazwa}: {Rozszerzenia.getBledy()}");
                }

            }
            if (cecha != null) { cecha.Dispose(); }
        }
        private static byte[] imgToByte(string path)
        {
            return File.ReadAllBytes(path);
        }
        /// <summary>
        /// Turns price text into a comma-decimal number string, for example " 12.50 zł" becomes
        /// "12,50 ZŁ" after ToUpper, Trim and the dot swap, then "12,50" once "ZŁ" and the spaces
        /// are removed.
        /// </summary>
        private static String CzyscCene(String cenaInput)
        {
            return cenaInput.ToUpper().Trim().Replace(".", ",").Replace("PLN", "").Replace("ZŁ", "").Replace(" ", "");
        }
        /// <summary>
        /// Each file is deleted on its own and failures are ignored, so one locked or missing file
        /// does not stop the rest; the list is reset whatever happened.
        /// </summary>
        public static void UsunZdjeciaTemp()
        {
            try
            {
                foreach (String s in ZdjeciaLocalPath)
                {
                    try { File.Delete(s); }
                    catch (Exception e) { }
                }
            }
            catch (Exception e) { }
            ZdjeciaLocalPath = new List<string>();
        }
        /// <summary>
        /// All spaces are removed before comparing, so "T A K" reads as true; text matching neither
        /// set throws when zglaszajBlad is set and returns null otherwise.
        /// </summary>
        public static bool? GetBoolValue(string wartosc, bool zglaszajBlad)
        {
            wartosc = wartosc.Trim().Replace(" ", "");
            if (wartosc == "1" || wartosc.ToUpper() == "TAK" || wartosc.ToUpper() == "TRUE" || wartosc.ToUpper() == "T" || wartosc.ToUpper() == "Y")
            { return true; }
            else if (wartosc == "0" || wartosc.ToUpper() == "NIE" || wartosc.ToUpper() == "FALSE" || wartosc.ToUpper() == "N")
            { return false; }
            else
            {
                if (zglaszajBlad)
                {
                    { throw new Exception("Nieprawidłowa wartość. Dostępne, to: 1/TAK/TRUE/T/Y/0/NIE/FALSE/N"); }
                }
                else { return null; }
            }
        }

        /// <summary>
        /// Returns null for a field that does not refer to a dictionary; otherwise the definition
        /// is cast to the typed interface that matches the dictionary kind.
        /// </summary>
        public static ISlownikoweZrodloDanych PobierzSlownikAdv(IZaawansowanePoleWlasne pole)
        {
            if (pole.JestReferencjaDoSlownika)
            {
                ISlownikoweZrodloDanych elementy = pole.PobierzDefinicjeSlownika();

                switch (pole.RodzajSlownika)
                {
                    case RodzajSlownikowegoZrodlaDanych.ElementySlownika:
                        {
                            ISlownikoweZrodloDanych<int, PozycjaSlownikaWlasnego> slownik = (ISlownikoweZrodloDanych<int, PozycjaSlownikaWlasnego>)elementy;

                            foreach (PozycjaSlownikaWlasnego pozycja in slownik.UtworzZapytanieLinqTypowane())
                            {
                                Int32 id = pozycja.Id;
                                String wartosc = pozycja.Wartosc;
                                Boolean aktywny = pozycja.Aktywna;
                            }

                            return slownik;
                        }
                    // A general data source is returned with an int or Guid key; any other key
                    // type throws NotSupportedException naming that type.
                    case RodzajSlownikowegoZrodlaDanych.ZrodloDanych:
                        {
                            if (elementy.TypKlucza == typeof(Int32))
                            {
                                return (ISlownikoweZrodloDanych<int>)elementy;
                            }
                            else if (elementy.TypKlucza == typeof(Guid))
                            {
                                return (ISlownikoweZrodloDanych<Guid>)elementy;
                            }
                            else throw new NotSupportedException(elementy.TypKlucza.FullName);
                        }
                    // A currency dictionary is accepted only when its entity type is Waluta.
                    case RodzajSlownikowegoZrodlaDanych.Walutowy:
                        {
                            if (elementy.TypEncji == typeof(Waluta))
                            {
                                return (ISlownikoweZrodloDanych<Guid, Waluta>)elementy;
                            }
                            else throw new NotSupportedException(elementy.TypEncji.FullName);
                        }
                    default: throw new NotSupportedException(pole.RodzajSlownika.ToString());
                }
            }

            return null;
        }
        #endregion
    }


}
