/*
 * Gives each test a logged-in RewNexoHelper over its own empty entity, with the import settings
 * reset, and replays the importer's calls for one sheet row. Rows are passed as alternating column
 * names and cell values. WczytajPodmiot reads the partner columns, and WypelnijZapis then finds or
 * adds the partner, sets the kind and defaults, applies every column as an entry feature, and
 * finally reads every column as position data.
 */
using System;
using System.Globalization;
using System.Threading;
using InsERT.Moria.EwidencjaVAT;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using Nexo_Importer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexo_Importer.Tests
{
    /// <summary>
    /// Każdy test dostaje nowy podmiot nexo (stand-in) i zalogowany RewNexoHelper, jak po MainWindow,
    /// z domyślnymi ustawieniami importu i kulturą pl-PL użytkowników programu.
    /// </summary>
    public abstract class TestyNexo
    {
        protected readonly RewNexoHelper nexo = new RewNexoHelper();

        protected TestyNexo()
        {
            // Set before anything runs, so amounts such as "1 230,00" and "4,3125" and dates such
            // as "15.03.2024" parse as the tests expect.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            // A new database name per test gives a new entity, because the connection manager
            // keeps one entity per server and database for the whole process.
            nexo.UruchomSfere("(local)\\INSERTNEXO", "Test_" + Guid.NewGuid().ToString("N"), 0, Uchwyt.LoginOperatora, Uchwyt.HasloOperatora);
            // These settings are static and tests change them, so each one is reset here; parallel
            // test runs are disabled in this assembly because of this shared state.
            WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.NIP;
            WyszukiwaczUstawienia.DomyslnyRodzajEwidencji = ERodzajEwidencji.Sprzedaz;
            WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = EStatusKsiegowy.Opisany;
            WyszukiwaczUstawienia.DomyslnyRodzajZakupu = ERodzajZakupu.Kosztowe;
            WyszukiwaczUstawienia.DomyslnyOpis = "";
            WyszukiwaczUstawienia.ZezwalajNaBrakPodmiotu = false;
            Rozszerzenia.bledy = null;
        }

        /// <summary>Dane podmiotu z wiersza arkusza: kolejno pole nexo i wartość komórki.</summary>
        protected PreKontrahent WczytajPodmiot(WynikOperacji wynik, params string[] wiersz)
        {
            PreKontrahent kh = new PreKontrahent();
            // Walks the row two cells at a time, name then value, so an odd-length row throws
            // IndexOutOfRangeException.
            for (int kol = 0; kol < wiersz.Length; kol += 2)
            {
                wynik.DodajBledyPodOperacji(nexo.WczytajDanePodmiotu(wiersz[kol], wiersz[kol + 1], kh));
            }
            return kh;
        }

        /// <summary>
        /// Wywołania importWorker_DoWork dla jednego wiersza arkusza, w jego kolejności, do
        /// ZnajdzDanePozycji włącznie; zapis zostaje niezapisany.
        /// </summary>
        protected IZapisWEwidencjiVAT WypelnijZapis(WynikOperacji wynik, PrePozycje prePozycja, params string[] wiersz)
        {
            IZapisWEwidencjiVAT zapis = nexo.managerEwidencjiVAT.Utworz();
            PreKontrahent kh = WczytajPodmiot(wynik, wiersz);
            // The partner is resolved before the entry kind: a match is updated from the row,
            // otherwise a new partner is added.
            Podmiot klient = nexo.ZnajdzPodmiot(kh, wynik.PW);
            zapis.UstawPodmiot(klient != null ? nexo.AktualizujPodmiot(klient, kh) : nexo.DodajPodmiot(kh));

            bool czyPodanoRodzaj = false;
            for (int kol = 0; kol < wiersz.Length; kol += 2)
            {
                if (wiersz[kol] == "Rodzaj")
                {
                    wynik.DodajBledyPodOperacji(nexo.ZnajdzRodzaj(wiersz[kol], wiersz[kol + 1], zapis));
                    czyPodanoRodzaj = true;
                }
            }
            // Without a "Rodzaj" column the default kind is applied, and its result is discarded
            // rather than added to wynik.
            if (!czyPodanoRodzaj)
                nexo.ZnajdzRodzaj("Rodzaj", WyszukiwaczUstawienia.DomyslnyRodzajEwidencji.ToString(), zapis);

            // Defaults go in before the row's columns, so a column such as "Status księgowy"
            // overrides them; an unset DataZdefiniowana passes null.
            nexo.ZnajdzCeche("Status księgowy", WyszukiwaczUstawienia.DomyslnyStatusKsiegowy.ToString(), zapis);
            nexo.ZnajdzCeche("Opis", WyszukiwaczUstawienia.DomyslnyOpis, zapis);
            nexo.ZnajdzCeche("Data wystawienia", WyszukiwaczUstawienia.DataZdefiniowana?.ToString(), zapis);
            nexo.ZnajdzCeche("Data dostawy", WyszukiwaczUstawienia.DataZdefiniowana?.ToString(), zapis);
            nexo.ZnajdzCeche("Rodzaj zakupu", WyszukiwaczUstawienia.DomyslnyRodzajZakupu.ToString(), zapis);
            zapis.Dane.RodzajZapisu = 0;
            zapis.Dane.MetodaKasowa = false;

            // Every column, partner columns included, goes through ZnajdzCeche and later through
            // ZnajdzDanePozycji, and each call's errors are added to wynik.
            for (int kol = 0; kol < wiersz.Length; kol += 2)
            {
                wynik.DodajBledyPodOperacji(nexo.ZnajdzCeche(wiersz[kol], wiersz[kol + 1], zapis));
            }
            // Default positions must exist before the position columns are read into prePozycja.
            zapis.UtworzPozycjeDomyslne();
            for (int kol = 0; kol < wiersz.Length; kol += 2)
            {
                wynik.DodajBledyPodOperacji(nexo.ZnajdzDanePozycji(wiersz[kol], wiersz[kol + 1], prePozycja));
            }
            return zapis;
        }

        protected static string Blad(Action akcja)
        {
            // ThrowsAny also accepts derived exception types, and it fails the test when nothing
            // is thrown.
            return Assert.ThrowsAny<Exception>(akcja).Message;
        }
    }
}
