/*
 * Turns archive records into Lucene index documents and keeps them current by adding, replacing
 * and deleting them. The constructor first adjusts the Index settings, then initialises the index
 * implementation, and then builds one fixed field schema that every later write reuses. FillIndex
 * and Update flatten an ArchivElement into the same name/value pairs. Along the way they fold
 * German umlauts and drop parentheses through LuceneNormalize, and they also build one combined
 * free-text value from many fields. Both retry a failed write once after a short pause. Update
 * also closes the index afterwards, and deletion is keyed on the file revision id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using com.shi.alvedor.lucene.index.core;

namespace ALVEDOR.Common.bnNETLucene.Service
{
    public class LuceneWrapperArchiv : LuceneWrapper
    {
        /// <summary>
        /// Field schema built once by InitList in the constructor and handed along with every index
        /// and update call. Its names must match the names FillIndex and Update use for their
        /// values.
        /// </summary>
        private readonly List<IndexFieldInfo> _allInfos;

        /// <summary>
        /// Optional values are added only when non-blank, so a blank subject yields no
        /// archivitem_betreff pair at all. The revision id, folder id, both combined-text pairs and
        /// both OCR pairs are always present, possibly as empty strings.
        /// </summary>
        public void FillIndex(ArchivElement item)
        {
            var li = new List<IndexValue>();
            // The revision id is the key that Update and Lösche match on, so it is always added
            // and is not normalised.
            li.Add(new IndexValue("archivfilerevision_id", item.ArchivFileRevisionId));
            if (!string.IsNullOrWhiteSpace(item.ArchivId)) li.Add(new IndexValue("archiv_id", item.ArchivId));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemId)) li.Add(new IndexValue("archivitem_id", item.ArchivItemId));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBetreff)) li.Add(new IndexValue("archivitem_betreff", LuceneNormalize(item.ArchivItemBetreff)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBemerkung)) li.Add(new IndexValue("archivitem_bemerkung", LuceneNormalize(item.ArchivItemBemerkung)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemDokumentTyp)) li.Add(new IndexValue("archivitem_dokumenttyp", LuceneNormalize(item.ArchivItemDokumentTyp)));
            // The structure value is kept verbatim, unlike the free-text values around it.
            if (!string.IsNullOrWhiteSpace(item.ArchivItemStrukturFix)) li.Add(new IndexValue("archivitem_strukturfix", item.ArchivItemStrukturFix));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld1)) li.Add(new IndexValue("archivitem_benutzerfeld1", LuceneNormalize(item.ArchivItemBenutzerfeld1)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld2)) li.Add(new IndexValue("archivitem_benutzerfeld2", LuceneNormalize(item.ArchivItemBenutzerfeld2)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld3)) li.Add(new IndexValue("archivitem_benutzerfeld3", LuceneNormalize(item.ArchivItemBenutzerfeld3)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld4)) li.Add(new IndexValue("archivitem_benutzerfeld4", LuceneNormalize(item.ArchivItemBenutzerfeld4)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld5)) li.Add(new IndexValue("archivitem_benutzerfeld5", LuceneNormalize(item.ArchivItemBenutzerfeld5)));
            // The category is normalised even though InitList marks it UN_TOKENIZED, so its stored
            // value carries ae/oe/ue instead of umlauts and must be searched in that form.
            if (!string.IsNullOrWhiteSpace(item.ArchivItemKategorie)) li.Add(new IndexValue("archivitem_kategorie", LuceneNormalize(item.ArchivItemKategorie)));
            // Dates become two-digit day, two-digit month and four-digit year separated by dots;
            // the time of day is dropped.
            if (item.ArchivItemErstelltAm.HasValue) li.Add(new IndexValue("archivitem_erstelltam", item.ArchivItemErstelltAm.Value.ToString("dd.MM.yyyy")));
            if (item.ArchivItemGeaendertAm.HasValue) li.Add(new IndexValue("archivitem_geaendertam", item.ArchivItemGeaendertAm.Value.ToString("dd.MM.yyyy")));
            if (!string.IsNullOrWhiteSpace(item.ArchivitemAlleBezuege)) li.Add(new IndexValue("archivitem_alle_bezuege", LuceneNormalize(item.ArchivitemAlleBezuege)));
            // The five file-revision pairs are written only when a revision value exists. Inside
            // this block, name, extension, remark and link are added even if blank, and then
            // become empty strings through LuceneNormalize.
            if (!string.IsNullOrWhiteSpace(item.ArchivFileRevisionRevision))
            {
                li.Add(new IndexValue("archivfilerevision_revision", item.ArchivFileRevisionRevision));
                li.Add(new IndexValue("archivfilerevision_dateiname", LuceneNormalize(item.ArchivFileRevisionDateiname)));
                li.Add(new IndexValue("archivfilerevision_dateiendung", LuceneNormalize(item.ArchivFileRevisionDateiendung)));
                li.Add(new IndexValue("archivfilerevision_bemerkung", LuceneNormalize(item.ArchivFileRevisionBemerkung)));
                li.Add(new IndexValue("archivfilerevision_nurlinkurl", LuceneNormalize(item.ArchivFileRevisionNurLinkUrl)));
            }

            // Like the revision id, the folder id is added unconditionally and without
            // normalisation.
            li.Add(new IndexValue("archivverzeichnis_id", item.ArchivVerzeichnisId));
            // Combined text of fifteen normalised parts, each preceded by a space, blank parts
            // included. An item whose subject is "A" and whose other parts are all blank yields "
            // A" followed by fourteen spaces.
            string s = "";
            s += " " + LuceneNormalize(item.ArchivItemBetreff);
            s += " " + LuceneNormalize(item.ArchivItemBemerkung);
            s += " " + LuceneNormalize(item.ArchivItemDokumentTyp);
            s += " " + LuceneNormalize(item.ArchivItemBenutzerfeld1);
            s += " " + LuceneNormalize(item.ArchivItemBenutzerfeld2);
            s += " " + LuceneNormalize(item.ArchivItemBenutzerfeld3);
            s += " " + LuceneNormalize(item.ArchivItemBenutzerfeld4);
            s += " " + LuceneNormalize(item.ArchivItemBenutzerfeld5);
            s += " " + LuceneNormalize(item.ArchivItemKategorie);
            s += " " + LuceneNormalize(item.ArchivFileRevisionDateiname);
            s += " " + LuceneNormalize(item.ArchivFileRevisionDateiendung);
            s += " " + LuceneNormalize(item.ArchivFileRevisionBemerkung);
            s += " " + LuceneNormalize(item.ArchivFileRevisionNurLinkUrl);
            s += " " + LuceneNormalize(item.TextMetadaten);
            s += " " + LuceneNormalize(item.LTextMetadaten);
            // The outer LuceneNormalize leaves already folded text unchanged. Its only effect is
            // that an item with every part blank, which is fifteen spaces, becomes an empty
            // string. The same text feeds both the plain field and its l_ twin.
            li.Add(new IndexValue("text_metadaten", LuceneNormalize(s)));
            li.Add(new IndexValue("l_text_metadaten", LuceneNormalize(s)));
            // The OCR pair differs from the metadata pair: the plain field gets OcrText1 and the
            // l_ field gets OcrText2, rather than the same text twice.
            li.Add(new IndexValue("text_ocr_dokument", LuceneNormalize(item.OcrText1)));
            li.Add(new IndexValue("l_text_ocr_dokument", LuceneNormalize(item.OcrText2)));

            try // Fehler beim Indizieren
            {
                // A write that throws is retried exactly once after 100 ms, and if the second
                // attempt also throws, the exception reaches the caller. Unlike Update, this
                // method does not call CloseIndex.
                IndexImpl.index(_allInfos, li);
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                IndexImpl.index(_allInfos, li);
            }
        }

        /// <summary>
        /// Replaces each umlaut and ß with two ASCII letters and deletes round brackets, keeping
        /// case. Null or whitespace-only input returns an empty string. Example: "Prüfung (Größe)"
        /// becomes "Pruefung Groesse". A second pass over its own output changes nothing, which is
        /// why the double normalisation of the combined text in FillIndex and Update is harmless.
        /// </summary>
        private static string LuceneNormalize(string text)
        {
            // The blank check runs before the replacements, so input such as "()" passes it and
            // only becomes empty after the brackets are removed.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            text = text.Replace("ä", "ae");
            text = text.Replace("ö", "oe");
            text = text.Replace("ü", "ue");
            text = text.Replace("Ä", "Ae");
            text = text.Replace("Ö", "Oe");
            text = text.Replace("Ü", "Ue");
            text = text.Replace("ß", "ss");
            text = text.Replace("(", "");
            text = text.Replace(")", "");
            return text;
        }

        /// <summary>
        /// The Index lists are extended and IndexImpl is initialised before _allInfos is built, so
        /// the schema is set last. The path is handed to the base class unchanged.
        /// </summary>
        public LuceneWrapperArchiv(string pfadLuceneDb) : base(pfadLuceneDb)
        {
            // Because of C# escaping, this entry is two characters: a backslash followed by a
            // double quote.
            Index.SpecialCharacterList.Add("\\\"");
            Index.SpecialCharacterList.Add(":");
            // The names registered here are exactly the two l_ fields that FillIndex and Update
            // fill. If either side is renamed, the other must change with it.
            Index.LeftTrunckFieldsNames.Add("l_text_metadaten");
            Index.LeftTrunckFieldsNames.Add("l_text_ocr_dokument");

            InitIndexImpl();
            _allInfos = InitList();
        }

        /// <summary>
        /// Builds 26 descriptors, all stored ("YES") and all indexed, differing only in name and in
        /// TOKENIZED versus UN_TOKENIZED. The twelve untokenized ones are ids, dates, revision,
        /// file name, extension, link, structure and category, and in Lucene they match only as
        /// whole values. The fourteen tokenized ones hold free text, including both combined-text
        /// fields and both OCR fields.
        /// </summary>
        private static List<IndexFieldInfo> InitList()
        {
            var li = new List<IndexFieldInfo>();
            li.Add(GetIndexFieldInfo("archivfilerevision_id", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archiv_id", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_id", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_betreff", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_bemerkung", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_dokumenttyp", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_strukturfix", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_alle_bezuege", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_benutzerfeld1", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_benutzerfeld2", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_benutzerfeld3", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_benutzerfeld4", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_benutzerfeld5", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_kategorie", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_erstelltam", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivitem_geaendertam", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivfilerevision_revision", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivfilerevision_dateiname", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivfilerevision_dateiendung", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivfilerevision_bemerkung", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("archivfilerevision_nurlinkurl", "YES", "UN_TOKENIZED", true));

            li.Add(GetIndexFieldInfo("archivverzeichnis_id", "YES", "UN_TOKENIZED", true));
            li.Add(GetIndexFieldInfo("text_metadaten", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("l_text_metadaten", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("text_ocr_dokument", "YES", "TOKENIZED", true));
            li.Add(GetIndexFieldInfo("l_text_ocr_dokument", "YES", "TOKENIZED", true));
            return li;
        }

        /// <summary>
        /// Copies the four arguments into a new IndexFieldInfo. Store and index mode are passed as
        /// strings, and InitList always passes true for isIndex.
        /// </summary>
        private static IndexFieldInfo GetIndexFieldInfo(string name, string store, string index,
            bool isIndex)
        {
            var fi = new IndexFieldInfo();
            fi.Store = store;
            fi.Index = index;
            fi.IsIndex = isIndex;
            fi.Name = name;

            return fi;
        }

        /// <summary>
        /// Replaces the document whose "archivfilerevision_id" equals the item's id with the same
        /// fields that FillIndex writes.
        /// </summary>
        public void Update(ArchivElement item)
        {
            // Builds the same value list as FillIndex, field for field, so a change to one should
            // be mirrored in the other to keep replaced documents in the same shape.
            var li = new List<IndexValue>();
            li.Add(new IndexValue("archivfilerevision_id", item.ArchivFileRevisionId));
            if (!string.IsNullOrWhiteSpace(item.ArchivId)) li.Add(new IndexValue("archiv_id", item.ArchivId));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemId)) li.Add(new IndexValue("archivitem_id", item.ArchivItemId));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBetreff)) li.Add(new IndexValue("archivitem_betreff", LuceneNormalize(item.ArchivItemBetreff)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBemerkung)) li.Add(new IndexValue("archivitem_bemerkung", LuceneNormalize(item.ArchivItemBemerkung)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemDokumentTyp)) li.Add(new IndexValue("archivitem_dokumenttyp", LuceneNormalize(item.ArchivItemDokumentTyp)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemStrukturFix)) li.Add(new IndexValue("archivitem_strukturfix", item.ArchivItemStrukturFix));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld1)) li.Add(new IndexValue("archivitem_benutzerfeld1", LuceneNormalize(item.ArchivItemBenutzerfeld1)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld2)) li.Add(new IndexValue("archivitem_benutzerfeld2", LuceneNormalize(item.ArchivItemBenutzerfeld2)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld3)) li.Add(new IndexValue("archivitem_benutzerfeld3", LuceneNormalize(item.ArchivItemBenutzerfeld3)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld4)) li.Add(new IndexValue("archivitem_benutzerfeld4", LuceneNormalize(item.ArchivItemBenutzerfeld4)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemBenutzerfeld5)) li.Add(new IndexValue("archivitem_benutzerfeld5", LuceneNormalize(item.ArchivItemBenutzerfeld5)));
            if (!string.IsNullOrWhiteSpace(item.ArchivItemKategorie)) li.Add(new IndexValue("archivitem_kategorie", LuceneNormalize(item.ArchivItemKategorie)));
            if (item.ArchivItemErstelltAm.HasValue) li.Add(new IndexValue("archivitem_erstelltam", item.ArchivItemErstelltAm.Value.ToString("dd.MM.yyyy")));
            if (item.ArchivItemGeaendertAm.HasValue) li.Add(new IndexValue("archivitem_geaendertam", item.ArchivItemGeaendertAm.Value.ToString("dd.MM.yyyy")));
            if (!string.IsNullOrWhiteSpace(item.ArchivitemAlleBezuege)) li.Add(new IndexValue("archivitem_alle_bezuege", LuceneNormalize(item.ArchivitemAlleBezuege)));
            if (!string.IsNullOrWhiteSpace(item.ArchivFileRevisionRevision))
            {
                li.Add(new IndexValue("archivfilerevision_revision", item.ArchivFileRevisionRevision));
                li.Add(new IndexValue("archivfilerevision_dateiname", LuceneNormalize(item.ArchivFileRevisionDateiname)));
                li.Add(new IndexValue("archivfilerevision_dateiendung", LuceneNormalize(item.ArchivFileRevisionDateiendung)));
                li.Add(new IndexValue("archivfilerevision_bemerkung", LuceneNormalize(item.ArchivFileRevisionBemerkung)));
                li.Add(new IndexValue("archivfilerevision_nurlinkurl", LuceneNormalize(item.ArchivFileRevisionNurLinkUrl)));
            }

            li.Add(new IndexValue("archivverzeichnis_id", item.ArchivVerzeichnisId));
            // StringBuilder with AppendFormat gives the same text as the string concatenation in
            // FillIndex. Each part is preceded by one space, and LuceneNormalize never returns
            // null, so blank parts add just the space.
            var sbAll = new StringBuilder();
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBetreff));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBemerkung));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemDokumentTyp));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBenutzerfeld1));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBenutzerfeld2));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBenutzerfeld3));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBenutzerfeld4));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemBenutzerfeld5));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivItemKategorie));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivFileRevisionDateiname));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivFileRevisionDateiendung));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivFileRevisionBemerkung));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.ArchivFileRevisionNurLinkUrl));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.TextMetadaten));
            sbAll.AppendFormat(" {0}", LuceneNormalize(item.LTextMetadaten));
            var textMetaDaten = sbAll.ToString();
            li.Add(new IndexValue("text_metadaten", LuceneNormalize(textMetaDaten)));
            li.Add(new IndexValue("l_text_metadaten", LuceneNormalize(textMetaDaten)));
            li.Add(new IndexValue("text_ocr_dokument", LuceneNormalize(item.OcrText1)));
            li.Add(new IndexValue("l_text_ocr_dokument", LuceneNormalize(item.OcrText2)));

            try // Fehler beim Indizieren
            {
                // Replaces by the revision id, with the same one-retry-after-100-ms rule as
                // FillIndex.
                IndexImpl.update(_allInfos, li, "archivfilerevision_id", item.ArchivFileRevisionId);
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                IndexImpl.update(_allInfos, li, "archivfilerevision_id", item.ArchivFileRevisionId);
            }
            // Reached only if one of the two update attempts succeeded. If both throw, the index
            // is not closed here.
            CloseIndex();
        }

        /// <summary>
        /// Removes documents whose archivfilerevision_id equals the given id. Unlike FillIndex and
        /// Update, it neither retries on failure nor normalises anything.
        /// </summary>
        public void Lösche(string id)
        {
            IndexImpl.delete("archivfilerevision_id", id, true);
        }
    }
}
