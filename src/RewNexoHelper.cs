/*
 * Imports rows of tabular data into an accounting database through the InsERT nexo Sfera API. It
 * opens a session and logs in, turns per-column cell text into counterparty drafts, VAT-register
 * entries and line amounts, and finds, creates or updates counterparties. UruchomSfere must run
 * first: it sets the session handle, then PrzygotujManagery fills the shared manager fields that
 * every lookup and save reads. The per-column methods take a column name and a cell value, ignore
 * unknown columns and blank cells, and report bad values by throwing exceptions whose messages
 * name the column. PreKontrahent drafts filled by WczytajDanePodmiotu are what ZnajdzPodmiot,
 * DodajPodmiot and AktualizujPodmiot read, and Zamknij ends the session.
 */
using InsERT.Moria.EwidencjaVAT;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Slowniki;
using InsERT.Moria.Sfera;
using InsERT.Moria.Waluty;
using System;
using System.Globalization;
using System.Linq;

namespace Nexo_Importer
{
    /// <summary>
    /// Keeps one session and its managers as public mutable fields, so an instance serves one
    /// connection at a time. The fields stay null until UruchomSfere succeeds, and every method
    /// that reads them assumes that has already happened.
    /// </summary>
    public class RewNexoHelper
    {
        /// <summary>
        /// Session handle returned by MenedzerPolaczen.Polacz. Every manager below is obtained from
        /// it, and AktualizujPodmiot and ZnajdzCeche also request fresh managers from it directly.
        /// Zamknij closes its connection and disposes it but leaves the reference in place.
        /// </summary>
        public Uchwyt sfera;
        /// <summary>
        /// Counterparty manager. DodajPodmiot creates companies through it, and both DodajPodmiot
        /// and ZnajdzPodmiot query its Dane collection, either for the Id of a freshly saved record
        /// or for a search key.
        /// </summary>
        public IPodmioty managerPodmiotow;
        /// <summary>
        /// Default contact kinds. DodajPodmiot takes the Email and Telefon entries from here to
        /// type new Kontakt records, while AktualizujPodmiot reads the same defaults into a local
        /// variable of the same name instead.
        /// </summary>
        public IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager;
        /// <summary>
        /// Country dictionary that DodajPodmiot searches by lowercased name or EU country code.
        /// </summary>
        public IPanstwa panstwaManager;
        public IZapisyWEwidencjiVAT managerEwidencjiVAT;
        /// <summary>
        /// Currency dictionary searched by the "Waluta" column in ZnajdzCeche, limited there to
        /// active currencies.
        /// </summary>
        public IWaluty walutyManager;
        /// <summary>
        /// VAT rate dictionary that PobierzStawkeVat searches by symbol or name to turn cell text
        /// into a rate Id.
        /// </summary>
        public IStawkiVat stawkiVatManager;
        /// <summary>
        /// Accounting categories that the "Kategoria księgowa" column in ZnajdzCeche searches by
        /// name.
        /// </summary>
        public InsERT.Moria.DokumentyDoKsiegowania.IKategorieKsiegowe kategorieKsiegoweManager;

        /// <summary>
        /// Builds the connection data, connects as the product chosen by program, verifies the
        /// operator's password, logs the operator in and then prepares the managers. Connection
        /// failures are rethrown as new exceptions carrying guidance text, and login failures throw
        /// ArgumentException. If anything throws, the manager fields keep whatever they held
        /// before.
        /// </summary>
        public void UruchomSfere(string serwer, string baza, int program, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            try
            {
                DanePolaczenia danePolaczenia;
                // With autentykacja true only server and database are passed and the flag requests
                // Windows authentication. With false the SQL user and password are passed too, and
                // the user defaults to "sa" when the caller gives none.
                if (autentykacja)
                {
                    danePolaczenia = DanePolaczenia.Jawne(
                        /*Serwer*/serwer,
                        /*Baza*/baza,
                        /*Autentykacja windows (nie potrzeba user/pass)*/ autentykacja);
                }
                else
                {
                    danePolaczenia = DanePolaczenia.Jawne(
                        /*Serwer*/serwer,
                        /*Baza*/baza,
                        /*Autentykacja windows (nie potrzeba user/pass)*/false,
                        /*Użytkownik MSSQL*/user,
                        /*Hasło MSSQL*/pass);
                }

                MenedzerPolaczen menedzerPolaczen = new MenedzerPolaczen();
                // Only 0 selects ProductId.Rewizor. Every other value, for example 1, 2 or -1,
                // connects as ProductId.Rachmistrz.
                if (program == 0)
                {
                    sfera = menedzerPolaczen.Polacz(danePolaczenia, InsERT.Mox.Product.ProductId.Rewizor);
                }
                else
                {
                    sfera = menedzerPolaczen.Polacz(danePolaczenia, InsERT.Mox.Product.ProductId.Rachmistrz);
                }
            }
            catch (Exception ex)
            {
                // This is an exact text comparison against the library's message in one language.
                // The same failure reported in another UI language, or with other wording, falls
                // into the else branch and gets the adapt-to-version guidance instead. Both
                // branches replace the original exception, so only its Message survives, not its
                // type or stack trace.
                if (ex.Message == "Ze względu na bieżący stan obiektu operacja jest nieprawidłowa.")
                {
                    throw new Exception("Prawdopodobnie wybrano zły program księgowy do uruchomienia.\n\nKomunikat z nexo: " + ex.Message);
                }
                else
                {
                    throw new Exception(ex.Message + "\n\nSpróbuj dostosować program do wybranego podmiotu.\nKliknij w przycisk \"Dostosuj do wersji podmiotu\".\n\nPamiętaj, że aby dostosowywanie przebiegło poprawnie należy przed tym uruchomić ten podmiot nexo na tym komputerze.");
                }
            }

            // Reached only when Polacz succeeded, because the catch above always rethrows.
            // Checking the password before logging in gives a wrong password its own message, and
            // a false from ZalogujOperatora after a passing check is reported separately, with
            // text that points at a seat-count limit.
            bool result = sfera.SprawdzHaslo(login, loginPass);
            if (!result)
            {
                throw new ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika.");
            }
            result = sfera.ZalogujOperatora(login, loginPass);
            if (!result)
            {
                throw new ArgumentException("Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono liczbę stanowisk.");
            }
            // Must come after login, because the managers are fetched from the logged-in session.
            // Methods such as DodajPodmiot and PobierzStawkeVat dereference these fields without
            // null checks.
            PrzygotujManagery();
        }

        /// <summary>
        /// Fetches each manager from sfera and stores it in the shared fields, overwriting earlier
        /// values, so calling it again after reconnecting refreshes them. For contact kinds it
        /// stores the DaneDomyslne view, not the IRodzajeKontaktu manager itself. It needs sfera to
        /// be set.
        /// </summary>
        public void PrzygotujManagery()
        {
            managerPodmiotow = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            rodzajeKontaktuManager = sfera.PodajObiektTypu<IRodzajeKontaktu>().DaneDomyslne;
            panstwaManager = sfera.PodajObiektTypu<IPanstwa>();
            managerEwidencjiVAT = sfera.PodajObiektTypu<IZapisyWEwidencjiVAT>();
            walutyManager = sfera.PodajObiektTypu<IWaluty>();
            stawkiVatManager = sfera.PodajObiektTypu<InsERT.Moria.Slowniki.IStawkiVat>();
            kategorieKsiegoweManager = sfera.PodajObiektTypu<InsERT.Moria.DokumentyDoKsiegowania.IKategorieKsiegowe>();
        }

        /// <summary>
        /// Closes the session's database connection, then disposes the session. The connection is
        /// fetched from sfera, so it has to be closed before Dispose. Any exception is swallowed,
        /// so a call after a failed start or a second call shows nothing. sfera is not set to null,
        /// so it still points at the disposed session afterwards.
        /// </summary>
        public void Zamknij()
        {
            try
            {
                if (sfera != null)
                {
                    sfera.PodajPolaczenie().Close();
                    sfera.Dispose();
                }
            }
            catch
            {

            }
        }

