using System;
using System.Collections.Generic;
using System.Linq;

namespace Nexo_Importer
{
    public enum EKluczWyszukiwania { NIP, Symbol, Nazwa, Email, PW }
    public enum ERodzajOperacji { Import }
    public enum ERodzajEwidencji { Sprzedaz, Zakup }
    public enum EStatusKsiegowy { Opisany, Nieopisany, NiePodlegaKsiegowaniu, Brak }
    public enum ERodzajZakupu { Inwestycyjne, Kosztowe, Zaopatrzeniowe }
    public enum EStatusOperacji { Dodano, Blad }

    /// <summary>
    /// Jeden wiersz siatki mapowania: kolumna z pliku i wybrane dla niej pole nexo.
    /// </summary>
    public class DGVRow
    {
        public string ColExcel { get; set; }
        public SchematRow schemat { get; set; }
    }

    public class SchematRow
    {
        public List<string> ListaPolTw { get; set; }
        public string WybranePole { get; set; }
    }

    /// <summary>
    /// Dane połączenia wpisane w oknie startowym; MainWindow przekazuje je do UruchomSfere.
    /// Program: 0 - Rewizor, każda inna wartość - Rachmistrz.
    /// </summary>
    public static class DanePolaczeniaZeStartu
    {
        public static string Serwer;
        public static string Baza;
        public static int Program;
        public static string LoginNexo;
        public static string HasloNexo;
        public static bool Autentykacja;
        public static string BazaUser;
        public static string BazaPassword;
    }

    /// <summary>
    /// Wynik importu jednego wiersza arkusza, pokazywany w raporcie.
    /// </summary>
    public class WynikOperacji
    {
        public int WierszExcela { get; set; }
        public string Dokument { get; set; }
        public string Nazwa { get; set; }
        public EStatusOperacji Status { get; set; }
        public string Bledy { get; set; }
        public string PW { get; set; }

        /// <summary>
        /// Dopisuje błędy operacji cząstkowej i przejmuje jej PW, gdy je podano (WczytajDanePodmiotu
        /// zwraca wartość "Podmiot-PW" tylko w PW wyniku).
        /// </summary>
        public void DodajBledyPodOperacji(WynikOperacji operacja)
        {
            Bledy += operacja.Bledy;
            if (operacja.PW != null)
            {
                PW = operacja.PW;
            }
        }
    }

    public class PreKontrahent
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string NrLokalu { get; set; }
        public string KodPocztowy { get; set; }
        public string Miejscowosc { get; set; }
        public string Panstwo { get; set; }
        public string REGON { get; set; }
        public string Email { get; set; }
        public string Telefon { get; set; }

        /// <summary>
        /// 10-cyfrowy NIP w postaci 123-456-78-90; każda inna wartość bez zmian.
        /// </summary>
        public string NIP_Sformatowany()
        {
            if (NIP != null && NIP.Length == 10 && NIP.All(char.IsDigit))
            {
                return long.Parse(NIP).ToString("000-000-00-00");
            }
            return NIP;
        }
    }

    /// <summary>
    /// Kwoty i stawka z arkusza; null oznacza, że plik ich nie podał.
    /// </summary>
    public class PrePozycje
    {
        public Guid? StawkaVatId { get; set; }
        public string StawkaVAT_Str { get; set; }
        public decimal? WartoscNetto { get; set; }
        public decimal? WartoscVat { get; set; }
        public decimal? WartoscBrutto { get; set; }

        public decimal? Vat23_WartoscNetto { get; set; }
        public decimal? Vat23_WartoscVat { get; set; }
        public decimal? Vat23_WartoscBrutto { get; set; }
        public decimal? Vat8_WartoscNetto { get; set; }
        public decimal? Vat8_WartoscVat { get; set; }
        public decimal? Vat8_WartoscBrutto { get; set; }
        public decimal? Vat5_WartoscNetto { get; set; }
        public decimal? Vat5_WartoscVat { get; set; }
        public decimal? Vat5_WartoscBrutto { get; set; }
        public decimal? Vat0_WartoscNetto { get; set; }
        public decimal? Vat0_WartoscVat { get; set; }
        public decimal? Vat0_WartoscBrutto { get; set; }
        public decimal? VatZW_WartoscNetto { get; set; }
        public decimal? VatZW_WartoscVat { get; set; }
        public decimal? VatZW_WartoscBrutto { get; set; }
        public decimal? Vat7_WartoscNetto { get; set; }
        public decimal? Vat7_WartoscVat { get; set; }
        public decimal? Vat7_WartoscBrutto { get; set; }
        public decimal? VatNP_WartoscNetto { get; set; }
        public decimal? VatNP_WartoscVat { get; set; }
        public decimal? VatNP_WartoscBrutto { get; set; }
    }
}
