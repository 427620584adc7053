/*
 * Tests SpatialIndex, GeographicSpatialIndex and RTree using a Box record of whole degrees, scaled
 * by 10,000,000 into CylRect.FromICU. Hand-placed boxes check queries that cross longitude 180.
 * Then 300 boxes from a fixed seed and 61 queries are compared with Hits, a brute-force overlap
 * test, after Add, AddRange, Remove and both binary and JSON round trips. Further tests check the
 * errors ReadFrom raises on bad input, RTree key handling and Envelope geometry.
 */
using System.Text.Json.Serialization;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.SpatialIndexing;

namespace Zalvedor.Tests;

public class SpatialIndexTests
{
    // Whole degrees; E < W crosses 180.
    sealed record Box(int Id, int S, int N, int W, int E) : ISpatialObject
    {
        /// <summary>
        /// The computed box is kept out of JSON, so a round trip carries only the five integers and
        /// the box is rebuilt from them.
        /// </summary>
        [JsonIgnore]
        public CylRect BoundingBox => CylRect.FromICU(N * 10_000_000, S * 10_000_000, E * 10_000_000, W * 10_000_000);
    }

    sealed class BoxSerializer : SpatialIndex<Box>.Serializer
    {
        public override void Write(BinaryWriter w, Box b)
        {
            // Write emits Id, S, N, W, E in that order, and Read consumes them in the same order,
            // matching the record constructor.
            foreach (var v in new[] { b.Id, b.S, b.N, b.W, b.E }) w.Write(v);
        }

        public override Box Read(BinaryReader r) =>
            new(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
    }

    /// <summary>
    /// C runs from 170 east across 180 to -170. A and C both touch the equator band from -5 to 5.
    /// </summary>
    static readonly Box A = new(1, 0, 10, 0, 10), B = new(2, 20, 30, 20, 30),
        C = new(3, -5, 5, 170, -170), D = new(4, 50, 60, -10, 0);

    /// <summary>
    /// Sorting makes each comparison independent of the order results come back in.
    /// </summary>
    static int[] Ids(IEnumerable<Box> boxes) => boxes.Select(b => b.Id).Order().ToArray();

    [Fact]
    public void HandPlacedBoxesAreFoundOnceAndClearEmpties()
    {
        var idx = new SpatialIndex<Box>();
        foreach (var b in new[] { A, B, C, D }) idx.Add(b);
        // The query covers latitude 0 to 25 and longitude 5 to 25, which overlaps A and B. C is
        // outside in longitude and D is outside in latitude.
        Assert.Equal(new[] { 1, 2 }, Ids(idx.PossiblyIntersecting(new Box(0, 0, 25, 5, 25).BoundingBox)));
        // crossing query meets both halves of C
        Assert.Equal(new[] { 3 }, Ids(idx.PossiblyIntersecting(new Box(0, 0, 1, 175, -175).BoundingBox)));
        // -180..180 query also meets both halves
        Assert.Equal(new[] { 1, 3 }, Ids(idx.PossiblyIntersecting(new Box(0, -5, 5, -180, 180).BoundingBox)));
        // AddRange skips an empty box (S > N gives CylRect.Empty) as Add does.
        var ranged = new SpatialIndex<Box>();
        // Box 6 has S greater than N, so its box is empty. The query must come back empty rather
        // than fail.
        ranged.AddRange(new[] { new Box(5, 10, 11, 20, 21), new Box(6, 1, 0, 0, 0) });
        Assert.Empty(ranged.PossiblyIntersecting(new Box(0, -1, 1, 10, 11).BoundingBox));

        var gsi = new GeographicSpatialIndex<Box>(b => b.BoundingBox);
        gsi.AddRange(new[] { A, B, C, D });
        // The query at longitude -175 to -172 falls only in C's western part, which runs from -180
        // to -170.
        Assert.Equal(new[] { 3 }, Ids(gsi.Search(new Box(0, -1, 1, -175, -172).BoundingBox)));
        gsi.Clear();
        Assert.Empty(gsi.Search(CylRect.World()));
        gsi.Add(D);
        Assert.Equal(new[] { 4 }, Ids(gsi.Search(CylRect.World())));
    }

