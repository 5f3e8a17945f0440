using InsERT.Moria.Sfera;

namespace Nexo_Importer
{
    /// <summary>
    /// Zbiera błędy walidacji obiektów nexo po nieudanym Zapisz, aby pokazać je w raporcie.
    /// </summary>
    public static class Rozszerzenia
    {
        public static string bledy;

        public static string getBledy()
        {
            return bledy;
        }

        public static void WypiszBledy(this IObiektBiznesowy obiekt)
        {
            foreach (string blad in obiekt.Bledy)
            {
                bledy += blad + "\n";
            }
        }
    }
}
