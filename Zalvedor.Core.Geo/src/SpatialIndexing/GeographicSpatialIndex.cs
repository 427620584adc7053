using System.Collections;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo.SpatialIndexing
{
    /// <summary>
    /// A spatial index for geographic objects.
    /// 
    /// It works with longitude and latitude degrees and handles the seam at
    /// 180 degrees longitude: an object whose bounds cross the seam is stored
    /// twice, once for the part west of the seam and once for the part east of it,
    /// and such duplicates are removed again when searching.
    /// </summary>
    /// <typeparam name="T">The type of object to be indexed</typeparam>
    public class GeographicSpatialIndex<T>
    {
        /// <summary>
        /// Each stored piece of an object; an object whose bounds cross the 180 degree seam gives
        /// two entries with the same key, both marked as straddling.
        /// </summary>
        public struct Entry : ISpatialData,IEquatable<Entry>
        {
            readonly T _key;
            readonly bool straddle;
            readonly Envelope _env;

            public Entry(T key,Envelope envelope,bool straddles=false)
            {
                _key = key;
                _env = envelope;
                straddle = straddles;

            }

            public T Key => _key;

            public bool Straddles => straddle;

            public Envelope Envelope => _env;
            public override bool Equals(object? obj)
            {
                if (obj is Entry entry)
                {
                    return Equals(entry);
                }
                return false;
            }

            public bool Equals(Entry other)
            {
                // Entries match only when key, straddle flag and envelope all agree, so the two
                // halves of one straddling object are distinct entries and can be deleted
                // separately.
                if(EqualityComparer<T>.Default.Equals(_key, other._key))
                {
                    if(straddle==other.straddle)
                    {
                        return other.Envelope.Equals(in _env);
                    }

                }
                return false;
            }

            /// <summary>
            /// The envelope is left out of the hash, so both halves of a straddling object share a
            /// hash code; this stays consistent with Equals because equal entries always have equal
            /// keys and flags.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = -1054007853;
                hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(_key);
                hashCode = hashCode * -1521134295 + straddle.GetHashCode();
                return hashCode;
            }

            public static bool operator ==(Entry left, Entry right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(Entry left, Entry right)
            {
                return !(left == right);
            }
        }

        GenericRTree<Entry> _rt;
        Func<T, CylRect> _bounder;
        /// <summary>
        /// Counts stored second halves across the index; while it is zero a single-envelope search
        /// can skip de-duplication.
        /// </summary>
        int _duplicates=0;

        #region Serialization
        /// <summary>
        /// Writes the index to the stream using a serializer for writing the keys
        /// Note the object as deserialized will use the supplied bounder
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="serializer"></param>
        public void WriteTo(BinaryWriter bw, GenericRTree<Entry>.ISerializer serializer)
        {
            _rt.WriteTo(bw, serializer);
            // The duplicate count goes after the tree, so ReadFrom must read it back in the same
            // order.
            bw.Write7BitEncodedInt(_duplicates);
        }

        /// <summary>
        /// Reads the index from the stream using a deserializer for building the keys
        /// Note that bounder needs to be supplied
        /// </summary>
        /// <param name="br"></param>
        /// <param name="bounder"></param>
        /// <param name="deserializer"></param>
        /// <returns></returns>
        public static GeographicSpatialIndex<T> ReadFrom(BinaryReader br, Func<T, CylRect> bounder, GenericRTree<Entry>.IDeserializer deserializer)
        {
            var rt = GenericRTree<Entry>.ReadFrom(br, deserializer) ;
            // The bounder is not stored in the stream, so the caller must supply one that gives
            // the same bounds as when the index was written, or Remove will not find the entries.
            return new GeographicSpatialIndex<T>(bounder) { _rt=rt,_duplicates=br.Read7BitEncodedInt() };


        }

        #endregion
        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="bounder">A function that returns the bounds of a spatial object (I know that it is cumbersome to express this as a function 
        /// and not as an interface, but it enables the decoupled use of external spatial geometries)</param>
        /// <param name="entriesPerNode"></param>
        public GeographicSpatialIndex(Func<T, CylRect> bounder,int entriesPerNode=20)
        {
            this._bounder = bounder;
            _rt = new(entriesPerNode);
        }

        /// <summary>
        /// The purpose of this function is to render geographic bounds into one or two envelopes (there is at most two)
        /// The wrap point is a single point and not a wrap north or south, besides we just read these values out of the bounding box
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="env1"></param>
        /// <param name="env2"></param>
        /// <returns>1 or 2</returns>
        int BoundsToEnvelopes(in CylRect bounds,out Envelope env1,out Envelope env2)
        {
            // East below west means the bounds wrap across the seam; for example west 170 and east
            // -170 become [-180,-170] and [170,180].
            if(bounds.EastICU < bounds.WestICU )
            {
                env1 = new Envelope(-180, bounds.SouthGeodeticDegrees, bounds.EastDegrees, bounds.NorthGeodeticDegrees);
                env2 = new Envelope(bounds.WestDegrees, bounds.SouthGeodeticDegrees, 180, bounds.NorthGeodeticDegrees);
                return 2;
            }
            
            env1= new Envelope(bounds.WestDegrees, bounds.SouthGeodeticDegrees, bounds.EastDegrees, bounds.NorthGeodeticDegrees);
            env2= default;
            return 1;
           

        }

        /// <summary>
        /// Bulk loads data that is guaranteed only to be added once
        /// (when the index is empty the items are bulk loaded, otherwise they are added one at a time)
        /// </summary>
        /// <param name="ts"></param>
        public void AddRange(IEnumerable<T> ts)
        {
            // Bulk loading is used only on an empty tree; once entries exist, each item goes
            // through Add so the tree keeps its structure.
            if (_rt.Count == 0)
            {
                // The array is built before loading, so the duplicate counter is already raised
                // for every straddling item by the time the tree is filled.
                _rt.BulkLoad(ts.SelectMany(t => MakeEntries(t)).ToArray());
                return;
            }
                foreach (var t in ts) Add(t);
            
        }

        /// <summary>
        /// Lazy iterator: the duplicate count only changes when the sequence is enumerated past the
        /// first half of a straddling item.
        /// </summary>
        IEnumerable<Entry> MakeEntries(T thing)
        {
            var bounds = _bounder(thing);
            int ret = BoundsToEnvelopes(in bounds, out var env1, out var env2);
            Entry en = new Entry(thing, env1, ret == 2);
            if (ret == 1)
            {
                yield return en;
                yield break;
            }
            if (ret == 2)
            {
                yield return en;
                Interlocked.Increment(ref _duplicates);
                yield return new Entry(thing, env2, true);
            }
        }

        /// <summary>
        /// Adds an item - Caution adding the same object more than once
        /// can lead to duplicates being returned in a subsequent search.
        /// </summary>
        /// <param name="item"></param>

        public void Add(T item)
        {
            var bounds = _bounder(item);
            var r=BoundsToEnvelopes(in bounds, out var env1,out var env2);

            // The first half is flagged as straddling too, so Dedupe sees both halves of a
            // seam-crossing object.
            Entry en = new Entry(item, env1,r==2);
            _rt.Insert(in en);
            if (r == 2)
            {
                Entry en2 = new Entry(item, env2,true);
                _rt.Insert(en2);
                Interlocked.Increment(ref _duplicates);
            }

        }
        /// <summary>
        /// Removes an item, which is matched on its bounds and on object equality.
        /// 
        /// The bounds should exactly match those of the item when it was inserted.
        /// </summary>
        /// <param name="item"></param>
        public void Remove(T item)
        {
            // Removal recomputes the envelopes from the current bounds; if the object's bounds
            // have changed since insertion, the entries will not match and nothing is removed. The
            // duplicate count is lowered only when a second half is removed.
            var bounds=_bounder(item);
            int r = BoundsToEnvelopes(in bounds, out var env1, out var env2);
            
            Entry en = new Entry(item, env1,r==2);
            _rt.Delete(in en);
            if (r == 2)
            {
                en = new Entry(item, env2,true);
                int count = _rt.Count;
                _rt.Delete(in en);
                if (_rt.Count < count) Interlocked.Decrement(ref _duplicates);
            }
        }

        /// <summary>
        /// Clears the index
        /// </summary>
        public void Clear() 
        {
            _rt.Clear();
        }


        /// <summary>
        /// Returns the resulting enumeration
        /// (Note that the result can contain duplicates)
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns>An enumeration of the matching items</returns>
        public IEnumerable<T> Search(in CylRect bounds)
        {
            // A query crossing the seam is split the same way, so both halves can hit the same
            // straddling object and always need de-duplication.
            int r=BoundsToEnvelopes(in bounds,out var e1,out var e2);
            var ret=_rt.Search(e1);
            if (r == 2)
            {
                ret = ret.Concat(_rt.Search(e2));
            }
            else if(_duplicates==0)
            {
                return ret.Select(e =>  e.Key);
            }
            return Dedupe(ret);

        }

        /// <summary>
        /// Only straddling entries can repeat, so only their keys go into the set; plain entries
        /// stream straight through and the set is created only when first needed.
        /// </summary>
        IEnumerable<T> Dedupe(IEnumerable<Entry> result)
        {
            HashSet<T>? collisions = null;
            foreach (var entry in result)
            {
                if(entry.Straddles)
                {
                    if (collisions == null) collisions = new HashSet<T>();
                    if(collisions.Add(entry.Key))yield return entry.Key;

                }
                else yield return entry.Key;
            }
        }

        /// <summary>
        /// An abstract serializer
        /// With a static serializer like JSON or Protocol Buffers you can use the serilaizer 'as is' to serialize anything provded that you know the item type
        /// With dynamic deserialization you can create a derivation and switch on the item type
        /// 
        /// If preserveObjectIdentity is true, then repeated objects do not need to be serialized over 
        /// </summary>
        public abstract class Serializer : GenericRTree<Entry>.EntrySerializer
        {
            /// <summary>
            /// A non-null comparer turns on back-references: an item already written is stored as
            /// its index and is not written again.
            /// </summary>
            readonly IEqualityComparer<T>? _comparer;
            List<T>? _readItems = null;
            Dictionary<T, int>? _indices;
            int _writtenCount = 0;
            /// <summary>
            /// Writes the item to your underlying stream
            /// </summary>
            /// <param name="writer"></param>
            /// <param name="t"></param>
            public abstract void Write(BinaryWriter writer, T t);
            /// <summary>
            /// Reads the item from your underlying stream
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            public abstract T Read(BinaryReader reader);

           
            bool PreservesObjectIdentity => _comparer != null;

            /// <summary>
            /// Creates an instance
            /// </summary>
            /// <param name="preserveObjectIdentity">Both are equivalent to the index (reference equals) but if this is set to false the item will be serialized multiple times, and result in multiple instances when deserialized, hence wasting space</param>
            protected Serializer(bool preserveObjectIdentity=true)
            {
                _comparer= preserveObjectIdentity ? EqualityComparer<T>.Default : null;
            }


            /// <summary>
            /// Layout per entry: envelope, straddle flag, then the item or a back-reference to an
            /// earlier item.
            /// </summary>
            public sealed override void WriteTo(BinaryWriter writer, Entry entry)
            {
                WriteEnvelope(writer, entry.Envelope);
                writer.Write(entry.Straddles);
              
                WriteItem(writer, entry.Key);

            }
            public sealed override Entry ReadFrom(BinaryReader reader)
            {
                var env=ReadEnvelope(reader);
                var straddle=reader.ReadBoolean();
                return new Entry(ReadItem(reader), env, straddle);

            }

            void WriteItem(BinaryWriter writer, T item)
            {
                if (!PreservesObjectIdentity)
                {
                    Write(writer, item);
                    return;
                }
                // Indices are assigned in write order, and ReadItem appends in the same order, so
                // one serializer instance must be used for one whole stream in each direction and
                // not reused across streams.
                _indices??=new Dictionary<T,int>(_comparer);
                if (_indices.TryGetValue(item, out var index))
                {
                    // The true flag is followed by the position of the first occurrence; false is
                    // followed by the full item.
                    writer.Write(true);
                    writer.Write7BitEncodedInt(index);
                    return;
                }
                writer.Write(false);
                Write(writer, item);
                 _indices[item] = _writtenCount++;

            }

            T ReadItem(BinaryReader reader)
            {
                if(!PreservesObjectIdentity)
                {
                    return Read(reader);
                }
                if(reader.ReadBoolean())
                {
                   // A back-reference can only point to an item read earlier in the same stream.
                   return _readItems[reader.Read7BitEncodedInt()];
                }
                var t=Read(reader);
                _readItems ??= new();
                _readItems.Add(t);
                return t;

            }
        
        
        }

        /// <summary>
        /// A derivative that serializes with Json
        /// </summary>
        /// <typeparam name="TPayload"></typeparam>
        public abstract class JsonSerializer<TPayload> : Serializer
        {
            /// <summary>
            /// Gets the item from payload
            /// </summary>
            /// <param name="payload"></param>
            /// <returns></returns>
            public abstract T CreateItem(TPayload payload);
            /// <summary>
            /// Gets the payload from the item
            /// </summary>
            /// <param name="t"></param>
            /// <returns></returns>
            public abstract TPayload GetPayload(T t);

            /// <summary>
            /// Creates an instance
            /// </summary>
            /// <param name="jsonSerializerOptions">The <see cref="System.Text.Json.JsonSerializerOptions"/> used to serialize the type</param>
            /// <param name="preserveObjectIdentity"></param>
            protected JsonSerializer(bool preserveObjectIdentity = true,System.Text.Json.JsonSerializerOptions? jsonSerializerOptions=null)
                :base(preserveObjectIdentity)
            {
                JsonOptions = jsonSerializerOptions;
            }


            /// <summary>
            /// Reads an item including its payload from JSON and creates it
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            public sealed override T Read(BinaryReader reader) => CreateItem(ReadJson<TPayload>(reader));
            /// <summary>
            /// Writes the object including its payload as JSON
            /// </summary>
            /// <param name="writer"></param>
            /// <param name="t"></param>
            public sealed override void Write(BinaryWriter writer, T t) => WriteJson<TPayload>(writer, GetPayload(t));
          
        }

        /// <summary>
        /// A JSON serializer for simple types
        /// </summary>
        public sealed class JsonSerializer : JsonSerializer<T>
        {
            /// <summary>
            /// Creates an instance
            /// </summary>
            /// <param name="jsonSerializerOptions">The <see cref="System.Text.Json.JsonSerializerOptions"/> used to serialize the type</param>
            /// <param name="preserveObjectIdentity"></param>
            public JsonSerializer(bool preserveObjectIdentity = true, System.Text.Json.JsonSerializerOptions? jsonSerializerOptions = null) 
                : base(preserveObjectIdentity, jsonSerializerOptions)
            {
            }

            /// <summary>
            /// Overrides
            /// </summary>
            /// <param name="payload"></param>
            /// <returns></returns>

            public override T CreateItem(T payload) => payload;
            /// <summary>
            /// Overrides
            /// </summary>
            /// <param name="t"></param>
            /// <returns></returns>
            public override T GetPayload(T t) => t;
        }
    }

   /// <summary>
   /// Provides extensions for retrieving the bounding box of an enumeration of spatial data
   /// </summary>
    public static class SpatialDataExtensions
    {
        /// <summary>
        /// Returns the bounding box of an enumeration of spatial data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <returns></returns>
        public static Envelope GetMinimumBoundingRect<T>(this IEnumerable<T> items) where T:ISpatialData
        {

            // Starts from the empty bounds so that extending with the first item gives exactly
            // that item's envelope; with no items the empty bounds come back unchanged.
            Envelope env = Envelope.EmptyBounds;
            foreach (T item in items)
            {
                env = item.Envelope.Extend(in env);

            }
            return env;
        }
    }
}