    static Box Make(Random r, int id)
    {
        // Every fifth id puts W between 160 and 179 so that many boxes cross 180. For example, W
        // 175 with width 10 gives E 185, which wraps to -175.
        int s = r.Next(-80, 70), w = id % 5 == 0 ? r.Next(160, 180) : r.Next(-179, 180);
        int e = w + r.Next(0, 30);
        return new Box(id, s, s + r.Next(0, 15), w, e > 179 ? e - 360 : e);
    }

    /// <summary>
    /// A crossing box becomes two closed longitude intervals. C, for example, gives (-180, -170)
    /// and (170, 180).
    /// </summary>
    static (int, int)[] Spans(Box b) => b.E < b.W ? [(-180, b.E), (b.W, 180)] : [(b.W, b.E)];

    /// <summary>
    /// The comparisons use &lt;=, so boxes that only share an edge count as hits.
    /// </summary>
    static bool Hits(Box a, Box q) => a.S <= q.N && q.S <= a.N &&
        Spans(a).Any(x => Spans(q).Any(y => x.Item1 <= y.Item2 && y.Item1 <= x.Item2));

    static readonly Box[] Boxes, Queries;

    static SpatialIndexTests()
    {
        // The fixed seed makes the boxes and queries identical on every run.
        var r = new Random(7);
        Boxes = Enumerable.Range(0, 300).Select(i => Make(r, i)).ToArray();
        // The appended id -1 query covers the whole globe and must return every stored box.
        Queries = Enumerable.Range(1000, 60).Select(i => Make(r, i)).Append(new Box(-1, -90, 90, -180, 180)).ToArray();
    }

    static void Check(Func<CylRect, IEnumerable<Box>> search, IEnumerable<Box> stored)
    {
        foreach (var q in Queries)
            Assert.Equal(Ids(stored.Where(b => Hits(b, q))), Ids(search(q.BoundingBox)));
    }

    [Fact]
    public void MatchesBruteForceAfterAddAddRangeAndRemove()
    {
        // These guards make sure the random data actually includes crossing boxes and crossing
        // queries.
        Assert.Contains(Boxes, b => b.E < b.W);
        Assert.Contains(Queries, b => b.E < b.W);
        var added = new SpatialIndex<Box>();
        foreach (var b in Boxes) added.Add(b);
        var bulk = new SpatialIndex<Box>();
        bulk.AddRange(Boxes);
        Check(q => added.PossiblyIntersecting(q), Boxes);
        Check(q => bulk.PossiblyIntersecting(q), Boxes);

        // Odd ids stay, and even ids are removed from both indexes.
        var kept = Boxes.Where(b => b.Id % 2 == 1).ToArray();
        foreach (var b in Boxes.Where(b => b.Id % 2 == 0))
        {
            added.Remove(b);
            bulk.Remove(b);
        }
        Check(q => added.PossiblyIntersecting(q), kept);
        Check(q => bulk.PossiblyIntersecting(q), kept);
    }

    [Fact]
    public void BinaryRoundTripAnswersTheSame()
    {
        var idx = new SpatialIndex<Box>();
        idx.AddRange(Boxes);
        var ms = new MemoryStream();
        idx.WriteTo(new BinaryWriter(ms), new BoxSerializer());
        ms.Position = 0;
        var back = SpatialIndex<Box>.ReadFrom(new BinaryReader(ms), new BoxSerializer());
        Check(q => back.PossiblyIntersecting(q), Boxes);
        // Removing half the boxes after reading back shows that the restored index supports Remove
        // as well as search.
        foreach (var b in Boxes.Take(150)) back.Remove(b);
        Check(q => back.PossiblyIntersecting(q), Boxes.Skip(150));
    }

