/*
 * Holds the add-on's shared settings and its startup path. Pobierz_DaneDodatku fills one shared
 * DaneProgramu object with the symbol, name and version. CzyWaznaLicencja uses that symbol to
 * fetch the license for a NIP and checks it against PodanyKlucz, so PodanyKlucz must be set before
 * the check. ElevateApp restarts the program with the "dostosuj" argument, and Application_Startup
 * turns that argument into the flag passed to StartWindow. WiadomoscDoBG carries progress updates,
 * and WyszukiwaczUstawienia keeps import defaults as static state visible to the whole process.
 */
using ApiNexoDodatki;
using InsERT.Moria.Sfera;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace Nexo_Importer
{
    public static class UstawieniaGlobalne
    {
        public static string[] InfoOWersji;

        /// <summary>
        /// Refills the same static DaneDodatku instance on each call and returns it, so every
        /// caller holds one shared object; the version is copied from Wersja at call time.
        /// </summary>
        public static DaneProgramu Pobierz_DaneDodatku()
        {
            DaneDodatku.Symbol = "impEwidVathRew_NEXO";
            DaneDodatku.Wersja = Wersja;
            DaneDodatku.Nazwa = "Importer Ewidencji VAT z Excela do Rewizora, Rachmistrza nexo PRO";
            return DaneDodatku;
        }

        /// <summary>
        /// Gives true only when nip is not "demo", the license key is non-empty and equal to
        /// PodanyKlucz, WaznaDo is not earlier than DataDzis, and Zablokowana is false. Any
        /// exception from the lookup is swallowed and leaves false.
        /// </summary>
        public static bool CzyWaznaLicencja(string nip)
        {
            bool wynik = false;
            try
            {
                if (nip != "demo")
                {
                    DaneProgramu daneDodatku = UstawieniaGlobalne.Pobierz_DaneDodatku();
                    if (daneDodatku != null)
                    {
                        Licencja wazna = ApiNexoDodatki.ApiZenrilor.PobierzLicencje(nip, daneDodatku.Symbol);
                        // The comparison is ordinal and case-sensitive, so a license key "ABC"
                        // with PodanyKlucz "abc" fails.
                        if ((wazna).Klucz != null && wazna.Klucz != "" && wazna.Klucz == PodanyKlucz)
                        {
                            // licencja musi byc wazna na dzis i nie moze byc zablokowana:
                            if (wazna.WaznaDo >= wazna.DataDzis)
                            {
                                if (!wazna.Zablokowana)
                                {
                                    wynik = true;
                                }
                                else
                                {
                                    wynik = false;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return wynik;
        }

        /// <summary>
        /// Tests the current process's Windows token for membership in the built-in Administrators
        /// role.
        /// </summary>
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Launches a new copy of the entry assembly with the "runas" verb and the "dostosuj"
        /// argument, waits one second, then shuts down the current application.
        /// </summary>
        public static void ElevateApp()
        {
            RunAsElevated(Assembly.GetEntryAssembly().Location, "dostosuj", true);
            Thread.Sleep(1000);
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Verb only takes effect through the shell. Stream redirection is tied to the opposite
        /// flag because redirecting requires UseShellExecute to be false.
        /// </summary>
        private static Process RunAsElevated(string path, string args = "", bool UseShellExecute = true)
        {
            return Process.Start(new ProcessStartInfo(path)
            {
                UseShellExecute = UseShellExecute,
                Verb = "runas",
                Arguments = args,
                RedirectStandardError = !UseShellExecute,
                RedirectStandardOutput = !UseShellExecute
            });

        }

        public static string Wersja = "1.0.4";    // aktualna wersja programu
        public static string PromoLink = "http://www.promo.example/promo_launcher/nexo.php?dodatek=imp_ewid_vat_nexo";
        public static string LinkKup = "";
        public static string LinkPobierz = "";    // link do pobrania instalki programu

        /// <summary>
        /// An empty value can never pass CzyWaznaLicencja, because empty license keys are rejected
        /// before the equality test.
        /// </summary>
        public static string PodanyKlucz = "";

        private static DaneProgramu DaneDodatku = new DaneProgramu();
    }

    /// <summary>
    /// One progress update from processing: message text, running number nr out of the total suma,
    /// and whether the operation succeeded.
    /// </summary>
    internal class WiadomoscDoBG
    {
        public string wiadomosc { get; set; }    //wiadomość do wyświetlenia
        public string nazwaTw { get; set; }      //nazwa Tworzonej encji (opcjonalnie dla operacji)
        public bool aktualizacja { get; set; }    //jeżeli jest odświeżanie wiadomości (licznika)
        public int nr { get; set; }		   //numer porządkowy ostatniej operacji
        public bool usuniety;
        public bool sukces { get; set; } //jeżeli operacja przetwarzania dała wynik poprawny, false przy problemach w operacji
        public int suma { get; set; }	 //liczba wszystkich wierszy do zaimportowania


        /// <summary>
        /// Clears only the message; counters and flags keep their values for the next update.
        /// </summary>
        public void czyscMsg()
        {
            this.wiadomosc = null;
        }
    }

    /// <summary>
    /// Defaults read by the import. They are static fields, so a change applies to every later
    /// reader in the process.
    /// </summary>
    public static class WyszukiwaczUstawienia
    {
        public static EKluczWyszukiwania KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Symbol;
        public static ERodzajOperacji RodzajOperacji = ERodzajOperacji.Import;
        public static ERodzajEwidencji DomyslnyRodzajEwidencji = ERodzajEwidencji.Sprzedaz;
        public static bool KontrolaDuplikacji = false;
        public static bool ZezwalajNaBrakPodmiotu = false;
        public static DateTime? DataZdefiniowana = null;

        public static string DomyslnyOpis = "";
        public static string DomyslnaKategoriaKsiegowa = "Brak";
        public static EStatusKsiegowy DomyslnyStatusKsiegowy = EStatusKsiegowy.Opisany;
        public static ERodzajZakupu DomyslnyRodzajZakupu = ERodzajZakupu.Kosztowe;

        public static IEnumerable<InsERT.Moria.PolaWlasne2.IZaawansowanePoleWlasne> PolaAdv = null;
    }

    /// <summary>
    /// Logika interakcji dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Arguments are lowercased before comparison, so "DOSTOSUJ" also sets the flag. ShowDialog
        /// blocks until the start window closes.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            StartWindow _menuView = new StartWindow(e.Args.Any(x => x.ToLower() == "dostosuj"));
            _menuView.ShowDialog();
        }
    }

}
