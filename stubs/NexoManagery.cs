// Stand-in for nexo's Sfera: the managers that Uchwyt.PodajObiektTypu gives (InsERT.Moria.Klienci,
// .Slowniki, .Waluty, .EwidencjaVAT, .DokumentyDoKsiegowania, .PolaWlasne2), over the in-memory
// accounting entity of NexoSfera.cs.
using System.Linq;
using InsERT.Moria.DokumentyDoKsiegowania;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.Slowniki;

namespace InsERT.Moria.Sfera
{
    public class Slownik<T>
    {
        public ZbiorDanych<T> Dane { get; } = new ZbiorDanych<T>();
    }
}

namespace InsERT.Moria.Slowniki
{
    public interface IPanstwa { ZbiorDanych<Panstwo> Dane { get; } }
    public interface IStawkiVat { ZbiorDanych<StawkaVat> Dane { get; } }
    public interface IRodzajeKontaktu { IRodzajeKontaktuDaneDomyslne DaneDomyslne { get; } }

    public interface IRodzajeKontaktuDaneDomyslne
    {
        RodzajKontaktu Email { get; }
        RodzajKontaktu Telefon { get; }
    }

    internal class Panstwa : Slownik<Panstwo>, IPanstwa { }
    internal class StawkiVat : Slownik<StawkaVat>, IStawkiVat { }

    internal class RodzajeKontaktu : IRodzajeKontaktu, IRodzajeKontaktuDaneDomyslne
    {
        public IRodzajeKontaktuDaneDomyslne DaneDomyslne { get { return this; } }
        public RodzajKontaktu Email { get; } = new RodzajKontaktu { Id = 1, Nazwa = "E-mail" };
        public RodzajKontaktu Telefon { get; } = new RodzajKontaktu { Id = 2, Nazwa = "Telefon" };
    }
}

namespace InsERT.Moria.Waluty
{
    public interface IWaluty { ZbiorDanych<Waluta> Dane { get; } }
    internal class Waluty : Slownik<Waluta>, IWaluty { }
}

namespace InsERT.Moria.DokumentyDoKsiegowania
{
    public enum StatusKsiegowyDokumentuDoKsiegowania { Brak, Nieopisany, NiePodlegaKsiegowaniu, Opisany }

    public interface IKategorieKsiegowe { ZbiorDanych<KategoriaKsiegowa> Dane { get; } }
    internal class KategorieKsiegowe : Slownik<KategoriaKsiegowa>, IKategorieKsiegowe { }

    public class ObslugaDokumentuDoKsiegowania
    {
        private readonly ZapisWEwidencjiVAT zapis;

        internal ObslugaDokumentuDoKsiegowania(ZapisWEwidencjiVAT zapis)
        {
            this.zapis = zapis;
        }

        public void ZmienStatusKsiegowy(StatusKsiegowyDokumentuDoKsiegowania status)
        {
            zapis.StatusKsiegowy = status;
        }
    }
}

namespace InsERT.Moria.PolaWlasne2
{
    public interface IZaawansowanePoleWlasne { }
}

namespace InsERT.Moria.Klienci
{
    public interface IMojaFirma { Podmiot Dane { get; } }

    internal class MojaFirma : IMojaFirma
    {
        public Podmiot Dane { get; set; }
    }

    public interface IPodmioty
    {
        ZbiorDanych<Podmiot> Dane { get; }
        IPodmiot UtworzFirme();
        IPodmiot Znajdz(Podmiot podmiot);
        IMojaFirma ZnajdzMojaFirme();
    }

    public interface IPodmiot : IObiektBiznesowy, System.IDisposable
    {
        Podmiot Dane { get; }
        AdresPodmiotu DodajAdres();
        bool Zapisz();
    }

    internal class Podmioty : Slownik<Podmiot>, IPodmioty
    {
        private readonly PodmiotNexo podmiotNexo;
        private readonly IMojaFirma mojaFirma;
        private readonly Panstwo panstwoDomyslne;

        internal Podmioty(PodmiotNexo podmiotNexo, IMojaFirma mojaFirma, Panstwo panstwoDomyslne)
        {
            this.podmiotNexo = podmiotNexo;
            this.mojaFirma = mojaFirma;
            this.panstwoDomyslne = panstwoDomyslne;
        }

        public IMojaFirma ZnajdzMojaFirme()
        {
            return mojaFirma;
        }

        public IPodmiot UtworzFirme()
        {
            return new EdytorPodmiotu(this, new Podmiot { PanstwoRejestracji = panstwoDomyslne });
        }

        /// <summary>Edytor zapisanego podmiotu; zmiany trafiają wprost do danych podmiotu.</summary>
        public IPodmiot Znajdz(Podmiot podmiot)
        {
            return new EdytorPodmiotu(this, podmiot);
        }

        private class EdytorPodmiotu : ObiektBiznesowy, IPodmiot
        {
            private readonly Podmioty podmioty;

            public EdytorPodmiotu(Podmioty podmioty, Podmiot dane)
            {
                this.podmioty = podmioty;
                Dane = dane;
            }

            public Podmiot Dane { get; }

            /// <summary>Pierwszy dodany adres staje się adresem podstawowym.</summary>
            public AdresPodmiotu DodajAdres()
            {
                AdresPodmiotu adres = new AdresPodmiotu();
                if (Dane.AdresPodstawowy == null)
                {
                    Dane.AdresPodstawowy = adres;
                }
                return adres;
            }