        #region Podmiot
        /// <summary>
        /// Creates a company from a PreKontrahent draft, saves it and returns the stored Podmiot
        /// re-read by Id. Only non-blank draft fields are copied, and Nazwa fills the short name,
        /// the company name and the new address name. Email and Telefon are normalised in place, so
        /// the caller's draft changes. Every error, including save validation, comes out as an
        /// Exception whose message starts with "Błąd dodawania podmiotu: ".
        /// </summary>
        public Podmiot DodajPodmiot(PreKontrahent preKh)
        {
            try
            {
                InsERT.Moria.Klienci.IPodmiot managerPodmiotu = managerPodmiotow.UtworzFirme();
                // Symbol becomes the full signature only when given. Otherwise the new company
                // keeps whatever signature it gets by default.
                if (!string.IsNullOrWhiteSpace(preKh.Symbol))
                {
                    managerPodmiotu.Dane.Sygnatura.PelnaSygnatura = preKh.Symbol;
                }
                managerPodmiotu.Dane.NazwaSkrocona = preKh.Nazwa;
                managerPodmiotu.Dane.Firma.Nazwa = preKh.Nazwa;
                if (!string.IsNullOrWhiteSpace(preKh.NIP))
                {
                    // The result of the draft's NIP_Sformatowany is stored, not the raw NIP text.
                    // AktualizujPodmiot stores the raw text instead.
                    managerPodmiotu.Dane.NIP = preKh.NIP_Sformatowany();
                }
                // One address is added for every new company, even when all address fields are
                // blank. The country branch below writes to AdresPodstawowy, so it relies on this
                // call having supplied one.
                AdresPodmiotu nowyAdres = managerPodmiotu.DodajAdres();
                if (!string.IsNullOrWhiteSpace(preKh.Nazwa))
                {
                    nowyAdres.Nazwa = preKh.Nazwa;
                }
                if (!string.IsNullOrWhiteSpace(preKh.Ulica))
                {
                    nowyAdres.Szczegoly.Ulica = preKh.Ulica;
                }
                if (!string.IsNullOrWhiteSpace(preKh.NrDomu))
                {
                    nowyAdres.Szczegoly.NrDomu = preKh.NrDomu;
                }
                if (!string.IsNullOrWhiteSpace(preKh.NrLokalu))
                {
                    nowyAdres.Szczegoly.NrLokalu = preKh.NrLokalu;
                }
                if (!string.IsNullOrWhiteSpace(preKh.KodPocztowy))
                {
                    nowyAdres.Szczegoly.KodPocztowy = preKh.KodPocztowy;
                }
                if (!string.IsNullOrWhiteSpace(preKh.Miejscowosc))
                {
                    nowyAdres.Szczegoly.Miejscowosc = preKh.Miejscowosc;
                }

                if (!string.IsNullOrWhiteSpace(preKh.Panstwo))
                {
                    // Only the database side is lowercased, and the draft value is compared as
                    // stored, so it must already be lowercase and trimmed. WczytajDanePodmiotu
                    // does this for "Podmiot-Kraj": a cell " PL " becomes "pl" and matches a
                    // country whose KodPanstwaUE is "PL". A draft value holding capitals would
                    // never match, and the method would throw.
                    Panstwo panstwo = panstwaManager.Dane.Wszystkie().FirstOrDefault(x => x.Nazwa.ToLower() == preKh.Panstwo || x.KodPanstwaUE.ToLower() == preKh.Panstwo);
                    if (panstwo != null)
                    {
                        // The same country becomes both the registration country and the country
                        // of the primary address.
                        managerPodmiotu.Dane.PanstwoRejestracji = panstwo;
                        managerPodmiotu.Dane.AdresPodstawowy.Panstwo = panstwo;
                    }
                    else
                    {
                        // The editor is disposed before throwing. The outer catch then prefixes
                        // the text, so the caller sees "Błąd dodawania podmiotu: Nie znaleziono
                        // państwa o nazwie ...".
                        managerPodmiotu.Dispose();
                        throw new Exception("Nie znaleziono państwa o nazwie \"" + preKh.Panstwo + "\"");
                    }
                }
                if (!string.IsNullOrWhiteSpace(preKh.REGON))
                {
                    managerPodmiotu.Dane.Firma.REGON = preKh.REGON;
                }
                if (!string.IsNullOrWhiteSpace(preKh.Email))
                {
                    // All spaces are removed and the address is cut to 128 characters before it is
                    // stored. The shortened value is also written back into the caller's draft.
                    preKh.Email = preKh.Email.Replace(" ", "");
                    if (preKh.Email.Length > 128)
                    {
                        preKh.Email = preKh.Email.Substring(0, 128);
                    }

                    // The contact is added to the collection first and typed afterwards. Both the
                    // e-mail and the phone contact are marked Podstawowy, so a company given both
                    // gets two primary contacts of different kinds.
                    Kontakt kontakt = new Kontakt();
                    managerPodmiotu.Dane.Kontakty.Add(kontakt);
                    kontakt.Rodzaj = rodzajeKontaktuManager.Email;
                    kontakt.Wartosc = preKh.Email;
                    kontakt.Podstawowy = true;
                }
                if (!string.IsNullOrWhiteSpace(preKh.Telefon))
                {
                    // Spaces and dashes are removed before the 128-character cut, so "12 34-56" is
                    // stored as "123456". The cleaned text also replaces the draft's Telefon.
                    preKh.Telefon = preKh.Telefon.Replace(" ", "").Replace("-", "");
                    if (preKh.Telefon.Length > 128)
                    {
                        preKh.Telefon = preKh.Telefon.Substring(0, 128);
                    }

                    Kontakt kontakt = new Kontakt();
                    managerPodmiotu.Dane.Kontakty.Add(kontakt);
                    kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                    kontakt.Wartosc = preKh.Telefon;
                    kontakt.Podstawowy = true;
                }

                // On success the Id is read before Dispose and the record is fetched again from
                // managerPodmiotow.Dane, so the caller gets an entity from the shared manager and
                // not from the disposed editor. On failure WypiszBledy runs first,
                // Rozszerzenia.getBledy is read afterwards as the exception text, and then the
                // editor is disposed.
                if (managerPodmiotu.Zapisz())
                {
                    int idKh = managerPodmiotu.Dane.Id;
                    managerPodmiotu.Dispose();
                    return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Id == idKh);
                }   
                else
                {
                    managerPodmiotu.WypiszBledy();
                    Exception ex = new Exception(Rozszerzenia.getBledy());
                    managerPodmiotu.Dispose();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd dodawania podmiotu: " + ex.Message);
            }        
        }

