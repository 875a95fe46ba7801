/*
 * Maps article records into a full-text index through the inherited LuceneWrapper and its
 * IndexImpl. The constructor registers special characters and a left-truncation field, initialises
 * the index implementation and builds the field schema held in _allInfos. FillIndex and Update
 * each turn one article's strings into a single list of field values, and the schema tells the
 * index how to store and tokenise each field. Update replaces the document stored under its Key
 * and closes the index afterwards, while FillIndex only adds. Lösche removes by Key, and
 * LöscheKomplett removes every document of one Bereich and then closes the index.
 */
using System;
using System.Collections.Generic;
using com.shi.alvedor.lucene.index;
using System.Threading;
using com.shi.alvedor.lucene.index.core;



namespace ALVEDOR.Common.bnNETLucene.Service
{
    /// <summary>
    /// Each article becomes one document identified by its Key field. FillIndex and Update build
    /// the same Key string, so an update replaces what FillIndex wrote.
    /// </summary>
    public class LuceneWrapperArtikel : LuceneWrapper
    {
        /// <summary>
        /// Field schema built once by InitList in the constructor and passed with every index and
        /// update call. Each name in it must match, case included, a field name used when building
        /// values, such as AnbindNR.
        /// </summary>
        private readonly List<IndexFieldInfo> _allInfos;         

        /// <summary>
        /// Adds one article document without first removing an existing document under the same
        /// Key. An empty or whitespace article number writes nothing.
        /// </summary>
        public void FillIndex(string bereich, string artikelnummer, string kurztext, string hauptwarengruppe, string warengruppe, string langtext, string matchcode, string eanNr, string herstNr, string alternativNr, string referenzNr, string anbindNr, string lagerNr)
        {
            if (String.IsNullOrWhiteSpace(artikelnummer)) 
                return;

            var vals = new List<List<IndexValue>>();
            var vals_ = new List<IndexValue>();
            // Key is bereich and artikelnummer joined unchanged, then lowercased. A null bereich
            // joins as empty, so bereich null and artikelnummer "AB12" give "ab12", while bereich
            // "L*" gives "l*ab12" with the asterisk kept.
            vals_.Add(new IndexValue("Key", (bereich + artikelnummer).ToLower()));
            vals_.Add(new IndexValue("Artikelnummer", artikelnummer.ToLower()));
            // Only the two free-text fields pass through UmlautErsetzung; the number and group
            // fields are indexed as given, case included.
            if (!String.IsNullOrWhiteSpace(kurztext)) vals_.Add(new IndexValue("Kurztext1", UmlautErsetzung(kurztext)));
            // The Bereich field drops every asterisk before lowercasing, so "L*" is stored as "l".
            // LöscheKomplett applies the same normalisation so its delete term matches.
            if (!String.IsNullOrWhiteSpace(bereich)) vals_.Add(new IndexValue("Bereich", bereich.Replace("*", "").ToLower()));
            if (!String.IsNullOrWhiteSpace(hauptwarengruppe)) vals_.Add(new IndexValue("Hauptwarengruppe", hauptwarengruppe));
            if (!String.IsNullOrWhiteSpace(warengruppe)) vals_.Add(new IndexValue("Warengruppe", warengruppe));
            if (!String.IsNullOrWhiteSpace(matchcode)) vals_.Add(new IndexValue("Matchcode", matchcode));
            
            if (!String.IsNullOrWhiteSpace(eanNr)) vals_.Add(new IndexValue("EanNr", eanNr));
            if (!String.IsNullOrWhiteSpace(herstNr)) vals_.Add(new IndexValue("HerstNr", herstNr));
            if (!String.IsNullOrWhiteSpace(alternativNr)) vals_.Add(new IndexValue("AlternativNr", alternativNr));
            if (!String.IsNullOrWhiteSpace(referenzNr)) vals_.Add(new IndexValue("ReferenzNr", referenzNr));
            if (!String.IsNullOrWhiteSpace(anbindNr)) vals_.Add(new IndexValue("AnbindNR", anbindNr));
            if (!String.IsNullOrWhiteSpace(lagerNr)) vals_.Add(new IndexValue("LagerNr", lagerNr));

            if (!String.IsNullOrWhiteSpace(langtext))
            {
                vals_.Add(new IndexValue("Langtext", UmlautErsetzung(langtext)));
                
                // Text is a catch-all search field built from the raw inputs. It has no umlaut
                // replacement, and bereich keeps any asterisk, appearing both before the article
                // number and again on its own. Null parts become empty strings, which leaves runs
                // of spaces.
                string textWithSpecial = bereich + artikelnummer + " " + kurztext + " " + bereich + " " + hauptwarengruppe + " " + warengruppe + " " + langtext + " " + matchcode + " " + eanNr + " " + herstNr + " " + alternativNr + " " + referenzNr + " " + anbindNr + " " + lagerNr;
                
                vals_.Add(new IndexValue("Text", textWithSpecial));
            }
            else
            {
                // Same catch-all as above but without langtext; the remaining parts keep their
                // order.
                string textWithSpecial = bereich + artikelnummer + " " + kurztext + " " + bereich + " " + hauptwarengruppe + " " + warengruppe + " " + matchcode + " " + eanNr + " " + herstNr + " " + alternativNr + " " + referenzNr + " " + anbindNr + " " + lagerNr;
                vals_.Add(new IndexValue("Text", textWithSpecial));
            }

            vals.Add(vals_);

            

            // Fill Index
            for (int i = 0; i <= vals.Count - 1; i++)
            {
                // One retry after a 50 ms pause; if the second call also fails, its exception
                // reaches the caller.
                try
                {
                    IndexImpl.index(_allInfos, vals[i]);
                }
                catch (Exception)
                {
                    Thread.Sleep(50);
                    IndexImpl.index(_allInfos, vals[i]);
                }
            }

            vals.Clear();            
        }       

