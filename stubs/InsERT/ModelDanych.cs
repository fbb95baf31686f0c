// Stand-in for InsERT's Sfera API: the podmiot's data as the program reads it, and the XML file
// that holds it. Only the members that the program reads; a reference to another object in the
// file gives only its Id and is joined to that object when the file is read.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace InsERT.Moria.ModelDanych
{
    public class Magazyn
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Symbol { get; set; }
        [XmlAttribute] public string Nazwa { get; set; }
        [XmlAttribute] public bool MagazynGlowny { get; set; }
    }

    public class CechaAsortymentu
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Nazwa { get; set; }
    }

    public class GrupaAsortymentu
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Nazwa { get; set; }
    }

    public class Cennik
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Tytul { get; set; }
    }

    public class PozycjaCennika
    {
        public Cennik Cennik { get; set; }
        [XmlAttribute] public decimal CenaNetto { get; set; }
    }

    public class Sygnatura
    {
        [XmlAttribute] public string PelnaSygnatura { get; set; }
    }

    public class Podmiot
    {
        [XmlAttribute] public string NIP { get; set; } = "";
        [XmlAttribute] public string NIPUE { get; set; } = "";
        [XmlAttribute] public string NIPSformatowany { get; set; } = "";
        public Sygnatura Sygnatura { get; set; }
    }

    public class DaneAsortymentuDlaPodmiotu
    {
        [XmlAttribute] public string Symbol { get; set; }
        public Podmiot Podmiot { get; set; }
    }

    public class JednostkaMiary
    {
        [XmlAttribute] public string Symbol { get; set; }
    }

    public class KodKreskowy
    {
        [XmlAttribute] public string Kod { get; set; }
    }

    public class JednostkaMiaryAsortymentu
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        public KodKreskowy PodstawowyKodKreskowy { get; set; }
        public decimal? Masa { get; set; }
        public decimal? Objetosc { get; set; }
    }

    public class StawkaVat
    {
        [XmlAttribute] public string Symbol { get; set; }
    }

    public class PolaWlasneAsortymentu
    {
        [XmlAttribute] public string PoleWlasne1 { get; set; }
        [XmlAttribute] public string PoleWlasne2 { get; set; }
        [XmlAttribute] public string PoleWlasne3 { get; set; }
        [XmlAttribute] public string PoleWlasne4 { get; set; }
        [XmlAttribute] public string PoleWlasne5 { get; set; }
        [XmlAttribute] public string PoleWlasne6 { get; set; }
        [XmlAttribute] public string PoleWlasne7 { get; set; }
        [XmlAttribute] public string PoleWlasne8 { get; set; }
    }

    public class StanMagazynowy
    {
        public Magazyn Magazyn { get; set; }
        [XmlAttribute] public decimal IloscDostepna { get; set; }
        [XmlAttribute] public decimal IloscZarezerwowanaIlosciowo { get; set; }
        [XmlAttribute] public decimal IloscZarezerwowanaDostawowo { get; set; }
    }

    public class Asortyment
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Symbol { get; set; }
        [XmlAttribute] public string Nazwa { get; set; }
        [XmlAttribute] public string Opis { get; set; }
        [XmlAttribute] public string PelnaCharakterystyka { get; set; }
        [XmlAttribute] public string Uwagi { get; set; }
        [XmlAttribute] public decimal CenaEwidencyjna { get; set; }
        [XmlAttribute] public bool SklepInternetowy { get; set; }
        [XmlAttribute] public bool SerwisAukcyjny { get; set; }
        [XmlAttribute] public bool SprzedazMobilna { get; set; }
        public GrupaAsortymentu Grupa { get; set; }
        public DaneAsortymentuDlaPodmiotu DaneAsortymentuDostawcyPodstawowego { get; set; }
        [XmlElement("Producent")] public DaneAsortymentuDlaPodmiotu DaneProducenta { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; set; }
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public PolaWlasneAsortymentu PolaWlasne { get; set; } = new PolaWlasneAsortymentu();
        [XmlElement("Cecha")] public List<CechaAsortymentu> Cechy { get; set; } = new List<CechaAsortymentu>();
        [XmlElement("PozycjaCennika")] public List<PozycjaCennika> PozycjeCennika { get; set; } = new List<PozycjaCennika>();
        [XmlElement("StanMagazynowy")] public List<StanMagazynowy> StanyMagazynowe { get; set; } = new List<StanMagazynowy>();

        public DaneAsortymentuDlaPodmiotu Producent()
        {
            return DaneProducenta;
        }
    }
}

namespace InsERT.Moria.Sfera
{
    using InsERT.Moria.ModelDanych;
    using InsERT.Moria.PolaWlasne;

    public class Operator
    {
        [XmlAttribute] public string Login { get; set; }
        [XmlAttribute] public string Haslo { get; set; } = "";
    }

    /// <summary>
    /// The file "<baza>.xml" that holds one podmiot.
    /// </summary>
    public class PlikPodmiotu
    {
        public Podmiot MojaFirma { get; set; } = new Podmiot();
        [XmlElement("Operator")] public List<Operator> Operatorzy { get; set; } = new List<Operator>();
        [XmlElement("Magazyn")] public List<Magazyn> Magazyny { get; set; } = new List<Magazyn>();
        [XmlElement("Cecha")] public List<CechaAsortymentu> Cechy { get; set; } = new List<CechaAsortymentu>();
        [XmlElement("Grupa")] public List<GrupaAsortymentu> Grupy { get; set; } = new List<GrupaAsortymentu>();
        [XmlElement("Cennik")] public List<Cennik> Cenniki { get; set; } = new List<Cennik>();
        [XmlElement("PoleWlasne")] public List<ProstePoleWlasne> PolaWlasne { get; set; } = new List<ProstePoleWlasne>();
        [XmlElement("Asortyment")] public List<Asortyment> Asortymenty { get; set; } = new List<Asortyment>();

        /// <summary>
        /// Joins each product's group, features, price lists and warehouses, given by Id, to those of the podmiot.
        /// </summary>
        internal void PowiazObiekty()
        {
            foreach (var asortyment in Asortymenty)
            {
                asortyment.Grupa = Grupy.FirstOrDefault(x => x.Id == asortyment.Grupa?.Id);
                asortyment.Cechy = asortyment.Cechy.Select(c => Cechy.First(x => x.Id == c.Id)).ToList();
                asortyment.PozycjeCennika.ForEach(p => p.Cennik = Cenniki.First(x => x.Id == p.Cennik.Id));
                asortyment.StanyMagazynowe.ForEach(s => s.Magazyn = Magazyny.First(x => x.Id == s.Magazyn.Id));
            }
        }
    }
}
