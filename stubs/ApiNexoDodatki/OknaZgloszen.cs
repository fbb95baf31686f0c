// Stand-in for the maker's add-on library: the windows that send a suggestion or a bug report to
// the maker's server, here to the plain stand-in in ApiZenrilor.
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    public class OknoZgloszenia : Window
    {
        private readonly TextBox textBoxTresc = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 200 };

        protected OknoZgloszenia(string tytul, string nip, DaneDodatku dodatek, string tresc)
        {
            Title = tytul;
            Width = 450;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textBoxTresc.Text = tresc;

            var buttonWyslij = new Button { Content = "Wyślij", Margin = new Thickness(0, 5, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, Width = 100 };
            buttonWyslij.Click += (sender, e) =>
            {
                ApiZenrilor.WyslijDoSerwera(string.Join(";", tytul, dodatek.Symbol, nip, textBoxTresc.Text));
                Close();
            };

            var panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(textBoxTresc);
            panel.Children.Add(buttonWyslij);
            Content = panel;
        }
    }

    public class ZglosSugestieWindow : OknoZgloszenia
    {
        public ZglosSugestieWindow(string nip, DaneDodatku dodatek, string tresc) : base("Wyślij sugestię", nip, dodatek, tresc)
        {
        }
    }

    public class ZglosBladWindow : OknoZgloszenia
    {
        public ZglosBladWindow(string nip, DaneDodatku dodatek, string tresc) : base("Zgłoś błąd", nip, dodatek, tresc)
        {
        }
    }
}
