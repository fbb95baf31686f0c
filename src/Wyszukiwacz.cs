/*
 * Holds one shared Uchwyt value that any code can read or replace through a static property.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Principal;

using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.BibliotekaDokumentow;

namespace Nexo_Import_Towarow_XLS
{
    public static partial class Wyszukiwacz
    {
        /// <summary>
        /// Static with a public setter, so each assignment replaces the value every caller sees.
        /// </summary>
        public static Uchwyt sfera { get; set; }
    }
}
