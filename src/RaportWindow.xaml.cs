using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Nexo_Importer
{
    /// <summary>
    /// Raport jednego importu: wynik każdego wiersza arkusza.
    /// </summary>
    public partial class RaportWindow : Window
    {
        private readonly ObservableCollection<WynikOperacji> wyniki = new ObservableCollection<WynikOperacji>();

        public RaportWindow()
        {
            InitializeComponent();
            raportGrid.ItemsSource = wyniki;
        }

        public void DodajInfo(WynikOperacji wynikOperacji)
        {
            wyniki.Add(wynikOperacji);
        }

        private void raportWindow_Closing(object sender, CancelEventArgs e)
        {
            // Zamkniętego okna WPF nie da się pokazać ponownie, a "Pokaż raport" pokazuje to samo okno.
            e.Cancel = true;
            Hide();
        }
    }
}
