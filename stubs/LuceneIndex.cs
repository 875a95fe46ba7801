// Stand-in for the maker's index library (com.shi.alvedor.lucene.index), which no registry serves.
// It holds only the members that the wrappers call and hands the work on to Lucene.Net.
using System.Collections.Generic;
using com.shi.alvedor.lucene.index.core;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace com.shi.alvedor.lucene.index
{
    /// <summary>
    /// Settings of one folder index. Nothing here searches, so both lists are only kept.
    /// </summary>
    public class IndexSettings
    {
        public IndexSettings(string pfad)
        {
            Pfad = pfad;
        }

        public string Pfad { get; }

        public List<string> SpecialCharacterList { get; } = new List<string>();

        public List<string> LeftTrunckFieldsNames { get; } = new List<string>();
    }
}

namespace com.shi.alvedor.lucene.index.core
{
    public class IndexFieldInfo
    {
        public string Name { get; set; }

        public string Store { get; set; }

        public string Index { get; set; }

        public bool IsIndex { get; set; }
    }

    public class IndexValue
    {
        public IndexValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>
    /// Writes to the folder index of the settings. One IndexWriter is opened at the first write
    /// and kept until close(), which commits and releases the folder.
    /// </summary>
    public class IndexImpl
    {
        private readonly IndexSettings _settings;
        private IndexWriter _writer;

        public IndexImpl(IndexSettings settings)
        {
            _settings = settings;
        }

        public void index(List<IndexFieldInfo> infos, List<IndexValue> values)
        {
            Schreiber().AddDocument(Dokument(infos, values));
        }

        public void update(List<IndexFieldInfo> infos, List<IndexValue> values, string keyName, string keyValue)
        {
            Schreiber().UpdateDocument(new Term(keyName, keyValue), Dokument(infos, values));
        }

        public void delete(string name, string value)
        {
            Schreiber().DeleteDocuments(new Term(name, value));
        }

        public void delete(string name, string value, bool commit)
        {
            delete(name, value);
            if (commit)
            {
                _writer.Commit();
            }
        }

        public void close()
        {
            if (_writer == null)
            {
                return;
            }
            var directory = _writer.Directory;
            _writer.Dispose();
            directory.Dispose();
            _writer = null;
        }

        private IndexWriter Schreiber()
        {
            if (_writer == null)
            {
                var config = new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48));
                _writer = new IndexWriter(FSDirectory.Open(_settings.Pfad), config);
            }
            return _writer;
        }

        private static Document Dokument(List<IndexFieldInfo> infos, List<IndexValue> values)
        {
            var dokument = new Document();
            foreach (var value in values)
            {
                dokument.Add(Feld(infos, value));
            }
            return dokument;
        }

        private static Field Feld(List<IndexFieldInfo> infos, IndexValue value)
        {
            var info = infos.Find(i => i.Name == value.Name);
            var text = value.Value ?? "";
            var store = info.Store == "YES" ? Field.Store.YES : Field.Store.NO;
            if (!info.IsIndex)
            {
                return new StoredField(value.Name, text);
            }
            if (info.Index == "TOKENIZED")
            {
                return new TextField(value.Name, text, store);
            }
            return new StringField(value.Name, text, store);
        }
    }
}
