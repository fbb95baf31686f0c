/*
 * Imports spreadsheet rows into the InsERT Moria data: product models, their images and variants,
 * and additional units of measure on a product. Each public method gets a DataRow plus a
 * List<DGVRow> whose entry at the same index names the target field of that column. The method
 * first scans the row to collect values. It then resolves and edits objects through the shared
 * static sfera handle and reports the outcome in a WynikOperacji, adding messages to Bledy as it
 * goes. Flags in WyszukiwaczUstawienia decide whether existing models are looked up and whether
 * their images and variants are cleared first. Some conditions throw to the caller instead of
 * being recorded, so callers need to handle both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Shared session handle that every method here uses to obtain IAsortymenty, IModele and
        /// IJednostkiMiar. It must be assigned before any method is called, because nothing here
        /// checks it for null.
        /// </summary>
        public static Uchwyt sfera { get; set; }

        /// <summary>
        /// Metoda dodaj lub aktualizuj model
        /// </summary>
        public static WynikOperacji Dodaj_Model(DataRow dTableRow, List<DGVRow> schemat) {
            // Creates a model, or updates one found by its symbol, from one row, then attaches
            // images and saves it. It returns null when the row has no model symbol, name or
            // description. It throws when a new model is needed but its name is empty. A failed
            // save ends with Status Blad and the messages in Bledy.
            var asortymenty = sfera.PodajObiektTypu<IAsortymenty>();
            var wynikOperacji = new WynikOperacji();
            String symbol = "";
            String nazwa = "";
            String opis = "";
            // Columns map to fields by position: schemat[i] names the field for ItemArray[i], so
            // schemat needs at least as many entries as the row has cells. If a field is mapped in
            // several columns, the last one wins.
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                string pole = schemat[i].schemat.WybranePole.ToString();
                if (pole.Equals("Model-Symbol"))
                {
                    symbol = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("Model-Nazwa"))
                {
                    nazwa = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("Model-Opis"))
                {
                    opis = dTableRow.ItemArray[i].ToString();
                }
            }
            // A row with none of the three model fields filled is not a model row, so it is
            // skipped before any lookup or object is created.
            if (symbol == "" && nazwa == "" && opis=="") return null;
            var modele = sfera.PodajObiektTypu<IModele>();
            IModel model = null;
            // An existing model is searched for only when a symbol is given and RodzajOperacji is
            // not the enum's default value. Otherwise the code falls through to creating a new
            // model, and Status is not set in this block.
            if (symbol!="" && Nexo_Import_Towarow_XLS.WyszukiwaczUstawienia.RodzajOperacji != default(ERodzajOperacji))
            {
                // Matches the full signature case-insensitively and takes the first hit, e.g. a
                // cell "mod-1" finds a stored "MOD-1". It enumerates the data of all models to do
                // so.
                var daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbol.ToLower()).FirstOrDefault();
                if (daneModelu != null)
                {
                    model = modele.Znajdz(daneModelu);
                    wynikOperacji.Status = EStatusOperacji.Zaktualizowano;
                    if (Nexo_Import_Towarow_XLS.WyszukiwaczUstawienia.UsunZdjecia)
                    {
                        // i--, i++ leaves i at 0, so each pass removes the current first media
                        // document and the loop ends once Count reaches zero.
                        for (int i = 0; i < model.Dane.MediaDokumenty.Count(); i--,i++)
                        {
                            model.MediaDokumenty().Remove(model.Dane.MediaDokumenty.ElementAt(i).MediaDokument);
                        }
                    }
                    if (Nexo_Import_Towarow_XLS.WyszukiwaczUstawienia.UsunWariantyModelu)
                    {
                        // Each variant product is detached from the model, stripped of its
                        // properties and saved on its own. A failed save adds a message, but the
                        // loop and the model update go on.
                        for (int i = 0; i < model.Dane.Asortymenty.Count; i++)
                        {
                            var asortyment = asortymenty.Znajdz(model.Dane.Asortymenty.ElementAt(i));
                            // usuń powiązanie z modelem
                            asortyment.Dane.Model = null;
                            // usuń właściwości wariantu
                            asortyment.Dane.WlasciwosciAsortymentu.Clear();
                            // zapisz zmiany
                            if (!asortyment.Zapisz())
                            {
                                asortyment.WypiszBledy();
                                wynikOperacji.Bledy += "Błąd usuwania wariantu z modelu: " + Rozszerzenia.getBledy() + "\n";
                            }
                            if (asortyment != null) asortyment.Dispose();
                        }
                    }
                }
                else wynikOperacji.Status = EStatusOperacji.Dodano;

            }
            // Reached for a new model, either because no match was found or because no search ran.
            // A name is required, and the exception for an empty name reaches the caller instead
            // of landing in Bledy.
            if (model == null)
            {
                if (nazwa != "")
                {
                    model = modele.Utworz();
                    if (symbol != "") model.Dane.Sygnatura.PelnaSygnatura = symbol;
                } 
                else throw new System.Exception("Pole Model-Nazwa jest puste - nie można dodać modelu.");
            }
            // Assigned for new and existing models alike, so on an update an empty Model-Nazwa or
            // Model-Opis cell overwrites the stored value with an empty string.
            model.Dane.Nazwa = nazwa;
            model.Dane.Opis = opis;
            wynikOperacji.Symbol = symbol;
            wynikOperacji.Nazwa = nazwa;
            wynikOperacji.RodzajOperacji = Nexo_Import_Towarow_XLS.WyszukiwaczUstawienia.RodzajOperacji;
            // A second pass over the row handles images now that the model object exists. Cells
            // whose text is empty are skipped.
            for (var i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                string pole = schemat[i].schemat.WybranePole.ToString();
                string value = dTableRow.ItemArray[i].ToString();
                if (value != "")
                {
                    if (pole.Equals("Model-Zdjęcie"))
                    {
                        if (value.Contains("http://") || value.Contains("https://"))
                        {
                            try
                            {
                                using (var client = new WebClient())
                                {
                                    // The same temp name is used for every download, and the file
                                    // is deleted in finally right after import, even when the
                                    // import throws.
                                    string filename = Path.GetTempPath() + "img." + Path.GetExtension(value);
                                    client.DownloadFile(value, filename);
                                    try { model.MediaDokumenty().ImportujMediaDokument(filename); }
                                    finally { File.Delete(filename); }
                                }
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd pobierania Zdjęcia: " + ex.Message;
                            }
                        }
                        else if (File.Exists(value))
                        {
                            try
                            {
                                model.MediaDokumenty().ImportujMediaDokument(value);
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd dodawania Zdjęcia: " + ex.Message;
                            }
                        }
                        else wynikOperacji.Bledy += "Błąd importu Zdjęcia: Nie znaleziono takiego pliku.\n";
                    }
                    // Same flow as Model-Zdjęcie, except that the imported media document's Dane
                    // is also set as the main picture.
                    if (pole.Equals("Model-ZdjęcieGłówne"))
                    {
                        if (value.Contains("http://") || value.Contains("https://"))
                        {
                            try
                            {
                                using (var client = new WebClient())
                                {
                                    string filename = Path.GetTempPath() + "img." + Path.GetExtension(value);
                                    client.DownloadFile(value, filename);
                                    try
                                    {
                                        var mediaDokument = model.MediaDokumenty().ImportujMediaDokument(filename);
                                        model.MediaDokumenty().UstawZdjecieGlowne(mediaDokument.Dane);
                                    }
                                    finally { File.Delete(filename); }
                                }
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd pobierania Zdjęcia głównego: " + ex.Message;
                            }
                        }
                        else if (File.Exists(value))
                        {
                            try
                            {
                                var mediaDokument = model.MediaDokumenty().ImportujMediaDokument(value);
                                model.MediaDokumenty().UstawZdjecieGlowne(mediaDokument.Dane);
                            }
                            catch (Exception ex)
                            {
                                wynikOperacji.Bledy += "Błąd dodawania Zdjęcia głównego: " + ex.Message;
                            }
                        }
                        else wynikOperacji.Bledy += "Błąd importu Zdjęcia głównego: Nie znaleziono takiego pliku.\n";
                    }
                }
            }
            // A failed save or a thrown exception marks the whole result Blad. Messages already in
            // Bledy from images or variant removal stay ahead of the save error.
            try {
                if (!model.Zapisz())
                {
                    model.WypiszBledy();
                    throw new System.Exception(Rozszerzenia.getBledy());
                }

            } catch (System.Exception ex)
            {
                wynikOperacji.Status = EStatusOperacji.Blad;
                wynikOperacji.Bledy += ex.Message + "\n";
            }
            

            // Reached after both a successful and a failed save, so the model is disposed either
            // way before the result is returned.
            model.Dispose();
            return wynikOperacji;
        }

        /// <summary>
        /// Attaches property definitions, and optionally one variant product with its feature
        /// values, to an existing model found by Model-Symbol. Model-DodajWłaściwość and
        /// Model-CechaWariantu may be mapped in several columns, and each non-empty cell is
        /// processed. An empty model symbol, an unknown model or an unknown product throws. Other
        /// problems go into Bledy and the model is still saved.
        /// </summary>
        public static WynikOperacji Dodaj_DoModelu(DataRow dTableRow, List<DGVRow> schemat)
        {
            var wynikOperacji = new WynikOperacji();
            String symbolModelu = "";
            String symbolAsortymentu = "";
            List<String> asortymentWlasciwosci = new List<string>();
            List<String> asortymentCechy = new List<string>();
            for (int i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                string pole = schemat[i].schemat.WybranePole.ToString();
                if (pole.Equals("Model-Symbol"))
                {
                    symbolModelu = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("Model-UstawWariant"))
                {
                    symbolAsortymentu = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("Model-DodajWłaściwość"))
                {
                    // Every column mapped to this field adds one entry, empty ones included; the
                    // loop below filters them out.
                    asortymentWlasciwosci.Add(dTableRow.ItemArray[i].ToString());
                }
                else if (pole.Equals("Model-CechaWariantu"))
                {
                    asortymentCechy.Add(dTableRow.ItemArray[i].ToString());
                }
            }
            var modele = sfera.PodajObiektTypu<IModele>();
            IModel model = null;
            // Checked before any model is opened, so nothing needs disposing when it throws.
            if (string.IsNullOrEmpty(symbolModelu)) throw new Exception("Podano pusty symbol modelu");
            // Same case-insensitive, first-match signature lookup as in Dodaj_Model.
            var daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
            if (daneModelu == null) throw new Exception(@"Model o symbolu " + symbolModelu + " nie istnieje\n");
            model = modele.Znajdz(daneModelu);
            // Each property is added independently: a failure is recorded and the remaining ones
            // still run.
            for (int i=0; i < asortymentWlasciwosci.Count(); i++)
            {
                if (asortymentWlasciwosci[i] != null && asortymentWlasciwosci[i] != "")
                {
                    try
                    {
                        Dodaj_WlasciwoscModelu(model, asortymentWlasciwosci[i]);
                    }
                    catch (Exception ex)
                    {
                        wynikOperacji.Bledy += "Błąd podczas ustalania właściwości " + asortymentWlasciwosci[i] + ": " + ex.Message;
                    }
                }
            }
            // The variant step runs only when the schema maps some column to Model-UstawWariant.
            // Without one, Model-CechaWariantu values are ignored and only the properties and the
            // model save take effect.
            if (schemat.Any(s => s.schemat.WybranePole == "Model-UstawWariant"))
            {
                if (symbolModelu == "" && symbolAsortymentu != "") throw new System.Exception(@"Puste pole Model-Symbol, uzupełnij je aby zdefiniować do jakiego modelu ma zostać przypisany asortyment + " + symbolAsortymentu + "\n");
                // The model is open at this point, so it is disposed before throwing.
                if (symbolModelu != "" && symbolAsortymentu == "") { model.Dispose(); throw new System.Exception(@"Puste pole Model-UstawWariant, uzupełnij je aby zdefiniować który asortyment przypisać do modelu " + symbolModelu + "\n"); }
                if (symbolModelu == "" && symbolAsortymentu == "") return null;
                var asortymenty = sfera.PodajObiektTypu<IAsortymenty>();
                // The product is looked up by Symbol, case-insensitively, first match, over all
                // products.
                var daneAsortymentu = asortymenty.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == symbolAsortymentu.ToLower()).FirstOrDefault();
                IAsortyment asortyment = null;
                if (daneAsortymentu == null) { model.Dispose(); throw new Exception("Asortyment o symbolu " + symbolAsortymentu + " nie istnieje\n"); }
                asortyment = asortymenty.Znajdz(daneAsortymentu);
                // The product is added to the model's data list only if no product with the same
                // symbol is listed there already, so repeating a row adds no duplicate. The
                // product side is then pointed at the model as well.
                if (!daneModelu.Asortymenty.Any(a => a.Symbol.ToLower() == symbolAsortymentu.ToLower())) daneModelu.Asortymenty.Add(daneAsortymentu);
                asortyment.Dane.Model = model.Dane;
                for (var i = 0; i < asortymentCechy.Count(); i++)
                {
                    if (asortymentCechy[i] != "")
                    {
                        try
                        {
                            // Expected form is "Property:Value", e.g. "Kolor:Czerwony" gives
                            // ["Kolor","Czerwony"]. "A:B:C" gives three parts and is skipped
                            // without a message.
                            var cecha = asortymentCechy[i].Split(':');
                            // sprawdza czy jest "Nazwa_właściwości":"Cecha"
                            if (cecha.Count() == 2)
                            {
                                Model_WlasciwoscModeluAsortymentu wlasciwoscModelu = null;
                                try
                                {
                                    // The whole "Property:Value" string is passed, not just the
                                    // part before the colon.
                                    wlasciwoscModelu = Dodaj_WlasciwoscModelu(model, asortymentCechy[i]);
                                }
                                catch (Exception ex)
                                {
                                    wynikOperacji.Bledy += "Błąd podczas ustalania właściwości " + asortymentCechy[i] + ": " + ex.Message;
                                }

                                // If the call above failed, wlasciwoscModelu is still null, so
                                // this access throws into the outer catch and the feature is
                                // skipped with a second message. A property the product already
                                // has is left as is, so its feature value is not replaced.
                                if (!daneAsortymentu.WlasciwosciAsortymentu.Any(wa => wa.Wlasciwosc == wlasciwoscModelu.Wlasciwosc))
                                {
                                    var wa = new WlasciwoscAsortymentu();
                                    // dodaj wlasciwosc
                                    asortyment.Dane.WlasciwosciAsortymentu.Add(wa);
                                    // przypisz tą samą właściwosć co z modelem
                                    wa.Wlasciwosc = wlasciwoscModelu.Wlasciwosc;
                                    // przypisz wymaganość
                                    wa.Wymagana = wlasciwoscModelu.Wymagana;
                                    // przypisz unikalność
                                    wa.Unikalna = wlasciwoscModelu.Unikalna;
                                    // znajdź cechę właściwości modelu
                                    var cechaW = wlasciwoscModelu.Wlasciwosc.CechyAsortymentu.Where(ca => ca.Wartosc == cecha[1]).FirstOrDefault();
                                    // cecha[1] must equal a feature's Wartosc exactly, including
                                    // letter case. Otherwise the property's default feature is
                                    // assigned and a note goes into Bledy.
                                    if (cechaW != null)
                                    {
                                        // przypisz cechę
                                        wa.CechyAsortymentu.Add(cechaW);
                                    }
                                    else
                                    {
                                        // jak nie znaleziono cechy to przypisz domyślną
                                        wa.CechyAsortymentu.Add(wlasciwoscModelu.DomyslnaCechaAsortymentu);
                                        wynikOperacji.Bledy += "Nie znaleziono Cechy " + cecha[1] + " dla Wariantu modelu, więc przypisany domyślną";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            wynikOperacji.Bledy += "Nie dodano Cechy do Wariantu modelu:" + ex.Message;
                        }
                    }
                    
                }
                // The variant is saved before the model. On failure it is disposed and the throw
                // lands in the catch, so the error is noted and the model save below still runs.
                try
                {
                    // Zapisz wariant modelu
                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        asortyment.Dispose();
                        throw new Exception(Rozszerzenia.getBledy());
                    }
                    else
                    {
                        asortyment.Dispose();
                    }
                }
                catch (System.Exception ex)
                {
                    wynikOperacji.Bledy += "Nie udało się dodać Wariantu do modelu:" + ex.Message;
                }
            }
            // The name comes from the stored model data, since this row carries no model name
            // field.
            wynikOperacji.Symbol = symbolModelu;
            wynikOperacji.Nazwa = daneModelu.Nazwa;
            wynikOperacji.RodzajOperacji = Nexo_Import_Towarow_XLS.WyszukiwaczUstawienia.RodzajOperacji;
            // Only the model save decides Status: Zaktualizowano on success, Blad otherwise. A
            // failed variant or property step alone still allows Zaktualizowano.
            try
            {
                // Zapiszmy zmiany.
                if (model.Zapisz())
                {
                    model.Dispose();
                    wynikOperacji.Status = EStatusOperacji.Zaktualizowano;
                }
                else
                {
                    model.WypiszBledy();
                    if (model != null) model.Dispose();
                    throw new Exception(Rozszerzenia.getBledy());
                }
            }
            catch (System.Exception ex)
            {
                wynikOperacji.Status = EStatusOperacji.Blad;
                wynikOperacji.Bledy += ex.Message + "\n";
            }

            return wynikOperacji;
        }
        
        /// <summary>
        /// Metoda dodaj lub zaktualizuj dodatkową jednostkę miary do asortymentu.
        /// </summary>
        public static WynikOperacji Dodaj_DodatkowaJm(ref IAsortyment asor, DataRow dTableRow, List<DGVRow> schemat)
        {
            // Adds or updates one additional unit of measure on the product passed in. Changes go
            // only into asor and are not saved here, so persisting them is left to the caller. It
            // returns null when no unit is given. Otherwise Status stays at its default value and
            // problems are listed in Bledy.
            var wynikOperacji = new WynikOperacji();
            // Defaults: przelicznik 1, plu -1 for no PLU given, masa and objętość 0 for not set.
            // Later only a PLU above -1 and a mass or volume above 0 are applied.
            decimal przelicznik = decimal.One;
            string jm = "";
            string kod = "";
            string doJm = "";
            bool czy_upo = false;
            string nazwaUPO = "";
            int plu = -1;
            decimal masa = 0;
            decimal objętość = 0;

            for (var i = 0; i < dTableRow.ItemArray.Length; i++)
            {
                string pole = schemat[i].schemat.WybranePole.ToString();
                if (pole.Equals("DodatkowaJednostkaMiary"))
                {
                    jm = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryPrzelicznik"))
                {
                    // An empty cell skips parsing, so przelicznik keeps its value of 1 and the gap
                    // is reported. decimal.TryParse here follows the current culture's number
                    // format.
                    if (dTableRow.ItemArray[i].ToString() == "")
                    {
                        wynikOperacji.Bledy += "Puste pole DodatkowaJmPrzelicznik." + "\n ";
                    }
                    else if (!decimal.TryParse(dTableRow.ItemArray[i].ToString(), out przelicznik))
                    {
                        // A failed TryParse leaves 0, so the default 1 is put back.
                        przelicznik = decimal.One;
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJmPrzelicznik." + "\n ";
                    }
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryDoJednostki"))
                {
                    doJm = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryKodKreskowy"))
                {
                    kod = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryWysyłajDoUF"))
                {
                    string temp = dTableRow.ItemArray[i].ToString();
                    // ToUpper makes TAK, TRUE, NIE and FALSE case-insensitive. Any other value, an
                    // empty cell included, leaves czy_upo false and adds a message.
                    if (temp.Equals("1") || temp.ToUpper().Equals("TAK") || temp.ToUpper().Equals("TRUE"))
                    {
                        czy_upo = true;
                    }
                    else if (temp.Equals("0") || temp.ToUpper().Equals("NIE") || temp.ToUpper().Equals("FALSE"))
                    {
                        czy_upo = false;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błędna wartość pola DodatkowaJednostkaMiaryWysyłajDoUF - musi być: 0/1/TAK/NIE/TRUE/FALSE." + "\n  ";
                    }
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryUFNazwa"))
                {
                    nazwaUPO = dTableRow.ItemArray[i].ToString();
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryPLU"))
                {
                    string temp = dTableRow.ItemArray[i].ToString();
                    int pluTemp = 0;
                    // An empty PLU cell also fails int.TryParse and is reported, leaving plu at -1
                    // so no PLU is set.
                    if(int.TryParse(temp, out pluTemp))
                    {
                        plu = pluTemp;
                    } else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiaryPLU." + "\n";
                    }
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryMasa"))
                {
                    string temp = dTableRow.ItemArray[i].ToString();
                    decimal massa = 0;
                    // As with PLU, an empty cell fails parsing and is reported, and masa stays 0
                    // so mass is not applied.
                    if (decimal.TryParse(temp, out massa))
                    {
                        masa = massa;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiaryMasa." + "\n";
                    }
                }
                else if (pole.Equals("DodatkowaJednostkaMiaryObjętość"))
                {
                    string temp = dTableRow.ItemArray[i].ToString();
                    decimal objetosc = 0;
                    // Same handling as mass: a failed or empty parse is reported and objętość
                    // stays 0.
                    if (decimal.TryParse(temp, out objetosc))
                    {
                        objętość = objetosc;
                    }
                    else
                    {
                        wynikOperacji.Bledy += "Błąd przy odczycie DodatkowaJednostkaMiaryObjętość." + "\n";
                    }
                }
            }

            if (jm == null || (jm != null && jm == "")) return null;
            var jednostki = sfera.PodajObiektTypu<IJednostkiMiar>();
            // Looked up once here. The object found, or the one created below, is disposed in
            // finally.
            var jedn = jednostki.Znajdz(jm);
            if (jm != "")
            {
                // sprawdź czy taka jednostka istnieje
                // jak nie istnieje to utwórz identyczna jak symbol
                try
                {
                    if (jedn == null)
                    {
                        // A missing unit is created with its name as both symbol and name. It
                        // stays open for jedn.Dane below, and the finally block disposes it.
                        jedn = jednostki.Utworz();
                        {
                            jedn.Dane.Symbol = jm;
                            jedn.Dane.Nazwa = jm;
                            if (!jedn.Zapisz())
                            {
                                jedn.WypiszBledy();
                                jedn.Dispose();
                                throw new System.SystemException("Nie udało się dodać jednostki dodatkowej " + jm + ": " + Rozszerzenia.getBledy() + ".\n");
                            }
                        }
                    }
                    // jak jest jednostka do której przypiać to sprawdź czy istnieje ona i czy nie ma juz asortymentu.
                    // jak istnieje i nie ma to dodaj wedle przelicznika
                    InsERT.Moria.ModelDanych.JednostkaMiaryAsortymentu jednMiar = null;
                    // With a target unit given, it is matched case-insensitively against either
                    // its symbol or its name, first match.
                    if (doJm != null && doJm != "")
                    {
                        var jm2 = jednostki.Dane.Wszystkie().Where(j => j.Symbol.ToLower() == doJm.ToLower() || j.Nazwa.ToLower() == doJm.ToLower()).FirstOrDefault();
                        if (jm2 != null)
                        {
                            // If the product lacks the unit, it is added against jm2 with the
                            // values 1 and przelicznik. If the product already has it, only the
                            // first conversion's LiczbaJednostkiNadrzednej is replaced, and jm2 is
                            // not applied again.
                            if (asor.JednostkiMiary.ZnajdzJednostkeMiary(jedn.Dane) == null)
                            {
                                jednMiar = asor.JednostkiMiary.DodajJednostkeMiary(jedn.Dane, jm2, 1, przelicznik);
                            }
                            else
                            {
                                jednMiar = asor.JednostkiMiary.ZnajdzJednostkeMiary(jedn.Dane);
                                jednMiar.PrzelicznikJednostkiPodrzednej.First().LiczbaJednostkiNadrzednej = przelicznik;
                            }
                        }
                        else
                        {
                            // The throw lands in the catch below, so none of the barcode, device,
                            // PLU, mass or volume settings are applied. A unit created above stays
                            // saved.
                            throw new System.Exception("Nie znaleziono jednostki " + doJm + ", dlatego nie można było przypisać jednostki dodatkowej");
                        }
                    } else
                    {
                        // With no target unit given, the unit is linked to the product's base unit
                        // with no explicit conversion rate, unless the product has it already.
                        jednMiar = asor.JednostkiMiary.ZnajdzJednostkeMiary(jedn.Dane) ?? asor.JednostkiMiary.DodajJednostkeMiary(jedn.Dane, asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary());
                    }
                    // sprawdz czy jest kod jak tak to dodaj do jednMiaru
                    if (jednMiar != null && kod != "")
                    {
                        // Each call with a non-empty code adds a new barcode and makes it the
                        // primary one; barcodes already on the unit are kept.
                        var kodKresk = new InsERT.Moria.ModelDanych.KodKreskowy();
                        kodKresk.Kod = kod;
                        jednMiar.KodyKreskowe.Add(kodKresk);
                        jednMiar.PodstawowyKodKreskowy = kodKresk;
                    }
                    // Set on every run that reaches here. When the row had no WysyłajDoUF column,
                    // device sync is therefore switched off.
                    if (jednMiar != null) jednMiar.SynchronizujZUrzadzeniem = czy_upo;
                    if (jednMiar != null && nazwaUPO != "")
                        jednMiar.NazwaAsortymentuDlaUrzadzeniaFiskalnego = nazwaUPO;
                    if (jednMiar != null && plu > -1) jednMiar.KodPLU = plu;
                    if (jednMiar != null && masa > 0) jednMiar.Masa = masa;
                    if (jednMiar != null && objętość > 0) jednMiar.Objetosc = objętość;

                }
                catch (System.Exception ex)
                {
                    // Any failure above becomes one line in Bledy instead of propagating to the
                    // caller.
                    wynikOperacji.Bledy += ex.Message + "\n";
                }
                finally
                {
                    // Runs on every path through the try, disposing jedn whether it was found or
                    // created.
                    jedn.Dispose();
                }
            }

            return wynikOperacji;
        }
    }
}
