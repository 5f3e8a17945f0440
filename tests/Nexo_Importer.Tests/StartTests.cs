/*
 * Checks what logging in prepares, how a bad password or a missing database is reported, and that
 * the licence check rejects the values tried here.
 */
using InsERT.Moria.Sfera;
using Xunit;

namespace Nexo_Importer.Tests
{
    public class StartTests : TestyNexo
    {
        [Fact]
        public void Logowanie_PrzygotowujeManagery()
        {
            // The base constructor has already logged in, so every manager field must be set.
            Assert.NotNull(nexo.managerPodmiotow);
            Assert.NotNull(nexo.rodzajeKontaktuManager);
            Assert.NotNull(nexo.panstwaManager);
            Assert.NotNull(nexo.managerEwidencjiVAT);
            Assert.NotNull(nexo.walutyManager);
            Assert.NotNull(nexo.stawkiVatManager);
            Assert.NotNull(nexo.kategorieKsiegoweManager);
        }

        [Fact]
        public void Logowanie_BledyPolaczeniaIHasla()
        {
            RewNexoHelper helper = new RewNexoHelper();
            Assert.Equal("Nieprawidłowa nazwa lub hasło użytkownika.", Blad(() => helper.UruchomSfere("(local)", "Firma", 1, Uchwyt.LoginOperatora, "zle")));

            // A blank database gives the connection error with a hint about adjusting to the
            // entity version appended.
            string blad = Blad(() => helper.UruchomSfere("(local)", "", 0, Uchwyt.LoginOperatora, Uchwyt.HasloOperatora));
            Assert.StartsWith("Nie podano serwera lub bazy danych podmiotu nexo.", blad);
            Assert.Contains("Kliknij w przycisk \"Dostosuj do wersji podmiotu\".", blad);
        }

        [Fact]
        public void Licencja_SerwerLicencjiOdmawia()
        {
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("demo"));

            // PodanyKlucz is static, and the base constructor does not reset it.
            UstawieniaGlobalne.PodanyKlucz = "ABCD-1234";
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("1112223344"));
        }
    }
}
