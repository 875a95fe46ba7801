/*
 * Fills an article index and an archive index in two subfolders of the folder named by the first
 * argument, runs an update and a delete on each, and then prints every stored field left in both.
 * Each batch of writes ends with CloseIndex before the next step, and Ausgabe opens its own reader
 * only after that.
 */
using System;
using System.IO;
using ALVEDOR.Common.bnNETLucene.Service;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;

namespace ALVEDOR.Common.bnNETLucene.Beispiel
{
    /// <summary>
    /// Writes articles and archive elements into two indexes below the given folder and prints
    /// the stored fields of every document left in each.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Running without an argument throws IndexOutOfRangeException here, before any index
            // is created.
            var pfadArtikel = Path.Combine(args[0], "artikel");
            var pfadArchiv = Path.Combine(args[0], "archiv");

            var artikel = new LuceneWrapperArtikel(pfadArtikel);
            artikel.FillIndex("A1", "234", "Schraube (verzinkt)", "HWG1", "WG1", "Für Holz", "SCHR", "4001234", "H-234", null, null, null, "L1");
            artikel.FillIndex("A1", "235", "Mutter", "HWG1", "WG2", null, "MUT", null, null, null, null, null, "L2");
            artikel.CloseIndex();
            artikel.Update("A1", "234", "Schraube Größe M8", "HWG1", "WG1", "Für Holz und Metall", "SCHR", "4001234", "H-234", null, null, null, "L1");
            // Keys are Bereich and Artikelnummer run together in lower case, as the tests assert,
            // so "a1235" removes the article written as "A1" and "235".
            artikel.Lösche("a1235");
            artikel.CloseIndex();

            var archiv = new LuceneWrapperArchiv(pfadArchiv);
            archiv.FillIndex(new ArchivElement { ArchivFileRevisionId = "1", ArchivId = "10", ArchivItemBetreff = "Rechnung Müller", ArchivItemErstelltAm = new DateTime(2026, 3, 1), ArchivFileRevisionRevision = "1", ArchivFileRevisionDateiname = "rechnung", ArchivFileRevisionDateiendung = "pdf" });
            archiv.FillIndex(new ArchivElement { ArchivFileRevisionId = "2", ArchivId = "10", ArchivItemBetreff = "Lieferschein" });
            archiv.CloseIndex();
            archiv.Update(new ArchivElement { ArchivFileRevisionId = "1", ArchivId = "10", ArchivItemBetreff = "Rechnung Müller (korrigiert)", ArchivItemGeaendertAm = new DateTime(2026, 3, 5) });
            archiv.Lösche("2");
            archiv.CloseIndex();

            Ausgabe(pfadArtikel);
            Ausgabe(pfadArchiv);
        }

        private static void Ausgabe(string pfad)
        {
            Console.WriteLine(pfad);
            using (var reader = DirectoryReader.Open(FSDirectory.Open(pfad)))
            {
                var searcher = new IndexSearcher(reader);
                // MaxDoc counts every slot, deleted documents included, so it covers all live
                // hits; the added one keeps the count above zero when the index is empty.
                foreach (var treffer in searcher.Search(new MatchAllDocsQuery(), reader.MaxDoc + 1).ScoreDocs)
                {
                    Console.WriteLine("  Dokument:");
                    foreach (var feld in searcher.Doc(treffer.Doc).Fields)
                    {
                        Console.WriteLine("    " + feld.Name + " = " + feld.GetStringValue());
                    }
                }
            }
        }
    }
}
