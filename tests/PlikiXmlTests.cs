/*
 * Round-trips UstawieniaUI and PlikXml through XmlSerializer in memory. Zapisz writes any object
 * into a MemoryStream that either the serializer or XDocument reads back, so the tests check both
 * the typed values after a reload and the raw element layout of the written XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>
    /// The two XML files that MainWindow writes and reads with XmlSerializer: the settings and the export.
    /// </summary>
    public class PlikiXmlTests
    {
        private static MemoryStream Zapisz<T>(T obiekt)
        {
            var strumien = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(strumien, obiekt);
            // Rewinds the stream; without this the reader would start at the end and find no XML.
            strumien.Position = 0;
            return strumien;
        }

        [Fact]
        public void Settings_NewFileLoadsWithDefaults_AndChosenWarehousesComeBack()
        {
            var nowe = (UstawieniaUI)new XmlSerializer(typeof(UstawieniaUI)).Deserialize(Zapisz(new UstawieniaUI()));
            Assert.Equal(1, nowe.UruchamiajEksportAutomatycznie_Minuty);
            Assert.Empty(nowe.TwStany_Magazyny);
            Assert.Equal("", nowe.EksportDysk_Folder);

            var zapisane = new UstawieniaUI { TwStany_Magazyny = new List<string> { "MAG", "SKLEP" }, EksportFTP_Haslo = "tajne" };
            var wczytane = (UstawieniaUI)new XmlSerializer(typeof(UstawieniaUI)).Deserialize(Zapisz(zapisane));
            Assert.Equal(new[] { "MAG", "SKLEP" }, wczytane.TwStany_Magazyny);
            Assert.Equal("tajne", wczytane.EksportFTP_Haslo);
        }

        [Fact]
        public void Export_HoldsEveryProduct_AndLeavesOutColumnsNotChosen()
        {
            var plik = new PlikXml();
            plik.Lista.Add(new Produkt { Symbol = "WODA05", Stan = "120" });
            plik.Lista.Add(new Produkt { Symbol = "SOK1L", Stan = "Niedostepny" });

            // The path follows XmlSerializer's default naming: the root element, then the Lista
            // property, then one Produkt element per item.
            var produkty = XDocument.Load(Zapisz(plik)).Root.Element("Lista").Elements("Produkt");

            // Nazwa was never set, so it stays null and XmlSerializer writes no element for it;
            // Stan is text, so a number and a word pass through alike.
            Assert.Collection(produkty,
                p => { Assert.Equal("WODA05", (string)p.Element("Symbol")); Assert.Equal("120", (string)p.Element("Stan")); Assert.Null(p.Element("Nazwa")); },
                p => { Assert.Equal("SOK1L", (string)p.Element("Symbol")); Assert.Equal("Niedostepny", (string)p.Element("Stan")); });
        }
    }
}
