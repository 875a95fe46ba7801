/*
 * Runs each wrapper against its own empty folder under the temp path and reads the result back
 * with a plain Lucene.Net searcher. The tests fix the key format, the transliteration of umlauts
 * and ß, dropped brackets, the composed text fields, which writes take effect without CloseIndex,
 * and that a locked folder makes the write throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Xunit;

namespace ALVEDOR.Common.bnNETLucene.Service.Tests
{
    public class LuceneWrapperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// Dispose removes with everything in it.
        /// </summary>
        private readonly string _pfad = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            System.IO.Directory.Delete(_pfad, true);
        }

        /// <summary>
        /// Reads every document left in the index with its stored fields.
        /// </summary>
        private List<Document> Dokumente()
        {
            using (var reader = DirectoryReader.Open(FSDirectory.Open(_pfad)))
            {
                var searcher = new IndexSearcher(reader);
                // ToList loads every stored document before the using block closes the reader.
                return searcher.Search(new MatchAllDocsQuery(), reader.MaxDoc + 1).ScoreDocs.Select(d => searcher.Doc(d.Doc)).ToList();
            }
        }

        /// <summary>
        /// Fills only Bereich, Artikelnummer and Kurztext; the other ten arguments are null.
        /// </summary>
        private static void Artikel(LuceneWrapperArtikel wrapper, string bereich, string artikelnummer, string kurztext)
        {
            wrapper.FillIndex(bereich, artikelnummer, kurztext, null, null, null, null, null, null, null, null, null, null);
        }

        [Fact]
        public void ArtikelFillIndex()
        {
            var wrapper = new LuceneWrapperArtikel(_pfad);
            wrapper.FillIndex("A1", "234X", "Größe (M8)", "HWG", null, "Für Straße", "SCHR", "400", null, null, null, null, "L1");
            // A blank Artikelnummer is expected to write nothing, so Assert.Single below still
            // finds one document.
            Artikel(wrapper, "A1", " ", "ohne Nummer");
            wrapper.CloseIndex();

            var dokument = Assert.Single(Dokumente());
            Assert.Equal("a1234x", dokument.Get("Key"));
            Assert.Equal("234x", dokument.Get("Artikelnummer"));
            Assert.Equal("a1", dokument.Get("Bereich"));
            // Stored values are expected transliterated, ö to oe, ü to ue, ß to ss, with brackets
            // dropped, while Key, Artikelnummer and Bereich are also lowered.
            Assert.Equal("Groesse M8", dokument.Get("Kurztext1"));
            Assert.Equal("Fuer Strasse", dokument.Get("Langtext"));
            Assert.Null(dokument.Get("Warengruppe"));
            // Text keeps the raw input: the uppercase key A1234X first, then Kurztext, Bereich
            // again and the remaining arguments joined by single spaces with null as empty, which
            // gives two spaces after HWG and five before L1.
            Assert.Equal("A1234X Größe (M8) A1 HWG  Für Straße SCHR 400     L1", dokument.Get("Text"));
        }

        [Fact]
        public void ArtikelUpdate()
        {
            var wrapper = new LuceneWrapperArtikel(_pfad);
            Artikel(wrapper, "A1", "234", "Schraube");
            wrapper.CloseIndex();
            // Update runs after CloseIndex and is read back without another one, so the test
            // expects Update to commit on its own.
            wrapper.Update("A1", "234", "Schraube neu", null, "WG2", null, null, null, null, null, null, null, null);

            var dokument = Assert.Single(Dokumente());
            Assert.Equal("a1234", dokument.Get("Key"));
            Assert.Equal("234", dokument.Get("Artikelnummer"));
            Assert.Equal("Schraube neu", dokument.Get("Kurztext1"));
            Assert.Equal("WG2", dokument.Get("Warengruppe"));
        }

        [Fact]
        public void ArtikelLösche()
        {
            var wrapper = new LuceneWrapperArtikel(_pfad);
            Artikel(wrapper, "A1", "234", "Schraube");
            Artikel(wrapper, "A1", "235", "Mutter");
            // Uppercase with a trailing space still matches "a1234", so Lösche is expected to trim
            // and lower the key.
            wrapper.Lösche("A1234 ");
            wrapper.CloseIndex();

            Assert.Equal("a1235", Assert.Single(Dokumente()).Get("Key"));
        }

        [Fact]
        public void ArtikelLöscheKomplett()
        {
            var wrapper = new LuceneWrapperArtikel(_pfad);
            Artikel(wrapper, "A1", "234", "Schraube");
            Artikel(wrapper, "a1", "235", "Mutter");
            Artikel(wrapper, "B2", "234", "Scheibe");
            // No CloseIndex follows: LöscheKomplett is expected to commit itself and to remove the
            // articles of both A1 and a1 while keeping B2.
            wrapper.LöscheKomplett("*A1");

            Assert.Equal("b2234", Assert.Single(Dokumente()).Get("Key"));
        }

        [Fact]
        public void ArchivFillIndex()
        {
            var wrapper = new LuceneWrapperArchiv(_pfad);
            wrapper.FillIndex(new ArchivElement { ArchivFileRevisionId = "1", ArchivId = "10", ArchivItemBetreff = "Müller (neu)", ArchivItemErstelltAm = new DateTime(2026, 3, 1), ArchivFileRevisionRevision = "2", ArchivFileRevisionDateiname = "Maß", TextMetadaten = "Grüße" });
            wrapper.FillIndex(new ArchivElement { ArchivFileRevisionId = "2", ArchivItemBetreff = "Lieferschein" });
            wrapper.CloseIndex();

            var dokumente = Dokumente();
            var mitRevision = dokumente.Single(d => d.Get("archivfilerevision_id") == "1");
            Assert.Equal("10", mitRevision.Get("archiv_id"));
            Assert.Equal("Mueller neu", mitRevision.Get("archivitem_betreff"));
            Assert.Equal("01.03.2026", mitRevision.Get("archivitem_erstelltam"));
            Assert.Null(mitRevision.Get("archivitem_geaendertam"));
            Assert.Equal("2", mitRevision.Get("archivfilerevision_revision"));
            Assert.Equal("Mass", mitRevision.Get("archivfilerevision_dateiname"));
            // In this document unset fields such as the extension and the folder id are stored as
            // empty strings, whereas in the element below, which has no revision, the revision
            // fields are missing.
            Assert.Equal("", mitRevision.Get("archivfilerevision_dateiendung"));
            Assert.Equal("", mitRevision.Get("archivverzeichnis_id"));
            // text_metadaten is expected to join several transliterated fields with single spaces,
            // unset ones as empty pieces, which yields the leading, repeated and trailing spaces;
            // l_text_metadaten holds the same text.
            Assert.Equal(" Mueller neu         Mass    Gruesse ", mitRevision.Get("text_metadaten"));
            Assert.Equal(mitRevision.Get("text_metadaten"), mitRevision.Get("l_text_metadaten"));

            var ohneRevision = dokumente.Single(d => d.Get("archivfilerevision_id") == "2");
            Assert.Null(ohneRevision.Get("archivfilerevision_revision"));
            Assert.Null(ohneRevision.Get("archivfilerevision_dateiname"));
        }

        [Fact]
        public void ArchivUpdate()
        {
            var wrapper = new LuceneWrapperArchiv(_pfad);
            wrapper.FillIndex(new ArchivElement { ArchivFileRevisionId = "1", ArchivItemBetreff = "alt" });
            wrapper.CloseIndex();
            // Update is read back without CloseIndex, and ArchivitemAlleBezuege lands
            // transliterated in archivitem_alle_bezuege.
            wrapper.Update(new ArchivElement { ArchivFileRevisionId = "1", ArchivItemBetreff = "neu", ArchivitemAlleBezuege = "Kunde Müller" });

            var dokument = Assert.Single(Dokumente());
            Assert.Equal("1", dokument.Get("archivfilerevision_id"));
            Assert.Equal("neu", dokument.Get("archivitem_betreff"));
            Assert.Equal("Kunde Mueller", dokument.Get("archivitem_alle_bezuege"));

            wrapper.Lösche("1");
            wrapper.CloseIndex();
            Assert.Empty(Dokumente());
        }

        [Fact]
        public void ArchivLösche()
        {
            var wrapper = new LuceneWrapperArchiv(_pfad);
            wrapper.FillIndex(new ArchivElement { ArchivFileRevisionId = "1" });
            wrapper.FillIndex(new ArchivElement { ArchivFileRevisionId = "2" });
            wrapper.Lösche("1");
            wrapper.CloseIndex();

            Assert.Equal("2", Assert.Single(Dokumente()).Get("archivfilerevision_id"));
        }

        [Fact]
        public void SchreibfehlerErreichtAufrufer()
        {
            var config = new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48));
            // This writer holds the folder's write lock for the whole block, so the first write of
            // either wrapper cannot open its own writer; the test expects the
            // LockObtainFailedException to reach the caller rather than being caught or wrapped.
            using (var sperre = new IndexWriter(FSDirectory.Open(_pfad), config))
            {
                Assert.Throws<LockObtainFailedException>(() => Artikel(new LuceneWrapperArtikel(_pfad), "A1", "234", "Schraube"));
                Assert.Throws<LockObtainFailedException>(() => new LuceneWrapperArchiv(_pfad).FillIndex(new ArchivElement { ArchivFileRevisionId = "1" }));
            }
        }
    }
}
