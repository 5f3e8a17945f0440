/*
 * Checks how partner columns from a sheet row become a nexo Podmiot: adding one, finding it again
 * by each search key, updating it, and rejecting rows that can't be used. Rows are read through
 * WczytajPodmiot into a PreKontrahent, and the search key set in WyszukiwaczUstawienia decides
 * which column ZnajdzPodmiot uses. Errors are compared by exception message, and a failed add must
 * leave no partner behind.
 */
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using Xunit;

namespace Nexo_Importer.Tests
{
    public class PodmiotTests : TestyNexo
    {
        [Fact]
        public void DodajPodmiot_ZapisujeDaneZArkusza()
        {
            // The values carry noise that the code must clean: spaces around " Niemcy ", a space
            // inside the email, and dashes and spaces in the phone.
            PreKontrahent kh = WczytajPodmiot(new WynikOperacji(),
                "Podmiot-NIP", "1234567890", "Podmiot-Symbol", "007", "Podmiot-Nazwa", "Hurtownia Alfa",
                "Podmiot-Ulica", "Polna", "Podmiot-Nr domu", "5", "Podmiot-Kod pocztowy", "00-950", "Podmiot-Miejscowość", "Warszawa",
                "Podmiot-Kraj", " Niemcy ", "Podmiot-REGON", "012345678", "Podmiot-Email", "biuro @alfa.pl", "Podmiot-Telefon", "22 123-45-67");
            // The fresh entity has no partner with this NIP yet.
            Assert.Null(nexo.ZnajdzPodmiot(kh));

            Podmiot p = nexo.DodajPodmiot(kh);

            // The ten NIP digits are stored in 3-3-2-2 groups, and the EU NIP takes the code of
            // Niemcy, DE, as its prefix.
            Assert.Equal("123-456-78-90", p.NIPSformatowany);
            Assert.Equal("DE1234567890", p.NIPUE);
            Assert.Equal("007", p.Sygnatura.PelnaSygnatura);
            Assert.Equal("Hurtownia Alfa", p.Firma.Nazwa);
            Assert.Equal("Niemcy", p.AdresPodstawowy.Panstwo.Nazwa);
            Assert.Equal("Polna 5, 00-950 Warszawa", p.AdresPodstawowy.Szczegoly.Ulica + " " + p.AdresPodstawowy.Szczegoly.NrDomu + ", " + p.AdresPodstawowy.Szczegoly.KodPocztowy + " " + p.AdresPodstawowy.Szczegoly.Miejscowosc);
            Assert.Equal("012345678", p.Firma.REGON);
            // Email and phone come out with spaces and dashes removed, in that order, and each
            // gets its matching contact kind.
            Assert.Equal(new[] { "biuro@alfa.pl", "221234567" }, p.Kontakty.Select(k => k.Wartosc));
            Assert.Equal(new[] { nexo.rodzajeKontaktuManager.Email.Id, nexo.rodzajeKontaktuManager.Telefon.Id }, p.Kontakty.Select(k => k.Rodzaj.Id));

            // The country may also be given by its EU code: CZ resolves to Czechy.
            Podmiot czeski = nexo.DodajPodmiot(WczytajPodmiot(new WynikOperacji(), "Podmiot-Nazwa", "Beta s.r.o.", "Podmiot-Kraj", "CZ"));
            Assert.Equal("Czechy", czeski.PanstwoRejestracji.Nazwa);
        }

        [Fact]
        public void ZnajdzPodmiot_RozpoznajeWgKazdegoKlucza()
        {
            Podmiot p = nexo.DodajPodmiot(WczytajPodmiot(new WynikOperacji(),
                "Podmiot-NIP", "1234567890", "Podmiot-Symbol", "ALFA", "Podmiot-Nazwa", "Hurtownia Alfa", "Podmiot-Email", "biuro@alfa.pl"));
            // Custom field 3 is set through an editor and saved, so the PW search has a value to
            // match.
            IPodmiot edytor = nexo.managerPodmiotow.Znajdz(p);
            edytor.Dane.PolaWlasne.PoleWlasne3 = "K-77";
            Assert.True(edytor.Zapisz());

            // NIP matches with dashes, bare, or with a PL prefix; symbol, name and email match
            // ignoring case.
            var przypadki = new[]
            {
                (EKluczWyszukiwania.NIP, "Podmiot-NIP", "123-456-78-90"),
                (EKluczWyszukiwania.NIP, "Podmiot-NIP", "1234567890"),
                (EKluczWyszukiwania.NIP, "Podmiot-NIP", "PL 1234567890"),
                (EKluczWyszukiwania.Symbol, "Podmiot-Symbol", "alfa"),
                (EKluczWyszukiwania.Nazwa, "Podmiot-Nazwa", "HURTOWNIA ALFA"),
                (EKluczWyszukiwania.Email, "Podmiot-Email", "Biuro@Alfa.pl"),
                (EKluczWyszukiwania.PW, "Podmiot-PW", "K-77"),
            };
            foreach (var (klucz, pole, wartosc) in przypadki)
            {
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = klucz;
                WynikOperacji wynik = new WynikOperacji();
                PreKontrahent kh = WczytajPodmiot(wynik, pole, wartosc);
                // wynik.PW is passed to ZnajdzPodmiot along with the PreKontrahent, so each case
                // reads its row into a fresh WynikOperacji. ?.Id turns a miss into a failed
                // comparison with null instead of a NullReferenceException.
                Assert.Equal(p.Id, nexo.ZnajdzPodmiot(kh, wynik.PW)?.Id);
            }
        }