        /// <summary>
        /// Copies one cell into the counterparty draft, chosen by the column name in parametr;
        /// blank cells and unknown column names change nothing. Text fields are cut to fixed
        /// lengths before storing: Symbol 64, Nazwa 255, Ulica 64, Miejscowosc 64, REGON 20, and
        /// NrDomu, NrLokalu and KodPocztowy 10. Email and Telefon are stored uncut here and
        /// shortened later by DodajPodmiot. The returned WynikOperacji carries only text added to
        /// Bledy and the custom-field value in PW; other failures are thrown with the column name
        /// in the message.
        /// </summary>
        public WynikOperacji WczytajDanePodmiotu(string parametr, string wartosc, PreKontrahent kh)
        {
            WynikOperacji wynik = new WynikOperacji();
            switch (parametr)
            {
                case "Podmiot-NIP":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The cut happens before separators are removed, so the 16-character
                            // limit counts spaces and dashes. For example "123-456-32-18" has 13
                            // characters, is kept whole and becomes "1234563218".
                            if (wartosc.Length > 16)
                            {
                                wartosc = wartosc.Substring(0, 16);
                            }
                            wartosc = wartosc.Trim().Replace(" ", "").Replace("-", "");
                            try
                            {
                                // Text that parses as a non-negative long under NumberStyles.Float
                                // is rewritten in plain digits, so a spreadsheet value such as
                                // "1E3" becomes "1000". Text that does not parse, such as a NIP
                                // with a letter prefix, is stored as cleaned. Negative numbers
                                // fail the liczba > -1 test and are stored unchanged.
                                if (long.TryParse(wartosc, NumberStyles.Float, CultureInfo.CurrentCulture, out long liczba) && liczba > -1)
                                {
                                    wartosc = liczba.ToString();
                                }
                                kh.NIP = wartosc;
                            }
                            catch
                            {
                                wynik.Bledy += "Błędny NIP.\n";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-NIP: " + ex.Message);
                    }
                    break;
                case "Podmiot-Symbol":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 64)
                            {
                                wartosc = wartosc.Substring(0, 64);
                            }
                            // Symbols beginning with "0" skip numeric normalisation, which would
                            // turn "007" into "7". Other numeric symbols are rewritten through
                            // long, so "1E3" is stored as "1000", and non-numeric symbols are kept
                            // as given. Unlike NIP, the symbol is not trimmed here.
                            if (wartosc.StartsWith("0"))
                            {
                                kh.Symbol = wartosc;
                            }
                            else
                            {
                                try
                                {
                                    if (long.TryParse(wartosc, NumberStyles.Float, CultureInfo.CurrentCulture, out long liczba) && liczba > -1)
                                    {
                                        wartosc = liczba.ToString();
                                    }
                                    kh.Symbol = wartosc;
                                }
                                catch
                                {
                                    wynik.Bledy += "Błędny Symbol.\n";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Symbol: " + ex.Message);
                    }
                    break;
                // The name keeps its spacing and case. DodajPodmiot uses it for the short name,
                // the company name and the address name, and ZnajdzPodmiot compares it to the
                // short name, ignoring case.
                case "Podmiot-Nazwa":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 255)
                            {
                                wartosc = wartosc.Substring(0, 255);
                            }
                            try
                            {
                                kh.Nazwa = wartosc;
                            }
                            catch (Exception ex)
                            {
                                wynik.Bledy = wynik.Bledy + "Będna Nazwa: " + ex.Message + "\n";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Nazwa: " + ex.Message);
                    }
                    break;
                // The address columns differ only in their length limit. Each stores the cell text
                // as given, without trimming, and DodajPodmiot and AktualizujPodmiot later copy
                // only non-blank ones.
                case "Podmiot-Ulica":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 64)
                            {
                                wartosc = wartosc.Substring(0, 64);
                            }
                            kh.Ulica = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Ulica: " + ex.Message);
                    }
                    break;
                case "Podmiot-Nr domu":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 10)
                            {
                                wartosc = wartosc.Substring(0, 10);
                            }
                            kh.NrDomu = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Nr domu: " + ex.Message);
                    }
                    break;
                case "Podmiot-Nr lokalu":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 10)
                            {
                                wartosc = wartosc.Substring(0, 10);
                            }
                            kh.NrLokalu = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Nr lokalu: " + ex.Message);
                    }
                    break;
                case "Podmiot-Kod pocztowy":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 10)
                            {
                                wartosc = wartosc.Substring(0, 10);
                            }
                            kh.KodPocztowy = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Kod pocztowy: " + ex.Message);
                    }
                    break;
                case "Podmiot-Miejscowość":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 64)
                            {
                                wartosc = wartosc.Substring(0, 64);
                            }
                            kh.Miejscowosc = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Miejscowość: " + ex.Message);
                    }
                    break;
                case "Podmiot-Kraj":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // Lowercased and trimmed here because DodajPodmiot compares this text
                            // against lowercased country names and EU codes without lowercasing it
                            // again.
                            wartosc = wartosc.ToLower().Trim();
                            kh.Panstwo = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Kraj: " + ex.Message);
                    }
                    break;
                case "Podmiot-REGON":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (wartosc.Length > 20)
                            {
                                wartosc = wartosc.Substring(0, 20);
                            }
                            kh.REGON = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-REGON: " + ex.Message);
                    }
                    break;
                // E-mail and phone are stored raw. Removing spaces, removing dashes from phones
                // and cutting to 128 characters happen only when DodajPodmiot builds the contacts.
                case "Podmiot-Email":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            kh.Email = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Email: " + ex.Message);
                    }
                    break;
                case "Podmiot-Telefon":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            kh.Telefon = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-Telefon: " + ex.Message);
                    }
                    break;
                case "Podmiot-PW":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The custom-field value goes into the result, not the draft.
                            // ZnajdzPodmiot receives it through its separate pw parameter when
                            // searching by PW.
                            wynik.PW = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Podmiot-PW: " + ex.Message);
                    }
                    break;
            }
            return wynik;
        }

        /// <summary>
        /// Looks up an active counterparty by the key set in
        /// WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu and returns the first match. It returns
        /// null when nothing matches or when the key is none of the five handled ones. A blank
        /// search value throws instead of returning null, which lets a caller tell "not found" from
        /// "nothing to search by". Every exception, including the ones thrown here, is wrapped with
        /// "Błąd podczas wyszukiwania podmiotu: ".
        /// </summary>
        public Podmiot ZnajdzPodmiot(PreKontrahent kh, string pw = null)
        {
            try
            {
                if (WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu == EKluczWyszukiwania.Symbol)
                {
                    string wartosc = kh.Symbol?.ToLower();
                    if (string.IsNullOrWhiteSpace(wartosc))
                    {
                        throw new Exception("Wybrano rozpoznawanie wg Symbolu, a w pliku symbol podmiotu jest pusty");
                    }
                    else
                    {
                        // Compares the whole signature ignoring case and skips inactive records.
                        // Partial matches do not count.
                        return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Aktywny && x.Sygnatura.PelnaSygnatura.ToLower() == wartosc);
                    }
                }
                else if (WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu == EKluczWyszukiwania.NIP)
                {
                    // The draft NIP loses spaces and dashes, but stored values are only
                    // lowercased, so the draft is tried against the plain, formatted and EU forms
                    // in turn. For example a draft "123-456-32-18" becomes "1234563218" and
                    // matches a record whose NIP field holds "1234563218", even if its
                    // NIPSformatowany contains dashes.
                    string wartosc = kh.NIP?.ToLower()?.Replace(" ", "")?.Replace("-", "");
                    if (string.IsNullOrWhiteSpace(wartosc))
                    {
                        throw new Exception("Wybrano rozpoznawanie wg NIP, a w pliku NIP podmiotu jest pusty");
                    }
                    else
                    {
                        return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Aktywny && (x.NIP.ToLower() == wartosc || x.NIPSformatowany.ToLower() == wartosc || x.NIPUE.ToLower() == wartosc));
                    }
                }
                else if (WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu == EKluczWyszukiwania.Nazwa)
                {
                    string wartosc = kh.Nazwa?.ToLower();
                    if (string.IsNullOrWhiteSpace(wartosc)){
                        throw new Exception("Wybrano rozpoznawanie wg Nazwy, a w pliku nazwa podmiotu jest pusta");
                    }
                    else
                    {
                        // Matches the short name only, not the company's full name, in full and
                        // ignoring case.
                        return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Aktywny && x.NazwaSkrocona.ToLower() == wartosc);
                    }
                }
                else if (WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu == EKluczWyszukiwania.Email)
                {
                    string wartosc = kh.Email?.ToLower();
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        // A contact of any kind whose value equals the address, ignoring case,
                        // counts as a match. The contact kind is not checked.
                        return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Aktywny && 
                            x.Kontakty.Any(k => k.Wartosc.ToLower() == wartosc));
                    }
                    else
                    {
                        throw new Exception("Wybrano rozpoznawanie podmiotów wg adresu Email, a w pliku nie podano adresu Email");
                    }
                }
                else if (WyszukiwaczUstawienia.KluczWyszukiwaniaPodmiotu == EKluczWyszukiwania.PW)
                {
                    // Compared case-sensitively against all eight custom fields, so pw "A1"
                    // matches a record whose PoleWlasne5 is "A1" but not one holding "a1". Unlike
                    // the other keys, the value comes from the pw argument and not from the draft.
                    string wartosc = pw;
                    if (!string.IsNullOrEmpty(wartosc))
                    {
                        return managerPodmiotow.Dane.Wszystkie().FirstOrDefault(x => x.Aktywny &&
                            (x.PolaWlasne.PoleWlasne1 == wartosc || x.PolaWlasne.PoleWlasne2 == wartosc || x.PolaWlasne.PoleWlasne3 == wartosc || x.PolaWlasne.PoleWlasne4 == wartosc ||
                            x.PolaWlasne.PoleWlasne5 == wartosc || x.PolaWlasne.PoleWlasne6 == wartosc || x.PolaWlasne.PoleWlasne7 == wartosc || x.PolaWlasne.PoleWlasne8 == wartosc));
                    }
                    else
                    {
                        throw new Exception("Wybrano rozpoznawanie podmiotów wg Pola własnego, a w pliku nie podano żadnej wartości dla pola Podmiot-PW");
                    }
                }
                else
                {
                    return null;
                }
            }

            catch (Exception ex)
            {
                throw new Exception("Błąd podczas wyszukiwania podmiotu: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens an editor for an existing counterparty, overwrites only the fields that are
        /// non-blank in the draft, adds missing e-mail and phone contacts, saves, and returns the
        /// record re-read by Id. Nazwa updates only the short name, NIP is stored as given without
        /// formatting, and the country is not touched. All errors are rethrown with "Błąd podczas
        /// aktualizowania danych podmiotu: " in front, which also wraps the contact-specific
        /// messages.
        /// </summary>
        public Podmiot AktualizujPodmiot(Podmiot istniejacy, PreKontrahent noweDane)
        {
            IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager;
            try
            {
                // A fresh IPodmioty is taken from the session instead of the managerPodmiotow
                // field, and the saved record is read back from this same instance.
                InsERT.Moria.Klienci.IPodmioty managerKh = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
                InsERT.Moria.Klienci.IPodmiot managerPodmiotu = managerKh.Znajdz(istniejacy);

                if (!string.IsNullOrWhiteSpace(noweDane.Nazwa))
                {
                    managerPodmiotu.Dane.NazwaSkrocona = noweDane.Nazwa;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.NIP))
                {
                    managerPodmiotu.Dane.NIP = noweDane.NIP;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.Ulica))
                {
                    // Each address field creates an address when there is no primary one and then
                    // writes to AdresPodstawowy, relying on DodajAdres to leave it set. Once one
                    // field has created it, the later checks find it present and add nothing.
                    if (managerPodmiotu.Dane.AdresPodstawowy == null)
                    {
                        managerPodmiotu.DodajAdres();
                    }
                    managerPodmiotu.Dane.AdresPodstawowy.Szczegoly.Ulica = noweDane.Ulica;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.NrDomu))
                {
                    if (managerPodmiotu.Dane.AdresPodstawowy == null)
                    {
                        managerPodmiotu.DodajAdres();
                    }
                    managerPodmiotu.Dane.AdresPodstawowy.Szczegoly.NrDomu = noweDane.NrDomu;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.NrLokalu))
                {
                    if (managerPodmiotu.Dane.AdresPodstawowy == null)
                    {
                        managerPodmiotu.DodajAdres();
                    }
                    managerPodmiotu.Dane.AdresPodstawowy.Szczegoly.NrLokalu = noweDane.NrLokalu;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.KodPocztowy))
                {
                    if (managerPodmiotu.Dane.AdresPodstawowy == null)
                    {
                        managerPodmiotu.DodajAdres();
                    }
                    managerPodmiotu.Dane.AdresPodstawowy.Szczegoly.KodPocztowy = noweDane.KodPocztowy;
                }
                if (!string.IsNullOrWhiteSpace(noweDane.Miejscowosc))
                {
                    if (managerPodmiotu.Dane.AdresPodstawowy == null)
                    {
                        managerPodmiotu.DodajAdres();
                    }
                    managerPodmiotu.Dane.AdresPodstawowy.Szczegoly.Miejscowosc = noweDane.Miejscowosc;
                }

                // Default contact kinds are read again from the session into a local variable that
                // hides the field of the same name.
                rodzajeKontaktuManager = sfera.PodajObiektTypu<IRodzajeKontaktu>().DaneDomyslne;
                try
                {
                    if (!string.IsNullOrWhiteSpace(noweDane.Email))
                    {
                        // A contact is added only when none exists with the same value, ignoring
                        // case, and the same kind Id, so importing the same row again does not
                        // duplicate it. New contacts here are not marked Podstawowy and are not
                        // cut to 128 characters, unlike in DodajPodmiot.
                        if(!managerPodmiotu.Dane.Kontakty.Any(x=> x.Wartosc.ToLower() == noweDane.Email.ToLower() && x.Rodzaj.Id == rodzajeKontaktuManager.Email.Id))
                        {
                            Kontakt kontakt = new Kontakt();
                            managerPodmiotu.Dane.Kontakty.Add(kontakt);
                            kontakt.Wartosc = noweDane.Email;
                            kontakt.Rodzaj = rodzajeKontaktuManager.Email;
                        }                      
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Nie udało się dodać adresu e-mail - " + ex.Message);
                }
                try
                {
                    if (!string.IsNullOrWhiteSpace(noweDane.Telefon))
                    {
                        // Dashes and spaces are removed before the duplicate test, so "12 34-56"
                        // is checked and stored as "123456", and the draft's Telefon changes in
                        // place. An existing contact saved with spaces has different text and does
                        // not count as the same.
                        noweDane.Telefon = noweDane.Telefon.Replace("-", "").Replace(" ", "");
                        if (!managerPodmiotu.Dane.Kontakty.Any(x => x.Wartosc.ToLower() == noweDane.Telefon.ToLower() && x.Rodzaj.Id == rodzajeKontaktuManager.Telefon.Id))
                        {
                            Kontakt kontakt = new Kontakt();
                            managerPodmiotu.Dane.Kontakty.Add(kontakt);
                            kontakt.Wartosc = noweDane.Telefon;
                            kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Nie udało się dodać telefonu - " + ex.Message);
                }

                try
                {
                    // Failures while setting REGON are swallowed, so a rejected REGON leaves the
                    // previous value and does not stop the save.
                    if (!string.IsNullOrWhiteSpace(noweDane.REGON))
                    {
                        managerPodmiotu.Dane.Firma.REGON = noweDane.REGON;
                    }
                }
                catch (Exception)
                {

                }
                
                // Same sequence as DodajPodmiot. On success it reads the Id, disposes the editor
                // and fetches the record again; on failure it calls WypiszBledy, reads
                // Rozszerzenia.getBledy, disposes, and throws with that text.
                if (managerPodmiotu.Zapisz())
                {
                    int id = managerPodmiotu.Dane.Id;
                    if(managerPodmiotu != null)
                    {
                        managerPodmiotu.Dispose();
                    }
                    return managerKh.Dane.Wszystkie().FirstOrDefault(x => x.Id == id);
                }
                else
                {
                    managerPodmiotu.WypiszBledy();
                    string eks = Rozszerzenia.getBledy();
                    if (managerPodmiotu != null)
                    {
                        managerPodmiotu.Dispose();
                    }
                    throw new Exception(eks);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas aktualizowania danych podmiotu: " + ex.Message);
            }
        }
        #endregion

        #region Ewidencja

        /// <summary>
        /// Applies one named column to a VAT-register entry being built. The purchase/sales split
        /// is read once from TypEwidencji on entry, with 1 treated as sales and anything else as
        /// purchase. The "Rodzaj" column handled by ZnajdzRodzaj must therefore be applied first,
        /// or purchase-only and sales-only columns are judged by the entry's earlier type. Columns
        /// meant for the other kind are skipped silently. Blank cells and unknown columns change
        /// nothing, bad values throw with the column name, and the returned WynikOperacji is never
        /// filled.
        /// </summary>
        public WynikOperacji ZnajdzCeche(string parametr, string wartosc, IZapisWEwidencjiVAT zapisEwidVat)
        {
            WynikOperacji wynik = new WynikOperacji();

            ERodzajEwidencji rodzajEwidencji = zapisEwidVat.Dane.TypEwidencji == 1 ? ERodzajEwidencji.Sprzedaz : ERodzajEwidencji.Zakup;

            switch (parametr)
            {
                case "Dokument":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The document number is stored exactly as given, with no trimming or
                            // length limit here.
                            zapisEwidVat.Dane.NumerDokumentu = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania pola Dokument: " + ex.Message);
                    }
                    break;
                case "Data wystawienia":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // DateTime.TryParse uses the current culture, so the day and month
                            // order the cell must follow depends on the machine's regional
                            // settings.
                            if (DateTime.TryParse(wartosc, out DateTime data))
                            {
                                // MetodaKasowa is saved before the date is assigned and restored
                                // right after, so whatever the entry does to that flag when the
                                // issue date changes is undone. A value set earlier by "Rozlicz
                                // VAT po zapłacie" survives, and a later one still overrides it.
                                bool obecnaMetodaKasowa = zapisEwidVat.Dane.MetodaKasowa;
                                zapisEwidVat.Dane.DataWystawienia = data;
                                zapisEwidVat.Dane.MetodaKasowa = obecnaMetodaKasowa;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać daty z wartości \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Data wystawienia: " + ex.Message);
                    }
                    break;
                case "Data dostawy":
                    try //Zakończenie dostawy
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (DateTime.TryParse(wartosc, out DateTime data))
                            {
                                
                                // Each assignment has its own empty catch. If the entry rejects
                                // one of the two dates, the other is still set and no error
                                // reaches the caller.
                                try //Pod Zakończeniem dostawy kryje się data otrzymania
                                {
                                    zapisEwidVat.Dane.DataZakonczeniaDostawy = data;
                                }
                                catch (Exception)
                                {
                                }
                                try //Pod Data sprzedaży/otrzymania kryje się data wystawienia
                                {
                                    zapisEwidVat.Dane.DataSprzedazyOtrzymania = data;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać daty z wartości \"" + wartosc + "\"");
                            }

                        }
                    }

                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Data dostawy: " + ex.Message);
                    }
                    break;
                case "Miesiąc rozliczenia":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            if (DateTime.TryParse(wartosc, out DateTime data))
                            {
                                // Minimum and maximum are both set to the parsed date, pinning the
                                // settlement range to the single value taken from the cell.
                                zapisEwidVat.Dane.PreviewMinimalnyMiesiacNaliczenia = data;
                                zapisEwidVat.Dane.PreviewMaksymalnyMiesiacNaliczenia = data;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać daty z wartości \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Miesiąc rozliczenia: " + ex.Message);
                    }
                    break;
                case "Rozlicz VAT po zapłacie":
                    if (!string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            // GetBoolValue is told to throw on unrecognised text, so a value it
                            // does not know raises an error and does not leave the flag unchanged.
                            bool? czyRozliczacPoZaplacie = GetBoolValue(wartosc, true);
                            if (czyRozliczacPoZaplacie != null) zapisEwidVat.Dane.MetodaKasowa = czyRozliczacPoZaplacie.Value;

                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Metoda kasowa: " + ex.Message);
                        }
                    }
                    break;
                case "Wpływa na rozliczenie VAT":
                    if (!string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            bool? czyWplywaNaRozliczenie = GetBoolValue(wartosc, true);
                            if (czyWplywaNaRozliczenie != null) zapisEwidVat.Dane.WplywaNaRozliczenieVAT = czyWplywaNaRozliczenie.Value;

                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Wpływa na rozliczenie VAT: " + ex.Message);
                        }
                    }
                    break;
                case "Rodzaj zakupu":
                    try
                    {
                        if (rodzajEwidencji == ERodzajEwidencji.Zakup && !string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = wartosc.ToLower().Trim();
                            if (wartosc == "i" || wartosc == "inwestycyjne" || wartosc == "inwestycje")
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu = 1;
                                foreach (var pozycja in zapisEwidVat.Dane.Pozycje)
                                {
                                    pozycja.DaneDodatkowe.RodzajZakupu = 1;
                                }
                            }
                            else if (wartosc == "k" || wartosc == "kosztowe" || wartosc == "koszty")
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu = 3;
                                foreach (var pozycja in zapisEwidVat.Dane.Pozycje)
                                {
                                    pozycja.DaneDodatkowe.RodzajZakupu = 3;
                                }
                            }
                            else if (wartosc == "z" || wartosc == "zaopatrzeniowe" || wartosc == "zaopatrzenie")
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.RodzajZakupu = 2;
                                foreach (var pozycja in zapisEwidVat.Dane.Pozycje)
                                {
                                    pozycja.DaneDodatkowe.RodzajZakupu = 2;
                                }
                            }

                            else
                            {
                                throw new Exception("Nie rozpoznano rodzaju zakupu. Dostępne wartości: I/K/Z/Inwestycyjne/Kosztowe/Zaopatrzeniowe");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Rodzaj zakupu: " + ex.Message);
                    }
                    break;
                case "Transakcja":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // Only active transactions are searched, by symbol or name, trimmed
                            // and ignoring case. If several share a name, the first in the
                            // collection's order wins.
                            InsERT.Moria.ModelDanych.TransakcjaVAT transakcja = sfera.PodajObiektTypu<InsERT.Moria.EwidencjaVAT.ITransakcjeVAT>().Dane.Wszystkie().Where(x => x.Aktywna && (x.Symbol.ToLower() == wartosc.Trim().ToLower() || x.Nazwa.ToLower() == wartosc.Trim().ToLower())).FirstOrDefault();
                            if (transakcja != null)
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.Transakcja = transakcja;
                            }
                            else
                            {
                                throw new Exception("Nie znaleziono rodzaju transakcji o takim symbolu lub nazwie (\"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania pola Transakcja: " + ex.Message);
                    }
                    break;
                case "Rejestr":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            InsERT.Moria.ModelDanych.RejestrVAT rejestr = sfera.PodajObiektTypu<InsERT.Moria.EwidencjaVAT.IRejestryVAT>().Dane.Wszystkie().Where(x => x.Symbol.ToLower() == wartosc.Trim().ToLower() || x.Nazwa.ToLower() == wartosc.Trim().ToLower()).FirstOrDefault();
                            if (rejestr != null)
                            {
                                // The current transaction is saved before the register is assigned
                                // and put back right after, so a transaction chosen earlier by the
                                // "Transakcja" column survives the register change. Registers are
                                // matched by symbol or name with no active filter.
                                InsERT.Moria.ModelDanych.TransakcjaVAT transakcja = zapisEwidVat.Dane.DaneDodatkowe.Transakcja;
                                zapisEwidVat.Dane.DaneDodatkowe.Rejestr = rejestr;
                                zapisEwidVat.Dane.DaneDodatkowe.Transakcja = transakcja;
                            }
                            else
                            {
                                throw new Exception("Nie znaleziono Rejestru VAT o takim symbolu lub nazwie (\"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania pola Rejestr: " + ex.Message);
                    }
                    break;
                // Accepted as a known column name but has no effect on the entry.
                case "Eksploatacja pojazdu":
                    break;
                case "Eksploatacja pojazdu-kwota brutto":
                    try
                    {
                        // Purchase-only. On a sales entry even a blank cell is ignored, but on a
                        // purchase entry a blank cell throws, unlike most columns, which skip
                        // blanks.
                        if (rodzajEwidencji == ERodzajEwidencji.Zakup)
                        {
                            if (!string.IsNullOrWhiteSpace(wartosc))
                            {
                                // Cleaning turns "1 234.50 zł" into "1234,50", which
                                // Decimal.TryParse reads with the current culture. That gives
                                // 1234.50 where the comma is the decimal separator.
                                wartosc = CzyscDlaDecimal(wartosc);

                                if (Decimal.TryParse(wartosc, out Decimal kwota))
                                {
                                    zapisEwidVat.Dane.KwotaKosztuEksploatacjiPojazdu = kwota;
                                }
                                else
                                {
                                    throw new Exception("Nie udało się odczytać wartości liczbowej \"" + wartosc + "\"");
                                }
                            }
                            else
                            {
                                throw new Exception("Wartość kwoty nie może być pusta");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Eksploatacja pojazdu-kwota brutto: " + ex.Message);
                    }
                    break;
                case "Eksploatacja pojazdu-nie dotyczy paliwa":
                    // Purchase-only like the other vehicle columns. The flag goes through the same
                    // GetBoolValue parsing as the VAT settlement flags, so "T", "tak" or "1" set
                    // it and "N", "nie" or "0" clear it.
                    if (rodzajEwidencji == ERodzajEwidencji.Zakup && !string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            bool? czyNieDotyczyPaliwa = GetBoolValue(wartosc, true);
                            if (czyNieDotyczyPaliwa != null) zapisEwidVat.Dane.NieDotyczyPaliwa = czyNieDotyczyPaliwa.Value;

                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Eksploatacja pojazdu-nie dotyczy paliwa: " + ex.Message);
                        }
                    }
                    break;
                case "Procedury JPK": //4-TP  8-TT_WNT  16-TT_D  32-MR_T  64-MR_UZ  128-I_42  256-I_63  512-B_SPV  1024-B_SPV_DOSTAWA  2048-B_MPV_PROWIZJA  8192-IMP  16384-WSTO_EE  32768-IED
                    if (!string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            wartosc = wartosc.Trim().ToUpper();

                            // Each cell holds one code, and the chosen value replaces ProceduraJPK
                            // instead of being combined with an earlier one. Codes are accepted
                            // with underscores, spaces or no separator, so "mr uz" becomes "MR UZ"
                            // and sets 64, the value listed for MR_UZ in the comment above.
                            if (wartosc == "WSTO" || wartosc == "WSTO_EE" || wartosc == "WSTO EE" || wartosc == "WSTOEE")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 16384;
                            }
                            else if (wartosc == "IED")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 32768;
                            }
                            else if (wartosc == "TP")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 4;
                            }
                            else if (wartosc == "TT_WNT" || wartosc == "TT WNT" || wartosc == "TTWNT")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 8;
                            }
                            else if (wartosc == "TT_D" || wartosc == "TT D" || wartosc == "TTD")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 16;
                            }
                            else if (wartosc == "MR_T" || wartosc == "MR T" || wartosc == "MRT")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 32;
                            }
                            else if (wartosc == "MR_UZ" || wartosc == "MR UZ" || wartosc == "MRUZ")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 64;
                            }
                            else if (wartosc == "I_42" || wartosc == "I 42" || wartosc == "I42")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 128;
                            }
                            else if (wartosc == "I_63" || wartosc == "I 63" || wartosc == "I63")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 256;
                            }
                            else if (wartosc == "B_SPV" || wartosc == "B SPV" || wartosc == "BSPV")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 512;
                            }
                            else if (wartosc == "B_SPV_DOSTAWA" || wartosc == "B SPV DOSTAWA" || wartosc == "BSPVDOSTAWA")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 1024;
                            }
                            else if (wartosc == "B_MPV_PROWIZJA" || wartosc == "B MPV PROWIZJA" || wartosc == "BMPVPROWIZJA")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 2048;
                            }
                            else if (wartosc == "IMP")
                            {
                                zapisEwidVat.Dane.ProceduraJPK = 8192;
                            }
                            else
                            {
                                throw new Exception("Nierozpoznany kod procedury JPK (\"" + wartosc + "\")");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Procedury JPK: " + ex.Message);
                        }
                    }

                    break;
                case "Grupy asortymentu JPK": // 1-napoje 2-paliwa 4- oleje 8-wyroby tytoniowe 16-Odpady 32-Urządzenia elektroniczne 64-pojazdy 128- Metale Szlachetne 256-Karty Graficzne 512-Plyty główne 1024-Procesory 2048-Telefony 4096- konsole do gier
                    // Only sales entries take a group. The same cell on a purchase entry is
                    // ignored without an error.
                    if (rodzajEwidencji == ERodzajEwidencji.Sprzedaz && !string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            // Uppercasing first and collapsing "GTU " lets "gtu 3", "GTU03" and
                            // "3" reach the same branch. Following the comment above, group N is
                            // stored as the bit value 2^(N-1), so "gtu 3" gives 4 and "GTU13"
                            // gives 4096. Names are compared through wartosc.ToLower() because
                            // wartosc is uppercase by then. "BRAK" or "NULL" clears the group to
                            // null.
                            wartosc = wartosc.Trim().ToUpper().Replace("GTU ", "GTU");
                            if (wartosc == "BRAK" || wartosc == "NULL")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = null;
                            }
                            else if (wartosc == "1" || wartosc == "01" || wartosc == "GTU01" || wartosc == "GTU1" || wartosc.ToLower() == "napoje alkoholowe")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 1;
                            }
                            else if (wartosc == "2" || wartosc == "02" || wartosc == "GTU02" || wartosc == "GTU2" || wartosc.ToLower() == "paliwa")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 2;
                            }
                            else if (wartosc == "3" || wartosc == "03" || wartosc == "GTU03" || wartosc == "GTU3" || wartosc.ToLower() == "oleje opałowe")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 4;
                            }
                            else if (wartosc == "4" || wartosc == "04" || wartosc == "GTU04" || wartosc == "GTU4" || wartosc.ToLower() == "wyroby tytoniowe")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 8;
                            }
                            else if (wartosc == "5" || wartosc == "05" || wartosc == "GTU05" || wartosc == "GTU5" || wartosc.ToLower() == "odpady")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 16;
                            }
                            else if (wartosc == "6" || wartosc == "06" || wartosc == "GTU06" || wartosc == "GTU6" || wartosc.ToLower() == "urządzenia elektroniczne")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 32;
                            }
                            else if (wartosc == "7" || wartosc == "07" || wartosc == "GTU07" || wartosc == "GTU7" || wartosc.ToLower() == "pojazy" || wartosc.ToLower() == "części" || wartosc.ToLower() == "czesci" || wartosc.ToLower() == "czesci samochodowe" || wartosc.ToLower() == "części samochodowe" || wartosc.ToLower() == "paliwa" || wartosc.ToLower() == "pojazdy oraz czesci" || wartosc.ToLower() == "pojazdy oraz czesci samochodowe" || wartosc.ToLower() == "paliwa oraz części samochodowe")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 64;
                            }
                            else if (wartosc == "8" || wartosc == "08" || wartosc == "GTU08" || wartosc == "GTU8")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 128;
                            }
                            else if (wartosc == "9" || wartosc == "09" || wartosc == "GTU09" || wartosc == "GTU9")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 256;
                            }
                            else if (wartosc == "10" || wartosc == "10" || wartosc == "GTU10" || wartosc == "GTU10")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 512;
                            }
                            else if (wartosc == "11" || wartosc == "11" || wartosc == "GTU11" || wartosc == "GTU11")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 1024;
                            }
                            else if (wartosc == "12" || wartosc == "12" || wartosc == "GTU12" || wartosc == "GTU12")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 2048;
                            }
                            else if (wartosc == "13" || wartosc == "13" || wartosc == "GTU13" || wartosc == "GTU13")
                            {
                                zapisEwidVat.Dane.GrupaTowarowIUslugJPK = 4096;
                            }
                            else
                            {
                                throw new Exception("Nierozpoznana kod grupy (\"" + wartosc + "\"). Wpisz kod grupy, np.: 10, 5, 05, GTU08 itd.");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Grupy asortymentu JPK: " + ex.Message);
                        }
                    }
                    break;
                case "Typ dokumentu JPK":
                    if (!string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            // "BRAK" and "NULL" reset the type to 0. The recognised codes FP, RO,
                            // WEW, MK and VAT_RR each set their own number, and anything else
                            // throws with the uppercased text in the message.
                            wartosc = wartosc.Trim().ToUpper();

                            if (wartosc == "BRAK" || wartosc == "NULL")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 0;
                            }
                            else if (wartosc == "FP")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 3;
                            }
                            else if (wartosc == "RO")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 1;
                            }
                            else if (wartosc == "WEW")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 2;
                            }
                            else if (wartosc == "MK")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 4;
                            }
                            else if (wartosc == "VAT_RR")
                            {
                                zapisEwidVat.Dane.TypDokumentuJPK = 5;
                            }
                            else
                            {
                                throw new Exception("Nierozpoznany typ dokumentu JPK (\"" + wartosc + "\")");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Typ dokumentu JPK: " + ex.Message);
                        }
                    }
                    break;
                case "Cel zakupu":
                    if (rodzajEwidencji == ERodzajEwidencji.Zakup && !string.IsNullOrWhiteSpace(wartosc))
                    {
                        try
                        {
                            // Purchase-only. "G" or "GOSPODARCZY" sets 0 and "M" or "MIESZANY"
                            // sets 1, compared after trimming and uppercasing; any other text
                            // throws.
                            wartosc = wartosc.Trim().ToUpper();

                            if (wartosc == "G" || wartosc == "GOSPODARCZY")
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.CelZakupu = 0;
                            }
                            else if (wartosc == "M" || wartosc == "MIESZANY")
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.CelZakupu = 1;
                            }
                            else
                            {
                                throw new Exception("Nierozpoznany Cel zakupu (\"" + wartosc + "\"). Pole przyjmue wartość: Gospodarczy/Mieszany");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Błąd podczas ustawiania pola Cel zakupu: " + ex.Message);
                        }
                    }
                    break;
                case "Waluta":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The original text is kept for the error message because wartosc is
                            // lowercased and trimmed for the search. Only active currencies are
                            // matched, by symbol or by name.
                            string podanaWartosc = wartosc;
                            wartosc = wartosc.ToLower().Trim();
                            Waluta wal = walutyManager.Dane.Wszystkie().FirstOrDefault(x => x.Aktywna && (x.Symbol.ToLower() == wartosc || x.Nazwa.ToLower() == wartosc));
                            if (wal != null)
                            {
                                zapisEwidVat.Dane.Waluta = wal;
                            }
                            else
                            {
                                throw new Exception("Nie znaleziono waluty o symbolu \"" + podanaWartosc + "\"");

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Waluta: " + ex.Message);
                    }
                    break;
                case "Waluta kurs":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The rate goes through the same cleaning as amounts, so "4.3215"
                            // becomes "4,3215" before parsing with the current culture. It is
                            // stored in DaneDodatkowe and is not checked against the chosen
                            // currency here.
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out decimal kurs))
                            {
                                zapisEwidVat.Dane.DaneDodatkowe.Kurs = kurs;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Waluta kurs: " + ex.Message);
                    }
                    break;
                case "Kategoria księgowa":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // The name is compared ignoring case but without trimming, so
                            // surrounding spaces in the cell prevent a match and cause the throw
                            // below.
                            KategoriaKsiegowa kat = kategorieKsiegoweManager.Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == wartosc.ToLower()).FirstOrDefault();
                            if (kat == null)
                            {
                                throw new Exception("Nie znaleziono Kategorii księgowej o nazwie \"" + wartosc + "\"");
                            }
                            zapisEwidVat.Dane.OpisKsiegowy.KategoriaKsiegowa = kat;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Kategoria księgowa: " + ex.Message);
                    }
                    break;
                // "Opis" writes to DaneDodatkowe while "Opis księgowy" below writes to
                // OpisKsiegowy. Both store the cell untrimmed and overwrite any earlier text.
                case "Opis":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            zapisEwidVat.Dane.DaneDodatkowe.Opis = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Opis: " + ex.Message);
                    }
                    break;
                case "Opis księgowy":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            zapisEwidVat.Dane.OpisKsiegowy.Opis = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Opis księgowy: " + ex.Message);
                    }
                    break;
                case "Status księgowy":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // Text is uppercased before matching, so "nie podlega księgowaniu"
                            // becomes "NIE PODLEGA KSIĘGOWANIU" and matches the variant spelled
                            // with Ę. The status is changed through ObslugaDokumentuDoKsiegowania
                            // rather than by assigning a field of Dane.
                            wartosc = wartosc.Trim().ToUpper();
                            if (wartosc == "BRAK" || wartosc == "NULL")
                            {
                                zapisEwidVat.ObslugaDokumentuDoKsiegowania.ZmienStatusKsiegowy(InsERT.Moria.DokumentyDoKsiegowania.StatusKsiegowyDokumentuDoKsiegowania.Brak);
                            }
                            else if (wartosc == "NIEOPISANY" || wartosc == "NO")
                            {
                                zapisEwidVat.ObslugaDokumentuDoKsiegowania.ZmienStatusKsiegowy(InsERT.Moria.DokumentyDoKsiegowania.StatusKsiegowyDokumentuDoKsiegowania.Nieopisany);
                            }
                            else if (wartosc == "NIE PODLEGA" || wartosc == "NIEPODLEGA" || wartosc == "NP" || wartosc == "NIE PODLEGA KSIEGOWANIU" || wartosc == "NIE PODLEGA KSIĘGOWANIU" || wartosc == "NIEPODLEGAKSIEGOWANIU" || wartosc == "NIEPODLEGAKSIĘGOWANIU")
                            {
                                zapisEwidVat.ObslugaDokumentuDoKsiegowania.ZmienStatusKsiegowy(InsERT.Moria.DokumentyDoKsiegowania.StatusKsiegowyDokumentuDoKsiegowania.NiePodlegaKsiegowaniu);
                            }
                            else if (wartosc == "OPISANY" || wartosc == "O" || wartosc == "OP")
                            {
                                zapisEwidVat.ObslugaDokumentuDoKsiegowania.ZmienStatusKsiegowy(InsERT.Moria.DokumentyDoKsiegowania.StatusKsiegowyDokumentuDoKsiegowania.Opisany);
                            }
                            else
                            {
                                throw new Exception("Nierozpoznany status księgowy (\"" + wartosc + "\")");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Status księgowy: " + ex.Message);
                    }
                    break;
                // Column names not listed above fall through here, so extra columns in the source
                // data are ignored without error.
                default:
                    break;
            }
            return wynik;
        }

        /// <summary>
        /// Fills one field of a PrePozycje position draft from a column: the VAT rate, the plain
        /// net, VAT and gross amounts, or the net, VAT and gross amounts for a fixed rate named in
        /// the column (23, 8, 5, 0, ZW, 7 and NP). Each amount column fills exactly one field, and
        /// nothing is computed or cross-checked here. Blank cells and unknown columns are ignored,
        /// unparsable text throws with the column name, and the returned WynikOperacji stays empty.
        /// </summary>
        public WynikOperacji ZnajdzDanePozycji(string parametr, string wartosc, PrePozycje danePozycji)
        {
            WynikOperacji wynik = new WynikOperacji();
            switch (parametr)
            {
                case "Stawka VAT":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // PobierzStawkeVat resolves the rate to an Id, and an unmatched rate
                            // throws here instead of leaving StawkaVatId null. The original cell
                            // text is kept in StawkaVAT_Str next to the Id.
                            Guid? idStawki = PobierzStawkeVat(wartosc);
                            if (!idStawki.HasValue)
                            {
                                throw new Exception("Nie znaleziono stawki VAT \"" + wartosc + "\"");
                            }
                            danePozycji.StawkaVatId = idStawki;
                            danePozycji.StawkaVAT_Str = wartosc;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT: " + ex.Message);
                    }
                    break;
                case "Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            // Cleaning turns "-12.5 pln" into "-12,5", which parses as -12.5 where
                            // the comma is the decimal separator. Negative amounts are accepted.
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wartoscNetto))
                            {
                                danePozycji.WartoscNetto = wartoscNetto;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Wartość netto: " + ex.Message);
                    }
                    break;
                case "Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wartoscVat))
                            {
                                danePozycji.WartoscVat = wartoscVat;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Wartość vat: " + ex.Message);
                    }
                    break;
                case "Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wartoscBrutto))
                            {
                                danePozycji.WartoscBrutto = wartoscBrutto;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Wartość brutto: " + ex.Message);
                    }
                    break;
                // The per-rate columns repeat the same parse-or-throw pattern. Each writes one of
                // the Vat…_Wartosc… fields and leaves WartoscNetto, WartoscVat and WartoscBrutto
                // untouched.
                case "Stawka VAT-23-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wartNetto))
                            {
                                danePozycji.Vat23_WartoscNetto = wartNetto;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-23-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-23-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat23_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawianiaStawka VAT-23-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-23-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat23_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawianiaStawka VAT-23-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-8-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat8_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-8-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-8-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat8_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-8-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-8-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat8_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-8-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-5-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat5_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-5-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-5-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat5_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-5-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-5-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat5_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-5-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-0-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat0_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-0-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-0-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat0_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-0-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-0-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat0_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-0-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-ZW-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatZW_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-ZW-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-ZW-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatZW_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-ZW-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-ZW-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatZW_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-ZW-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-7-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat7_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-7-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-7-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat7_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-7-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-7-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.Vat7_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-7-Wartość brutto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-NP-Wartość netto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatNP_WartoscNetto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-NP-Wartość netto: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-NP-Wartość vat":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatNP_WartoscVat = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-NP-Wartość vat: " + ex.Message);
                    }
                    break;
                case "Stawka VAT-NP-Wartość brutto":
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(wartosc))
                        {
                            wartosc = CzyscDlaDecimal(wartosc);
                            if (Decimal.TryParse(wartosc, out Decimal wart))
                            {
                                danePozycji.VatNP_WartoscBrutto = wart;
                            }
                            else
                            {
                                throw new Exception("Nie udało się odczytać wartości liczbowej z \"" + wartosc + "\"");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas ustawiania Stawka VAT-NP-Wartość brutto: " + ex.Message);
                    }
                    break;
            }
            return wynik;
        }
        /// <summary>
        /// Handles only the "Rodzaj" column and sets TypEwidencji: "s", "sp", "sprzedaz" and
        /// "sprzedaż" give 1, and "z", "zk" and "zakup" give 2, compared after lowercasing and
        /// trimming. ZnajdzCeche reads TypEwidencji to decide which purchase-only and sales-only
        /// columns apply, so this must run on an entry before those. Any other parametr returns an
        /// empty result without changes.
        /// </summary>
        public WynikOperacji ZnajdzRodzaj(string parametr, string wartosc, IZapisWEwidencjiVAT zapisEwidVat)
        {
            WynikOperacji wynik = new WynikOperacji();
            if (parametr == "Rodzaj")
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(wartosc))
                    {
                        wartosc = wartosc.ToLower().Trim();
                        if (wartosc == "s" || wartosc == "sp" || wartosc == "sprzedaz" || wartosc == "sprzedaż")
                        {
                            zapisEwidVat.Dane.TypEwidencji = 1;
                        }
                        else if (wartosc == "z" || wartosc == "zakup" || wartosc == "zk")
                        {
                            zapisEwidVat.Dane.TypEwidencji = 2;
                        }
                        else
                        {
                            throw new Exception("Nie rozpoznano rodzaju wpisu do ewidencji. Należy podać np. sprzedaż/zakup/s/z");
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas ustawiania Rodzaj: " + ex.Message);
                }
            }
            return wynik;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Uppercase variant of the amount cleaner. It trims, turns dots into commas, then removes
        /// "PLN", "ZŁ" and spaces, so "12.99 zł" becomes "12,99".
        /// </summary>
        private static string CzyscCene(string cenaInput)
        {
            return cenaInput.ToUpper().Trim().Replace(".", ",").Replace("PLN", "").Replace("ZŁ", "").Replace(" ", "");
        }

        /// <summary>
        /// Lowercases, trims, turns every dot into a comma, and strips spaces and the markers "pln"
        /// and "zł", leaving text for Decimal.TryParse under the current culture. Other currency
        /// text, for example "10 eur", stays in the result as "10eur" and makes parsing fail. The
        /// caller must not pass null; every caller tests for blank first.
        /// </summary>
        private static string CzyscDlaDecimal(string wartosc)
        {
            wartosc = wartosc.ToLower().Trim().Replace(".", ",").Replace(" ", "").Replace("pln", "").Replace("zł", "");
            return wartosc;
        }

        /// <summary>
        /// Trims and removes inner spaces, then compares ignoring case: "1", TAK, TRUE, T and Y
        /// give true, and "0", NIE, FALSE and N give false. For example " t a k " becomes "tak" and
        /// returns true. Any other text throws when zglaszajBlad is true and returns null when it
        /// is false; every call in this class passes true. Null input is not handled, so callers
        /// test for blank first.
        /// </summary>
        public bool? GetBoolValue(string wartosc, bool zglaszajBlad)
        {
            wartosc = wartosc.Trim().Replace(" ", "");
            if (wartosc == "1" || wartosc.ToUpper() == "TAK" || wartosc.ToUpper() == "TRUE" || wartosc.ToUpper() == "T" || wartosc.ToUpper() == "Y")
            {
                return true;
            }
            else if (wartosc == "0" || wartosc.ToUpper() == "NIE" || wartosc.ToUpper() == "FALSE" || wartosc.ToUpper() == "N")
            {
                return false;
            }
            else
            {
                if (zglaszajBlad)
                {
                    throw new Exception("Nieprawidłowa wartość. Dostępne, to: 1/TAK/TRUE/T/Y/0/NIE/FALSE/N");
                }
                else
                {
                    return null;
                }                
            }
        }

        /// <summary>
        /// Normalises the cell and returns the Id of the first rate whose symbol or name equals it
        /// ignoring case, or whose symbol equals it once dots and commas are removed from both
        /// sides. Returns null when none matches, and throws on a blank argument. Text that is not
        /// a number, such as "zw", is searched after cleaning only.
        /// </summary>
        public Guid? PobierzStawkeVat(string wartosc)
        {
            if (!string.IsNullOrWhiteSpace(wartosc))
            {
                wartosc = CzyscDlaDecimal(wartosc);
                if (Decimal.TryParse(wartosc, out Decimal wart))
                {
                    // A number below 1 is read as a fraction and scaled to a percentage. "0.23"
                    // cleans to "0,23", parses to 0.23, becomes 23.00 after multiplying, prints as
                    // "23,00" and loses ",00" to give "23".
                    if(wart < 1)
                    {
                        wart = wart * 100;
                    }
                    // ToString uses the current culture, and the dot-to-comma replace makes either
                    // decimal separator give the same text, so 23.00 becomes "23" in both cases. A
                    // value such as 5.5 stays "5,5", which matches a symbol "5,5" directly or
                    // "5.5" through the separator-free comparison below.
                    wartosc = wart.ToString().Replace(".", ",").Replace(",00", "");
                }
                return stawkiVatManager.Dane.Wszystkie().Where(x => x.Symbol.ToLower() == wartosc.ToLower() || x.Nazwa.ToLower() == wartosc.ToLower() || x.Symbol.ToLower().Replace(".", "").Replace(",", "") == wartosc.ToLower().Replace(".", "").Replace(",", "")).FirstOrDefault()?.Id;
            }
            else
            {
                throw new Exception("Wartość szukanej stawki VAT nie może być pusta");
            }
        }


        #endregion
    }
}
