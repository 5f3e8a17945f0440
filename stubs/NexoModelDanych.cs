// Stand-in for nexo's Sfera: the data model (InsERT.Moria.ModelDanych) of the in-memory
// accounting entity, with the members that the importer reads and writes. Strings and nested
// objects that the importer's queries read through are never null.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.DokumentyDoKsiegowania;

namespace InsERT.Moria.ModelDanych
{
    public class Podmiot
    {
        private string nip = "";

        public int Id { get; set; }
        public bool Aktywny { get; set; } = true;
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();
        public string NazwaSkrocona { get; set; } = "";
        public Firma Firma { get; set; } = new Firma();
        public Panstwo PanstwoRejestracji { get; set; }
        public AdresPodmiotu AdresPodstawowy { get; set; }
        public ICollection<Kontakt> Kontakty { get; set; } = new List<Kontakt>();
        public PolaWlasnePodmiotu PolaWlasne { get; set; } = new PolaWlasnePodmiotu();

        /// <summary>NIP przechowywany bez kresek i spacji.</summary>
        public string NIP
        {
            get { return nip; }
            set { nip = (value ?? "").Replace("-", "").Replace(" ", ""); }
        }

        public string NIPSformatowany
        {
            get { return nip.Length == 10 && nip.All(char.IsDigit) ? long.Parse(nip).ToString("000-000-00-00") : nip; }
        }

        /// <summary>Kod kraju rejestracji z NIP-em, np. PL1234567890.</summary>
        public string NIPUE
        {
            get { return nip == "" ? "" : (PanstwoRejestracji?.KodPanstwaUE ?? "") + nip; }
        }
    }

    public class Sygnatura
    {
        public string PelnaSygnatura { get; set; } = "";
    }

    public class Firma
    {
        public string Nazwa { get; set; } = "";
        public string REGON { get; set; } = "";
    }

    public class AdresPodmiotu
    {
        public string Nazwa { get; set; } = "";
        public SzczegolyAdresu Szczegoly { get; set; } = new SzczegolyAdresu();
        public Panstwo Panstwo { get; set; }
    }

    public class SzczegolyAdresu
    {
        public string Ulica { get; set; } = "";
        public string NrDomu { get; set; } = "";
        public string NrLokalu { get; set; } = "";
        public string KodPocztowy { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
    }

    public class Kontakt
    {
        public RodzajKontaktu Rodzaj { get; set; } = new RodzajKontaktu();
        public string Wartosc { get; set; } = "";
        public bool Podstawowy { get; set; }
    }

    public class RodzajKontaktu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; } = "";
    }

    public class PolaWlasnePodmiotu
    {
        public string PoleWlasne1 { get; set; } = "";
        public string PoleWlasne2 { get; set; } = "";
        public string PoleWlasne3 { get; set; } = "";
        public string PoleWlasne4 { get; set; } = "";
        public string PoleWlasne5 { get; set; } = "";
        public string PoleWlasne6 { get; set; } = "";
        public string PoleWlasne7 { get; set; } = "";
        public string PoleWlasne8 { get; set; } = "";
    }

    public class Panstwo
    {
        public string Nazwa { get; set; } = "";
        public string KodPanstwaUE { get; set; } = "";
    }

    public class StawkaVat
    {
        public Guid Id { get; set; }
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
    }

    public class Waluta
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public bool Aktywna { get; set; }
    }

    public class TransakcjaVAT
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public bool Aktywna { get; set; }
    }

    public class RejestrVAT
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
    }

    public class KategoriaKsiegowa
    {
        public string Nazwa { get; set; } = "";
    }

    public class OpisKsiegowy
    {
        public KategoriaKsiegowa KategoriaKsiegowa { get; set; }
        public string Opis { get; set; } = "";
    }

    /// <summary>
    /// Wpis do ewidencji VAT. TypEwidencji: 1 - sprzedaż, 2 - zakup.
    /// </summary>
    public class ZapisWEwidencjiVAT
    {
        private Waluta waluta;

        public int Id { get; set; }
        public int TypEwidencji { get; set; } = 1;
        public int RodzajZapisu { get; set; }
        public string NumerDokumentu { get; set; } = "";
        public DateTime DataWystawienia { get; set; } = DateTime.Today;
        public DateTime? DataZakonczeniaDostawy { get; set; }
        public DateTime? DataSprzedazyOtrzymania { get; set; }
        public DateTime? PreviewMinimalnyMiesiacNaliczenia { get; set; }
        public DateTime? PreviewMaksymalnyMiesiacNaliczenia { get; set; }
        public bool MetodaKasowa { get; set; }
        public bool WplywaNaRozliczenieVAT { get; set; } = true;
        public decimal? KwotaKosztuEksploatacjiPojazdu { get; set; }
        public bool NieDotyczyPaliwa { get; set; }
        public int? ProceduraJPK { get; set; }
        public int? GrupaTowarowIUslugJPK { get; set; }
        public int TypDokumentuJPK { get; set; }
        public Podmiot Podmiot { get; set; }
        public DaneDodatkoweZapisuVAT DaneDodatkowe { get; set; } = new DaneDodatkoweZapisuVAT();
        public OpisKsiegowy OpisKsiegowy { get; set; } = new OpisKsiegowy();
        public List<PozycjaZapisuVAT> Pozycje { get; set; } = new List<PozycjaZapisuVAT>();
        public StatusKsiegowyDokumentuDoKsiegowania StatusKsiegowy { get; set; }

        /// <summary>
        /// Waluta wpisu. Stand-in nie ma tabeli kursów: PLN ma kurs 1, inna waluta zostawia kurs 0
        /// do podania w kolumnie "Waluta kurs".
        /// </summary>
        public Waluta Waluta
        {
            get { return waluta; }
            set
            {
                waluta = value;
                DaneDodatkowe.Kurs = value.Symbol == "PLN" ? 1 : 0;
            }
        }
    }

    public class DaneDodatkoweZapisuVAT
    {
        public int? RodzajZakupu { get; set; }
        public TransakcjaVAT Transakcja { get; set; }
        public RejestrVAT Rejestr { get; set; }
        public int CelZakupu { get; set; }
        public decimal Kurs { get; set; }
        public string Opis { get; set; } = "";
    }

    public class PozycjaZapisuVAT
    {
        public StawkaVat Stawka { get; set; }
        public Guid? Stawka_Id { get; set; }
        public decimal Netto { get; set; }
        public decimal VAT { get; set; }
        public decimal Brutto { get; set; }
        public decimal NettoWWalucie { get; set; }
        public decimal VATWWalucie { get; set; }
        public decimal BruttoWWalucie { get; set; }
        public DanePozycjiZapisuVAT DaneDodatkowe { get; set; } = new DanePozycjiZapisuVAT();
    }

    public class DanePozycjiZapisuVAT
    {
        public int? RodzajZakupu { get; set; }
        public TransakcjaVAT Transakcja { get; set; }
    }
}
