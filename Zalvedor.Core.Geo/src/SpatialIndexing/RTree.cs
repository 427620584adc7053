

namespace Zalvedor.Core.Geo.SpatialIndexing
{
    /// <summary>
    /// A core RTree implementation wrapped structurally as a generic index 
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public class RTree<TKey> : GenericRTree<RTree<TKey>.Entry>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RTree() : this(EqualityComparer<TKey>.Default) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">An equality comparer for keys</param>
        public RTree(IEqualityComparer<TKey> comparer) :base(EqualityComparer<Entry>.Create((a,b)=>a.Envelope.Equals(b.Envelope) && comparer.Equals(a.Key,b.Key))) { }
        /// <summary>
        /// Inserts a key object at specific envelope
        /// </summary>
        /// <param name="key">The object being inserted, this will be returned when a search is performed</param>
        /// <param name="env">The envelope (this determines the execution performance more than anything else)</param>
        public void Insert(TKey key,Envelope env)
        {
            Entry e=new Entry(key, env);
            base.Insert(e);
        }
        /// <summary>
        /// An enumeration of values that intersect with the point envelope at x,y
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public new IEnumerable<Entry> Search(double x, double y) => base.Search(new Envelope(x, y, x, y));

        /// <summary>
        /// A a spatial enumerator entry that provides a strongly typed key, and envelope
        /// </summary>
        public struct Entry : ISpatialData
        {
            /// <summary>
            /// Creates an instance
            /// </summary>
            /// <param name="key"></param>
            /// <param name="env"></param>
            public Entry(TKey key, Envelope env) {  Key = key;Envelope = env;  }
            /// <summary>
            /// Gets the element being indexed
            /// </summary>
            public TKey Key { get; }
            /// <summary>
            /// Gets the envelope
            /// </summary>
            public Envelope Envelope { get; }

            
            /// <summary>
            /// Overrides
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return $"{Key} [{Envelope}]";
            }

            
        }
    }

}
