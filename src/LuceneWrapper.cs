using com.shi.alvedor.lucene.index;
using com.shi.alvedor.lucene.index.core;

namespace ALVEDOR.Common.bnNETLucene.Service
{
    /// <summary>
    /// Base of the index wrappers: holds the settings of the index at the given folder and the
    /// writer that InitIndexImpl creates from them once the wrapper has filled both lists.
    /// </summary>
    public abstract class LuceneWrapper
    {
        protected LuceneWrapper(string pfadLuceneDb)
        {
            Index = new IndexSettings(pfadLuceneDb);
        }

        protected IndexSettings Index { get; }

        protected IndexImpl IndexImpl { get; private set; }

        protected void InitIndexImpl()
        {
            IndexImpl = new IndexImpl(Index);
        }

        /// <summary>
        /// Ends a batch of writes: commits them and releases the index folder.
        /// </summary>
        public void CloseIndex()
        {
            IndexImpl.close();
        }
    }
}
