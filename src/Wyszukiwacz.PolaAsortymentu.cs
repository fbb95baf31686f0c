/*
 * Sets one field of an assortment item in nexo from one imported text value, and chooses the field
 * by the column name passed in parametr. A large switch handles the built-in fields, and two
 * prefix checks after it handle custom fields and advanced custom fields. Most problems are added
 * as messages to the returned WynikOperacji.Bledy, so the import carries on; a few bad values for
 * Symbol, Nazwa, Opis and the sales and purchase units throw to the caller instead. The behaviour
 * depends on static settings in WyszukiwaczUstawienia and on the static sfera and WybranyMagazyn.
 * Missing dictionary entries such as VAT rates, units, sales departments, groups and features are
 * created and saved at once, while the item itself is only changed in memory and never saved here.
 */
using InsERT.Mox.Core;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using System;
using System.Data;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Klienci;
using InsERT.Mox.ObiektyBiznesowe;
using System.Collections.Generic;
using InsERT.Moria.Flagi;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Slowniki;
using InsERT.Moria.Waluty;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;

namespace Nexo_Import_Towarow_XLS
{
    
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Handles one column per call and returns a new WynikOperacji each time, so the caller has
        /// to merge results across columns. Messages added to Bledy mostly end in a newline, though
        /// a few end in "; " or nothing. The item is passed by ref but is only changed, never
        /// replaced by another object. Some branches return early, which also skips the
        /// custom-field checks after the switch.
        /// </summary>
        public static WynikOperacji ZnajdzCeche(string parametr, string wartosc, ref IAsortyment asor)
        {
            // Each branch adds its messages to this object, and the "Usuń Towar" branch also sets
            // its CzyUsunac flag.
            WynikOperacji wynik = new WynikOperacji();

            // Column names must match exactly, including case, spaces and Polish letters. A name
            // that matches no case falls to default and is then checked against the "Pole Własne -
            // " and "Pole Adv - " prefixes below.
            switch (parametr)
            {
                case "Aktywny":
                    try
                    {
                        // When the helper returns null, neither Aktywuj nor Deaktywuj is called
                        // and the item keeps its current state. Any exception, from the helper or
                        // from the state change, is turned into a message and not rethrown.
                        bool? isActive = GetBoolValue(wartosc, false);
                        if (isActive.HasValue && isActive.Value) asor.Aktywuj();
                        else if (isActive.HasValue && !isActive.Value) asor.Deaktywuj();
                    }
                    catch (Exception ex)
                    {
                        // The error is recorded and the method goes on, so the other columns of
                        // the row are still applied.
                        wynik.Bledy += $"Błąd podczas ustawiania parametru Aktywny:{ex.Message}\n";
                    }

                    break;
                // The guard below skips the cell when Symbol is the search key and the matched
                // item already exists (Id > 0) with a symbol, because the cell was only used to
                // find the item. New items, and items found by another key, take the value.
                case "Symbol":
                    //tylko przy dodawaniu
                    //czy podano symbol
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.Symbol && asor.Dane.Symbol != null && asor.Dane.Id > 0)
                    {
                        // tylko przy dodawaniu
                    }
                    else
                    {
                        // The 64-character limit is enforced here. With SkracajNazwy the text is
                        // cut to its first 64 characters; without it the row fails.
                        if (wartosc.Length > 64)
                        {
                            if (WyszukiwaczUstawienia.SkracajNazwy) wartosc = wartosc.Substring(0, 64);
                            else
                            {
                                // This exception is not caught in this method, so it leaves the
                                // method and the caller's handling decides what happens to the
                                // row.
                                throw new SystemException(string.Format("Za długi Symbol (maksymalny możliwy może mieć 64 znaki); "));

                            }
                        }

                        if (wartosc != "")
                        {
                            // A leading zero is kept as typed, because the numeric parse below
                            // would drop it ("00123" would become "123"). The early return skips
                            // the custom-field checks, which cannot match the name "Symbol"
                            // anyway.
                            if (wartosc.StartsWith("0"))
                            {
                                asor.Dane.Symbol = wartosc;
                                return wynik;
                            }
                            try
                            {
                                //wykrztałcenie przez Excela?
                                long s = -1;
                                try
                                {
                                    // NumberStyles.Float accepts exponent notation, so a code
                                    // shown in scientific form such as "1E+5" becomes the long
                                    // 100000. Text that is not a number, like "AB-12", throws, and
                                    // the empty catch leaves s at -1.
                                    s = long.Parse(wartosc, System.Globalization.NumberStyles.Float);
                                }
                                catch (Exception) { }
                                // s stays -1 after a failed parse, so only a non-negative whole
                                // result replaces the text. A parsed negative value such as "-7"
                                // also keeps its original text.
                                if (s > -1)
                                {
                                    wartosc = s.ToString();
                                }
                                // The assignment sits inside the outer try, so a value the data
                                // layer rejects becomes a message rather than an exception.
                                asor.Dane.Symbol = wartosc;
                            }
                            catch
                            {
                                wynik.Bledy += "Będny Symbol.\n";
                            }
                        }
                        else
                        {
                            // An empty Symbol on a row that is not skipped by the guard is thrown
                            // to the caller instead of being recorded.
                            throw new SystemException(string.Format("Puste pole Symbol; "));
                        }
                    }

                    break;
                case "Nazwa":
                    // This mirrors the Symbol guard: when Nazwa is the search key and the existing
                    // item already has a name, the cell was only used for matching and is left
                    // alone.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.Nazwa && asor.Dane.Nazwa != null && asor.Dane.Id > 0)
                    {
                        //tylko dla dodawania
                    }
                    else if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.AktualizacjaIImport && asor.Dane.Id > 0 && WyszukiwaczUstawienia.NieAktualizujNazwy)
                    {
                        // In AktualizacjaIImport mode an existing item keeps its name when
                        // NieAktualizujNazwy is set. The note goes into Bledy, so the caller sees
                        // it as an error message too.
                        wynik.Bledy += $"Towar istniał w bazie - nie zmieniono nazwy zgodnie z ustawieniem\n";
                    }
                    else
                    {
                        // Names are limited to 255 characters. They are cut only when SkracajNazwy
                        // is on; otherwise the exception below ends processing of the row.
                        if (wartosc.Length > 255)
                        {
                            if (WyszukiwaczUstawienia.SkracajNazwy) wartosc = wartosc.Substring(0, 255);
                            else
                            {
                                throw new SystemException(string.Format("Za długa Nazwa (maksymalny możliwy może mieć 255 znaków); "));

                            }
                        }
                        // An empty name is never written. It throws instead, because the guard
                        // above has already ruled out the case where the name is only a search
                        // key.
                        if (wartosc != "")
                        {
                            try
                            {
                                asor.Dane.Nazwa = wartosc;
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += $"Będna Nazwa: {ex.Message}\n";
                            }
                        }
                        else
                        {
                            throw new SystemException($"Puste pole Nazwa; ");
                        }
                    }
                    break;
                case "Opis":
                    // The description may hold up to 4000 characters. An empty cell is assigned as
                    // is, so it clears an existing description.
                    if (wartosc.Length > 4000)
                    {
                        if (WyszukiwaczUstawienia.SkracajNazwy) wartosc = wartosc.Substring(0, 4000);
                        else
                        {
                            throw new SystemException(string.Format("Za długi Opis (maksymalny możliwy może mieć 4000 znaków); "));

                        }
                    }
                    try
                    {
                        // Errors the data layer raises on assignment are turned into a message,
                        // and the row continues.
                        asor.Dane.Opis = wartosc;
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Będny Opis: {ex.Message}\n";
                    }

                    break;
                case "Stawka Vat Sprzedaży":
                    // The VAT rate dictionary comes from the shared sfera session and is used for
                    // the lookup, for creating a new rate and for the default rate.
                    IStawkiVat stawki = sfera.PodajObiektTypu<IStawkiVat>();
                    
