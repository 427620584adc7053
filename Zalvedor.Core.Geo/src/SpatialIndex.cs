/*
 * Wraps a geographic R-tree index of objects keyed by their bounding boxes. Objects with empty
 * boxes are never stored. Search returns candidates whose boxes may intersect a query rectangle.
 * Serialization writes a signature string and a schema number before the inner tree, and reading
 * checks both before handing the rest of the stream to the inner tree's reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvedor.Core.Geo.SpatialIndexing;

namespace Zalvedor.Core.Geo;

public class SpatialIndex<T> where T : ISpatialObject, IEquatable<T>
{
    private const string Signature = "Zalvedor.Core.Geo.SpatialIndex";
    private const int CurrentSchemaVersion = 1;

    [Obsolete(message:
        "The CylRect parameter isn't used for anything. Use the parameterless constructor overload.")]
    public SpatialIndex(CylRect rect)
    {
    }

#region Nonobsolete

    /// <summary>
    /// Built here by every constructor. ReadFrom_SchemaVersionCurrent replaces it through an object
    /// initializer.
    /// </summary>
    private GeographicSpatialIndex<T> _gsi =
        new GeographicSpatialIndex<T>(ts => ts.BoundingBox, 20);

    public SpatialIndex()
    {
    }

    public void AddRange(IEnumerable<T> ts) => _gsi.AddRange(ts.Where(t => !t.BoundingBox.IsEmpty));

    public void Add(T t)
    {
        // Objects with an empty bounding box are silently skipped, as in AddRange.
        if (t.BoundingBox.IsEmpty) return;

        _gsi.Add(t);
    }

    public void Remove(T t) => _gsi.Remove(t);

    /// <summary>
    /// Results come from bounding-box tests only, so callers must still check real geometry.
    /// </summary>
    public IEnumerable<T> PossiblyIntersecting(in CylRect rect) => _gsi.Search(in rect);

    public void WriteTo(BinaryWriter writer, GenericRTree<GeographicSpatialIndex<T>.Entry>.ISerializer serializer)
    {
        writer.Write(Signature);
        writer.Write(CurrentSchemaVersion);
        _gsi.WriteTo(writer, serializer);
    }

    public static SpatialIndex<T> ReadFrom(BinaryReader reader,
        GenericRTree<GeographicSpatialIndex<T>.Entry>.IDeserializer deserializer)
    {
        // Set to false just before the signature and version exceptions are thrown, so the filter
        // lets them escape unchanged. Any other failure while reading, including in the inner
        // tree, is rewrapped as a FormatException with the original as the inner exception.
        bool shouldThrowFormatException = true;
        try
        {
            if (!reader.ReadString().Equals(Signature))
            {
                shouldThrowFormatException = false;
                throw new FormatException("Incorrect signature");
            }

            int schemaNo = reader.ReadInt32();
            if (schemaNo != CurrentSchemaVersion)
            {
                shouldThrowFormatException = false;
                throw new FormatException("Unsupported schema number");
            }

            return ReadFrom_SchemaVersionCurrent(reader, deserializer);
        }
        catch (Exception ex) when (shouldThrowFormatException)
        {
            throw new FormatException("Deserialization failed due to an error", ex);
        }
    }

#endregion

#region Private Implementation

    /// <summary>
    /// Must be called only after the signature and schema number have been consumed from the
    /// reader.
    /// </summary>
    private static SpatialIndex<T>
        ReadFrom_SchemaVersionCurrent(BinaryReader reader,
            GenericRTree<GeographicSpatialIndex<T>.Entry>.IDeserializer deserializer) =>
        new SpatialIndex<T>
        {
            _gsi = GeographicSpatialIndex<T>.ReadFrom(reader, ts => ts.BoundingBox,
                deserializer)
        };

#endregion

    public abstract class Serializer : GeographicSpatialIndex<T>.Serializer
    {
        /// <summary>
        /// Only forwards preserveObjectIdentity to the base serializer.
        /// </summary>
        protected Serializer(bool preserveObjectIdentity = true) : base(preserveObjectIdentity)
        {
        }
    }
}
