/*
 * Drives VAT-register entries through the calls the importer makes for one sheet row and checks
 * what reaches the saved ZapisWEwidencjiVAT. The purchase and sale tests go through WypelnijZapis,
 * so row columns override the defaults taken from WyszukiwaczUstawienia, and the partner is found
 * by whichever search key the test sets. The rejection tests call ZnajdzRodzaj, ZnajdzCeche and
 * ZnajdzDanePozycji directly and compare the exception message, which names the column and the
 * offending value.
 */
using System;
using System.Linq;
using InsERT.Moria.DokumentyDoKsiegowania;
using InsERT.Moria.EwidencjaVAT;
using InsERT.Moria.ModelDanych;
using Xunit;

namespace Nexo_Importer.Tests
{
    public class EwidencjaTests : TestyNexo
    {
        [Fact]
        public void Zakup_UstawiaCechyZArkuszaIZapisuje()
        {
            // Searching by symbol makes "DOST" the key; the fresh entity has no such partner, so
            // WypelnijZapis adds one.
            WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Symbol;
            // Kept so the position values read by ZnajdzDanePozycji can be checked after the save.
            PrePozycje pre = new PrePozycje();
            IZapisWEwidencjiVAT zapis = WypelnijZapis(new WynikOperacji(), pre,
                "Rodzaj", "Zakup", "Dokument", "FZ/12/2024", "Podmiot-Symbol", "DOST", "Podmiot-Nazwa", "Dostawca",
                "Data wystawienia", "15.03.2024", "Data dostawy", "2024-03-10", "Miesiąc rozliczenia", "01.04.2024",
                "Wpływa na rozliczenie VAT", "nie", "Rodzaj zakupu", "Z", "Transakcja", "wnt", "Rejestr", "rejestr zakupów",
                "Eksploatacja pojazdu-kwota brutto", "1 230,00 zł", "Eksploatacja pojazdu-nie dotyczy paliwa", "T",
                "Procedury JPK", "tt wnt", "Grupy asortymentu JPK", "GTU05", "Typ dokumentu JPK", "wew", "Cel zakupu", "mieszany",
                "Waluta", "euro", "Waluta kurs", "4,3125", "Kategoria księgowa", "zakup towarów",
                "Opis", "Towar", "Opis księgowy", "Dostawa WNT", "Status księgowy", "nie podlega",
                "Stawka VAT", "0,23", "Wartość netto", "100.50", "Stawka VAT-8-Wartość brutto", "108 PLN");

            Assert.True(zapis.Zapisz());
            // Single also proves that Zapisz stored exactly one entry.
            ZapisWEwidencjiVAT z = nexo.managerEwidencjiVAT.Dane.Wszystkie().Single();
            // A purchase gives TypEwidencji 2; the sale test below expects 1.
            Assert.Equal(2, z.TypEwidencji);
            Assert.Equal("FZ/12/2024", z.NumerDokumentu);
            Assert.Equal("DOST", z.Podmiot.Sygnatura.PelnaSygnatura);
            Assert.Equal(new DateTime(2024, 3, 15), z.DataWystawienia);
            Assert.Equal(new DateTime(2024, 3, 10), z.DataZakonczeniaDostawy);
            // The receipt date follows the "Data dostawy" column, since this row gives no other
            // value for it.
            Assert.Equal(new DateTime(2024, 3, 10), z.DataSprzedazyOtrzymania);
            // One "Miesiąc rozliczenia" value of 01.04.2024 sets both the earliest and the latest
            // settlement month.
            Assert.Equal(new DateTime(2024, 4, 1), z.PreviewMinimalnyMiesiacNaliczenia);
            Assert.Equal(new DateTime(2024, 4, 1), z.PreviewMaksymalnyMiesiacNaliczenia);
            Assert.False(z.WplywaNaRozliczenieVAT);
            // Code "Z" maps to 2, the same number the defaults test expects for Zaopatrzeniowe.
            Assert.Equal(2, z.DaneDodatkowe.RodzajZakupu);
            // "wnt" and "rejestr zakupów" are matched ignoring case, the first by symbol and the
            // second by name, against the seeded WNT and RZ.
            Assert.Equal("WNT", z.DaneDodatkowe.Transakcja.Symbol);
            Assert.Equal("RZ", z.DaneDodatkowe.Rejestr.Symbol);
            // "1 230,00 zł" reads as 1230: space grouping, a comma decimal and a currency suffix
            // are all accepted.
            Assert.Equal(1230m, z.KwotaKosztuEksploatacjiPojazdu);
            Assert.True(z.NieDotyczyPaliwa);
            // "tt wnt" maps to procedure code 8, and "wew" maps to document type 2.
            Assert.Equal(8, z.ProceduraJPK);
            // GTU05 is accepted in a purchase but leaves the goods group empty; in the sale test,
            // the same code gives 16.
            Assert.Null(z.GrupaTowarowIUslugJPK);
            Assert.Equal(2, z.TypDokumentuJPK);
            Assert.Equal(1, z.DaneDodatkowe.CelZakupu);
            // The currency is found by its name "euro", and the rate "4,3125" keeps all four
            // decimals.
            Assert.Equal("EUR", z.Waluta.Symbol);
            Assert.Equal(4.3125m, z.DaneDodatkowe.Kurs);
            Assert.Equal("Zakup towarów", z.OpisKsiegowy.KategoriaKsiegowa.Nazwa);
            Assert.Equal("Towar", z.DaneDodatkowe.Opis);
            Assert.Equal("Dostawa WNT", z.OpisKsiegowy.Opis);
            // The "nie podlega" column overrides the Opisany default that WypelnijZapis applied
            // first.
            Assert.Equal(StatusKsiegowyDokumentuDoKsiegowania.NiePodlegaKsiegowaniu, z.StatusKsiegowy);
            // Exactly one saved position carries the rate id that "0,23" resolved to, and that
            // rate has the symbol 23.
            Assert.Equal("23", z.Pozycje.Single(x => x.Stawka_Id == pre.StawkaVatId).Stawka.Symbol);
            // "100.50" written with a dot still reads as 100.50 under pl-PL, and the "Stawka
            // VAT-8-Wartość brutto" column lands in the 8 percent gross value as 108 despite the
            // PLN suffix.
            Assert.Equal(100.50m, pre.WartoscNetto);
            Assert.Equal(108m, pre.Vat8_WartoscBrutto);
        }

