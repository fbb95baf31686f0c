/*
 * Plain data holder pairing a Magazyn string with an Ilosc string.
 */
namespace Nexo_Import_Towarow_XLS
{
    public class StanMag
    {
        public string Magazyn { get; set; }
        /// <summary>
        /// Stored as text, so nothing here parses or checks it.
        /// </summary>
        public string Ilosc { get; set; }
    }
}
