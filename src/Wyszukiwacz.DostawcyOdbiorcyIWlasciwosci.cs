/*
 * Copies supplier and customer settings from one imported spreadsheet row onto a product, and
 * turns "Property:Feature" text into product or model properties in the connected nexo database.
 * Each row method walks the row's cells alongside the column schema, reads the fields it knows
 * into local values, then looks up the business entity by full signature or tax number. If the
 * entity exists, it finds or adds that entity's entry on the product and writes the fields that
 * were given. Problems go into the returned result's error text rather than being thrown. All
 * methods reach the database through the shared static sfera handle, so it must be set before any
 * of them is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;




namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {

        /// <summary>
        /// Shared handle through which every method here obtains nexo business objects via
        /// PodajObiektTypu. It must be assigned before the first call, because no method checks it
        /// for null.
        /// </summary>
        public static Uchwyt sfera { get; set; }

        /// <summary>
        /// Applies the supplier columns of one row to the product. Parse problems are appended to
        /// the result and do not stop processing. A missing entity or a supplier symbol given
        /// without an entity raises an exception, which the outer catch turns into the result's
        /// error text. The method changes the product's supplier entries but does not save the
        /// product, so saving is left to the caller.
        /// </summary>
        public static WynikOperacji Dodaj_DodajDostawce(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            IPodmioty podmioty = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            WynikOperacji wynik = new WynikOperacji();
            String Dostawca_SymbolPodmiotu = "";
            String Dostawca_SymbolUKontrahenta = "";
            String Dostawca_Uwagi = "";
            // The value -1 marks a numeric field as not supplied. Later steps apply a value only
            // when it is greater than -1, so 0 is a valid setting.
            Int32 Dostawca_TerminRealizacji = -1;
            decimal Dostawca_CenaDeklarowanaNetto = -1;
            decimal Dostawca_CenaDeklarowanaBrutto = -1;
            // The currency defaults to PLN, so the currency lookup runs for every supplier that is
            // found, even when no currency column is mapped. Only an empty currency cell skips it.
            String Dostawca_CenaDeklarowanaWaluta = "PLN";
            String Dostawca_RodzajRabatu = "";
            decimal Dostawca_Rabat = -1;

            try
            {
                // Cell i is read together with schemat[i], so the schema list must have at least
                // as many entries as the row has cells. Cells mapped to fields not named here are
                // ignored. If the same field is mapped twice, the later column wins.
                for (int i = 0; i < dTableRow.ItemArray.Length; i++)
                {
                    string schematNazwa = schemat[i].schemat.WybranePole.ToString();

                    if (schematNazwa.Equals("Dostawca-SymbolPodmiotu"))
                    {
                        Dostawca_SymbolPodmiotu = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Dostawca-SymbolUKontrahenta"))
                    {
                        Dostawca_SymbolUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Dostawca-Uwagi"))
                    {
                        Dostawca_Uwagi = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Dostawca-TerminRealizacji"))
                    {
                        string temp = dTableRow.ItemArray[i].ToString();
                        // An empty cell leaves the field unset. Non-numeric text only adds a
                        // message to Bledy, and the loop goes on to the remaining cells.
                        if (temp != "" && !Int32.TryParse(temp, out Dostawca_TerminRealizacji))
                        {
                            wynik.Bledy += "Błąd przy odczycie Dostawca-TerminRealizacji, wymagana wartość liczbowa całkowita.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Dostawca-CenaDeklarowanaNetto"))
                    {
                        // Price text is passed through CzyscCene before parsing. decimal.TryParse
                        // then uses the current culture's number format.
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Dostawca_CenaDeklarowanaNetto))
                        {
                            wynik.Bledy += "Błąd przy odczycie Dostawca-CenaDeklarowanaNetto, wymagana wartość liczbowa.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Dostawca-CenaDeklarowanaBrutto"))
                    {
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Dostawca_CenaDeklarowanaBrutto))
                        {
                            wynik.Bledy += "Błąd przy odczycie Dostawca-CenaDeklarowanaBrutto, wymagana wartość liczbowa.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Dostawca-CenaDeklarowanaWaluta"))
                    {
                        Dostawca_CenaDeklarowanaWaluta = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Dostawca-RodzajRabatu"))
                    {
                        // The discount type is upper-cased and stripped of spaces, so " kc "
                        // becomes "KC". Only KC, PC, KW and PW pass. Any other value adds an error
                        // but is still kept for the mapping step further down.
                        Dostawca_RodzajRabatu = dTableRow.ItemArray[i].ToString().ToUpper().Replace(" ", "");
                        if (Dostawca_RodzajRabatu != "KC" && Dostawca_RodzajRabatu != "PC" && Dostawca_RodzajRabatu != "KW" && Dostawca_RodzajRabatu != "PW")
                        {
                            wynik.Bledy += "Błąd przy polu Dostawca-RodzajRabatu, należ podać jedną z wartości: KC/PC/KW/PW.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Dostawca-Rabat"))
                    {
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Dostawca_Rabat))
                        {
                            wynik.Bledy += "Błąd przy odczycie Dostawca-Rabat, wymagana wartość liczbowa.\n";
                        }
                    }


                }

                // Every supplier field depends on finding the business entity. With no entity
                // symbol, nothing is written to the product.
                if (Dostawca_SymbolPodmiotu != "")
                {
                    // The symbol is also tried as a tax number with spaces and dashes removed, so
                    // "123-456-78-90" matches an entity whose NIP is "1234567890". The signature
                    // comparison is case-insensitive. The first match is used.
                    var nipBezKresek = Dostawca_SymbolPodmiotu.Replace(" ", "").Replace("-", "");
                    Podmiot dostawca = podmioty.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == Dostawca_SymbolPodmiotu.ToLower() || p.NIP == nipBezKresek).FirstOrDefault();
                    if (dostawca != null)
                    {
                        // The product's existing entry for this entity is reused when there is
                        // one. This way a repeated import updates the fields instead of adding a
                        // second entry for the same entity.
                        DaneAsortymentuDlaPodmiotu dostawcaInfo = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(
                            d => d.Podmiot.Id == dostawca.Id
                        ).FirstOrDefault();
                        if (dostawcaInfo == null)
                        {
                            // A new supplier entry is added with null for both the short value and
                            // the delivery-quality argument, so those start unset.
                            dostawcaInfo = asor.Dostawcy.Dodaj(dostawca, (short?)null, (InsERT.Moria.ModelDanych.JakoscDostawy)null);
                        }

                        // The supplier's own symbol is written only when the search key setting is
                        // not SymbolDostawcy. With that key, the column is skipped here.
                        if (Dostawca_SymbolUKontrahenta != "" && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy)
                        {
                            dostawcaInfo.Symbol = Dostawca_SymbolUKontrahenta;
                        }
                        if (Dostawca_Uwagi != "")
                        {
                            dostawcaInfo.Uwagi = Dostawca_Uwagi;
                        }
                        if (Dostawca_TerminRealizacji > -1)
                        {
                            dostawcaInfo.SredniCzasDostawy = Dostawca_TerminRealizacji;
                        }
                        // When both net and gross prices are given, the gross block runs second.
                        // Its value and CenaBrutto = true are what remain on the entry.
                        if (Dostawca_CenaDeklarowanaNetto > -1)
                        {
                            dostawcaInfo.CenaDeklarowana = Dostawca_CenaDeklarowanaNetto;
                            dostawcaInfo.CenaBrutto = false;
                        }
                        if (Dostawca_CenaDeklarowanaBrutto > -1)
                        {
                            dostawcaInfo.CenaDeklarowana = Dostawca_CenaDeklarowanaBrutto;
                            dostawcaInfo.CenaBrutto = true;
                        }
                        // Currency failures are caught locally and appended to Bledy. The other
                        // supplier fields, both those already set and those set after this step,
                        // are still applied.
                        if (Dostawca_CenaDeklarowanaWaluta != "")
                        {
                            try
                            {
                                // Matches the currency by symbol without regard to case, so "eur"
                                // finds EUR. When nothing matches, the throw below is caught by
                                // the surrounding catch and recorded as an error.
                                Waluta waluta = sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == Dostawca_CenaDeklarowanaWaluta.ToLower()).FirstOrDefault();
                                if (waluta != null)
                                {


                                    dostawcaInfo.WalutaCenyDeklarowanej = waluta;
                                }
                                else
                                {
                                    throw new Exception("Nie znaleziono w nexo waluty o symbolu " + Dostawca_CenaDeklarowanaWaluta);
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += "Błąd podczas ustawiania waluty ceny deklarowanej: " + ex.Message + "\n";
                            }
                        }
                        // The discount codes map to stored numbers: KC→1, PC→2, KW→3 and PW→4. An
                        // unrecognised code leaves the entry's current discount type untouched and
                        // adds an error message.
                        if (Dostawca_RodzajRabatu != "")
                        {
                            if (Dostawca_RodzajRabatu == "KC")
                            {
                                dostawcaInfo.RodzajDeklarowanegoRabatu = 1;
                            }
                            else if (Dostawca_RodzajRabatu == "PC")
                            {
                                dostawcaInfo.RodzajDeklarowanegoRabatu = 2;
                            }
                            else if (Dostawca_RodzajRabatu == "KW")
                            {
                                dostawcaInfo.RodzajDeklarowanegoRabatu = 3;
                            }
                            else if (Dostawca_RodzajRabatu == "PW")
                            {
                                dostawcaInfo.RodzajDeklarowanegoRabatu = 4;
                            }
                            else
                            {
                                wynik.Bledy += "Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        // The discount value is written on its own, regardless of whether a
                        // discount type was supplied in the same row.
                        if (Dostawca_Rabat > -1)
                        {
                            dostawcaInfo.RabatDeklarowany = Dostawca_Rabat;
                        }


                    }
                    else
                    {
                        // Thrown when a symbol was given but no entity matches by signature or tax
                        // number. The outer catch turns it into the result's error text.
                        throw new Exception("Nie można ustawić Dostawcy " + Dostawca_SymbolPodmiotu + ", ponieważ podmiot o takim symbolu nie istnieje");
                    }
                }
                else if (Dostawca_SymbolPodmiotu == "" && Dostawca_SymbolUKontrahenta != "" && WyszukiwaczUstawienia.KluczWyszukiwania != EKluczWyszukiwania.SymbolDostawcy)
                {
                    // A supplier symbol cannot be stored without an entity to attach it to. This
                    // check is skipped under the SymbolDostawcy search key, just like the write
                    // above.
                    throw new Exception("Aby ustawić symbol u dostawcy, należy podać również symbol podmiotu, który jest dostawcą (pole Dostawca-SymbolPodmiotu)");
                }

            }
            catch (Exception ex)
            {
                // This assigns rather than appends, so any parse or currency messages gathered
                // earlier in this call are replaced by this single message.
                wynik.Bledy = "Błąd przy ustawianiu Dostawcy: " + ex.Message + "\n";
            }

            return wynik;
        }
        /// <summary>
        /// Applies the customer columns of one row to the product. It follows the same steps as the
        /// supplier method, with two differences: the entry is added through the product's customer
        /// collection, and the customer symbol is written regardless of the search key setting.
        /// </summary>
        public static WynikOperacji Dodaj_DodajOdbiorce(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            IPodmioty podmioty = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            WynikOperacji wynik = new WynikOperacji();
            String Odbiorca_SymbolPodmiotu = "";
            String Odbiorca_SymbolUKontrahenta = "";
            String Odbiorca_Uwagi = "";
            Int32 Odbiorca_TerminRealizacji = -1;
            decimal Odbiorca_CenaDeklarowanaNetto = -1;
            decimal Odbiorca_CenaDeklarowanaBrutto = -1;
            // As with suppliers, the PLN default means a currency lookup happens for every
            // customer that is found, unless the currency cell is empty.
            String Odbiorca_CenaDeklarowanaWaluta = "PLN";
            String Odbiorca_RodzajRabatu = "";
            decimal Odbiorca_Rabat = -1;

            try
            {
                for (int i = 0; i < dTableRow.ItemArray.Length; i++)
                {
                    string schematNazwa = schemat[i].schemat.WybranePole.ToString();

                    if (schematNazwa.Equals("Odbiorca-SymbolPodmiotu"))
                    {
                        Odbiorca_SymbolPodmiotu = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Odbiorca-SymbolUKontrahenta"))
                    {
                        Odbiorca_SymbolUKontrahenta = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Odbiorca-Uwagi"))
                    {
                        Odbiorca_Uwagi = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Odbiorca-TerminRealizacji"))
                    {
                        string temp = dTableRow.ItemArray[i].ToString();
                        if (temp != "" && !Int32.TryParse(temp, out Odbiorca_TerminRealizacji))
                        {
                            wynik.Bledy += "Błąd przy odczycie Odbiorca-TerminRealizacji, wymagana wartość liczbowa całkowita.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Odbiorca-CenaDeklarowanaNetto"))
                    {
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Odbiorca_CenaDeklarowanaNetto))
                        {
                            wynik.Bledy += "Błąd przy odczycie Odbiorca-CenaDeklarowanaNetto, wymagana wartość liczbowa.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Odbiorca-CenaDeklarowanaBrutto"))
                    {
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Odbiorca_CenaDeklarowanaBrutto))
                        {
                            wynik.Bledy += "Błąd przy odczycie Odbiorca-CenaDeklarowanaBrutto, wymagana wartość liczbowa.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Odbiorca-CenaDeklarowanaWaluta"))
                    {
                        Odbiorca_CenaDeklarowanaWaluta = dTableRow.ItemArray[i].ToString();
                    }
                    else if (schematNazwa.Equals("Odbiorca-RodzajRabatu"))
                    {
                        Odbiorca_RodzajRabatu = dTableRow.ItemArray[i].ToString().ToUpper().Replace(" ","");
                        if (Odbiorca_RodzajRabatu != "KC" && Odbiorca_RodzajRabatu != "PC" && Odbiorca_RodzajRabatu != "KW" && Odbiorca_RodzajRabatu != "PW")
                        {
                            wynik.Bledy += "Błąd przy polu Odbiorca-RodzajRabatu, należ podać jedną z wartości: KC/PC/KW/PW.\n";
                        }
                    }
                    else if (schematNazwa.Equals("Odbiorca-Rabat"))
                    {
                        string temp = CzyscCene(dTableRow.ItemArray[i].ToString());
                        if (temp != "" && !decimal.TryParse(temp, out Odbiorca_Rabat))
                        {
                            wynik.Bledy += "Błąd przy odczycie Odbiorca-Rabat, wymagana wartość liczbowa.\n";
                        }
                    }


                }

                // Without a customer entity symbol, nothing from this row reaches the product's
                // customer entries.
                if (Odbiorca_SymbolPodmiotu != "")
                {
                    // Both lookups use the same matching. "PL 123 456" is also tried as the tax
                    // number "PL123456", and the signature is compared without regard to case.
                    string nipBezKresek = Odbiorca_SymbolPodmiotu.Replace(" ", "").Replace("-", "");
                    var podmiot = podmioty.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == Odbiorca_SymbolPodmiotu.ToLower() || p.NIP == nipBezKresek).FirstOrDefault();
                    if (podmiot != null)
                    {
                        DaneAsortymentuDlaPodmiotu odbiorcaInfo = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(
                            d => d.Podmiot.Id == podmiot.Id
                        ).FirstOrDefault();
                        if (odbiorcaInfo == null)
                        {
                            // The customer overload takes only the entity. The entry it returns is
                            // then filled with the fields below.
                            odbiorcaInfo = asor.Odbiorcy.Dodaj(podmiot);


                        }

                        // Unlike the supplier method, this write does not depend on
                        // WyszukiwaczUstawienia.KluczWyszukiwania.
                        if (Odbiorca_SymbolUKontrahenta != "")
                        {
                            odbiorcaInfo.Symbol = Odbiorca_SymbolUKontrahenta;
                        }
                        if (Odbiorca_Uwagi != "")
                        {
                            odbiorcaInfo.Uwagi = Odbiorca_Uwagi;
                        }
                        if (Odbiorca_TerminRealizacji > -1)
                        {
                            odbiorcaInfo.SredniCzasDostawy = Odbiorca_TerminRealizacji;
                        }
                        if (Odbiorca_CenaDeklarowanaNetto > -1)
                        {
                            odbiorcaInfo.CenaDeklarowana = Odbiorca_CenaDeklarowanaNetto;
                            odbiorcaInfo.CenaBrutto = false;
                        }
                        if (Odbiorca_CenaDeklarowanaBrutto > -1)
                        {
                            odbiorcaInfo.CenaDeklarowana = Odbiorca_CenaDeklarowanaBrutto;
                            odbiorcaInfo.CenaBrutto = true;
                        }
                        if (Odbiorca_CenaDeklarowanaWaluta != "")
                        {
                            try
                            {
                                Waluta waluta = sfera.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>().Dane.Wszystkie().Where(w => w.Symbol.ToLower() == Odbiorca_CenaDeklarowanaWaluta.ToLower()).FirstOrDefault();
                                if (waluta != null)
                                {


                                    odbiorcaInfo.WalutaCenyDeklarowanej = waluta;
                                }
                                else
                                {
                                    throw new Exception("Nie znaleziono w nexo waluty o symbolu " + Odbiorca_CenaDeklarowanaWaluta);
                                }
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy += "Błąd podczas ustawiania waluty ceny deklarowanej: " + ex.Message + "\n";
                            }
                        }
                        if (Odbiorca_RodzajRabatu != "")
                        {
                            if (Odbiorca_RodzajRabatu == "KC")
                            {
                                odbiorcaInfo.RodzajDeklarowanegoRabatu = 1;
                            }
                            else if (Odbiorca_RodzajRabatu == "PC")
                            {
                                odbiorcaInfo.RodzajDeklarowanegoRabatu = 2;
                            }
                            else if (Odbiorca_RodzajRabatu == "KW")
                            {
                                odbiorcaInfo.RodzajDeklarowanegoRabatu = 3;
                            }
                            else if (Odbiorca_RodzajRabatu == "PW")
                            {
                                odbiorcaInfo.RodzajDeklarowanegoRabatu = 4;
                            }
                            else
                            {
                                wynik.Bledy += "Nie podano dostępnego rodzaju rabatu (KC/PC/KW/PW)";
                            }
                        }
                        if (Odbiorca_Rabat > -1)
                        {
                            odbiorcaInfo.RabatDeklarowany = Odbiorca_Rabat;
                        }


                    }
                    else
                    {
                        throw new Exception("Nie można ustawić Odbriocy " + Odbiorca_SymbolPodmiotu + ", ponieważ podmiot o takim symbolu nie istnieje");
                    }
                }
                else if (Odbiorca_SymbolPodmiotu == "" && Odbiorca_SymbolUKontrahenta != "")
                {
                    // A customer symbol without a customer entity cannot be stored, so the row is
                    // rejected with this message.
                    throw new Exception("Aby ustawić symbol u odbiorcy, należy podać również symbol podmiotu, który jest dostawcą (pole Odbiorca-SymbolPodmiotu)");
                }

            }
            catch (Exception ex)
            {
                // Assigned, not appended, so earlier messages from this call are dropped in favour
                // of this one.
                wynik.Bledy = "Błąd przy ustawianiu Odbiorcy: " + ex.Message + "\n";
            }

            return wynik;
        }
        /// <summary>
        /// Reads the warehouse name for stock from the column mapped to StanDlaMagazynu and stores
        /// it in the shared WybranyMagazyn.
        /// </summary>
        public static void UstalWybranyMagazynStanow(DataRow dTableRow, List<DGVRow> schemat)
        {
            for(int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                if(schemat[i].schemat.WybranePole.ToString().Equals("StanDlaMagazynu"))
                {
                    // If several columns carry this mapping, the last one wins. If none does,
                    // WybranyMagazyn keeps whatever value it had before.
                    WybranyMagazyn = dTableRow.ItemArray[i].ToString();
                }
            }
        }

        /// <summary>
        /// Builds a product property value from text in "Property:Feature" form. It finds or
        /// creates the property by name, finds or creates the feature by name, and links them if
        /// needed. The returned object references both. Failures throw, with the nexo error text
        /// added where a save fails.
        /// </summary>
        private static InsERT.Moria.ModelDanych.WlasciwoscAsortymentu Dodaj_WlasciwoscAsortymentu(string daneWlasciwosci)
        {
            IWlasciwosci wlasciwosci = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IWlasciwosci>();
            IWlasciwosc wlasciwosc = null;
            // "Rozmiar:XL" splits into ["Rozmiar", "XL"] and is accepted. "Rozmiar" gives one part
            // and "A:B:C" gives three, and both throw.
            string[] tabDaneWlasciwosci = daneWlasciwosci.Split(':');
            WlasciwoscAsortymentu wa = new WlasciwoscAsortymentu();
            if (tabDaneWlasciwosci.Length == 0)
            {
                throw new Exception("Nierozpoznany format Cechy Wariantu (" + daneWlasciwosci + ") - powinien być w formacie Właściwość:Cecha, np.: Rozmiar:XL");
            }
            else if (tabDaneWlasciwosci.Length == 1)
            {
                throw new Exception("Zły format Cechy Wariantu (" + daneWlasciwosci + ") - brakuje części Cechy. Dane powinny być w formacie Właściwość:Cecha, np.: Rozmiar:XL, podana została tylko Właściwość");
            }
            else if (tabDaneWlasciwosci.Length > 2)
            {
                throw new Exception("Nierozpoznany format Cechy Wariantu (" + daneWlasciwosci + ") - powinien być w formacie Właściwość:Cecha, np.: Rozmiar:XL, a jest kilka znaków \":\"");
            }


            {
                var wlasciwoscS = tabDaneWlasciwosci[0];
                var cechaS = tabDaneWlasciwosci[1];

                // The property is matched by name without regard to case. The first match is then
                // opened as an editable object through Znajdz.
                var wl = wlasciwosci.Dane.Wszystkie().Where(w => w.Nazwa.ToLower() == wlasciwoscS.ToLower()).FirstOrDefault();

                if (wl != null)
                {
                    wlasciwosc = wlasciwosci.Znajdz(wl);
                }
                else
                {
                    // A missing property is created with both its symbol and its name set to the
                    // given text, and saved at once so it exists before features are attached to
                    // it.
                    wlasciwosc = wlasciwosci.Utworz();
                    wlasciwosc.Dane.Symbol = wlasciwoscS;
                    wlasciwosc.Dane.Nazwa = wlasciwoscS;

                    // On a failed save, the errors are printed and the object is disposed before
                    // throwing. The exception message includes the text gathered by
                    // Rozszerzenia.getBledy().
                    if (!wlasciwosc.Zapisz())
                    {
                        wlasciwosc.WypiszBledy();
                        wlasciwosc.Dispose();
                        throw new Exception("Błąd podczas dodawania właściwości modelu " + wlasciwoscS + ": " + Rozszerzenia.getBledy());
                    }
                }

                // The feature is looked up by name across all features, without regard to case and
                // regardless of which property it already belongs to. An existing feature called
                // "XL" is therefore reused.
                var cechy = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();

                var cecha = cechy.Dane.Wszystkie().Where(c => c.Nazwa.ToLower() == cechaS.ToLower()).FirstOrDefault();

                if (cecha == null)
                {
                    try
                    {
                        // A new feature only gets a name. If saving fails, the catch below
                        // disposes the property object and wraps the message.
                        var c = cechy.Utworz();
                        c.Dane.Nazwa = cechaS;
                        if (!c.Zapisz())
                        {
                            c.WypiszBledy();
                            c.Dispose();
                            throw new Exception(Rozszerzenia.getBledy());
                        }

                        // The saved feature's data is kept before its editing object is disposed,
                        // so it can be linked to the property and returned.
                        cecha = c.Dane;
                        c.Dispose();
                    }
                    catch (Exception ex)
                    {
                        wlasciwosc.Dispose();
                        throw new Exception("Dodawanie cechy niepowiodło się: " + ex.Message);
                    }
                }

                // The feature is attached and the property saved again only when it is not already
                // in the property's feature list. This keeps repeated imports from adding
                // duplicates.
                if (wlasciwosc.Dane.CechyAsortymentu.Any(c => c.Id == cecha.Id) == false)
                {
                    wlasciwosc.Dane.CechyAsortymentu.Add(cecha);
                    if (!wlasciwosc.Zapisz())
                    {
                        wlasciwosc.WypiszBledy();
                        wlasciwosc.Dispose();
                        throw new Exception("Błąd podczas dodawania cechy " + cechaS + " do właściwości " + wlasciwoscS + ": " + Rozszerzenia.getBledy());
                    }
                }
                // The property's data is taken before the editing object is disposed. The returned
                // value carries that property and the single feature.
                wa.Wlasciwosc = wlasciwosc.Dane;
                wlasciwosc.Dispose();
                wa.CechyAsortymentu.Add(cecha);
            }
            return wa;
        }

        /// <summary>
        /// Attaches a property to a product model from text in
        /// "Property:Feature:Unique:Required[:Default]" form. If the model already has a property
        /// with the same symbol, that entry is returned unchanged. The method does not save the
        /// model.
        /// </summary>
        private static InsERT.Moria.ModelDanych.WlasciwoscModelu Dodaj_WlasciwoscModelu(IModel model, string daneWlasciwosci)
        {
            // Positions are read by index. [2] is the unique flag, [3] the required flag, and [4]
            // the default feature name, so "Rozmiar:L:Nie:Tak" makes the property required but not
            // unique.
            List<string> tabDaneWlasciwosci = daneWlasciwosci.Split(':').ToList();
            if (tabDaneWlasciwosci.Count == 0)
            {
                throw new Exception("Błędny format Właściowści Modelu. Schemat podawania: Właściwość:Cecha:CzyUnikalna:CzyWymagana, np.: Rozmiar:L:Nie:Tak");
            }
            Wlasciwosc wlasciwosc = null;
            int idWlasciwosci = -1;
            try
            {
                // Uzupelnij_Wlasciwosc receives the whole text and returns the property id. Its
                // exceptions are rewrapped with a model-specific prefix.
                idWlasciwosci = Uzupelnij_Wlasciwosc(daneWlasciwosci);
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd przy uzupełnianiu właściwości modelu: " + ex.Message);
            }

            WlasciwoscModelu wlasciwoscModelu = null;
            try
            {
                IWlasciwosci wlasciwosci = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IWlasciwosci>();

                // The property is reloaded by the returned id, so the steps below work with the
                // stored record.
                wlasciwosc = wlasciwosci.Dane.Wszystkie().FirstOrDefault(w => w.Id == idWlasciwosci);

                // Existing model properties are matched by symbol without regard to case. A match
                // means no new entry is created and none of the flags below are changed.
                wlasciwoscModelu = model.Dane.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwosc.Symbol.ToLower()).FirstOrDefault();

                // The new entry is added to the model's list first and filled in afterwards. Flags
                // whose positions are missing from the text keep their default values.
                if (wlasciwosc != null && wlasciwoscModelu == null)
                {
                    wlasciwoscModelu = new WlasciwoscModelu();
                    model.Dane.WlasciwosciModelu.Add(wlasciwoscModelu);
                    if (tabDaneWlasciwosci.Count > 2)
                    {
                        string temp = tabDaneWlasciwosci[2];
                        temp = temp.ToLower();
                        // Only "tak", "true", "t" and "1" count as yes, in any letter case. Any
                        // other text, such as "nie" or "yes", sets the flag to false.
                        if (temp == "tak" || temp == "true" || temp == "t" || temp == "1")
                        {
                            wlasciwoscModelu.Unikalna = true;
                        }
                        else
                        {
                            wlasciwoscModelu.Unikalna = false;
                        }
                    }
                    if (tabDaneWlasciwosci.Count > 3)
                    {
                        string temp = tabDaneWlasciwosci[3];
                        temp = temp.ToLower();
                        if (temp == "tak" || temp == "true" || temp == "t" || temp == "1")
                        {
                            wlasciwoscModelu.Wymagana = true;
                        }
                        else
                        {
                            wlasciwoscModelu.Wymagana = false;
                        }
                    }
                    // The default feature is searched only among features already attached to this
                    // property, by name without regard to case. An unknown name is skipped without
                    // any error.
                    if (tabDaneWlasciwosci.Count > 4)
                    {
                        var wartosc = tabDaneWlasciwosci[4];
                        var cecha = wlasciwosc.CechyAsortymentu.FirstOrDefault(c => c.Nazwa.ToLower() == wartosc.ToLower());
                        if (cecha != null)
                        {
                            wlasciwoscModelu.DomyslnaCechaAsortymentu = cecha;
                        }
                    }

                    // The property is linked last, after the flags and default feature have been
                    // set.
                    wlasciwoscModelu.Wlasciwosc = wlasciwosc;
                }
                // Returns either the model's existing entry or the new one just added to the
                // model.
                return wlasciwoscModelu;

            }
            catch (Exception ex)
            {
                // Any failure while loading or attaching the property is rethrown with this
                // prefix, and only the inner message is kept.
                throw new Exception("Nie dodano Właściwości do Modelu: " + ex.Message);
            }
        }


    }
}