        /// <summary>
        /// Turns German umlauts and ß into two-letter spellings and removes round brackets, so
        /// "Größe (rot)" becomes "Groesse rot". Null, empty or whitespace input yields an empty
        /// string, although the callers here only pass non-blank text.
        /// </summary>
        static string UmlautErsetzung(string text)
        {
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
        /// InitIndexImpl runs before _allInfos is built. Both must be in place before FillIndex or
        /// Update, which use IndexImpl and the schema.
        /// </summary>
        public LuceneWrapperArtikel(string pfadLuceneDb)
            : base(pfadLuceneDb)
        {
            // These registrations on Index happen before InitIndexImpl is called.
            Index.SpecialCharacterList.Add("*");
            Index.SpecialCharacterList.Add("/");
            Index.SpecialCharacterList.Add("\"");
            Index.SpecialCharacterList.Add("x"); 
            Index.LeftTrunckFieldsNames.Add("Text"); // Linksmaskierung im Textfeld 

            InitIndexImpl();
            this._allInfos = InitList();           
        }


        /// <summary>
        /// Builds the fifteen field definitions, all of them stored. Kurztext1, Artikelnummer,
        /// Langtext and Text are tokenised for word search. The others, including Key and Bereich,
        /// are kept as single untokenised terms, so deletes and updates by exact value can match
        /// them.
        /// </summary>
        private static List<IndexFieldInfo> InitList()
        {
            var infos = new List<IndexFieldInfo>();

            // Suchfeld: Kurztext1
            IndexFieldInfo info1 = new IndexFieldInfo();
            info1.Store = "YES";
            info1.Index = "TOKENIZED";
            info1.IsIndex = true;
            info1.Name = "Kurztext1";

            // Suchfeld: Artikelnummer
            IndexFieldInfo info2 = new IndexFieldInfo();
            info2.Store = "YES";
            info2.Index = "TOKENIZED";
            info2.IsIndex = true;
            info2.Name = "Artikelnummer";

            // Bereich
            IndexFieldInfo info3 = new IndexFieldInfo();
            info3.Store = "YES";
            info3.Index = "UN_TOKENIZED";
            info3.IsIndex = true;
            info3.Name = "Bereich";

            // Langtext
            IndexFieldInfo info4 = new IndexFieldInfo();
            info4.Store = "YES";
            info4.Index = "TOKENIZED";
            info4.IsIndex = true;
            info4.Name = "Langtext";


            //Text
            IndexFieldInfo info5 = new IndexFieldInfo();
            info5.Store = "YES";
            info5.Index = "TOKENIZED";
            info5.IsIndex = true;
            info5.Name = "Text";



            // Key 
            IndexFieldInfo info6 = new IndexFieldInfo();
            info6.Store = "YES";
            info6.IsIndex = true;
            info6.Index = "UN_TOKENIZED";
            info6.Name = "Key";


            // Hauptwarengruppe
            IndexFieldInfo info7 = new IndexFieldInfo();
            info7.Store = "YES";
            info7.IsIndex = true;
            info7.Index = "UN_TOKENIZED";
            info7.Name = "Hauptwarengruppe";

            // Warengruppe
            IndexFieldInfo info8 = new IndexFieldInfo();
            info8.Store = "YES";
            info8.IsIndex = true;
            info8.Index = "UN_TOKENIZED";
            info8.Name = "Warengruppe";


            // Matchcode
            IndexFieldInfo info12 = new IndexFieldInfo();
            info12.Store = "YES";
            info12.IsIndex = true;
            info12.Index = "UN_TOKENIZED";
            info12.Name = "Matchcode";


            IndexFieldInfo info13 = new IndexFieldInfo();
            info13.Store = "YES";
            info13.IsIndex = true;
            info13.Index = "UN_TOKENIZED";
            info13.Name = "EanNr";

            IndexFieldInfo info14 = new IndexFieldInfo();
            info14.Store = "YES";
            info14.IsIndex = true;
            info14.Index = "UN_TOKENIZED";
            info14.Name = "HerstNr";


            IndexFieldInfo info15 = new IndexFieldInfo();
            info15.Store = "YES";
            info15.IsIndex = true;
            info15.Index = "UN_TOKENIZED";
            info15.Name = "AlternativNr";

            IndexFieldInfo info16 = new IndexFieldInfo();
            info16.Store = "YES";
            info16.IsIndex = true;
            info16.Index = "UN_TOKENIZED";
            info16.Name = "ReferenzNr";	

            IndexFieldInfo info17 = new IndexFieldInfo();
            info17.Store = "YES";
            info17.IsIndex = true;
            info17.Index = "UN_TOKENIZED";
            info17.Name = "AnbindNR";	

            IndexFieldInfo info18 = new IndexFieldInfo();
            info18.Store = "YES";
            info18.IsIndex = true;
            info18.Index = "UN_TOKENIZED";
            info18.Name = "LagerNr";

            // Each definition built above is added exactly once; the list order differs from the
            // numbering, with Bereich placed before Artikelnummer.
            infos.Add(info1);
            infos.Add(info3);
            infos.Add(info2);           
            infos.Add(info4);            
            infos.Add(info5);
            infos.Add(info6);
            infos.Add(info7);
            infos.Add(info8);
            infos.Add(info12);

            infos.Add(info13);
            infos.Add(info14);
            infos.Add(info15);
            infos.Add(info16);
            infos.Add(info17);
            infos.Add(info18);

            return infos;
        }


        /// <summary>
        /// Deletes by the Key field, whose stored value is lowercased bereich followed by
        /// artikelnummer. The argument is lowercased and trimmed first, and a null argument throws.
        /// Unlike Update and LöscheKomplett, this does not close the index.
        /// </summary>
        public void Lösche(string artikelnummer)
        {
            IndexImpl.delete("Key", artikelnummer.ToLower().Trim(), true);            
        }

        /// <summary>
        /// Builds the same document as FillIndex and writes it in place of the one stored under its
        /// Key, then closes the index. An empty or whitespace article number does nothing.
        /// </summary>
        public void Update(string bereich, string artikelnummer, string kurztext, string hauptwarengruppe, string warengruppe, string langtext, string matchcode, string eanNr, string herstNr, string alternativNr, string referenzNr, string anbindNr, string lagerNr)
        {
            if (String.IsNullOrWhiteSpace(artikelnummer))
                return;

            var vals = new List<List<IndexValue>>();
            // As in FillIndex, the document holds "Key" and "Artikelnummer"; the key is also passed
            // to update, which replaces the document stored under it.
            var vals_ = new List<IndexValue>();
            vals_.Add(new IndexValue("Key", (bereich + artikelnummer).ToLower()));
            vals_.Add(new IndexValue("Artikelnummer", artikelnummer.ToLower()));
            
            if (!String.IsNullOrWhiteSpace(kurztext)) vals_.Add(new IndexValue("Kurztext1", UmlautErsetzung(kurztext)));
            if (!String.IsNullOrWhiteSpace(bereich)) vals_.Add(new IndexValue("Bereich", bereich.Replace("*", "").ToLower()));
            if (!String.IsNullOrWhiteSpace(hauptwarengruppe)) vals_.Add(new IndexValue("Hauptwarengruppe", hauptwarengruppe));
            if (!String.IsNullOrWhiteSpace(warengruppe)) vals_.Add(new IndexValue("Warengruppe", warengruppe));
            if (!String.IsNullOrWhiteSpace(matchcode)) vals_.Add(new IndexValue("Matchcode", matchcode));
            
            if (!String.IsNullOrWhiteSpace(eanNr)) vals_.Add(new IndexValue("EanNr", eanNr));
            if (!String.IsNullOrWhiteSpace(herstNr)) vals_.Add(new IndexValue("HerstNr", herstNr));
            if (!String.IsNullOrWhiteSpace(alternativNr)) vals_.Add(new IndexValue("AlternativNr", alternativNr));
            if (!String.IsNullOrWhiteSpace(referenzNr)) vals_.Add(new IndexValue("ReferenzNr", referenzNr));
            if (!String.IsNullOrWhiteSpace(anbindNr)) vals_.Add(new IndexValue("AnbindNR", anbindNr));
            if (!String.IsNullOrWhiteSpace(lagerNr)) vals_.Add(new IndexValue("LagerNr", lagerNr));
            
            if (!String.IsNullOrWhiteSpace(langtext))
            {
                vals_.Add(new IndexValue("Langtext", UmlautErsetzung(langtext)));
                string textWithSpecial = bereich + artikelnummer + " " + kurztext + " " + bereich + " " + hauptwarengruppe + " " + warengruppe + " " + langtext + " " + matchcode + " " + eanNr + " " + herstNr + " " + alternativNr + " " + referenzNr + " " + anbindNr + " " + lagerNr;
                                
                vals_.Add(new IndexValue("Text", textWithSpecial));
            }
            else
            {
                string textWithSpecial = bereich + artikelnummer + " " + kurztext + " " + bereich + " " + hauptwarengruppe + " " + warengruppe + " " + matchcode + " " + eanNr + " " + herstNr + " " + alternativNr + " " + referenzNr + " " + anbindNr + " " + lagerNr;
                vals_.Add(new IndexValue("Text", textWithSpecial));
            }

            vals.Add(vals_);           

            // Fill Index
            for (int i = 0; i <= vals.Count-1; i++)
            {
                try
                {
                    // Update writes the document once, under the key. The retry after a failure
                    // repeats the same step.
                    IndexImpl.update(_allInfos, vals[i], "Key", (bereich + artikelnummer).ToLower());                    
                }
                catch (Exception)
                {
                    // Waits 100 ms, twice the FillIndex pause, before the single retry. If the
                    // retry also fails, the exception propagates and CloseIndex is skipped.
                    Thread.Sleep(100);

                    IndexImpl.update(_allInfos, vals[i], "Key", (bereich + artikelnummer).ToLower()); 
                }
            }

            // Reached only after a successful write, so each completed Update ends with the index
            // closed.
            CloseIndex();
            vals.Clear();
        }

        /// <summary>
        /// Removes every document whose Bereich field equals the normalised area, then closes the
        /// index.
        /// </summary>
        public void LöscheKomplett(string bereich)
        {
            // Applies the same asterisk removal and lowercasing as the Bereich field in FillIndex,
            // so "L*" matches documents stored with "l". A null bereich throws here.
            bereich = bereich.Replace("*", "").ToLower();
            IndexImpl.delete("Bereich", bereich);
            CloseIndex();
        }
    }
}