    [Fact]
    public void JsonRoundTripAnswersTheSame()
    {
        var gsi = new GeographicSpatialIndex<Box>(b => b.BoundingBox);
        foreach (var b in Boxes) gsi.Add(b);
        var ms = new MemoryStream();
        gsi.WriteTo(new BinaryWriter(ms), new GeographicSpatialIndex<Box>.JsonSerializer(preserveObjectIdentity: false));
        ms.Position = 0;
        var back = GeographicSpatialIndex<Box>.ReadFrom(new BinaryReader(ms), b => b.BoundingBox,
            new GeographicSpatialIndex<Box>.JsonSerializer(preserveObjectIdentity: false));
        Check(q => back.Search(q), Boxes);
    }

    [Fact]
    public void ReadFromRejectsWrongSignatureAndTruncatedBody()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("Not.A.SpatialIndex");
        ms.Position = 0;
        var ex = Assert.Throws<FormatException>(() => SpatialIndex<Box>.ReadFrom(new BinaryReader(ms), new BoxSerializer()));
        // A wrong signature is reported with no inner exception, while a truncated body wraps the
        // EndOfStreamException.
        Assert.Null(ex.InnerException);

        ms = new MemoryStream();
        new SpatialIndex<Box>().WriteTo(new BinaryWriter(ms), new BoxSerializer());
        // Cutting the last byte of an index written with no entries leaves a valid signature but a
        // short body.
        ms.SetLength(ms.Length - 1);
        ms.Position = 0;
        ex = Assert.Throws<FormatException>(() => SpatialIndex<Box>.ReadFrom(new BinaryReader(ms), new BoxSerializer()));
        Assert.IsType<EndOfStreamException>(ex.InnerException);
    }

    [Fact]
    public void RTreeInsertSearchDelete()
    {
        var t = new RTree<string>();
        t.Insert("a", new Envelope(0, 0, 10, 10));
        t.Insert("b", new Envelope(5, 5, 15, 15));
        t.Insert("c", new Envelope(20, 20, 30, 30));
        // Key "a" is inserted a second time with a separate envelope, so keys need not be unique.
        t.Insert("a", new Envelope(40, 40, 50, 50));
        string[] At(double x, double y) => t.Search(x, y).Select(e => e.Key).Order().ToArray();
        Assert.Equal(new[] { "a", "b" }, At(10, 10)); // corner of a
        Assert.Equal(new[] { "c" }, At(30, 20));
        Assert.Empty(At(17, 17));

        // The envelope differs from the stored one, so nothing is removed and the count stays at
        // 4.
        t.Delete(new RTree<string>.Entry("a", new Envelope(0, 0, 10, 11)));
        Assert.Equal(4, t.Count);
        Assert.Equal(new[] { "a" }, At(1, 1));

        t.Delete(new RTree<string>.Entry("a", new Envelope(0, 0, 10, 10)));
        Assert.Equal(3, t.Count);
        Assert.Empty(At(1, 1));
        Assert.Equal(new[] { "b" }, At(10, 10));
        Assert.Equal(new[] { "a" }, At(45, 45));
    }

    [Fact]
    public void EnvelopeFromCylRectAndGeometry()
    {
        // X holds longitude (W to E) and Y holds latitude (S to N).
        var e = new Envelope(new Box(0, -5, 5, 10, 20).BoundingBox);
        Assert.Equal((10.0, -5.0, 20.0, 5.0), (e.X1, e.Y1, e.X2, e.Y2));
        // A box that crosses 180 cannot form a single Envelope.
        Assert.Throws<ArgumentException>(() => new Envelope(C.BoundingBox));
        // centres (1,1) and (5,1): squared distance 16
        Assert.Equal(16, new Envelope(0, 0, 2, 2).DistanceTo(new Envelope(4, 0, 6, 2)));
        var i = new Envelope(0, 0, 4, 4).Intersection(new Envelope(2, 1, 6, 3));
        Assert.Equal((2.0, 1.0, 4.0, 3.0), (i.X1, i.Y1, i.X2, i.Y2));
        // Shared edges count as contained, but X2 at 5 exceeds 4, so the second Contains call is
        // false.
        Assert.True(new Envelope(0, 0, 4, 4).Contains(new Envelope(0, 1, 4, 3)));
        Assert.False(new Envelope(0, 0, 4, 4).Contains(new Envelope(0, 1, 5, 3)));
    }
}
