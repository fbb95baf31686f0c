// Stand-in for InsERT's Sfera API: the managers that Uchwyt.PodajObiektTypu hands out, over the
// podmiot held in memory. Only the members that the program calls.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.PolaWlasne;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Mox.ObiektyBiznesowe
{
    public class DaneObiektow<T>
    {
        private readonly IEnumerable<T> obiekty;

        internal DaneObiektow(IEnumerable<T> obiekty)
        {
            this.obiekty = obiekty;
        }

        public IEnumerable<T> Wszystkie()
        {
            return obiekty;
        }
    }
}

namespace InsERT.Moria.Asortymenty
{
    public interface IAsortymenty
    {
        DaneObiektow<Asortyment> Dane { get; }
    }

    public interface ICechyAsortymentu
    {
        DaneObiektow<CechaAsortymentu> Dane { get; }
    }

    public interface IGrupyAsortymentu
    {
        DaneObiektow<GrupaAsortymentu> Dane { get; }
    }
}

namespace InsERT.Moria.CennikiICeny
{
    public interface ICenniki
    {
        DaneObiektow<Cennik> Dane { get; }
    }
}

namespace InsERT.Moria.ModelOrganizacyjny
{
    public interface IMagazyny
    {
        DaneObiektow<Magazyn> Dane { get; }
    }
}

namespace InsERT.Moria.Klienci
{
    public interface IMojaFirma
    {
        Podmiot Dane { get; }
    }

    public interface IPodmioty
    {
        IMojaFirma ZnajdzMojaFirme();
    }
}

namespace InsERT.Moria.PolaWlasne
{
    public class ProstePoleWlasne
    {
        /// <summary>
        /// The name of the class whose objects have this field, for example "Asortyment".
        /// </summary>
        [XmlAttribute] public string Typ { get; set; }
        [XmlAttribute] public string NazwaPola { get; set; }
    }

    public interface IPolaWlasnePodstawowe
    {
        IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<T>();
    }
}

namespace InsERT.Moria.Sfera
{
    internal class MenedzeryPodmiotu : IAsortymenty, ICechyAsortymentu, IGrupyAsortymentu, ICenniki, IMagazyny, IPodmioty, IMojaFirma, IPolaWlasnePodstawowe
    {
        private readonly PlikPodmiotu podmiot;

        internal MenedzeryPodmiotu(PlikPodmiotu podmiot)
        {
            this.podmiot = podmiot;
        }

        DaneObiektow<Asortyment> IAsortymenty.Dane => new DaneObiektow<Asortyment>(podmiot.Asortymenty);
        DaneObiektow<CechaAsortymentu> ICechyAsortymentu.Dane => new DaneObiektow<CechaAsortymentu>(podmiot.Cechy);
        DaneObiektow<GrupaAsortymentu> IGrupyAsortymentu.Dane => new DaneObiektow<GrupaAsortymentu>(podmiot.Grupy);
        DaneObiektow<Cennik> ICenniki.Dane => new DaneObiektow<Cennik>(podmiot.Cenniki);
        DaneObiektow<Magazyn> IMagazyny.Dane => new DaneObiektow<Magazyn>(podmiot.Magazyny);
        Podmiot IMojaFirma.Dane => podmiot.MojaFirma;

        public IMojaFirma ZnajdzMojaFirme()
        {
            return this;
        }

        public IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<T>()
        {
            return podmiot.PolaWlasne.Where(x => x.Typ == typeof(T).Name);
        }
    }
}