        [Fact]
        public void Sprzedaz_GrupaJPKBezCechZakupu()
        {
            // Searching by name lets "Klient" identify the partner, so no NIP column is needed.
            WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = EKluczWyszukiwania.Nazwa;
            // The purchase-only columns carry values such as "leasing", which the purchase test
            // below rejects; in a sale none of them may throw, and the default Kosztowe still
            // leaves RodzajZakupu null.
            IZapisWEwidencjiVAT zapis = WypelnijZapis(new WynikOperacji(), new PrePozycje(),
                "Dokument", "FS/1", "Podmiot-Nazwa", "Klient", "Grupy asortymentu JPK", "gtu 05",
                "Rodzaj zakupu", "leasing", "Cel zakupu", "x", "Eksploatacja pojazdu-kwota brutto", "");

            Assert.Equal(1, zapis.Dane.TypEwidencji);
            // "gtu 05", with a space and in lower case, maps to group 16.
            Assert.Equal(16, zapis.Dane.GrupaTowarowIUslugJPK);
            Assert.Null(zapis.Dane.DaneDodatkowe.RodzajZakupu);
            Assert.True(zapis.Zapisz());
        }

        /// <summary>
        /// Each row sets the defaults that WypelnijZapis falls back on when the sheet has no such
        /// column. A sale yields TypEwidencji 1 and no purchase kind. For a purchase, Inwestycyjne,
        /// Zaopatrzeniowe and Kosztowe give 1, 2 and 3, and each status keeps its same-named nexo
        /// value.
        /// </summary>
        [Theory]
        [InlineData(ERodzajEwidencji.Sprzedaz, EStatusKsiegowy.Opisany, ERodzajZakupu.Kosztowe, 1, StatusKsiegowyDokumentuDoKsiegowania.Opisany, null)]
        [InlineData(ERodzajEwidencji.Zakup, EStatusKsiegowy.Nieopisany, ERodzajZakupu.Inwestycyjne, 2, StatusKsiegowyDokumentuDoKsiegowania.Nieopisany, 1)]
        [InlineData(ERodzajEwidencji.Zakup, EStatusKsiegowy.NiePodlegaKsiegowaniu, ERodzajZakupu.Zaopatrzeniowe, 2, StatusKsiegowyDokumentuDoKsiegowania.NiePodlegaKsiegowaniu, 2)]
        [InlineData(ERodzajEwidencji.Zakup, EStatusKsiegowy.Brak, ERodzajZakupu.Kosztowe, 2, StatusKsiegowyDokumentuDoKsiegowania.Brak, 3)]
        public void UstawieniaDomyslne_TrafiajaDoZapisu(ERodzajEwidencji rodzaj, EStatusKsiegowy status, ERodzajZakupu rodzajZakupu, int typEwidencji, StatusKsiegowyDokumentuDoKsiegowania statusNexo, int? rodzajZakupuNexo)
        {
            WyszukiwaczUstawienia.DomyslnyRodzajEwidencji = rodzaj;
            WyszukiwaczUstawienia.DomyslnyStatusKsiegowy = status;
            WyszukiwaczUstawienia.DomyslnyRodzajZakupu = rodzajZakupu;

            // The row has only partner columns, so kind, status and purchase kind all come from
            // the defaults.
            IZapisWEwidencjiVAT zapis = WypelnijZapis(new WynikOperacji(), new PrePozycje(), "Dokument", "D/1", "Podmiot-NIP", "1234567890", "Podmiot-Nazwa", "Alfa");

            Assert.Equal(typEwidencji, zapis.Dane.TypEwidencji);
            Assert.Equal(statusNexo, zapis.Dane.StatusKsiegowy);
            Assert.Equal(rodzajZakupuNexo, zapis.Dane.DaneDodatkowe.RodzajZakupu);
        }