            protected override void Sprawdz()
            {
                if (string.IsNullOrWhiteSpace(Dane.NazwaSkrocona))
                {
                    bledy.Add("Nazwa skrócona: pole jest wymagane.");
                }
                if (Dane.Sygnatura.PelnaSygnatura != "" && ZajetySymbol(Dane.Sygnatura.PelnaSygnatura))
                {
                    bledy.Add("Symbol: podmiot o symbolu \"" + Dane.Sygnatura.PelnaSygnatura + "\" już istnieje.");
                }
            }

            /// <summary>Nowy podmiot dostaje Id, a bez symbolu - kolejny wolny symbol liczbowy.</summary>
            protected override void Utrwal()
            {
                if (Dane.Id == 0)
                {
                    Dane.Id = ++podmioty.podmiotNexo.OstatnieId;
                    podmioty.Dane.Lista.Add(Dane);
                }
                for (int nr = 1; Dane.Sygnatura.PelnaSygnatura == ""; nr++)
                {
                    if (!ZajetySymbol(nr.ToString()))
                    {
                        Dane.Sygnatura.PelnaSygnatura = nr.ToString();
                    }
                }
            }

            private bool ZajetySymbol(string symbol)
            {
                return podmioty.Dane.Lista.Any(x => x != Dane && x.Sygnatura.PelnaSygnatura.ToLower() == symbol.ToLower());
            }
        }
    }
}

namespace InsERT.Moria.EwidencjaVAT
{
    public interface ITransakcjeVAT { ZbiorDanych<TransakcjaVAT> Dane { get; } }
    public interface IRejestryVAT { ZbiorDanych<RejestrVAT> Dane { get; } }
    internal class TransakcjeVAT : Slownik<TransakcjaVAT>, ITransakcjeVAT { }
    internal class RejestryVAT : Slownik<RejestrVAT>, IRejestryVAT { }

    public interface IZapisyWEwidencjiVAT
    {
        ZbiorDanych<ZapisWEwidencjiVAT> Dane { get; }
        IZapisWEwidencjiVAT Utworz();
    }

    public interface IBazowyZapisWEwidencjiVAT
    {
        ObslugaDokumentuDoKsiegowania ObslugaDokumentuDoKsiegowania { get; }
    }

    public interface IZapisWEwidencjiVAT : IBazowyZapisWEwidencjiVAT, IObiektBiznesowy, System.IDisposable
    {
        ZapisWEwidencjiVAT Dane { get; }
        void UstawPodmiot(Podmiot podmiot);
        void UtworzPozycjeDomyslne();
        bool Zapisz();
    }

    internal class ZapisyWEwidencjiVAT : Slownik<ZapisWEwidencjiVAT>, IZapisyWEwidencjiVAT
    {
        private readonly PodmiotNexo podmiotNexo;
        private readonly IStawkiVat stawki;
        private readonly Waluta walutaPodstawowa;

        internal ZapisyWEwidencjiVAT(PodmiotNexo podmiotNexo, IStawkiVat stawki, Waluta walutaPodstawowa)
        {
            this.podmiotNexo = podmiotNexo;
            this.stawki = stawki;
            this.walutaPodstawowa = walutaPodstawowa;
        }

        /// <summary>Nowy wpis sprzedaży w PLN (kurs 1) z datą wystawienia na dziś.</summary>
        public IZapisWEwidencjiVAT Utworz()
        {
            return new EdytorZapisu(this, new ZapisWEwidencjiVAT { Waluta = walutaPodstawowa });
        }

        private class EdytorZapisu : ObiektBiznesowy, IZapisWEwidencjiVAT
        {
            private readonly ZapisyWEwidencjiVAT zapisy;

            public EdytorZapisu(ZapisyWEwidencjiVAT zapisy, ZapisWEwidencjiVAT dane)
            {
                this.zapisy = zapisy;
                Dane = dane;
                ObslugaDokumentuDoKsiegowania = new ObslugaDokumentuDoKsiegowania(dane);
            }

            public ZapisWEwidencjiVAT Dane { get; }
            public ObslugaDokumentuDoKsiegowania ObslugaDokumentuDoKsiegowania { get; }

            public void UstawPodmiot(Podmiot podmiot)
            {
                Dane.Podmiot = podmiot;
            }

            /// <summary>Jedna pusta pozycja na każdą stawkę VAT.</summary>
            public void UtworzPozycjeDomyslne()
            {
                foreach (StawkaVat stawka in zapisy.stawki.Dane.Wszystkie())
                {
                    Dane.Pozycje.Add(new PozycjaZapisuVAT { Stawka = stawka, Stawka_Id = stawka.Id });
                }
            }

            protected override void Sprawdz()
            {
                if (string.IsNullOrWhiteSpace(Dane.NumerDokumentu))
                {
                    bledy.Add("Numer dokumentu: pole jest wymagane.");
                }
            }

            protected override void Utrwal()
            {
                if (Dane.Id == 0)
                {
                    Dane.Id = ++zapisy.podmiotNexo.OstatnieId;
                    zapisy.Dane.Lista.Add(Dane);
                }
            }
        }
    }
}
