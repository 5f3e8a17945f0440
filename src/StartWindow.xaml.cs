/*
 * Copies the start window's connection and login fields into the static DanePolaczeniaZeStartu and
 * UstawieniaGlobalne before MainWindow is built. Opens MainWindow in demo mode when the licence
 * check for the typed NIP fails. Also copies chosen InsERT*.dll files beside the executable,
 * either from a button or, when constructed with dostosuj true, once the window first renders.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Nexo_Importer
{
    /// <summary>
    /// Okno startowe: połączenie z podmiotem nexo, licencja lub demo, dostosowanie do wersji podmiotu.
    /// </summary>
    public partial class StartWindow : Window
    {
        public StartWindow(bool dostosuj)
        {
            InitializeComponent();
            if (dostosuj)
            {
                // ContentRendered fires after the window is first drawn, so the file dialog opens
                // over a visible start window.
                ContentRendered += (s, e) => KopiujPlikiNexo();
            }
        }

        private void uruchomButton_Click(object sender, RoutedEventArgs e)
        {
            DanePolaczeniaZeStartu.Serwer = serwerTextBox.Text;
            DanePolaczeniaZeStartu.Baza = bazaTextBox.Text;
            DanePolaczeniaZeStartu.Program = programCombo.SelectedIndex;
            // IsChecked is bool?, so an indeterminate (null) box counts as unchecked.
            DanePolaczeniaZeStartu.Autentykacja = autentykacjaCheckBox.IsChecked == true;
            DanePolaczeniaZeStartu.BazaUser = bazaUserTextBox.Text;
            DanePolaczeniaZeStartu.BazaPassword = bazaHasloBox.Password;
            DanePolaczeniaZeStartu.LoginNexo = loginTextBox.Text;
            DanePolaczeniaZeStartu.HasloNexo = hasloBox.Password;
            UstawieniaGlobalne.PodanyKlucz = kluczTextBox.Text;

            // PodanyKlucz is stored before this check. demo is true whenever CzyWaznaLicencja
            // returns false for the typed NIP.
            bool demo = !UstawieniaGlobalne.CzyWaznaLicencja(nipTextBox.Text);
            try
            {
                MainWindow okno = new MainWindow(demo, nipTextBox.Text, bazaTextBox.Text);
                // MainWindow is repointed before Close, so closing the start window under
                // ShutdownMode.OnMainWindowClose does not end the application. If the constructor
                // above throws, the start window stays open and only the message is shown.
                Application.Current.MainWindow = okno;
                okno.Show();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void dostosujButton_Click(object sender, RoutedEventArgs e)
        {
            // Without administrator rights nothing is copied here; only ElevateApp runs, and its
            // failure is shown in a message box.
            if (!UstawieniaGlobalne.IsAdministrator())
            {
                try
                {
                    UstawieniaGlobalne.ElevateApp();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                KopiujPlikiNexo();
            }
        }

        /// <summary>
        /// Kopiuje wybrane pliki nexo (InsERT*.dll wersji podmiotu) do folderu programu, nadpisując istniejące.
        /// </summary>
        private void KopiujPlikiNexo()
        {
            var openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Title = "Wybierz pliki nexo w wersji podmiotu";
            openFileDialog1.Filter = "Pliki nexo (InsERT*.dll)|InsERT*.dll";
            openFileDialog1.Multiselect = true;

            // ShowDialog returns bool?, and a cancelled dialog gives false, so nothing is copied.
            if (openFileDialog1.ShowDialog() == true)
            {
                try
                {
                    // The entry assembly's location is the executable, so the files land in its
                    // folder.
                    string folderProgramu = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    foreach (string plik in openFileDialog1.FileNames)
                    {
                        // Overwrite true replaces files of the same name. The first failing copy
                        // jumps to the catch, so earlier copies remain and the count message is
                        // not shown.
                        File.Copy(plik, Path.Combine(folderProgramu, Path.GetFileName(plik)), true);
                    }
                    MessageBox.Show("Skopiowano plików: " + openFileDialog1.FileNames.Length + ".\n\nUruchom program ponownie.", "Dostosowano do wersji podmiotu", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