        [Fact]
        public void PobierzStawkeVat_SymbolUlamekINazwa()
        {
            IQueryable<StawkaVat> stawki = nexo.stawkiVatManager.Dane.Wszystkie();
            // A rate is matched by symbol, by a fraction ("0,23" for 23), ignoring case ("ZW"),
            // and without its trailing dot ("nieop" for "nieop.").
            Assert.Equal(stawki.Single(s => s.Symbol == "23").Id, nexo.PobierzStawkeVat("23"));
            Assert.Equal(stawki.Single(s => s.Symbol == "23").Id, nexo.PobierzStawkeVat("0,23"));
            Assert.Equal(stawki.Single(s => s.Symbol == "zw").Id, nexo.PobierzStawkeVat("ZW"));
            Assert.Equal(stawki.Single(s => s.Symbol == "nieop.").Id, nexo.PobierzStawkeVat("nieop"));
        }

        [Fact]
        public void OdrzuconyZapis_BledyNexoPrzezRozszerzenia()
        {
            // A partner with only a NIP fails the required short-name check; the message prefixes
            // the nexo error and ends with a newline.
            Assert.Equal("Błąd dodawania podmiotu: Nazwa skrócona: pole jest wymagane.\n", Blad(() => nexo.DodajPodmiot(new PreKontrahent { NIP = "1234567890" })));
            // Rozszerzenia.bledy is static, so it is cleared again before WypiszBledy output is
            // checked at the end.
            Rozszerzenia.bledy = null;

            // The row has no "Dokument" column, so the entry has no document number.
            IZapisWEwidencjiVAT zapis = WypelnijZapis(new WynikOperacji(), new PrePozycje(), "Podmiot-NIP", "1234567890", "Podmiot-Nazwa", "Alfa", "Opis", "bez numeru");
            Assert.False(zapis.Zapisz());
            zapis.WypiszBledy();
            // WypiszBledy gathers the rejected entry's errors into Rozszerzenia, one per line.
            Assert.Equal("Numer dokumentu: pole jest wymagane.\n", Rozszerzenia.getBledy());
            // The rejected Zapisz stored nothing.
            Assert.Empty(nexo.managerEwidencjiVAT.Dane.Wszystkie());
        }

