// Stand-in for the GenericParsing library (not served here): the members of
// GenericParserAdapter that MainWindow.GetDataTableFromCsv calls, parsing for real.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace GenericParsing
{
    public class GenericParserAdapter : IDisposable
    {
        private string sciezka;
        private Encoding kodowanie = Encoding.UTF8;

        public GenericParserAdapter(string sciezka)
        {
            this.sciezka = sciezka;
        }

        /// <summary>
        /// This stub stores MaxBufferSize but never reads it, since the whole file goes through
        /// File.ReadAllText at once. GenericParser instead reads through a buffer of that size.
        /// </summary>
        public int MaxBufferSize { get; set; }
        /// <summary>0: bez limitu wierszy danych.</summary>
        public int MaxRows { get; set; }
        public char ColumnDelimiter { get; set; } = ',';
        public char TextQualifier { get; set; } = '"';
        public bool FirstRowHasHeader { get; set; }

        public void SetDataSource(string sciezka, Encoding kodowanie)
        {
            this.sciezka = sciezka;
            this.kodowanie = kodowanie;
        }

        public DataTable GetDataTable()
        {
            List<List<string>> wiersze = Podziel(File.ReadAllText(sciezka, kodowanie));
            DataTable dt = new DataTable();
            int kolumn = 0;
            foreach (List<string> w in wiersze)
            {
                kolumn = Math.Max(kolumn, w.Count);
            }
            for (int i = 0; i < kolumn; i++)
            {
                string nazwa = FirstRowHasHeader && i < wiersze[0].Count ? wiersze[0][i] : "Column" + (i + 1);
                dt.Columns.Add(dt.Columns.Contains(nazwa) ? "Column" + (i + 1) : nazwa);
            }
            for (int i = FirstRowHasHeader ? 1 : 0; i < wiersze.Count && (MaxRows == 0 || dt.Rows.Count < MaxRows); i++)
            {
                dt.Rows.Add(wiersze[i].ToArray());
            }
            return dt;
        }

        /// <summary>
        /// Dzieli tekst na wiersze i pola; pole w kwalifikatorze może zawierać separator, koniec
        /// wiersza i podwojony kwalifikator. Puste wiersze są pomijane.
        /// </summary>
        private List<List<string>> Podziel(string tekst)
        {
            var wiersze = new List<List<string>>();
            var wiersz = new List<string>();
            var pole = new StringBuilder();
            bool wCudzyslowie = false;
            bool cosWWierszu = false;
            for (int i = 0; i < tekst.Length; i++)
            {
                char c = tekst[i];
                if (wCudzyslowie)
                {
                    if (c == TextQualifier && i + 1 < tekst.Length && tekst[i + 1] == TextQualifier)
                    {
                        pole.Append(c);
                        i++;
                    }
                    else if (c == TextQualifier)
                        wCudzyslowie = false;
                    else
                        pole.Append(c);
                }
                else if (c == TextQualifier)
                {
                    wCudzyslowie = true;
                    cosWWierszu = true;
                }
                else if (c == ColumnDelimiter)
                {
                    wiersz.Add(pole.ToString());
                    pole.Clear();
                    cosWWierszu = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (cosWWierszu || pole.Length > 0)
                    {
                        wiersz.Add(pole.ToString());
                        wiersze.Add(wiersz);
                    }
                    wiersz = new List<string>();
                    pole.Clear();
                    cosWWierszu = false;
                }
                else
                {
                    pole.Append(c);
                }
            }
            if (cosWWierszu || pole.Length > 0)
            {
                wiersz.Add(pole.ToString());
                wiersze.Add(wiersz);
            }
            return wiersze;
        }

        /// <summary>
        /// This body is empty because nothing stays open after ReadAllText. GenericParser's Dispose
        /// releases the reader it holds on the data source.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
