// Stand-in for ApiNexoDodatki, the maker's own add-on library (not to be had here).
// The licence server's stand-in always refuses: no licence is ever valid and no key is made.
// The report windows are plain stand-ins for the maker's forms.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    public class DaneProgramu
    {
        public string Symbol { get; set; }
        public string Wersja { get; set; }
        public string Nazwa { get; set; }
    }

    public class Licencja
    {
        public string Klucz { get; set; }
        public DateTime WaznaDo { get; set; }
        public DateTime DataDzis { get; set; }
        public bool Zablokowana { get; set; }
    }

    public static class ApiZenrilor
    {
        public static Licencja PobierzLicencje(string nip, string symbol)
        {
            throw new InvalidOperationException("Serwer licencji odmówił: brak ważnej licencji dla NIP " + nip + ".");
        }

        public static string GetPublicIP()
        {
            throw new InvalidOperationException("Nie można pobrać publicznego adresu IP.");
        }

        public static void WyslijLog(string symbol, string nip, string wersja, string ip, string host, string baza)
        {
            Trace.WriteLine(string.Join(";", DateTime.Now.ToString("s"), symbol, nip, wersja, ip, host, baza));
        }
    }

    public class ZglosBladWindow : OknoZgloszenia
    {
        public ZglosBladWindow(string nip, DaneProgramu dane) : base("Zgłoś błąd", "Zgłoszenia błędów", nip, dane)
        {
        }
    }

    public class ZglosSugestieWindow : OknoZgloszenia
    {
        public ZglosSugestieWindow(string nip, DaneProgramu dane) : base("Wyślij sugestię", "Sugestie", nip, dane)
        {
        }
    }

    public abstract class OknoZgloszenia : Window
    {
        protected OknoZgloszenia(string tytul, string co, string nip, DaneProgramu dane)
        {
            Title = tytul + " - " + dane.Nazwa;
            Width = 420;
            Height = 160;
            Content = new TextBlock { Text = co + " przyjmuje dostawca programu (NIP: " + nip + ", wersja " + dane.Wersja + ").", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };
        }
    }
}
