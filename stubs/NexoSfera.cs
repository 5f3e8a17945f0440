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
            foreach (var p in new[] { "Polska|PL", "Niemcy|DE", "Czechy|CZ", "Francja|FR", "Ukraina|" })
            {
                panstwa.Dane.Lista.Add(new Panstwo { Nazwa = p.Split('|')[0], KodPanstwaUE = p.Split('|')[1] });
            }
            var stawki = new StawkiVat();
            foreach (var s in new[] { "23|23%", "8|8%", "5|5%", "0|0%", "7|7%", "zw|zwolniona", "nieop.|nie podlega" })
            {
                stawki.Dane.Lista.Add(new StawkaVat { Id = Guid.NewGuid(), Symbol = s.Split('|')[0], Nazwa = s.Split('|')[1] });
            }
            var waluty = new InsERT.Moria.Waluty.Waluty();
            foreach (var w in new[] { "PLN|złoty polski|1", "EUR|euro|1", "USD|dolar amerykański|1", "DEM|marka niemiecka|0" })
            {
                waluty.Dane.Lista.Add(new Waluta { Symbol = w.Split('|')[0], Nazwa = w.Split('|')[1], Aktywna = w.Split('|')[2] == "1" });
            }
            var transakcje = new TransakcjeVAT();
            foreach (var t in new[] { "KR|krajowa|1", "WDT|wewnątrzwspólnotowa dostawa towarów|1", "WNT|wewnątrzwspólnotowe nabycie towarów|1", "EXP|eksport towarów|1", "ARCH|archiwalna|0" })
            {
                transakcje.Dane.Lista.Add(new TransakcjaVAT { Symbol = t.Split('|')[0], Nazwa = t.Split('|')[1], Aktywna = t.Split('|')[2] == "1" });
            }
            var rejestry = new RejestryVAT();
            foreach (var r in new[] { "RS|rejestr sprzedaży", "RZ|rejestr zakupów" })
            {
                rejestry.Dane.Lista.Add(new RejestrVAT { Symbol = r.Split('|')[0], Nazwa = r.Split('|')[1] });
            }
            var kategorie = new KategorieKsiegowe();
            foreach (var k in new[] { "Przychody ze sprzedaży", "Koszty działalności", "Zakup towarów" })
            {
                kategorie.Dane.Lista.Add(new KategoriaKsiegowa { Nazwa = k });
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
