/*
 * Plain data holder for one file revision and its item; every property is settable, none has
 * logic, and any may stay null.
 */
using System;

namespace ALVEDOR.Common.bnNETLucene.Service
{
    /// <summary>
    /// One archived file revision with the item it belongs to, as LuceneWrapperArchiv indexes it.
    /// </summary>
    public class ArchivElement
    {
        /// <summary>
        /// The tests use this as the key: Update replaces and Lösche removes the document whose
        /// archivfilerevision_id equals this value.
        /// </summary>
        public string ArchivFileRevisionId { get; set; }
        public string ArchivId { get; set; }
        public string ArchivItemId { get; set; }
        public string ArchivItemBetreff { get; set; }
        public string ArchivItemBemerkung { get; set; }
        public string ArchivItemDokumentTyp { get; set; }
        public string ArchivItemStrukturFix { get; set; }
        public string ArchivItemBenutzerfeld1 { get; set; }
        public string ArchivItemBenutzerfeld2 { get; set; }
        public string ArchivItemBenutzerfeld3 { get; set; }
        public string ArchivItemBenutzerfeld4 { get; set; }
        public string ArchivItemBenutzerfeld5 { get; set; }
        public string ArchivItemKategorie { get; set; }
        /// <summary>
        /// Both dates are nullable; the tests expect a set date stored as dd.MM.yyyy text and no
        /// field at all for a null one.
        /// </summary>
        public DateTime? ArchivItemErstelltAm { get; set; }
        public DateTime? ArchivItemGeaendertAm { get; set; }
        public string ArchivitemAlleBezuege { get; set; }
        public string ArchivFileRevisionRevision { get; set; }
        public string ArchivFileRevisionDateiname { get; set; }
        public string ArchivFileRevisionDateiendung { get; set; }
        public string ArchivFileRevisionBemerkung { get; set; }
        public string ArchivFileRevisionNurLinkUrl { get; set; }
        public string ArchivVerzeichnisId { get; set; }
        /// <summary>
        /// The tests find this value transliterated as one piece of the composed text_metadaten
        /// field, not as the whole field.
        /// </summary>
        public string TextMetadaten { get; set; }
        public string LTextMetadaten { get; set; }
        public string OcrText1 { get; set; }
        public string OcrText2 { get; set; }
    }
}