        [Fact]
        public void AktualizujPodmiot_UzupelniaDaneBezPowtarzaniaKontaktow()
        {
            Podmiot p = nexo.DodajPodmiot(WczytajPodmiot(new WynikOperacji(), "Podmiot-NIP", "1234567890", "Podmiot-Nazwa", "Alfa", "Podmiot-Email", "biuro@alfa.pl"));

            PreKontrahent kh = WczytajPodmiot(new WynikOperacji(), "Podmiot-NIP", "123-456-78-90", "Podmiot-Nazwa", "Alfa Sp. z o.o.",
                "Podmiot-Miejscowość", "Kraków", "Podmiot-Email", "BIURO@alfa.pl", "Podmiot-Telefon", "600-100-200");
            // The NIP in a different format still finds the partner added above, and the update
            // keeps its Id.
            Podmiot zaktualizowany = nexo.AktualizujPodmiot(nexo.ZnajdzPodmiot(kh), kh);

            Assert.Equal(p.Id, zaktualizowany.Id);
            Assert.Equal("Alfa Sp. z o.o.", zaktualizowany.NazwaSkrocona);
            Assert.Equal("Kraków", zaktualizowany.AdresPodstawowy.Szczegoly.Miejscowosc);
            Assert.Equal(new[] { "biuro@alfa.pl", "600100200" }, zaktualizowany.Kontakty.Select(k => k.Wartosc));
        }

        [Fact]
        public void ZnajdzPodmiot_PustyKluczRozpoznawania()
        {
            // The row blanks every partner column, so " " counts as empty just as "" does, and
            // each search key has its own message.
            var przypadki = new[]
            {
                (EKluczWyszukiwania.NIP, "Wybrano rozpoznawanie wg NIP, a w pliku NIP podmiotu jest pusty"),
                (EKluczWyszukiwania.Symbol, "Wybrano rozpoznawanie wg Symbolu, a w pliku symbol podmiotu jest pusty"),
                (EKluczWyszukiwania.Nazwa, "Wybrano rozpoznawanie wg Nazwy, a w pliku nazwa podmiotu jest pusta"),
                (EKluczWyszukiwania.Email, "Wybrano rozpoznawanie podmiotów wg adresu Email, a w pliku nie podano adresu Email"),
                (EKluczWyszukiwania.PW, "Wybrano rozpoznawanie podmiotów wg Pola własnego, a w pliku nie podano żadnej wartości dla pola Podmiot-PW"),
            };
            foreach (var (klucz, komunikat) in przypadki)
            {
                WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu = klucz;
                PreKontrahent kh = WczytajPodmiot(new WynikOperacji(), "Podmiot-NIP", " ", "Podmiot-Symbol", "", "Podmiot-Nazwa", " ", "Podmiot-Email", "", "Podmiot-PW", "");
                Assert.Equal("Błąd podczas wyszukiwania podmiotu: " + komunikat, Blad(() => nexo.ZnajdzPodmiot(kh)));
            }
        }

        [Fact]
        public void DodajPodmiot_NieznanyKrajNieZapisujePodmiotu()
        {
            PreKontrahent kh = WczytajPodmiot(new WynikOperacji(), "Podmiot-Nazwa", "Gamma", "Podmiot-Kraj", "Atlantyda");

            // The unknown country is named lower-cased in the message, and the partner is not
            // saved.
            Assert.Equal("Błąd dodawania podmiotu: Nie znaleziono państwa o nazwie \"atlantyda\"", Blad(() => nexo.DodajPodmiot(kh)));
            Assert.Empty(nexo.managerPodmiotow.Dane.Wszystkie());
        }
    }
}
