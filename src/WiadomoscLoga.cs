namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// One entry of the log list; its kind sets the colour.
    /// </summary>
    public class WiadomoscLoga
    {
        public WiadomoscLoga(string wiadomosc, ERodzajInfo rodzajInfo)
        {
            Wiadomosc = wiadomosc;
            RodzajInfo = rodzajInfo;
        }

        public string Wiadomosc { get; set; }
        public ERodzajInfo RodzajInfo { get; set; }
    }

    public enum ERodzajInfo
    {
        Blad,
        Ostrzezenie,
        Sukces,
        Naglowek
    }
}