                    if (wartosc != "")
                    {
                        // The first lookup uses the cell text unchanged, so a value that matches
                        // an existing rate's symbol exactly is used without any conversion.
                        IStawkaVat stawkaVat = stawki.Znajdz(wartosc);
                        if (stawkaVat == null)
                        {
                            // For example "0.23" becomes "0,23" and parses as 0.23. Because it is
                            // below 1 it is treated as a fraction and multiplied to 23.00, which
                            // the regex below turns into "23" for the second lookup. "23%" becomes
                            // "23", which is kept as is.
                            wartosc = wartosc.Replace(".", ",").Replace("%", "");
                            //sprawdź czy jest liczbą
                            decimal val;
                            if (decimal.TryParse(wartosc, out val) && val < 1) val = val * 100;
                            string check = val.ToString();
                            // This trims a trailing ",00" or ",0" so that 23,00 matches a rate
                            // stored as "23". A zero inside the fraction, as in "5,05", stays.
                            check = System.Text.RegularExpressions.Regex.Replace(check, ",0+$", "");
                            //spróbuj znaleźć po liczbie
                            stawkaVat = stawki.Znajdz(check);
                        }

                        // A new rate gets the normalised cell text (such as "0,23" or "23") as its
                        // symbol and in its name, not the rescaled check value.
                        if (stawkaVat == null)
                        {
                            //stwórz
                            stawkaVat = stawki.Utworz();
                            stawkaVat.Dane.Symbol = wartosc;
                            stawkaVat.Dane.Nazwa = $"Stawka VAT {wartosc}%";
                            decimal stawka;
                            // A number above 1 is read as a percentage and stored as a fraction,
                            // so "23" saves Stawka 0.23. A value already at or below 1 is stored
                            // unchanged.
                            if (decimal.TryParse(wartosc, out stawka))
                            {
                                if (stawka > 1) stawka = stawka / 100;
                                stawkaVat.Dane.Stawka = stawka;
                                // The rate is saved before it is linked to the item. Only the
                                // entity in Dane is kept on the item; the business object wrapper
                                // is disposed.
                                if (stawkaVat.Zapisz())
                                {
                                    asor.Dane.StawkaVatSprzedaz = stawkaVat.Dane;
                                    stawkaVat.Dispose();
                                }
                                else
                                {
                                    // The save errors are written out first, then collected from
                                    // Rozszerzenia into the message. Setting bledy to null
                                    // afterwards keeps this text out of the next failure's
                                    // message.
                                    stawkaVat.WypiszBledy();
                                    wynik.Bledy += $"Błąd przy tworzeniu Stawka Vat Sprzedaży ({wartosc}) - {Rozszerzenia.getBledy()}";
                                    Rozszerzenia.bledy = null;
                                }
                            }
                            else
                            {
                                // A value that cannot be parsed creates nothing, so the rate on
                                // the item stays as it was.
                                wynik.Bledy += "Nie można odczytać wartości Stawki VAT Sprzedaży.\n";
                            }
                        }
                        else
                        {
                            asor.Dane.StawkaVatSprzedaz = stawkaVat.Dane;
                            stawkaVat.Dispose();
                        }

                    }
                    else
                    {
                        //ustaw domyślną
                        asor.Dane.StawkaVatSprzedaz = stawki.DaneDomyslne.Stawka23;
                        // An empty cell falls back to the built-in 23% default and adds a notice
                        // to Bledy.
                        wynik.Bledy += $"Puste pole Stawka Vat Sprzedaży. Przypisano domyślną.\n";

                    }
                    break;
                case "Stawka Vat Zakupu":
                    // This follows the same find, normalise, find again and create sequence as the
                    // sales rate, but writes StawkaVatKupno.
                    IStawkiVat stawkiZakup = sfera.PodajObiektTypu<IStawkiVat>();
                    if (wartosc != "")
                    {
                        IStawkaVat stawkaVat = stawkiZakup.Znajdz(wartosc);
                        if (stawkaVat == null)
                        {
                            // Unlike the sales branch, the purchase branch rewrites wartosc
                            // itself. A trailing ",00" or ",0" is stripped, so "23.00" becomes "23",
                            // and the new rate's symbol and name use that text.
                            wartosc = wartosc.Replace(".", ",").Replace("%", "");
                            wartosc = wartosc.Replace("%", "");
                            wartosc = System.Text.RegularExpressions.Regex.Replace(wartosc, ",0+$", "");
                            // The second lookup uses the rewritten text, for example "23" for an
                            // input of "23.00%".
                            stawkaVat = stawkiZakup.Znajdz(wartosc);
                        }

                        if (stawkaVat == null)
                        {
                            //stwórz
                            decimal stawka;
                            // If the text does not parse, stawka keeps the default value TryParse
                            // leaves in it, and the rate is still created. Values above 1 are
                            // divided by 100, as in the sales branch.
                            if (decimal.TryParse(wartosc, out stawka) && stawka > 1) stawka = stawka / 100;
                            stawkaVat = stawkiZakup.Utworz();
                            stawkaVat.Dane.Symbol = wartosc;
                            stawkaVat.Dane.Nazwa = $"Stawka VAT {wartosc}%";
                            stawkaVat.Dane.Stawka = stawka;
                            // On success the purchase rate is linked and the wrapper disposed. On
                            // failure the shared error buffer is read and then cleared.
                            if (stawkaVat.Zapisz())
                            {
                                asor.Dane.StawkaVatKupno = stawkaVat.Dane;
                                stawkaVat.Dispose();
                            }
                            else
                            {
                                stawkaVat.WypiszBledy();
                                wynik.Bledy += $"Błąd przy tworzeniu Stawka Vat Sprzedaży ({wartosc}) - {Rozszerzenia.getBledy()}";
                                Rozszerzenia.bledy = null;
                            }
                        }
                        else
                        {
                            asor.Dane.StawkaVatKupno = stawkaVat.Dane;
                            stawkaVat.Dispose();
                        }
                    }
                    else
                    {
                        //ustaw domyślną
                        asor.Dane.StawkaVatKupno = stawkiZakup.DaneDomyslne.Stawka23;
                        wynik.Bledy += $"Puste pole Stawka Vat Sprzedaży. Przypisano domyślną.\n";
                    }
                    break;
                case "PKWiU":
                    try
                    {
                        // The PKWiU code is written as given, empty text included, and any
                        // rejection by the data layer becomes a message.
                        asor.Dane.PKWiU = wartosc;
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd podczas przypisania PKWiU: {ex.Message}\n";
                    }
                    break;
                case "Obrót Marża":
                    try
                    {
                        // Value is read without a HasValue check. If the helper returns null,
                        // reading Value throws InvalidOperationException, which the catch below
                        // records.
                        bool? value = GetBoolValue(wartosc, true);
                        asor.Dane.PodlegaObrotowiVATMarza = value.Value;
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd podczas ustawiania Obrot Marża:{ex.Message}\n";
                    }
                    break;
                case "Odwrotne Obciążenie":
                    try
                    {
                        // An empty cell leaves the setting unchanged. Text that is not empty is
                        // compared in lower case against the known phrases.
                        if (!string.IsNullOrEmpty(wartosc))
                        {
                            // Known phrases map to 0 (not applied), 1 (applied without a limit)
                            // and 2 (applied above a limit); for example "Zastosuj" gives 1. Any
                            // other text throws, and the catch below records it.
                            if(wartosc.ToLower() == "nie stosuj" || wartosc.ToLower() == "nie podlega")
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 0;
                            else if (wartosc.ToLower() == "zastosuj bez limitu" || wartosc.ToLower() == "zastosuj" || wartosc.ToLower() == "podlega")
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 1;
                            else if (wartosc.ToLower() == "zastosuj po przekroczeniu limitu" || wartosc.ToLower() == "zastosuj z limitem" || wartosc.ToLower() == "podlega z limitem")
                                asor.Dane.PodlegaOdwrotnemuObciazeniu = 2;
                            else
                                throw new Exception($"Określona wartość jest nieznana dla tego pola: {wartosc}");
                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd podczas ustawiania Odwrotne Obciążenie:{ex.Message}\n";
                    }
                    break;
                case "Podzielona Płatność":
                    try
                    {
                        // A yes/no value is tried first. If the helper gives null, the words
                        // "podlega" and "nie podlega" are tried, and an empty cell changes
                        // nothing.
                        bool? value = GetBoolValue(wartosc, false);
                        if (value.HasValue && value.Value) asor.Dane.PodlegaPodzielonejPlatnosci = 1;
                        else if (value.HasValue && !value.Value) asor.Dane.PodlegaPodzielonejPlatnosci = 0;
                        else if (!string.IsNullOrEmpty(wartosc))
                        {
                            if (wartosc.ToLower() == "nie podlega")
                                asor.Dane.PodlegaPodzielonejPlatnosci = 0;
                            else if (wartosc.ToLower() == "podlega")
                                asor.Dane.PodlegaPodzielonejPlatnosci = 1;
                            else
                                throw new Exception("Nieznana wartość pola");

                        }
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd podczas ustawiania Podzielona Płatność:{ex.Message}\n";
                    }
                    break;
                case "Kod CN":
                    try
                    {
                        // The CN code is only written when the cell has text, so an empty cell
                        // keeps the existing code.
                        if (!string.IsNullOrEmpty(wartosc))
                            asor.Dane.KodCN = wartosc;
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Błąd podczas ustawiania Kod CN:{ex.Message}\n";
                    }
                    break;
                case "Grupa JPK":
                    try
                    {
                        if (!string.IsNullOrEmpty(wartosc))
                        {
                            // Spaces are removed and the text is upper-cased before matching, so "
                            // gtu 08" becomes "GTU08".
                            wartosc = wartosc.Replace(" ", "").Trim().ToUpper();
                            // Group n is stored as the bit value 2^(n-1): GTU01 gives 1, GTU03
                            // gives 4 and GTU13 gives 4096. A plain assignment is used, so each
                            // cell sets exactly one group and replaces any group stored before.
                            if (wartosc == "1" || wartosc == "01" || wartosc == "GTU01" || wartosc == "GTU1")
                                asor.Dane.GrupaAsortymentuJpkVat = 1;
                            else if (wartosc == "2" || wartosc == "02" || wartosc == "GTU02" || wartosc == "GTU2")
                                asor.Dane.GrupaAsortymentuJpkVat = 2;
                            else if (wartosc == "3" || wartosc == "03" || wartosc == "GTU03" || wartosc == "GTU3")
                                asor.Dane.GrupaAsortymentuJpkVat = 4;
                            else if (wartosc == "4" || wartosc == "04" || wartosc == "GTU04" || wartosc == "GTU4")
                                asor.Dane.GrupaAsortymentuJpkVat = 8;
                            else if (wartosc == "5" || wartosc == "05" || wartosc == "GTU05" || wartosc == "GTU5")
                                asor.Dane.GrupaAsortymentuJpkVat = 16;
                            else if (wartosc == "6" || wartosc == "06" || wartosc == "GTU06" || wartosc == "GTU6")
                                asor.Dane.GrupaAsortymentuJpkVat = 32;
                            else if (wartosc == "7" || wartosc == "07" || wartosc == "GTU07" || wartosc == "GTU7")
                                asor.Dane.GrupaAsortymentuJpkVat = 64;
                            else if (wartosc == "8" || wartosc == "08" || wartosc == "GTU08" || wartosc == "GTU8")
                                asor.Dane.GrupaAsortymentuJpkVat = 128;
                            else if (wartosc == "9" || wartosc == "09" || wartosc == "GTU09" || wartosc == "GTU9")
                                asor.Dane.GrupaAsortymentuJpkVat = 256;
                            else if (wartosc == "10" || wartosc == "10" || wartosc == "GTU10" || wartosc == "GTU10")
                                asor.Dane.GrupaAsortymentuJpkVat = 512;
                            else if (wartosc == "11" || wartosc == "11" || wartosc == "GTU11" || wartosc == "GTU11")
                                asor.Dane.GrupaAsortymentuJpkVat = 1024;
                            else if (wartosc == "12" || wartosc == "12" || wartosc == "GTU12" || wartosc == "GTU12")
                                asor.Dane.GrupaAsortymentuJpkVat = 2048;
                            else if (wartosc == "13" || wartosc == "13" || wartosc == "GTU13" || wartosc == "GTU13")
                                asor.Dane.GrupaAsortymentuJpkVat = 4096;
                            else
                                throw new Exception("Nierozpoznana wartość pola. Wpisz kod grupy, np.: 10, 5, 05, GTU08 itd.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unknown code is thrown inside the try and recorded here together with
                        // the example formats.
                        wynik.Bledy += $"Błąd podczas ustawiania Grupa JPK{ex.Message}\n";
                    }
                    break;
                    
                case "JednostkaMiaryPodstawowa":
                    // The override from UstawWszystkimPozycjom only applies when the cell itself
                    // is not empty.
                    if (wartosc != "")
                    {
                        // With this setting every row gets the same unit, UstawJmWszystkim,
                        // whatever the cell says.
                        if (WyszukiwaczUstawienia.UstawWszystkimPozycjom) wartosc = WyszukiwaczUstawienia.UstawJmWszystkim;
                        IJednostkiMiar jm = sfera.PodajObiektTypu<IJednostkiMiar>();
                        // The unit dictionary is searched with the final value, which is either
                        // the cell text or the override.
                        IJednostkaMiary jmx = jm.Znajdz(wartosc);
                        if (jmx != null)
                        {
                            //załadował
                            asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary = jmx.Dane;
                            // Only the entity stays linked to the item; the wrapper that found it
                            // is disposed.
                            jmx.Dispose();
                        }
                        else
                        {
                            //stwórz


                            using (IJednostkaMiary miara = jm.Utworz())
                            {
                                // A missing unit is created with the same text as both symbol and
                                // name, with Precyzja set to 0. The using block disposes the
                                // wrapper after the save attempt.
                                miara.Dane.Symbol = wartosc;
                                miara.Dane.Nazwa = wartosc;
                                miara.Dane.Precyzja = 0;

                                // The new unit is only linked after it has been saved.
                                if (miara.Zapisz())
                                {
                                    asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary = miara.Dane;
                                }
                                else
                                {
                                    miara.WypiszBledy();
                                    wynik.Bledy += $"Nie udało się dodać JednostkaMiaryPodstawowa ({Rozszerzenia.getBledy()}).\n";
                                    // After a failed save the default piece unit (Sztuka) is added
                                    // as the base unit, but only when the operation mode is
                                    // Dodawanie.
                                    if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Dodawanie) asor.JednostkiMiary.DodajPodstawowaJednostkeMiary(jm.DaneDomyslne.Sztuka);
                                    Rozszerzenia.bledy = null;
                                }

                            }
                        }

                    }
                    else
                    {

                        // An empty value changes nothing here and only adds a notice.
                        wynik.Bledy += "Pusta wartość JednostkaMiaryPodstawowa, zostanie zdefiniowana domyslna.\n";
                    }
                    break;
                case "JednostkaMiaryPodstawowaKodKreskowy":
                        // Skipped when updating by barcode, because the barcode then identifies
                        // the item. New items and updates by another key take the value.
                        if (WyszukiwaczUstawienia.RealizowanaOperacja == ERodzajDokonywanejOperacji.Dodawanie || (WyszukiwaczUstawienia.RealizowanaOperacja == ERodzajDokonywanejOperacji.Aktualizacja && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.KodKreskowy))
                    {
                        if (wartosc != "")
                        {
                            // The literal text "null", in any case, clears the main barcode
                            // instead of setting one.
                            if (wartosc.ToLower() == "null")
                            {
                                JednostkaMiaryAsortymentu BaseUnit = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                                if (BaseUnit != null)
                                {
                                    // Both sides are lower-cased. A unit with no main code finds
                                    // nothing, and only the main reference is cleared.
                                    KodKreskowy kodKreskJMP = BaseUnit.KodyKreskowe.FirstOrDefault(x => x.Kod.ToLower() == BaseUnit.PodstawowyKodKreskowy?.Kod.ToLower());
                                    // The code entry is taken out of the unit's list, and the
                                    // main-code reference is cleared even when no entry matched.
                                    if (kodKreskJMP != null) BaseUnit.KodyKreskowe.Remove(kodKreskJMP);
                                    BaseUnit.PodstawowyKodKreskowy = null;
                                }
                                // This break leaves the switch, so no code is set and the value
                                // "null" is never stored as a barcode.
                                break;
                            }
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            // A leading zero keeps the text as typed. Other values go through the
                            // same exponent normalisation as Symbol, so "5,9E+12" style text in a
                            // culture using commas could become 5900000000000.
                            if (wartosc?.StartsWith("0") ?? false)
                            {
                                //akceptuj
                            }
                            else
                            {
                                //wykrztałcenie przez Excela?
                                long s = -1;
                                try
                                {
                                    s = long.Parse(wartosc, System.Globalization.NumberStyles.Float);
                                }
                                catch (Exception) { }
                                if (s > -1)
                                {
                                    wartosc = s.ToString();
                                }
                            }


                            // When the unit has no main code, an existing code with the same text
                            // (ignoring case) is promoted. Otherwise a new code is added and made
                            // the main one.
                            if (jm.PodstawowyKodKreskowy == null)
                            {
                                //stwórz nowy albo załaduj istniejący i ustaw
                                KodKreskowy kod = jm.KodyKreskowe.Where(x => x.Kod.ToLower() == wartosc.ToLower()).FirstOrDefault();
                                if (kod != null)
                                {
                                    jm.PodstawowyKodKreskowy = kod;
                                }
                                else
                                {
                                    kod = new KodKreskowy();
                                    kod.Kod = wartosc;
                                    jm.KodyKreskowe.Add(kod);
                                    jm.PodstawowyKodKreskowy = kod;
                                }
                            }

                            // When a main code already exists with different text, its text is
                            // overwritten in place. It is not added as a second code.
                            if (jm.PodstawowyKodKreskowy != null && jm.PodstawowyKodKreskowy.Kod.ToLower() != wartosc?.ToLower())
                            {
                                //aktualizuj
                                jm.PodstawowyKodKreskowy.Kod = wartosc;
                            }

                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowaKodKreskowyDodatkowy":
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.KodKreskowy)
                    {
                        //nie informuj o ostrzeżeniu bo szablon będzie traktowany jako podstawowy więc nie będzie potrzeby by edytować kod kreskowy który jest szukany
                    }
                    else
                    {
                        // An empty cell adds nothing.
                        if (wartosc != "")
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            //wykrztałcenie przez Excela?
                            long s = -1;
                            try
                            {
                                // The additional code uses the same Float parse as the main code,
                                // so a code shown in exponent form becomes its whole-number
                                // digits.
                                s = long.Parse(wartosc, System.Globalization.NumberStyles.Float);
                            }
                            catch (Exception) { }
                            if (s > -1)
                            {
                                wartosc = s.ToString();
                            }

                            // A code already on the base unit, compared without regard to case, is
                            // not added twice. Returning here skips the rest of the method,
                            // including the custom-field checks.
                            if (jm.KodyKreskowe.Any(x => x.Kod.ToLower() == wartosc.ToLower())) { return wynik; }

                            // New codes go only into the base unit's list. The main code is left
                            // as it is.
                            KodKreskowy kod = new KodKreskowy();
                            kod.Kod = wartosc;
                            jm.KodyKreskowe.Add(kod);
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowaOpakowanieZwrotne":
                    if (wartosc != "")
                    {
                        JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // The returnable packaging is looked up as another assortment item through
                        // Znajdz using the cell text. Only its data stays linked after the wrapper
                        // is disposed.
                        IAsortyment opakowanie = sfera.PodajObiektTypu<IAsortymenty>().Znajdz(wartosc);

                        if (opakowanie != null)
                        {

                            jm.OpakowanieZwrotne = opakowanie.Dane;
                            opakowanie.Dispose();

                        }
                        else
                        {
                            wynik.Bledy += $"Nie ustawiono JednostkaMiaryPodstawowaOpakowanieZwrotne - nie ma takiego asortymentu ({wartosc}).\n";

                        }

                    }
                    break;
                case "JednostkaMiaryPodstawowaWysyłajDoUF":
                    // The base unit is read before the value is checked. An empty cell matches
                    // none of the accepted words, so it adds the error message.
                    JednostkaMiaryAsortymentu jmsuf = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    // "1" and "0" are compared exactly, while the words are compared after
                    // upper-casing, so "tak" and "True" are both accepted.
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) { jmsuf.SynchronizujZUrzadzeniem = true; }
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) { jmsuf.SynchronizujZUrzadzeniem = false; }
                    else { wynik.Bledy += "Błędna wartość pola JednostkaMiaryPodstawowaWysylajDoUF - musi być: 0/1/TAK/NIE/TRUE/FALSE;  "; }
                    break;
                case "JednostkaMiaryPodstawowaNazwaDlaUF":
                    if (wartosc != "")
                    {
                        JednostkaMiaryAsortymentu jmrf = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        // The name sent to the fiscal device is set on the base unit only when the
                        // cell has text.
                        jmrf.NazwaAsortymentuDlaUrzadzeniaFiskalnego = wartosc;
                    }
                    break;
                case "JednostkaMiaryPodstawowaKodPLU":
                    if (wartosc != "")
                    {
                        JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        int kod = 0;
                        // The PLU code must be a whole number; otherwise it is left unchanged and
                        // an error is recorded.
                        if (int.TryParse(wartosc, out kod)) jm.KodPLU = kod;
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowaKodPLU.\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-Masa":
                    if (wartosc != "")
                    {

                        JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        decimal kod = 0;
                        // The mass is parsed as it is, without the "." to "," replacement used in
                        // the size columns, so the decimal separator has to suit the current
                        // culture.
                        if (decimal.TryParse(wartosc, out kod)) jm.Masa = kod;
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowaMasa.\n";
                        }

                    }
                    break;
                case "JednostkaMiaryPodstawowa-MasaJm":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            // All units are scanned and the first one whose symbol or name equals
                            // the text, ignoring case, is used as the mass unit.
                            JednostkaMiary masa = sfera.PodajObiektTypu<IJednostkiMiar>().Dane.Wszystkie().Where(j => j.Symbol.ToLower() == wartosc.ToLower() || j.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (masa != null)
                            {
                                jm.JednostkaMiaryMasy = masa;
                            }
                            else
                            {
                                wynik.Bledy += $"Błąd przy JednostkaMiaryPodstawowa-MasaJm: w nexo nie istnieje jednostka masy o symbolu {wartosc}.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-MasaJm: {ex.Message}\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-Objętość":
                    if (wartosc != "")
                    {

                        JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        decimal kod = 0;
                        // The volume is parsed in the current culture, like the mass, with no
                        // separator replacement.
                        if (decimal.TryParse(wartosc, out kod)) jm.Objetosc = kod;
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowa-Objętość.\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-ObjętośćJm":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            // The volume unit is matched by symbol or name in the same way as the
                            // mass unit, and a missing unit is reported, not created.
                            JednostkaMiary miara = sfera.PodajObiektTypu<IJednostkiMiar>().Dane.Wszystkie().Where(j => j.Symbol.ToLower() == wartosc.ToLower() || j.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (miara != null)
                            {
                                jm.JednostkaMiaryObjetosci = miara;
                            }
                            else
                            {
                                wynik.Bledy += $"Błąd przy JednostkaMiaryPodstawowa-ObjętośćJm: w nexo nie istnieje jednostka miary o symbolu {wartosc}.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-ObjętośćJm: {ex.Message}\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarWys":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal kod = 0;
                            // Surrounding spaces are trimmed and "." is changed to ",", so "12.5"
                            // is parsed as 12,5 for the height.
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            if (decimal.TryParse(wartosc, out kod)) jm.RozmiarWysokosc = kod;
                            else
                            {
                                wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarWys.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarWys: {ex.Message}\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarSzer":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal kod = 0;
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            // Width is handled the same way as height: trim, replace the
                            // separator, then parse.
                            if (decimal.TryParse(wartosc, out kod)) jm.RozmiarSzerokosc = kod;
                            else
                            {
                                wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarSzer.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarSzer: {ex.Message}\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarDł":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            decimal kod = 0;
                            wartosc = wartosc.Trim();
                            wartosc = wartosc.Replace(".", ",");
                            // Length is handled the same way as height and width.
                            if (decimal.TryParse(wartosc, out kod)) jm.RozmiarDlugosc = kod;
                            else
                            {
                                wynik.Bledy += $"Błąd przy odczycie JednostkaMiaryPodstawowa-RozmiarDł.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarDł: {ex.Message}\n";
                        }
                    }
                    break;
                case "JednostkaMiaryPodstawowa-RozmiarJm":
                    if (wartosc != "")
                    {
                        try
                        {
                            JednostkaMiaryAsortymentu jm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                            // The size unit is resolved with the same case-insensitive
                            // symbol-or-name scan as the mass and volume units.
                            JednostkaMiary miara = sfera.PodajObiektTypu<IJednostkiMiar>().Dane.Wszystkie().Where(j => j.Symbol.ToLower() == wartosc.ToLower() || j.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (miara != null)
                            {
                                jm.JednostkaMiaryRozmiaru = miara;
                            }
                            else
                            {
                                wynik.Bledy += $"Błąd przy JednostkaMiaryPodstawowa-RozmiarJm: w nexo nie istnieje jednostka miary o symbolu {wartosc}.\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania JednostkaMiaryPodstawowa-RozmiarJm: {ex.Message}\n";
                        }
                    }
                    break;
                case "Jednostka Sprzedaży":
                    if (wartosc != "")
                    {
                        // The sales unit must already exist in the dictionary. When it is missing,
                        // the exception is thrown out of the method, not recorded.
                        JednostkaMiary jm = sfera.PodajObiektTypu<IJednostkiMiar>().Dane.WyszukajPoSymbolu(wartosc);
                        if (jm == null) { throw new Exception($"Błąd podczas przypisywania Jednostka Sprzedaży - jednostka nie istnieje w słowniku nexo"); }
                        // If the item does not have this unit yet, it is added with the current
                        // base unit as the second argument.
                        JednostkaMiaryAsortymentu jma = asor.JednostkiMiary.ZnajdzJednostkeMiary(jm);

                        if (jma == null)
                        {
                            jma = asor.JednostkiMiary.DodajJednostkeMiary(jm, asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary);
                        }
                        // The sales unit is set to the item's unit entry, not to the dictionary
                        // unit.
                        asor.Dane.JednostkaSprzedazy = jma;
                    }
                    break;
                case "Jednostka Sprzedaży Ilość":
                    if (wartosc != "")
                    {
                        // "." is changed to "," before parsing, so "2.5" sets a default sales
                        // quantity of 2,5.
                        wartosc = wartosc.Replace(".", ",");
                        decimal jmSprze = 0;
                        if (decimal.TryParse(wartosc, out jmSprze))
                        {
                            asor.Dane.DomyslnaIloscSprzedazy = jmSprze;
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie JednostkaSprzedazyIlosc.\n";
                        }
                    }
                    break;
                case "Jednostka Zakupu":

                    if (wartosc != "")
                    {
                        // The purchase unit follows the sales-unit steps: it must exist in the
                        // dictionary, is added to the item if missing, and is then assigned.
                        JednostkaMiary jm = sfera.PodajObiektTypu<IJednostkiMiar>().Dane.WyszukajPoSymbolu(wartosc);
                        if (jm == null) { throw new Exception($"Błąd podczas przypisywania Jednostka Sprzedaży - jednostka nie istnieje w słowniku nexo"); }
                        JednostkaMiaryAsortymentu jma = asor.JednostkiMiary.ZnajdzJednostkeMiary(jm);
                        if (jma == null)
                        {
                            jma = asor.JednostkiMiary.DodajJednostkeMiary(jm, asor.Dane.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary);
                        }
                        asor.Dane.JednostkaZakupu = jma;
                    }
                    break;
                case "Jednostka Zakupu Ilość":
                    if (wartosc != "")
                    {
                        // The purchase quantity uses the same separator replacement and parse as
                        // the sales quantity.
                        wartosc = wartosc.Replace(".", ",");
                        decimal jmKup = 0;
                        if (decimal.TryParse(wartosc, out jmKup))
                        {
                            asor.Dane.DomyslnaIloscZakupu = jmKup;
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie JednostkaZakupuIlosc.\n";
                        }
                    }
                    break;
                case "Jednostka Porównawcza":
                    if (wartosc != "")
                    {
                        IJednostkiMiar jmp = sfera.PodajObiektTypu<IJednostkiMiar>();
                        // A missing unit gives null here, so the create branch below runs.
                        JednostkaMiary jmp_dane = jmp.Znajdz(wartosc)?.Dane;
                        if (jmp_dane != null)
                        {
                            //załadował
                            asor.Dane.JednostkaPorownawcza.JednostkaMiary = jmp_dane;

                        }
                        else
                        {
                            //stwórz
                            using (IJednostkaMiary miara = jmp.Utworz())
                            {
                                // A missing comparison unit is created with the same text as
                                // symbol and name, and is linked only after a successful save.
                                miara.Dane.Symbol = wartosc;
                                miara.Dane.Nazwa = wartosc;
                                if (miara.Zapisz())
                                {
                                    asor.Dane.JednostkaPorownawcza.JednostkaMiary = miara.Dane;
                                }
                                else
                                {
                                    miara.WypiszBledy();
                                    // The failure text is taken from the shared error buffer,
                                    // which is then cleared.
                                    wynik.Bledy += $"Błąd przy tworzeniu jedostki porównawczej ({wartosc}) - {Rozszerzenia.getBledy()}";
                                    Rozszerzenia.bledy = null;
                                }
                            }

                        }

                    }
                    break;
                case "OtwartaCenaNaKasieFiskalnej":
                    // These yes/no columns all accept 1/0/TAK/NIE/TRUE/FALSE, and anything else,
                    // an empty cell included, adds an error without changing the flag.
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) asor.Dane.OtwartaCena = true;
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) asor.Dane.OtwartaCena = false;
                    else { wynik.Bledy += "Błędna wartość pola OtwartaCenaNaKasieFiskalnej - musi być: 0/1/TAK/NIE/TRUE/FALSE.\n"; }
                    break;
                case "PrzeznaczonyDoWażeniaNaWadze":
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) asor.Dane.PrzeznaczonyDoWazenia = true;
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) asor.Dane.PrzeznaczonyDoWazenia = false;
                    else { wynik.Bledy += "Błędna wartość pola TowarPrzeznaczonyDoWazeniaNaWadze - musi być: 0/1/TAK/NIE/TRUE/FALSE.\n"; }
                    break;
                case "Przy Zmianie Wartości Pozycji":
                    // Matching looks for words inside the text, so "Wylicz cenę" gives 0, "Wylicz
                    // ilość" gives 1 and "Wylicz rabat" gives 2. The empty-text test comes after
                    // them and leaves the value unchanged.
                    if (wartosc.ToLower().Contains("cenę") || wartosc.ToLower().Contains("cene")) asor.Dane.WyliczenieZWartosci = 0;
                    else if (wartosc.ToLower().Contains("ilość") || wartosc.ToLower().Contains("ilosc")) asor.Dane.WyliczenieZWartosci = 1;
                    else if (wartosc.ToLower().Contains("rabat")) asor.Dane.WyliczenieZWartosci = 2;
                    else if (string.IsNullOrWhiteSpace(wartosc)) { }
                    else { wynik.Bledy += "Błędna wartość pola Przy Zmianie Wartości Pozycj, przyjmowane wartości: \"Wylicz ilość\", \"Wylicz cenę\", \"Wylicz rabat\".\n"; }
                    break;
                case "Cena Ewidencyjna":
                    if (wartosc != "")
                    {
                        // The stock valuation price is parsed after changing "." to ",", so
                        // "10.50" becomes 10,50.
                        wartosc = wartosc.Replace(".", ",");
                        decimal cenaEwidencyjna = 0;
                        if (decimal.TryParse(wartosc, out cenaEwidencyjna))
                        {
                            asor.Dane.CenaEwidencyjna = cenaEwidencyjna;
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie ceny ewidencyjnej.\n";
                        }
                    }
                    break;
                case "Cena Ewidencyjna Waluta":
                    if (wartosc != "")
                    {
                        // The currency is found through the currency object's Znajdz with the cell
                        // text. Only its data stays on the item after the wrapper is disposed.
                        InsERT.Moria.Waluty.IWaluta waluta = sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>().Znajdz(wartosc);
                        if (waluta != null)
                        {
                            asor.Dane.WalutaCenyEwidencyjnej = waluta.Dane;
                            waluta.Dispose();
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono takiej waluty ({wartosc}).\n";
                        }
                    }
                    break;
                case "Minimalna marża":
                    if (wartosc != "")
                    {
                        decimal? procent = null;
                        decimal procentVal = 0;
                        // Both "15%" and "15" parse to 15. Text that does not parse, such as a
                        // name, leaves procent null.
                        if (decimal.TryParse(wartosc.Replace(".", ",").Replace("%", ""), out procentVal))
                        {
                            procent = procentVal;
                        }

                        InsERT.Moria.Promocje.IMinimalneMarze mm = sfera.PodajObiektTypu<InsERT.Moria.Promocje.IMinimalneMarze>();
                        MinimalnaMarza marza = null;

                        if (procent != null)
                        {
                            // Values above 1 are treated as percentages, so 15 becomes 0.15. Then
                            // "0,15" and "15" find the same minimum margin.
                            if (procent.Value > 1) procent = procent.Value / 100;
                            // The margin must have exactly this Procent value. No new margin is
                            // created when none matches.
                            marza = mm.Dane.Wszystkie().FirstOrDefault(x => x.Procent == procent.Value);
                        }
                        else
                        {
                            // Text that is not a number is matched against margin names, trimmed
                            // and ignoring case.
                            marza = mm.Dane.Wszystkie().FirstOrDefault(x => x.Nazwa.ToLower() == wartosc.Trim().ToLower());
                        }


                        if (marza != null)
                        {
                            asor.Dane.MinimalnaMarza = marza;
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono minimalnej marży o nazwie lub wartości: {wartosc}.\n";
                        }
                    }
                    break;
                case "Usługa Recyklingowa":
                    if (wartosc != "")
                    {
                        // The recycling service is another assortment item, found by the cell text
                        // and linked by its data.
                        InsERT.Moria.Asortymenty.IAsortymenty asormy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
                        InsERT.Moria.Asortymenty.IAsortyment asorm = asormy.Znajdz(wartosc);
                        if (asorm != null)
                        {
                            asor.Dane.UslugaRec = asorm.Dane;
                            asorm.Dispose();
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono takiej usługi recyklingowej({wartosc}).\n";
                        }
                    }
                    break;
                case "Asortyment Powiązany":
                    if (wartosc != "")
                    {
                        InsERT.Moria.Asortymenty.IAsortymenty asormy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
                        // The related item is looked up the same way, and a missing one is only
                        // reported.
                        InsERT.Moria.Asortymenty.IAsortyment asorm = asormy.Znajdz(wartosc);
                        if (asorm != null)
                        {
                            asor.Dane.AsortymentPowiazany = asorm.Dane;
                            asorm.Dispose();
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono takiego Asortymentu Powiązanego({wartosc}).\n";
                        }
                    }
                    break;
                case "Dział Sprzedaży":
                    if (wartosc != "")
                    {
                        InsERT.Moria.Asortymenty.IDzialySprzedazy ds = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IDzialySprzedazy>();
                        // A missing sales department is created with the same text as symbol and
                        // name.
                        InsERT.Moria.Asortymenty.IDzialSprzedazy dzial = ds.Znajdz(wartosc);
                        if (dzial == null)
                        {
                            dzial = ds.Utworz();
                            dzial.Dane.Symbol = wartosc;
                            dzial.Dane.Nazwa = wartosc;
                            if (!dzial.Zapisz())
                            {
                                dzial.WypiszBledy();
                                wynik.Bledy += $"Błąd przy tworzeniu Działu Sprzedaży ({wartosc}) - {Rozszerzenia.getBledy()}";
                                Rozszerzenia.bledy = null;
                            }
                            else
                            {
                                // The department list is cleared before the one department is
                                // added, so the item ends up with just this department.
                                asor.Dane.DzialySprzedazy.Clear();
                                asor.Dane.DzialySprzedazy.Add(dzial.Dane);
                                dzial.Dispose();
                            }
                        }
                        else
                        {
                            // An existing department also replaces the whole list. After a failed
                            // save the list is left unchanged.
                            asor.Dane.DzialySprzedazy.Clear();
                            asor.Dane.DzialySprzedazy.Add(dzial.Dane);
                            dzial.Dispose();
                        }
                    }
                    break;
                case "Kontrola terminu ważności (ilość dni)":
                    if (wartosc != "")
                    {
                        wartosc = wartosc.Replace(".", ",");
                        int ilosc = 0;
                        // A whole number of days turns expiry-date control on and sets the number
                        // of days. "30.5" becomes "30,5", which does not parse as an integer.
                        if (int.TryParse(wartosc, out ilosc))
                        {
                            asor.Dane.TerminWaznosciKontrola = true;
                            asor.Dane.TerminWaznosciLiczbaDni = ilosc;
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie Kontrola terminu ważności (ilość dni).\n";
                        }
                    }
                    break;
                case "Zamiennik":
                    if (wartosc != "")
                    {
                        InsERT.Moria.Asortymenty.IAsortymenty asormy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
                        InsERT.Moria.Asortymenty.IAsortyment asorm = asormy.Znajdz(wartosc);
                        if (asorm != null)
                        {
                            // The found item is joined to this item's substitutes. A missing item
                            // is reported and nothing is joined.
                            asor.DolaczDoZamiennikow(asorm.Dane);
                            asorm.Dispose();
                        }

                        else
                        {
                            wynik.Bledy += $"Nie można było ustawoć zamiennika - brak takiego towaru ({wartosc}).\n";
                        }
                    }
                    break;
                case "Strona WWW":
                    if (wartosc != "")
                    {
                        // The web address is always cut to 512 characters, whether or not
                        // SkracajNazwy is set.
                        if (wartosc.Length > 512)
                        {
                            wartosc = wartosc.Substring(0, 512);
                        }

                        asor.Dane.StronaWWW = wartosc;
                    }
                    break;
                case "Uwagi":
                    // Notes are cut to 255 characters only when SkracajNazwy is on. An empty cell
                    // is written and clears the notes.
                    if (WyszukiwaczUstawienia.SkracajNazwy && wartosc.Length > 255) { wartosc = wartosc.Substring(0, 255); }
                    asor.Dane.Uwagi = wartosc;
                    break;
                case "Pełna Charakterystyka":
                    if (wartosc != "")
                    {
                        // The full description is written only when the cell has text.
                        asor.Dane.PelnaCharakterystyka = wartosc;
                    }
                    break;
                case "Grupa":
                    if (wartosc != "")
                    {
                        InsERT.Moria.Asortymenty.IGrupyAsortymentu grupy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IGrupyAsortymentu>();
                        // A missing group is created with the text as its name and is linked only
                        // after a successful save.
                        InsERT.Moria.Asortymenty.IGrupaAsortymentu grupa = grupy.Znajdz(wartosc);
                        if (grupa == null)
                        {
                            grupa = grupy.Utworz();
                            grupa.Dane.Nazwa = wartosc;
                            if (!grupa.Zapisz())
                            {
                                grupa.WypiszBledy();
                                wynik.Bledy += $"Błąd przy tworzeniu Grupy ({wartosc}) - {Rozszerzenia.getBledy()}";
                                Rozszerzenia.bledy = null;
                            }
                            else
                            {
                                asor.Dane.Grupa = grupa.Dane;
                                grupa.Dispose();
                            }

                        }
                        else
                        {
                            asor.Dane.Grupa = grupa.Dane;
                            grupa.Dispose();
                        }

                    }
                    break;
                case "Cecha":
                    if (wartosc != "")
                    {
                        try
                        {
                            InsERT.Moria.Asortymenty.ICechyAsortymentu cechy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();
                            // A missing feature is created and saved first. When the save fails,
                            // the wrapper is disposed and set to null.
                            InsERT.Moria.Asortymenty.ICechaAsortymentu cecha = cechy.Znajdz(wartosc);
                            if (cecha == null)
                            {
                                cecha = cechy.Utworz();
                                cecha.Dane.Nazwa = wartosc;
                                if (!cecha.Zapisz())
                                {
                                    cecha.WypiszBledy();
                                    wynik.Bledy += $"Błąd przy tworzeniu Cechy ({wartosc}) - {Rozszerzenia.getBledy()}";
                                    Rozszerzenia.bledy = null;
                                    cecha.Dispose();
                                    cecha = null;
                                }
                            }

                            // After a failed save cecha is null, so the unsaved feature is not
                            // added.
                            if (cecha != null)
                            {
                                // Features are added to the item's list. Whether a feature already
                                // there is added again depends on that collection.
                                asor.Dane.Cechy.Add(cecha.Dane);
                                cecha.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd przy ustawianiu Cechy ({wartosc}) - {ex.Message}.\n";
                        }
                    }
                    break;
                case "Cecha-Usuń":
                    if (wartosc != "")
                    {
                        try
                        {
                            // The first feature whose name matches, ignoring case, is removed. If
                            // none matches, nothing happens.
                            CechaAsortymentu cechaDoUsuniecia = asor.Dane.Cechy.FirstOrDefault(x => x.Nazwa.ToLower() == wartosc.ToLower());
                            if (cechaDoUsuniecia != null) asor.Dane.Cechy.Remove(cechaDoUsuniecia);
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd przy ustawianiu Cechy ({wartosc}) - {ex.Message}.\n";
                        }
                    }
                    break;
                case "DoSklepuInternetowego":
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) asor.Dane.SklepInternetowy = true;
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) asor.Dane.SklepInternetowy = false;
                    else { wynik.Bledy += "Błędna wartość pola DoSklepuInternetowego - musi być: 0/1/TAK/NIE/TRUE/FALSE.\n"; }
                    break;
                case "DoSklepuInternetowego-Producent":
                    try
                    {
                        // Any of these attribute columns also turns on the online-shop flag. The
                        // Typ numbers used are 0 for producer, 1 for producer code, 2 for EAN, 3
                        // for ISBN, 4 for BLOZ12 and 5 for BLOZ7.
                        asor.Dane.SklepInternetowy = true;
                        // An existing attribute of this type is reused, and a new one is made only
                        // when none exists.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 0).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 0;
                        }
                        // The value is written as given, empty text included, and the attribute is
                        // then passed to Add.
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-Producent: {ex.Message}\n";
                    }
                    break;
                case "DoSklepuInternetowego-KodProducenta":
                    try
                    {
                        asor.Dane.SklepInternetowy = true;
                        // The producer-code attribute uses type 1, with the same reuse or create
                        // steps.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 1).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 1;
                        }
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-KodProducenta: {ex.Message}\n";
                    }
                    break;
                case "DoSklepuInternetowego-EAN":
                    try
                    {
                        asor.Dane.SklepInternetowy = true;
                        // The EAN attribute uses type 2.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 2).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 2;
                        }
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-EAN: {ex.Message}\n";
                    }
                    break;
                case "DoSklepuInternetowego-ISBN":
                    try
                    {
                        asor.Dane.SklepInternetowy = true;
                        // The ISBN attribute uses type 3.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 3).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 3;
                        }
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-ISBN: {ex.Message}\n";
                    }
                    break;
                case "DoSklepuInternetowego-BLOZ7":
                    try
                    {
                        asor.Dane.SklepInternetowy = true;
                        // BLOZ7 uses type 5 and BLOZ12 below uses type 4, so these two are not in
                        // column order.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 5).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 5;
                        }
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-BLOZ7: {ex.Message}\n";
                    }
                    break;
                case "DoSklepuInternetowego-BLOZ12":
                    try
                    {
                        asor.Dane.SklepInternetowy = true;
                        // BLOZ12 uses type 4 with the same reuse or create steps.
                        AtrybutPorownywarekInternetowych atrybut = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == 4).FirstOrDefault();
                        if (atrybut == null)
                        {
                            atrybut = new AtrybutPorownywarekInternetowych();
                            atrybut.Typ = 4;
                        }
                        atrybut.Wartosc = wartosc;
                        asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybut);
                    }
                    catch (Exception ex)
                    {
                        wynik.Bledy += $"Bląd przy ustawianiu DoSklepuInternetowego-BLOZ12: {ex.Message}\n";
                    }
                    break;
                case "DoSerwisuAukcyjnego":
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) asor.Dane.SerwisAukcyjny = true;
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) asor.Dane.SerwisAukcyjny = false;
                    else { wynik.Bledy += "Błędna wartość pola DoSerwisuAukcyjnego - musi być: 0/1/TAK/NIE/TRUE/FALSE.\n"; }
                    break;
                case "DoSprzedażyMobilnej":
                    if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) asor.Dane.SprzedazMobilna = true;
                    else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) asor.Dane.SprzedazMobilna = false;
                    else { wynik.Bledy += "Błędna wartość pola DoSprzedazuMobilnej - musi być: 0/1/TAK/NIE/TRUE/FALSE.\n"; }
                    break;
                case "Zdjęcie":
                    if (wartosc != "")
                    {
                        // A value containing an http or https prefix, ignoring case, is
                        // downloaded. Any other value is treated as a local file path.
                        if (wartosc.ToLower().Contains("http://") || wartosc.ToLower().Contains("https://"))
                        {
                            try
                            {
                                using (System.Net.WebClient wc = new System.Net.WebClient())
                                {
                                    
                                    // The download goes to the temp folder under a new GUID name.
                                    // A known image extension at the end of the URL is copied onto
                                    // it, so ".../a.png" is saved as "<guid>.png".
                                    string fileName = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();
                                    if (wartosc.ToLower().EndsWith(".jpg")) fileName += ".jpg";
                                    if (wartosc.ToLower().EndsWith(".jpeg")) fileName += ".jpeg";
                                    if (wartosc.ToLower().EndsWith(".png")) fileName += ".png";
                                    if (wartosc.ToLower().EndsWith(".bmp")) fileName += ".bmp";
                                    wc.DownloadFile(wartosc, fileName);
                                    // The temp path is added to the shared ZdjeciaLocalPath list
                                    // before the import.
                                    ZdjeciaLocalPath.Add(fileName);
                                    // The downloaded file is imported into the item's media
                                    // documents.
                                    asor.MediaDokumenty().ImportujMediaDokument(fileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += $"Błąd pobierania Zdjęcia: {ex.Message}";
                            }
                        }
                        else if (wartosc.ToLower().Contains(".jpg") || wartosc.ToLower().Contains(".png") || wartosc.ToLower().Contains(".jpeg") || wartosc.ToLower().Contains(".bmp") || wartosc.ToLower().Contains(".gif"))
                        {
                            // A local path must contain one of the image extensions and the file
                            // must exist before it is imported.
                            if (System.IO.File.Exists(wartosc))
                            {
                                try
                                {
                                    asor.MediaDokumenty().ImportujMediaDokument(wartosc);
                                }
                                catch (Exception ex)
                                {
                                    wynik.Bledy += $"Błąd dodawania Zdjęcia: {ex.Message}";
                                }
                            }
                            else
                            {
                                wynik.Bledy += $"Błąd importu Zdjęcia: Nie znaleziono takiego pliku.\n";
                            }
                        }
                        else
                        {
                            // Text that is neither a URL nor contains a known image extension is
                            // reported as an unrecognised format.
                            wynik.Bledy += $"Błąd importu Zdjęcia: Nierozpoznany format pliku.\n";
                        }
                    }
                    break;
                case "Zdjęcie Główne":
                    if (wartosc != "")
                    {
                        // Same download-or-local-file handling as Zdjęcie, but this URL check does
                        // not lower-case the text.
                        if (wartosc.Contains("http://") || wartosc.Contains("https://"))
                        {
                            try
                            {
                                using (System.Net.WebClient wc = new System.Net.WebClient())
                                {
                                    string fileName = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();
                                    if (wartosc.ToLower().EndsWith(".jpg")) fileName += ".jpg";
                                    if (wartosc.ToLower().EndsWith(".jpeg")) fileName += ".jpeg";
                                    if (wartosc.ToLower().EndsWith(".png")) fileName += ".png";
                                    if (wartosc.ToLower().EndsWith(".bmp")) fileName += ".bmp";
                                    wc.DownloadFile(wartosc, fileName);
                                    ZdjeciaLocalPath.Add(fileName);
                                    // The imported media document is then made the main picture
                                    // through its data.
                                    IMediaDokument md =  asor.MediaDokumenty().ImportujMediaDokument(fileName);
                                    asor.MediaDokumenty().UstawZdjecieGlowne(md.Dane);
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += $"Błąd dodawania Zdjęcia Głównego: {ex.Message}";
                            }
                        }
                        else if (wartosc.ToLower().Contains(".jpg") || wartosc.ToLower().Contains(".png") || wartosc.ToLower().Contains(".jpeg") || wartosc.ToLower().Contains(".bmp") || wartosc.ToLower().Contains(".gif"))
                        {
                            if (System.IO.File.Exists(wartosc))
                            {
                                try
                                {
                                    // A local main picture is imported and set as main in the same
                                    // two steps.
                                    IMediaDokument md  = asor.MediaDokumenty().ImportujMediaDokument(wartosc);
                                    asor.MediaDokumenty().UstawZdjecieGlowne(md.Dane);
                                }
                                catch (Exception ex)
                                {
                                    wynik.Bledy += $"Błąd dodawania Zdjęcia Głównego: {ex.Message}";
                                }
                            }
                            else
                            {
                                wynik.Bledy += $"Błąd dodawania Zdjęcia Głównego: Nie znaleziono takiego pliku.\n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd dodawania Zdjęcia Głównego: Nierozpoznany format pliku.\n";
                        }
                    }
                    break;
                case "Producent-SymbolPodmiotu":

                    if (wartosc != "")
                    {
                        // Spaces and dashes are removed for the NIP comparison, so "123-456-78-90"
                        // is compared as "1234567890".
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        // All subjects are scanned. A subject matches by full signature ignoring
                        // case, or by exact NIP after the cleanup above.
                        Podmiot producent = sfera.PodajObiektTypu<IPodmioty>().Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek).FirstOrDefault();
                        if (producent != null)
                        {
                            // The producer is set with no delivery time and a default delivery
                            // quality. The other Producent columns depend on this link.
                            asor.Producent.Ustaw(producent, default(short?), default(JakoscDostawy));
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono takiego producenta w bazie nexo ({wartosc}).\n";
                        }
                    }
                    break;
                case "Producent-SymbolUKontrahenta":
                    // Skipped when the producer's symbol is the search key, because the cell was
                    // then used to find the item.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.SymbolProducenta) { }
                    else if (wartosc != "")
                    {
                        try
                        {
                            // The symbol at the producer is only set when a producer is linked.
                            // Otherwise the thrown message asks for Producent-SymbolPodmiotu
                            // first.
                            if (asor.Producent != null) asor.Dane.Producent().Symbol = wartosc;
                            else
                            {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania ProducentSymbol: {ex.Message}\n";
                        }
                    }
                    break;
                case "Producent-TerminRealizacji":
                    if (wartosc != "")
                    {
                        int termin;
                        if (int.TryParse(wartosc, out termin))
                        {
                            try
                            {
                                // The delivery time must be an integer, and a producer must be
                                // linked.
                                if (asor.Producent != null) asor.Dane.Producent().SredniCzasDostawy = termin;
                                else
                                {
                                    throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania Producent-TerminRealizacji: {ex.Message}\n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie Producent-TerminRealizacji.\n";
                        }
                    }
                    break;
                case "Producent-Uwagi":
                    if (wartosc != "")
                    {
                        try
                        {
                            // Here the check looks for a subject entry with Rola 1 in the item's
                            // subject data, not at asor.Producent.
                            if (asor.Dane.DaneAsortymentuDlaPodmiotow.Any(p => p.Rola == 1)) asor.Dane.Producent().Uwagi = wartosc;
                            else
                            {
                                throw new Exception("Najpierw zdefiniuj producenta używając Producent-SymbolPodmiotu");
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania Producent-Uwagi: {ex.Message}\n";
                        }
                    }
                    break;
                case "Producent-CenaDeklarowanaNetto":
                    if (wartosc != "")
                    {
                        // The price text is cleaned by CzyscCene before parsing.
                        wartosc = CzyscCene(wartosc);
                        decimal cena = 1;
                        if (decimal.TryParse(wartosc, out cena))
                        {
                            try
                            {
                                // The declared price is stored as net. Any exception, such as one
                                // from a missing producer, becomes a generic message.
                                asor.Dane.Producent().CenaDeklarowana = cena;
                                asor.Dane.Producent().CenaBrutto = false;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania Producent-CenaDeklarowanaNetto - możliwe, że towar nie posiada zdefiniowanego Producenta \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie Producent-CenaDeklarowanaNetto - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "Producent-CenaDeklarowanaBrutto":
                    if (wartosc != "")
                    {
                        wartosc = CzyscCene(wartosc);
                        decimal cena = 1;
                        if (decimal.TryParse(wartosc, out cena))
                        {
                            try
                            {
                                // The same declared price field is used, with CenaBrutto set to
                                // true to mark it as gross.
                                asor.Dane.Producent().CenaDeklarowana = cena;
                                asor.Dane.Producent().CenaBrutto = true;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania Producent-CenaDeklarowanaBrutto - możliwe, że towar nie posiada zdefiniowanego Producenta \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie Producent-CenaDeklarowanaBrutto - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "Producent-CenaDeklarowanaWaluta":
                    if (wartosc != "")
                    {
                        try
                        {
                            // The currency is found by a case-insensitive symbol match over all
                            // currencies. A missing currency is thrown inside the try and
                            // recorded.
                            Waluta waluta = sfera.PodajObiektTypu<IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (waluta != null)
                            {
                                asor.Dane.Producent().WalutaCenyDeklarowanej = waluta;
                            }
                            else
                            {
                                throw new Exception($"Nie znaleziono w nexo waluty o symbolu {wartosc}");
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania waluty ceny deklarowanej (możliwe, że towar nie posiada zdefiniowanego Producenta): {ex.Message}\n";
                        }
                    }
                    break;
                case "Producent-RodzajRabatu":
                    if (wartosc != "")
                    {
                        try
                        {
                            // Codes must match exactly in upper case: KC gives 1, PC 2, KW 3 and
                            // PW 4. Other text adds a message without a trailing newline.
                            if (wartosc == "KC") asor.Dane.Producent().RodzajDeklarowanegoRabatu = 1;
                            else if (wartosc == "PC") asor.Dane.Producent().RodzajDeklarowanegoRabatu = 2;
                            else if (wartosc == "KW") asor.Dane.Producent().RodzajDeklarowanegoRabatu = 3;
                            else if (wartosc == "PW") asor.Dane.Producent().RodzajDeklarowanegoRabatu = 4;
                            else
                            {
                                wynik.Bledy += $"Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania Producent-RodzajRabatu (możliwe, że towar nie posiada zdefiniowanego Producenta){ex.Message} \n";
                        }
                    }
                    break;
                case "Producent-Rabat":
                    if (wartosc != "")
                    {
                        wartosc = CzyscCene(wartosc);
                        decimal rabat = 1;
                        if (decimal.TryParse(wartosc, out rabat))
                        {
                            try
                            {
                                // The declared discount is parsed after CzyscCene. Its messages
                                // mention DostawcaPodstawowy although they come from the producer
                                // column.
                                asor.Dane.Producent().RabatDeklarowany = rabat;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-Rabat - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie DostawcaPodstawowy-Rabat - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-SymbolPodmiotu":

                    if (wartosc != "")
                    {
                        // The supplier is matched the same way as the producer, by full signature
                        // or by the NIP with spaces and dashes removed.
                        string wartoscBezKresek = wartosc.Replace(" ", "").Replace("-", "");
                        InsERT.Moria.Klienci.IPodmioty podmioty = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
                        InsERT.Moria.ModelDanych.Podmiot podmiot = podmioty.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() || p.NIP == wartoscBezKresek).FirstOrDefault();
                        if (podmiot != null)
                        {
                            try
                            {
                                // The subject is added as a supplier only when the item has no
                                // data entry for it yet, so running the import again does not add
                                // it twice.
                                if (!asor.Dane.DaneAsortymentuDlaPodmiotow.Any(d => d.Podmiot.Id == podmiot.Id))
                                {
                                    asor.Dostawcy.Dodaj(podmiot, default(short?), default(JakoscDostawy));
                                }
                                DaneAsortymentuDlaPodmiotu dane = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(d => d.Podmiot.Id == podmiot.Id).First();
                                // The subject's entry then becomes the main supplier, which the
                                // other DostawcaPodstawowy columns rely on.
                                asor.Dostawcy.Podstawowy = dane;
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += $"Bład podczas ustawiania DostawcaPodstawowy-SymbolPodmiotu: {ex.Message}\n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy ustawianiu DostawcaPodstawowy-SymbolPodmiotu - nie znaleziono takiego dostawcy w bazie ({wartosc}).\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-SymbolUKontrahenta":
                    // Skipped when the supplier's symbol is the search key, for the same reason as
                    // the producer symbol.
                    if (WyszukiwaczUstawienia.KluczWyszukiwania == EKluczWyszukiwania.SymbolDostawcy) { }
                    else if (wartosc != "")
                    {
                        try
                        {

                            // Without a main supplier this assignment throws, and the catch
                            // records the message about the missing supplier.
                            asor.Dostawcy.Podstawowy.Symbol = wartosc;
                        }
                        catch (Exception)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-SymbolUKontrahenta - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-TerminRealizacji":
                    if (wartosc != "")
                    {
                        int termin;
                        if (int.TryParse(wartosc, out termin))
                        {
                            try
                            {
                                // The supplier delivery time must be an integer and needs a main
                                // supplier.
                                asor.Dane.DostawcaPodstawowy().SredniCzasDostawy = termin;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowyCzasDostawy - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie DostawcaPodstawowyCzasDostawy.\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-Uwagi":
                    if (wartosc != "")
                    {
                        try
                        {
                            // Notes for the main supplier are written only when the cell has text.
                            asor.Dane.DostawcaPodstawowy().Uwagi = wartosc;
                        }
                        catch (Exception)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowyUwagi - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-CenaDeklarowanaNetto":
                    if (wartosc != "")
                    {
                        wartosc = CzyscCene(wartosc);
                        decimal cena = 1;
                        if (decimal.TryParse(wartosc, out cena))
                        {
                            try
                            {
                                // The net and gross supplier prices share CenaDeklarowana, and
                                // CenaBrutto records which one was given last.
                                asor.Dane.DostawcaPodstawowy().CenaDeklarowana = cena;
                                asor.Dane.DostawcaPodstawowy().CenaBrutto = false;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-CenaDeklarowanaNetto - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie DostawcaPodstawowy-CenaDeklarowanaNetto - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-CenaDeklarowanaBrutto":
                    if (wartosc != "")
                    {
                        wartosc = CzyscCene(wartosc);
                        decimal cena = 1;
                        if (decimal.TryParse(wartosc, out cena))
                        {
                            try
                            {
                                asor.Dane.DostawcaPodstawowy().CenaDeklarowana = cena;
                                asor.Dane.DostawcaPodstawowy().CenaBrutto = true;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-CenaDeklarowanaBrutto - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie DostawcaPodstawowy-CenaDeklarowanaBrutto - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-CenaDeklarowanaWaluta":
                    if (wartosc != "")
                    {
                        try
                        {
                            // The supplier currency is found by case-insensitive symbol over all
                            // currencies.
                            Waluta waluta = sfera.PodajObiektTypu<IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (waluta != null)
                            {
                                asor.Dane.DostawcaPodstawowy().WalutaCenyDeklarowanej = waluta;
                            }
                            else
                            {
                                throw new Exception($"Nie znaleziono w nexo waluty o symbolu {wartosc}");
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania waluty ceny deklarowanej (możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy): {ex.Message}\n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-RodzajRabatu":
                    if (wartosc != "")
                    {
                        try
                        {
                            // The same exact KC/PC/KW/PW codes map to 1-4 for the main supplier.
                            if (wartosc == "KC") asor.Dane.DostawcaPodstawowy().RodzajDeklarowanegoRabatu = 1;
                            else if (wartosc == "PC") asor.Dane.DostawcaPodstawowy().RodzajDeklarowanegoRabatu = 2;
                            else if (wartosc == "KW") asor.Dane.DostawcaPodstawowy().RodzajDeklarowanegoRabatu = 3;
                            else if (wartosc == "PW") asor.Dane.DostawcaPodstawowy().RodzajDeklarowanegoRabatu = 4;
                            else
                            {
                                wynik.Bledy += $"Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        catch (Exception ex)
                        {
                            wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-RodzajRabatu (możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy){ex.Message} \n";
                        }
                    }
                    break;
                case "DostawcaPodstawowy-Rabat":
                    if (wartosc != "")
                    {
                        wartosc = CzyscCene(wartosc);
                        decimal rabat = 1;
                        if (decimal.TryParse(wartosc, out rabat))
                        {
                            try
                            {
                                // The supplier discount is parsed after CzyscCene and needs a main
                                // supplier.
                                asor.Dane.DostawcaPodstawowy().RabatDeklarowany = rabat;
                            }
                            catch (Exception)
                            {
                                wynik.Bledy += $"Błąd podczas ustawiania DostawcaPodstawowy-Rabat - możliwe, że towar nie posiada zdefiniowanego Podstawowego Dostawcy \n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Błąd przy odczycie DostawcaPodstawowy-Rabat - wartość musi być liczbowa.\n";
                        }
                    }
                    break;
                case "StanMinimalny":
                    if (wartosc != "")
                    {
                        Magazyn mag = null;
                        // The warehouse comes from the static WybranyMagazyn. It is tried with
                        // Znajdz first and then by exact name.
                        if (WybranyMagazyn != "")
                        {
                            IMagazyn magazyn = sfera.PodajObiektTypu<IMagazyny>().Znajdz(WybranyMagazyn);
                            if (magazyn != null) { mag = magazyn.Dane; magazyn.Dispose(); }
                            else
                            {
                                mag = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Where(m => m.Nazwa == WybranyMagazyn).FirstOrDefault();
                                if (mag == null)
                                {
                                    wynik.Bledy += $"Nie znaleziono magazynu: {WybranyMagazyn}, dlatego nie ustawiono stanu minimalnego asortymentu \n";
                                    // When the named warehouse is missing, this break leaves the
                                    // switch without setting the stock level.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no warehouse chosen, the first warehouse the data query returns
                            // is used.
                            mag = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().FirstOrDefault();
                        }

                        if (mag != null)
                        {
                            decimal minimum = 0;
                            // TryParse checks the text and Decimal.Parse then reads it again with
                            // the same culture rules. No "." to "," replacement is made here.
                            if (decimal.TryParse(wartosc, out minimum))
                            {
                                minimum = Decimal.Parse(wartosc);
                                // The minimum stock is set for the item in the chosen warehouse.
                                asor.UstawStanMinimalny(mag, minimum);
                            }
                            else
                            {
                                wynik.Bledy += $"Nie można było odczytać wartości dla pola StanMinimalny ({WybranyMagazyn})\n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono magazynu podstawowego, dlatego nie ustawiono stanu minimalnego asortymentu \n";
                        }

                    }

                    break;
                case "StanOptymalny":
                    if (wartosc != "")
                    {
                        Magazyn mag = null;
                        if (WybranyMagazyn != "")
                        {
                            // The optimal stock level resolves the warehouse in the same order as
                            // the minimum stock.
                            IMagazyn magazyn = sfera.PodajObiektTypu<IMagazyny>().Znajdz(WybranyMagazyn);
                            if (magazyn != null) { mag = magazyn.Dane; magazyn.Dispose(); }
                            else
                            {
                                mag = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().Where(m => m.Nazwa == WybranyMagazyn).FirstOrDefault();
                                if (mag == null)
                                {
                                    wynik.Bledy += $"Nie znaleziono magazynu: {WybranyMagazyn}, dlatego nie ustawiono stanu optymalnego asortymentu \n";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            mag = sfera.PodajObiektTypu<IMagazyny>().Dane.Wszystkie().FirstOrDefault();
                        }

                        if (mag != null)
                        {
                            decimal minimum = 0;
                            if (decimal.TryParse(wartosc, out minimum))
                            {
                                minimum = Decimal.Parse(wartosc);
                                // The optimal stock is set through its own setter after the same
                                // parse steps.
                                asor.UstawStanOptymalny(mag, minimum);
                            }
                            else
                            {
                                wynik.Bledy += $"Nie można było odczytać wartości dla pola StanOptymalny({WybranyMagazyn})\n";
                            }
                        }
                        else
                        {
                            wynik.Bledy += $"Nie znaleziono magazynu podstawowego, dlatego nie ustawiono stanu optymalnego asortymentu \n";
                        }
                    }
                    break;
                case "DomyslnyTerminRealizacjiDostawcy":
                    if (wartosc != "")
                    {
                        int dni;
                        // "." becomes "," before the integer parse, so only whole numbers of days
                        // are accepted.
                        if (int.TryParse(wartosc.Replace(".", ","), out dni))
                        {
                            asor.Dane.LiczbaDniDoRealizacjiDostawcy = dni;
                        }
                        else
                        {
                            wynik.Bledy += $"DomyslnyTerminRealizacjiDostawcy: {wartosc} nie jest liczbą całkowitą\n";
                        }
                    }
                    break;
                case "DomyslnyTerminRealizacjiOdbiorcy":
                    if (wartosc != "")
                    {
                        int dni;
                        // The customer delivery time in days follows the same integer rule.
                        if (int.TryParse(wartosc.Replace(".", ","), out dni))
                        {
                            asor.Dane.LiczbaDniDoRealizacjiOdbiorcy = dni;
                        }
                        else
                        {
                            wynik.Bledy += $"DomyslnyTerminRealizacjiOdbiorcy: {wartosc} nie jest liczbą całkowitą\n";
                        }
                    }
                    break;
                case "Flaga-Nadaj":
                    if (wartosc != "")
                    {
                        // The flag must already exist in nexo. It is found by case-insensitive
                        // name over all own flags.
                        FlagaWlasna flaga = sfera.PodajObiektTypu<IFlagiWlasne>().Dane.Wszystkie().Where(f => f.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                        if (flaga != null)
                        {
                            asor.Dane.FlagaWlasna = flaga;
                        }
                        else
                        {
                            wynik.Bledy += $"Brak w nexo flagi o nazwie: {wartosc}. Należy ja dodać do nexo przed importem.\n";
                        }
                    }
                    break;
                case "Flaga-Usuń":
                    if (wartosc != "")
                    {
                        // Removing a flag is only done in Aktualizacja mode. A yes value clears
                        // the flag and a no value leaves it.
                        if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                        {
                            if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) { asor.Dane.FlagaWlasna = null; }
                            else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) { }
                            else { wynik.Bledy += "Błędna wartość pola Usuń - musi być: 0/1/TAK/NIE/TRUE/FALSE;  "; }
                        }
                        else {
                            wynik.Bledy += $"Wartość pola Flaga-Usuń jest pomijana przy imporcie.\n";
                        }
                    }
                    break;
                case "Usuń Towar":
                    // This branch only sets CzyUsunac on the result in Aktualizacja mode. The item
                    // is not deleted here.
                    if (WyszukiwaczUstawienia.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                    {
                        if (wartosc.Equals("1") || wartosc.ToUpper().Equals("TAK") || wartosc.ToUpper().Equals("TRUE")) { wynik.CzyUsunac = true; }
                        else if (wartosc.Equals("0") || wartosc.ToUpper().Equals("NIE") || wartosc.ToUpper().Equals("FALSE")) { wynik.CzyUsunac = false; }
                        else { wynik.Bledy += "Błędna wartość pola Usuń - musi być: 0/1/TAK/NIE/TRUE/FALSE;  "; }
                    }
                    else
                    {
                        wynik.Bledy += $"Wartość pola UsunTowar jest pomijana przy imporcie.\n";
                    }
                    break;
                
                // Names not listed above do nothing in the switch and are handled only by the
                // prefix checks that follow.
                default:

                    break;
            }
            // This check runs after the switch for every column. The text after the prefix is the
            // custom field name, and an empty value is passed on too.
            if (parametr.StartsWith("Pole Własne - "))
            {
                string nazwaPola = parametr.Replace("Pole Własne - ", "");
                try
                {
                    // Errors raised while setting the custom field, such as an unknown field name,
                    // are recorded with the field name.
                    asor.Dane.PolaWlasne.UstawWartoscPola(nazwaPola, wartosc);
                }
                catch (Exception ex)
                {
                    wynik.Bledy += $"Błąd podczas ustawiania wartości pola własnego \"{nazwaPola}\": {ex.Message}\n";
                }
            }
            //pola adv
            if(parametr.StartsWith("Pole Adv - ") && wartosc != "")
            {
                // Advanced fields are only handled when the cell has text, so an empty cell never
                // clears them.
                try
                {
                    string nazwaPola = parametr.Replace("Pole Adv - ", "");
                    var polaZaawansowane = WyszukiwaczUstawienia.PolaAdv;
                    // The field definition is looked up in WyszukiwaczUstawienia.PolaAdv by exact
                    // name. When it is missing, the exception below is recorded.
                    var pole = polaZaawansowane.FirstOrDefault(x => x.Nazwa == nazwaPola);
                    if(pole != null)
                    {

                        // The accessor is created for this item's data and is used both to read
                        // dictionary values and to write the field.
                        var accessor = sfera.UtworzPolaWlasneAdv2Accessor(asor.Dane, true);
                        if (pole.JestReferencjaDoSlownika)
                        {
                            try
                            {
                                var definicjeSlownika = pole.PobierzDefinicjeSlownika();
                                if (pole.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.SlownikWlasny)
                                {
                                    // For a user dictionary, the cell text is matched against
                                    // entry values ignoring case, and the entry's key is stored.
                                    var wartoscWSlowniku = accessor.PobierzWartosciTypuSlownikWlasny(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                    if (wartoscWSlowniku != null)
                                    {
                                        accessor.UstawWartoscTypuSlownikWlasny(nazwaPola, wartoscWSlowniku.Klucz);
                                    }
                                    else
                                    {
                                        throw new Exception($"Nie znaleziono w słowniku pola własnego wartości \"{wartosc}\". Dodaj najpierw wartość do słownika własnego.");
                                    }
                                }
                                else if (pole.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.SlownikSql)
                                {
                                    // For an SQL dictionary, the key type picks the int or the
                                    // Guid accessor methods, and the match is again by value text.
                                    // Other key types set nothing.
                                    if (definicjeSlownika.TypKlucza == typeof(int))
                                    {
                                        var wartoscWSlowniku = accessor.PobierzWartosciTypuSlownikWlasnySqlByInt(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                        if (wartoscWSlowniku != null)
                                        {
                                            accessor.UstawWartoscTypuSlownikWlasnySqlByInt(nazwaPola, wartoscWSlowniku.Klucz);
                                        }
                                        else
                                        {
                                            throw new Exception($"Nie znaleziono w słowniku pola własnego wartości \"{wartosc}\". Dodaj najpierw wartość do słownika własnego.");
                                        }
                                    }
                                    else if (definicjeSlownika.TypKlucza == typeof(Guid))
                                    {
                                        var wartoscWSlowniku = accessor.PobierzWartosciTypuSlownikWlasnySqlByGuid(nazwaPola, true).FirstOrDefault(x => x.Wartosc.ToLower() == wartosc.ToLower());
                                        if (wartoscWSlowniku != null)
                                        {
                                            accessor.UstawWartoscTypuSlownikWlasnySqlByGuid(nazwaPola, wartoscWSlowniku.Klucz);
                                        }
                                        else
                                        {
                                            throw new Exception($"Nie znaleziono w słowniku pola własnego wartości \"{wartosc}\". Dodaj najpierw wartość do słownika własnego.");
                                        }
                                    }
                                }
                                else if (pole.RodzajSlownika == RodzajSlownikowegoZrodlaDanych.SlownikSystemowy)
                                {
                                    // Of the system dictionaries only currencies are handled,
                                    // matched by symbol or name. Any other entity type throws
                                    // NotSupportedException.
                                    if(definicjeSlownika.TypEncji == typeof(InsERT.Moria.ModelDanych.Waluta))
                                    {
                                        var wartoscWSlowniku = accessor.PobierzWartosciTypuSlownikSystemowyWalut(nazwaPola).FirstOrDefault(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower());
                                        if(wartoscWSlowniku != null)
                                        {
                                            accessor.UstawWartoscTypuSlownikSystemowyWalut(nazwaPola, wartoscWSlowniku.Id);
                                        }
                                        else
                                        {
                                            throw new Exception($"Nie znaleziono w słowniku waluty \"{wartosc}\". Dodaj najpierw wartość do słownika walut.");
                                        }
                                    }
                                    else
                                    {
                                        throw new NotSupportedException(definicjeSlownika.TypEncji.FullName);
                                    }
                                }
                                else
                                {
                                    throw new Exception($"Nieobsługiwany rodzaj pola własnego słownikowego: {pole.RodzajSlownika}");
                                }

                            }
                            catch (Exception ex)
                            {
                                // Dictionary errors are wrapped with a common prefix and rethrown
                                // to the outer catch, which adds the column name.
                                throw new Exception($"Błąd podczas ustawiania pola zaawansowanego: {ex.Message}");
                            }
                        }
                        else
                        {
                            if (pole.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Tekst)
                            {
                                // Plain text fields take the value as given.
                                accessor.UstawWartoscTypuTekst(nazwaPola, wartosc);
                            }
                            else if (pole.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Data)
                            {
                                // DateTimeConverter parses the text with the current culture. Text
                                // it cannot convert throws, and the outer catch records it.
                                DateTime? val = new System.ComponentModel.DateTimeConverter().ConvertFromString(wartosc) as DateTime?;
                                accessor.UstawWartoscTypuData(nazwaPola, val);
                            }
                            else if (pole.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.LiczbaCalkowita)
                            {
                                int val;
                                // Integer and decimal fields are parsed with the current culture,
                                // and text that fails raises a descriptive exception.
                                if (int.TryParse(wartosc, out val))
                                {
                                    accessor.UstawWartoscTypuLiczbaCalkowita(nazwaPola, val);
                                }
                                else
                                {
                                    throw new Exception($"To pole własne przyjmuje liczbę całkowitą, nie udało się skonwertować wartości \"{wartosc}\" na liczbę");
                                }
                            }
                            else if (pole.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.LiczbaRzeczywista)
                            {
                                decimal val;
                                if(decimal.TryParse(wartosc, out val))
                                {
                                    accessor.UstawWartoscTypuLiczbaRzeczywista(nazwaPola, val);
                                }
                                else
                                {
                                    throw new Exception($"To pole własne przyjmuje liczbę rzeczywistą, nie udało się skonwertować wartości \"{wartosc}\" na liczbę rzeczywistą");
                                }
                            }
                            else if (pole.Typ == TypSkalarnyZaawansowanegoPolaWlasnego.Logiczny)
                            {
                                string wartoscmin = wartosc.ToLower().Trim();
                                // The logical value is trimmed and lower-cased, so "Tak", " y "
                                // and "TRUE" all set true and "N" sets false. Field types not
                                // listed here are not set.
                                if(wartoscmin == "1" || wartoscmin == "tak" || wartoscmin == "yes" || wartoscmin == "t" || wartoscmin == "y" || wartoscmin == "true")
                                {
                                    accessor.UstawWartoscTypuLogicznego(nazwaPola, true);
                                }
                                else if (wartoscmin == "0" || wartoscmin == "nie" || wartoscmin == "no" || wartoscmin == "n" || wartoscmin == "false")
                                {
                                    accessor.UstawWartoscTypuLogicznego(nazwaPola, false);
                                }
                                else
                                {
                                    throw new Exception($"To pole własne przyjmuje wartość logiczną, nie udało się skonwertować wartości \"{wartosc}\" na wartość logiczną. Dopuszczalne wartości, to: 1/0/TAK/NIE/TRUE/FALSE/T/N/Y/N");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"Nie udało się wczytać pola zaawansowanego {nazwaPola}");
                    }
                        
                }
                catch(Exception ex)
                {
                    // Every advanced-field failure is recorded with the full column name, so the
                    // other columns of the row still go ahead.
                    wynik.Bledy += $"Błąd przy ustawianiu {parametr}: {ex.Message}\n";
                }
            }
            // Reached by every branch that did not return early or throw, with all messages
            // gathered in Bledy.
            return wynik;
        }
    }
}