        /// <summary>
        /// "31.02.2024" is well formed but names no real day. The last two rows name the seeded
        /// ARCH transaction and DEM currency, the entries seeded without Aktywna, and both must be
        /// reported as not found.
        /// </summary>
        [Theory]
        [InlineData("Rodzaj", "x", "Błąd podczas ustawiania Rodzaj: Nie rozpoznano rodzaju wpisu do ewidencji. Należy podać np. sprzedaż/zakup/s/z")]
        [InlineData("Rodzaj zakupu", "leasing", "Błąd podczas ustawiania Rodzaj zakupu: Nie rozpoznano rodzaju zakupu. Dostępne wartości: I/K/Z/Inwestycyjne/Kosztowe/Zaopatrzeniowe")]
        [InlineData("Procedury JPK", "abc", "Błąd podczas ustawiania pola Procedury JPK: Nierozpoznany kod procedury JPK (\"ABC\")")]
        [InlineData("Status księgowy", "zaksięgowany", "Błąd podczas ustawiania Status księgowy: Nierozpoznany status księgowy (\"ZAKSIĘGOWANY\")")]
        [InlineData("Wpływa na rozliczenie VAT", "może", "Błąd podczas ustawiania pola Wpływa na rozliczenie VAT: Nieprawidłowa wartość. Dostępne, to: 1/TAK/TRUE/T/Y/0/NIE/FALSE/N")]
        [InlineData("Data wystawienia", "31.02.2024", "Błąd podczas ustawiania Data wystawienia: Nie udało się odczytać daty z wartości \"31.02.2024\"")]
        [InlineData("Waluta kurs", "4,3.1", "Błąd podczas ustawiania Waluta kurs: Nie udało się odczytać wartości liczbowej z \"4,3,1\"")]
        [InlineData("Eksploatacja pojazdu-kwota brutto", " ", "Błąd podczas ustawiania Eksploatacja pojazdu-kwota brutto: Wartość kwoty nie może być pusta")]
        [InlineData("Transakcja", "archiwalna", "Błąd podczas ustawiania pola Transakcja: Nie znaleziono rodzaju transakcji o takim symbolu lub nazwie (\"archiwalna\"")]
        [InlineData("Waluta", "marka niemiecka", "Błąd podczas ustawiania Waluta: Nie znaleziono waluty o symbolu \"marka niemiecka\"")]
        public void ZnajdzCeche_OdrzucaBledneWartosci(string pole, string wartosc, string komunikat)
        {
            // The entry is made a purchase first, because the sale test shows that purchase-only
            // columns such as "Rodzaj zakupu" are not rejected in a sale.
            IZapisWEwidencjiVAT zapis = nexo.managerEwidencjiVAT.Utworz();
            nexo.ZnajdzRodzaj("Rodzaj", "zakup", zapis);

            Assert.Equal(komunikat, Blad(() =>
            {
                // Both calls run for every column, in the same order as in WypelnijZapis, and the
                // first exception ends the lambda. The messages show the value as the code
                // normalized it: "4,3.1" appears as "4,3,1", and the status and procedure codes
                // appear upper-cased.
                nexo.ZnajdzRodzaj(pole, wartosc, zapis);
                nexo.ZnajdzCeche(pole, wartosc, zapis);
            }));
        }

        /// <summary>
        /// 17 is not among the seeded rates 23, 8, 5, 0, 7, zw and nieop., and "12a" is not a
        /// number.
        /// </summary>
        [Theory]
        [InlineData("Stawka VAT", "17", "Błąd podczas ustawiania Stawka VAT: Nie znaleziono stawki VAT \"17\"")]
        [InlineData("Wartość netto", "12a", "Błąd podczas ustawiania Wartość netto: Nie udało się odczytać wartości liczbowej z \"12a\"")]
        public void ZnajdzDanePozycji_OdrzucaBledneWartosci(string pole, string wartosc, string komunikat)
        {
            // Position fields need only a PrePozycje, not an entry.
            Assert.Equal(komunikat, Blad(() => nexo.ZnajdzDanePozycji(pole, wartosc, new PrePozycje())));
        }
    }
}
