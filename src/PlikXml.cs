using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The exported XML file: one Produkt for each exported product.
    /// </summary>
    public class PlikXml
    {
        public List<Produkt> Lista { get; set; } = new List<Produkt>();
    }

    /// <summary>
    /// One exported product; a column that is not chosen stays null and is left out of the file.
    /// </summary>
    public class Produkt
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string Charakterystyka { get; set; }
        public string Grupa { get; set; }
        public string Uwagi { get; set; }
        public string SymbolUDostawcy { get; set; }
        public string Dostawca { get; set; }
        public string SymbolUProducenta { get; set; }
        public string Producent { get; set; }
        public string Jm { get; set; }
        public string StawkaVAT { get; set; }
        public string KodKreskowy { get; set; }
        public string Masa { get; set; }
        public string Objetosc { get; set; }
        public string CenaKartotekowa { get; set; }
        public string Cena1 { get; set; }
        public string Cena2 { get; set; }
        public string Pole1 { get; set; }
        public string Pole2 { get; set; }
        public string Pole3 { get; set; }
        public string Pole4 { get; set; }
        public string Pole5 { get; set; }
        public string Pole6 { get; set; }
        public string Pole7 { get; set; }
        public string Pole8 { get; set; }
        public string Stan { get; set; }
    }
}
