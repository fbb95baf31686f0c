/*
 * Holds every option of the main window as public read-write properties, which is the shape
 * XmlSerializer needs to write and read them. The options fall into groups: general behaviour,
 * which products are exported, which columns are filled, stock, and the disk and FTP targets. When
 * a file is read, any element it lacks keeps the value from the initializer or the type default.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The window's settings, saved to UstawieniaGlobalne.SciezkaUstawienUI with XmlSerializer on
    /// every change and loaded at start. The defaults are those of a new settings file.
    /// </summary>
    public class UstawieniaUI
    {
        //ogolne
        public bool UruchamiajEksportAutomatycznie { get; set; }
        /// <summary>
        /// Defaults to 1, and a settings file without this element keeps that value; the range is
        /// not checked here.
        /// </summary>
        public int UruchamiajEksportAutomatycznie_Minuty { get; set; } = 1;
        public bool NieNadpisujPlikow { get; set; }
        public bool NieEksportujZerowych { get; set; }
        public bool PracujWTlePoWylaczeniu { get; set; }

        //kartoteki
        public bool ExpWszystkie { get; set; }
        public bool ExpDoSklepu { get; set; }
        public bool ExpDoSerwisuAukcyjnego { get; set; }
        public bool ExpDoMobilnej { get; set; }
        public bool ExpCecha { get; set; }
        /// <summary>
        /// Unlike the disk and FTP strings, this starts as null, and XmlSerializer writes no
        /// element for a null string, so it stays null after a save and reload.
        /// </summary>
        public string ExpCechaNazwa { get; set; }
        public bool ExpGrupa { get; set; }
        public string ExpGrupaNazwa { get; set; }

        //towary - informacje
        public bool TwSymbol { get; set; }
        public bool TwNazwa { get; set; }
        public bool TwOpis { get; set; }
        public bool TwCharakterystyka { get; set; }
        public bool TwGrupa { get; set; }
        public bool TwUwagi { get; set; }
        public bool TwSymbolUDostawcy { get; set; }
        public bool TwDostawca { get; set; }
        public bool TwSymbolUProducenta { get; set; }
        public bool TwProducent { get; set; }

        //towary - stany
        public List<string> TwStany_Magazyny { get; set; } = new List<string>();
        public bool TwStany_PomniejszajORezerwacje { get; set; }
        public bool TwStany_TylkoInfo { get; set; }

        //towary - informacje dodatkowe
        public bool TwJm { get; set; }
        public bool TwStawkaVAT { get; set; }
        public bool TwKodKreskowy { get; set; }
        public bool TwMasa { get; set; }
        public bool TwObjetosc { get; set; }
        public bool TwCenaKartotekowa { get; set; }
        public bool TwCena1 { get; set; }
        /// <summary>
        /// An int that stays 0 until it is set; TwCena2_Id works the same way for the second price.
        /// </summary>
        public int TwCena1_Id { get; set; }
        public bool TwCena2 { get; set; }
        public int TwCena2_Id { get; set; }
        public bool TwPole1 { get; set; }
        public bool TwPole2 { get; set; }
        public bool TwPole3 { get; set; }
        public bool TwPole4 { get; set; }
        public bool TwPole5 { get; set; }
        public bool TwPole6 { get; set; }
        public bool TwPole7 { get; set; }
        public bool TwPole8 { get; set; }
        public bool TwZdjecia { get; set; }

        //eksport - dysk
        public bool EksportDysk { get; set; }
        /// <summary>
        /// The disk strings start as empty strings instead of null, so code that builds paths from
        /// them gets "" on a new settings file.
        /// </summary>
        public string EksportDysk_Folder { get; set; } = "";
        public string EksportDysk_NazwaPliku { get; set; } = "";
        /// <summary>
        /// The Excel and Xml flags are independent, so one export can write both formats.
        /// </summary>
        public bool EksportDysk_Excel { get; set; }
        public bool EksportDysk_Xml { get; set; }
        public string EksportDysk_ZdjeciaFolder { get; set; } = "";

        //eksport - ftp
        public bool EksportFTP { get; set; }
        /// <summary>
        /// Starting with "" matters: PolaczenieFTP.WyslijZadanie calls StartsWith on the server
        /// string, which would throw on null.
        /// </summary>
        public string EksportFTP_Serwer { get; set; } = "";
        public string EksportFTP_Uzytkownik { get; set; } = "";
        public string EksportFTP_Haslo { get; set; } = "";
        public string EksportFTP_NazwaPliku { get; set; } = "";
        public bool EksportFTP_SSL { get; set; }
        public bool EksportFTP_Excel { get; set; }
        public bool EksportFTP_Xml { get; set; }
    }
}
