using InsERT.Moria.ModelDanych;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// One row of the warehouse grid: a warehouse and whether its stock is summed.
    /// </summary>
    public class WybranyMagazyn
    {
        public Magazyn Magazyn { get; set; }
        public bool Wybrany { get; set; }
    }
}
