// Stand-in for nexo's Sfera (InsERT.Moria.Sfera, InsERT.Mox.Product): nexo is the host program
// and can't be had here. Connecting gives an in-memory accounting entity, one per server and
// database for the life of the process, with the starting data of a new nexo entity.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.DokumentyDoKsiegowania;
using InsERT.Moria.EwidencjaVAT;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Slowniki;
using InsERT.Moria.Waluty;

namespace InsERT.Mox.Product
{
    /// <summary>
    /// Connects by trimmed, lower-cased server and database joined with a bar, so " (LOCAL)" with
    /// "Firma" and "(local)" with "firma" reach the same PodmiotNexo, which is created under a lock
    /// on a static map and wrapped in a new Uchwyt on each call; a blank server or database throws
    /// ArgumentException before any lookup. Uchwyt accepts only the fixed operator login and
    /// password. PodajObiektTypu casts the manager that PodmiotNexo registered under the requested
    /// interface type, so an unregistered type throws KeyNotFoundException. ObiektBiznesowy.Zapisz
    /// clears old errors, runs Sprawdz and calls Utrwal only when Sprawdz left none.
    /// </summary>
    public enum ProductId { Rewizor, Rachmistrz }
}

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        public string Serwer { get; private set; }
        public string Baza { get; private set; }

        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindows, string uzytkownik = null, string haslo = null)
        {
            return new DanePolaczenia { Serwer = serwer, Baza = baza };
        }
    }

    public class MenedzerPolaczen
    {
        private static readonly Dictionary<string, PodmiotNexo> podmioty = new Dictionary<string, PodmiotNexo>();

        public Uchwyt Polacz(DanePolaczenia dane, InsERT.Mox.Product.ProductId produkt)
        {
            if (string.IsNullOrWhiteSpace(dane.Serwer) || string.IsNullOrWhiteSpace(dane.Baza))
            {
                throw new ArgumentException("Nie podano serwera lub bazy danych podmiotu nexo.");
            }
            string klucz = dane.Serwer.Trim().ToLower() + "|" + dane.Baza.Trim().ToLower();
            lock (podmioty)
            {
                if (!podmioty.TryGetValue(klucz, out PodmiotNexo podmiot))
                {
                    podmiot = new PodmiotNexo(dane.Baza.Trim());
                    podmioty.Add(klucz, podmiot);
                }
                return new Uchwyt(podmiot);
            }
        }
    }

    public class Uchwyt : IDisposable
    {
        /// <summary>Jedyny operator podmiotu (README.md).</summary>
        public const string LoginOperatora = "Szef";
        public const string HasloOperatora = "robocze";

        private readonly PodmiotNexo podmiot;

        internal Uchwyt(PodmiotNexo podmiot)
        {
            this.podmiot = podmiot;
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return login == LoginOperatora && haslo == HasloOperatora;
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return SprawdzHaslo(login, haslo);
        }

        public T PodajObiektTypu<T>()
        {
            return (T)podmiot.Managery[typeof(T)];
        }

        public PolaczenieBazy PodajPolaczenie()
        {
            return new PolaczenieBazy(podmiot.Nazwa);
        }

        public void Dispose()
        {
        }
    }

    public class PolaczenieBazy
    {
        public PolaczenieBazy(string baza)
        {
            Database = baza;
        }

        public string Database { get; private set; }

        public void Close()
        {
        }
    }

    /// <summary>
    /// Zbiór zapisanych obiektów, jak tabela bazy podmiotu.
    /// </summary>
    public class ZbiorDanych<T>
    {
        internal readonly List<T> Lista = new List<T>();

        public IQueryable<T> Wszystkie()
        {
            return Lista.ToList().AsQueryable();
        }
    }

    public interface IObiektBiznesowy
    {
        /// <summary>Błędy walidacji z ostatniego nieudanego Zapisz.</summary>
        IEnumerable<string> Bledy { get; }
    }

    /// <summary>
    /// Obiekt edytowany w nexo: Zapisz sprawdza to, czego nexo by nie przyjęło, i zostawia błędy.
    /// </summary>
    public abstract class ObiektBiznesowy : IObiektBiznesowy, IDisposable
    {
        protected readonly List<string> bledy = new List<string>();

        public IEnumerable<string> Bledy
        {
            get { return bledy; }
        }

        public bool Zapisz()
        {
            bledy.Clear();
            Sprawdz();
            if (bledy.Count > 0)
            {
                return false;
            }
            Utrwal();
            return true;
        }

        protected abstract void Sprawdz();
        protected abstract void Utrwal();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Dane jednego podmiotu księgowego w pamięci, z danymi początkowymi nowego podmiotu.
    /// </summary>
    internal class PodmiotNexo
    {
        internal readonly string Nazwa;
        internal readonly Dictionary<Type, object> Managery = new Dictionary<Type, object>();
        internal int OstatnieId;

        internal PodmiotNexo(string nazwa)
        {
            Nazwa = nazwa;

            var panstwa = new Panstwa();
            panstwa.Dane.Lista.AddRange(new[]
            {
                new Panstwo { Nazwa = "Polska", KodPanstwaUE = "PL" },
                new Panstwo { Nazwa = "Niemcy", KodPanstwaUE = "DE" },
                new Panstwo { Nazwa = "Czechy", KodPanstwaUE = "CZ" },
                new Panstwo { Nazwa = "Francja", KodPanstwaUE = "FR" },
                new Panstwo { Nazwa = "Ukraina" },
            });
            var stawki = new StawkiVat();
            stawki.Dane.Lista.AddRange(new[]
            {
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "23", Nazwa = "23%" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "8", Nazwa = "8%" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "5", Nazwa = "5%" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "0", Nazwa = "0%" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "7", Nazwa = "7%" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "zw", Nazwa = "zwolniona" },
                new StawkaVat { Id = Guid.NewGuid(), Symbol = "nieop.", Nazwa = "nie podlega" },
            });
            var waluty = new InsERT.Moria.Waluty.Waluty();
            waluty.Dane.Lista.AddRange(new[]
            {
                new Waluta { Symbol = "PLN", Nazwa = "złoty polski", Aktywna = true },
                new Waluta { Symbol = "EUR", Nazwa = "euro", Aktywna = true },
                new Waluta { Symbol = "USD", Nazwa = "dolar amerykański", Aktywna = true },
                new Waluta { Symbol = "DEM", Nazwa = "marka niemiecka" },
            });
            var transakcje = new TransakcjeVAT();
            transakcje.Dane.Lista.AddRange(new[]
            {
                new TransakcjaVAT { Symbol = "KR", Nazwa = "krajowa", Aktywna = true },
                new TransakcjaVAT { Symbol = "WDT", Nazwa = "wewnątrzwspólnotowa dostawa towarów", Aktywna = true },
                new TransakcjaVAT { Symbol = "WNT", Nazwa = "wewnątrzwspólnotowe nabycie towarów", Aktywna = true },
                new TransakcjaVAT { Symbol = "EXP", Nazwa = "eksport towarów", Aktywna = true },
                new TransakcjaVAT { Symbol = "ARCH", Nazwa = "archiwalna" },
            });
            var rejestry = new RejestryVAT();
            rejestry.Dane.Lista.Add(new RejestrVAT { Symbol = "RS", Nazwa = "rejestr sprzedaży" });
            rejestry.Dane.Lista.Add(new RejestrVAT { Symbol = "RZ", Nazwa = "rejestr zakupów" });
            var kategorie = new KategorieKsiegowe();
            foreach (string nazwaKategorii in new[] { "Przychody ze sprzedaży", "Koszty działalności", "Zakup towarów" })
            {
                kategorie.Dane.Lista.Add(new KategoriaKsiegowa { Nazwa = nazwaKategorii });
            }
            var mojaFirma = new Podmiot { NazwaSkrocona = "Moja firma", NIP = "1112223344", PanstwoRejestracji = panstwa.Dane.Lista[0] };

            Managery[typeof(IPanstwa)] = panstwa;
            Managery[typeof(IStawkiVat)] = stawki;
            Managery[typeof(IWaluty)] = waluty;
            Managery[typeof(ITransakcjeVAT)] = transakcje;
            Managery[typeof(IRejestryVAT)] = rejestry;
            Managery[typeof(IKategorieKsiegowe)] = kategorie;
            Managery[typeof(IRodzajeKontaktu)] = new RodzajeKontaktu();
            Managery[typeof(IPodmioty)] = new Podmioty(this, new MojaFirma { Dane = mojaFirma }, panstwa.Dane.Lista[0]);
            Managery[typeof(IZapisyWEwidencjiVAT)] = new ZapisyWEwidencjiVAT(this, stawki, waluty.Dane.Lista[0]);
        }
    }
}
