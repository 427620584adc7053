using System.Globalization;

namespace Zalvedor.Core.Geo;

using static COMF;

/// <summary>
/// Cylindrical rectangle in latitude-longitude space, held in integer units of 1e-7 degree (ICU).<br />
/// It's used to represent the coverage of a terrain map.<br />
/// When east is less than west the rectangle crosses the antimeridian.<br />
/// North and east are stored offset by one so that the default value is <see cref="Empty"/>.
/// </summary>
public readonly struct CylRect : IEquatable<CylRect>
{
    private readonly int _n;
    private readonly int _s;
    private readonly int _e;
    private readonly int _w;

    public CylRect(double n, double s, double e, double w, AngleUnits units)
        : this(LatFromExtern(n, units), LatFromExtern(s, units), LonFromExtern(e, units), LonFromExtern(w, units))
    { }

    /// <summary>
    /// Stores the bounds as given, without any checking.
    /// </summary>
    /// <param name="n"></param>
    /// <param name="s"></param>
    /// <param name="e"></param>
    /// <param name="w"></param>
    CylRect(int n, int s, int e, int w)
    {
        // North and east are stored one higher so that all-zero fields satisfy IsEmpty (_w == _e).
        // The cost is that a rect whose east is exactly one unit west of its west is
        // indistinguishable from Empty.
        _n = n + 1;
        _s = s;
        _e = e + 1;
        _w = w;
    }

    /// <summary>
    /// Defines a rectangle whose interior centre is the point, and with minimal degeneration
    /// </summary>
    /// <param name="sPoint"></param>
    public CylRect(SPoint sPoint)
        : this(sPoint.GeodeticLatICU, sPoint.GeodeticLatICU, sPoint.LonICU, sPoint.LonICU)
    { }

    /// <summary>
    /// Defines a rectangle whose (south-west) vertex is the geopoint
    /// </summary>
    /// <param name="gp"></param>
    public CylRect(GeoPoint gp)
    {
        if (gp.IsValid)
        {
            // An invalid point gives Empty.
            this = new CylRect(new SPoint(gp));
        }
        else
        {
            this = Empty;
        }
    }

    /// <summary>
    /// Creates the smallest rectangle containing both points, crossing the antimeridian
    /// where that is the shorter way round.
    /// </summary>
    /// <param name="point1"></param>
    /// <param name="point2"></param>
    public CylRect(SPoint point1, SPoint point2)
    {
        _n = Math.Max(point1.GeodeticLatICU, point2.GeodeticLatICU) + 1;
        _s = Math.Min(point1.GeodeticLatICU, point2.GeodeticLatICU);
        // Longitudes more than 180° apart are joined across the antimeridian; exactly 180° apart
        // stays the non-crossing way. The sums are long because 1.8e9 plus a longitude can exceed
        // int.MaxValue. Example: 170° and -170° are 340° apart, so west is 170° and east is -170°,
        // a 20° rect.
        if ((point1.LonICU > point2.LonICU) ? MaxLonInt64 + point2.LonICU < point1.LonICU : MaxLonInt64 + point1.LonICU < point2.LonICU)
        {
            _e = Math.Min(point1.LonICU, point2.LonICU) + 1;
            _w = Math.Max(point1.LonICU, point2.LonICU);
        }
        else
        {
            _e = Math.Max(point1.LonICU, point2.LonICU) + 1;
            _w = Math.Min(point1.LonICU, point2.LonICU);
        }
    }

    /// <summary>
    /// Creates a rectangle whose vertices are the two points.  This is equivalent to taking the
    /// 'single point' rect versions of the points and taking their union
    /// </summary>
    /// <param name="gp1"></param>
    /// <param name="gp2"></param>
    public CylRect(GeoPoint gp1, GeoPoint gp2)
    {
        CylRect gp1_cr = new CylRect(gp1);
        CylRect gp2_cr = new CylRect(gp2);
        // If one point is invalid the result is the other's point rect; if both are invalid it is
        // Empty.
        this = gp1_cr.Union(in gp2_cr);
    }

    /// <summary>
    /// Create rectangle such that it is guaranteed to encompass a circle of radius 'radius' about
    /// the point.<br />
    /// </summary>
    /// <param name="sp"></param>
    /// <param name="radius">minimum 1cm</param>
    public CylRect(SPoint sp, Distance radius)
    {
        _n = sp.GeodeticLatICU + 1;
        _s = sp.GeodeticLatICU;
        _e = sp.LonICU + 1;
        _w = sp.LonICU;
        // Below 1 cm the single-point rect is kept. Above 1e7 m the whole world is returned,
        // skipping the pole and longitude arithmetic.
        if (radius < Distance.FromMetres(0.01)) return;  // tiny rect around sp
        if (radius > Distance.FromMetres(1e7))
        {
            this = World();
            return;
        }

        // radius as an angle of latitude in ICU, with a 1% margin
        double latRadiusICU = radius.Value(Distance.Units.NauticalMiles) / 60.0 * 1.01 * 1e7;
        double north = sp.GeodeticLatICU + latRadiusICU;
        double south = sp.GeodeticLatICU - latRadiusICU;

        // A circle reaching a pole covers every longitude there, so the rect takes all longitudes
        // and the south edge is clamped.
        if (north > 9e8)
        {
            if (south < -9e8) south = -MaxLat;

            // covers the north pole, so all longitudes
            this = FromICU(MaxLat, (int)south, MaxLon, -MaxLon);
            return;
        }
        else
        {
            if (south < -9e8)
            {
                // covers the south pole, so all longitudes
                this = FromICU((int)north, -MaxLat, MaxLon, -MaxLon);
                return;
            }

            // Half-width in longitude ICU. The per-mile scale grows towards the poles because
            // meridians converge.
            double lonHalfWidthICU = radius.Value(Distance.Units.NauticalMiles) * CComfPerNm.ComfPerNmLon(sp);

            double maxLonICU = 1.8e9;
            // A half-width of 180° or more on each side reaches all longitudes.
            if (lonHalfWidthICU >= maxLonICU)
            {
                this = FromICU((int)north, (int)south, MaxLon, -MaxLon);
                return;
            }

            double east = sp.LonICU + lonHalfWidthICU;
            double west = sp.LonICU - lonHalfWidthICU;

            // normalise
            double fullCircleICU = 3.6e9;
            // Each edge is out of range by less than 360°, so one step brings it back. An east
            // edge wrapped past +180° ends up west of the west edge, which marks a crossing rect.
            if (east > maxLonICU)
            {
                east -= fullCircleICU;
            }

            if (west < -maxLonICU)
            {
                west += fullCircleICU;
            }

            this = FromICU((int)north, (int)south, (int)east, (int)west);
        }
    }

    /// <summary>
    /// Constructs with no checking of the bounds. Note! comf must be 1e7, or will throw
    /// </summary>
    /// <param name="nNorth"></param>
    /// <param name="nSouth"></param>
    /// <param name="nEast"></param>
    /// <param name="nWest"></param>
    /// <param name="comf"></param>
    public CylRect(
        int nNorth,
        int nSouth,
        int nEast,
        int nWest,
        int comf)
        : this(nNorth, nSouth, nEast, nWest)
    {
        // The chained constructor has set the fields before this check; any comf other than
        // 10000000 throws.
        if (comf != COMF.Value)
        {
            throw new InvalidOperationException("Non-standard comf not supported");
        }
    }

    /// <summary>
    /// Calculate and return R that represents the world
    /// </summary>
    public static CylRect WholeWorld => _world;

    private static readonly CylRect _world = World();

    /// <summary>
    /// Factory function, MBR
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static CylRect FromPoints(IEnumerable<SPoint> points)
    {
        // No points gives Empty.
        var ret = Empty;
        foreach (var point in points)
        {
            ret = ret.Extend(point);
        }
        return ret;
    }

    /// <summary>
    /// Calculate and return R that represents the world
    /// </summary>
    /// <returns></returns>
    public static CylRect World()
    {
        // A non-crossing interval from -180° to +180°; the intersection code recognises this form
        // as all longitudes.
        return FromICU(MaxLat, -MaxLat, MaxLon, -MaxLon);
    }

    public static CylRect Empty { get { return _empty; } }
    /// <summary>
    /// The all-zero default already reads as empty through the stored offset.
    /// </summary>
    private static readonly CylRect _empty = new CylRect();

    /// <summary>
    /// Factory function; returns empty if the latitudes are out of range or north is south of south
    /// </summary>
    /// <param name="northGeodeticICU"></param>
    /// <param name="southGeodeticICU"></param>
    /// <param name="eastICU"></param>
    /// <param name="westICU"></param>
    /// <returns></returns>
    public static CylRect FromICU(int northGeodeticICU, int southGeodeticICU, int eastICU, int westICU)
    {
        // Only latitudes are checked. Longitudes are stored as given, and north equal to south is
        // allowed.
        if ((northGeodeticICU < -MaxLat)
            || (northGeodeticICU < southGeodeticICU)
            || (southGeodeticICU < -MaxLat))
        {
            return Empty;
        }

        return new CylRect(northGeodeticICU, southGeodeticICU, eastICU, westICU);

    }

    public int NorthICU => _n - 1;
    public int SouthICU => _s;
    public int EastICU => _e - 1;
    public int WestICU => _w;

    public double NorthGeodeticDegrees
    {
        get
        {
            return NorthICU / 1e7;
        }
    }

    public double SouthGeodeticDegrees
    {
        get
        {
            return SouthICU / 1e7;
        }
    }

    public double EastDegrees
    {
        get
        {
            return EastICU / 1e7;
        }
    }

    public double WestDegrees
    {
        get
        {
            return WestICU / 1e7;
        }
    }

    public SPoint NorthWest { get { return new SPoint(NorthICU, WestICU); } }
    public SPoint NorthEast { get { return new SPoint(NorthICU, EastICU); } }
    public SPoint SouthEast { get { return new SPoint(SouthICU, EastICU); } }
    public SPoint SouthWest { get { return new SPoint(SouthICU, WestICU); } }


    /// <summary>
    /// Compute and return list of vertices for rectangles.
    ///
    /// Wide rectangles get extra vertices along the north and south edges.
    /// </summary>
    public List<GeoPoint> Vertices
    {
        get
        {
            // 1.7e9 ICU is 170°. Wider spans get mid-edge vertices so that no step between
            // consecutive north or south vertices reaches 180°, where the way round would be
            // ambiguous. With six vertices, spans below 350° give steps below 175°.
            if (LonRangeICU < 1700000000L)
            {
                return new List<GeoPoint>() { NorthEast.ToGeoPoint(), SouthEast.ToGeoPoint(), SouthWest.ToGeoPoint(), NorthWest.ToGeoPoint() };
            }

            if (LonRangeICU < 3.5e9)
            {
                double midLon = Centre.LonDegs;

                double west = WestICU / 1e7;
                double east = EastICU / 1e7;
                double north = NorthICU / 1e7;
                double south = SouthICU / 1e7;

                return new List<GeoPoint>()
                {
                    GeoPoint.FromGeodetic(north, west, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(north, midLon, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(north, east, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, east, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, midLon, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, west, AngleUnits.Degs)
                };
            }
            else
            {
                // 8 vertices to be safe round the back
                double midLon = Centre.LonDegs;

                double west = WestICU / 1e7;
                // Centre ±60° wrapped back into -180°..180°. Example: a centre of -150° gives
                // -210°, which becomes 150°. Every edge step then stays at or below 120°.
                double midLonWest = midLon + (midLon - 60 <= -180 ? 300 : -60);

                double midLonEast = midLon + (midLon + 60 >= 180 ? -300 : 60);

                double east = EastICU / 1e7;

                double north = NorthICU / 1e7;
                double south = SouthICU / 1e7;

                return new List<GeoPoint>()
                {
                    GeoPoint.FromGeodetic(north, west, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(north, midLonWest, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(north, midLonEast, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(north, east, AngleUnits.Degs),

                    GeoPoint.FromGeodetic(south, east, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, midLonEast, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, midLonWest, AngleUnits.Degs),
                    GeoPoint.FromGeodetic(south, west, AngleUnits.Degs),
                   };
            }

        }
    }

    /// <summary>
    /// True if the rectangle is empty
    /// </summary>
    public bool IsEmpty
    {
        // With the stored offset this means east equals west minus one.
        get { return _w == _e; }
    }

    /// <summary>
    /// Angle of latitude between north and south - always positive
    /// </summary>
    public Angle GeodeticLatRange
    { get { return Angle.FromDegrees(GeodeticLatRangeICU / 1e7); } }
    /// <summary>
    /// Angle of longitude between east and west - always positive
    /// </summary>
    /// <returns></returns>
    public Angle LonRange
    { get { return Angle.FromDegrees(LonRangeICU / 1e7); } }

    /// <summary>
    /// Calculates and returns the north-south span, inclusive of both edges
    /// </summary>
    public int GeodeticLatRangeICU
    {
        get
        {
            if (IsEmpty) return 0;
            // Both edges count, so a single point spans 1 ICU.
            return NorthICU - SouthICU + 1;
        }
    }

    /// <summary>
    /// Calculates and returns the west-east span, inclusive of both edges
    /// </summary>
    public long LonRangeICU
    {
        get
        {
            if (EastICU >= WestICU)
            {
                return ((long)EastICU - (long)WestICU + 1);
            }
            // A crossing span adds the full circle. Example: west 170°, east -170° gives 3.6e9 -
            // 1.7e9 - 1.7e9 + 1 = 2e8 + 1, about 20°. This is long because the whole world spans
            // 3.6e9 + 1.
            return MaxLonRange + EastICU - WestICU + 1;
        }
    }


    /// <summary>
    /// Exact intersection; returns empty, a single rect, or two rects when
    /// crossing the antimeridian.
    /// </summary>
    /// <param name="rectOut1"></param>
    /// <param name="rectOut2"></param>
    /// <param name="otherRect"></param>
    /// <returns>number of rectangles in output set</returns>
    public int Intersection(out CylRect rectOut1, out CylRect rectOut2, in CylRect otherRect)
    {
        // Both outputs stay Empty unless filled; rectOut2 is set only when 2 is returned.
        rectOut1 = Empty;
        rectOut2 = Empty;

        if (otherRect.IsEmpty) return 0;
        if (IsEmpty) return 0;

        int nMinNorthKT = Math.Min(NorthICU, otherRect.NorthICU);
        int nMaxSouthLT = Math.Max(SouthICU, otherRect.SouthICU);

        // disjoint in the north:south direction
        if (nMinNorthKT < nMaxSouthLT)
        {
            return 0;
        }

        // self-rect is wrap-round
        if ((WestICU <= -18e8) && (EastICU >= 18e8))
        {
            // output our latitudes with other's lon's
            rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, otherRect.EastICU, otherRect.WestICU);
            return 1;
        }

        // 'other' cr is wrap-round
        if ((otherRect.WestICU <= -18e8) && (otherRect.EastICU >= 18e8))
        {
            // output our latitudes with our lon's
            rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, EastICU, WestICU);
            return 1;
        }

        // 'not west' ('nw') rectangles (linear real-world intervals in longitudes)
        if (EastICU >= WestICU)
        {
            // Simplest case, both are 'not west'
            if (otherRect.EastICU >= otherRect.WestICU)
            {
                int nEKT = Math.Min(EastICU, otherRect.EastICU);
                int nWLT = Math.Max(WestICU, otherRect.WestICU);

                if (nEKT >= nWLT)
                {
                    rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEKT, nWLT);
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // 'other' is west, so think of it as two
                // separate intervals, that might give an intersection each...
                int no = 0;
                int nEKTF;
                int nWLTF;

                // The crossing rect is split into other.West..180° and -180°..other.East, and each
                // piece is clipped against this rect.
                nEKTF = Math.Min(EastICU, MaxLon);
                nWLTF = Math.Max(WestICU, otherRect.WestICU);
                if (nEKTF >= nWLTF)
                {
                    rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTF, nWLTF);
                    no++;
                }

                int nEKTS = Math.Min(EastICU, otherRect.EastICU);
                int nWLTS = Math.Max(WestICU, -MaxLon);
                if (nEKTS >= nWLTS)
                {
                    if (no > 0)
                    {
                        rectOut2 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTS, nWLTS);
                        no++;
                    }
                    else
                    {
                        rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTS, nWLTS);
                        no++;
                    }
                }

                return no;
            }
        }
        else
        {
            // 'this' is west
            if (otherRect.EastICU >= otherRect.WestICU)
            {
                // 'other' is not west, so split 'this' into two intervals
                int no = 0;
                int nEKTF;
                int nWLTF;

                // This rect is split at the antimeridian the same way and clipped against other.
                nEKTF = Math.Min(MaxLon, otherRect.EastICU);
                nWLTF = Math.Max(WestICU, otherRect.WestICU);
                if (nEKTF >= nWLTF)
                {
                    rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTF, nWLTF);
                    no++;
                }

                int nEKTS = Math.Min(EastICU, otherRect.EastICU);
                int nWLTS = Math.Max(-MaxLon, otherRect.WestICU);
                if (nEKTS >= nWLTS)
                {
                    if (no > 0)
                    {
                        rectOut2 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTS, nWLTS);
                        no++;
                    }
                    else
                    {
                        rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEKTS, nWLTS);
                        no++;
                    }
                }

                return no;
            }
            else
            {
                // both are west: they always overlap across the antimeridian,
                // and may overlap a second time away from it
                int nEast1;
                int nWest1;
                // Both rects contain the antimeridian, so they always share the part from the
                // later west edge round to the earlier east edge.
                nEast1 = Math.Min(EastICU, otherRect.EastICU);
                nWest1 = Math.Max(WestICU, otherRect.WestICU);
                rectOut1 = FromICU(nMinNorthKT, nMaxSouthLT, nEast1, nWest1);

                int nEast2;
                int nWest2;
                // A second overlap exists where one rect's east edge reaches past the other's west
                // edge. Example: 100°..50° and 0°..-100° overlap at 100°..-100° and again at
                // 0°..50°.
                nEast2 = Math.Max(EastICU, otherRect.EastICU);
                nWest2 = Math.Min(WestICU, otherRect.WestICU);

                if (nEast2 >= nWest2)
                {
                    rectOut2 = FromICU(nMinNorthKT, nMaxSouthLT, nEast2, nWest2);
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
    }


    /// <summary>
    /// Enumerates the rectangles of the exact intersection
    /// </summary>
    /// <param name="otherRect"></param>
    /// <returns></returns>
    public IEnumerable<CylRect> Intersection(CylRect otherRect)
    {
        int count = Intersection(out var rectOut1, out var rectOut2, in otherRect);
        for (int i = 0; i < count; i++)
        {
            // This is an iterator, so the intersection is computed on the first MoveNext, not at
            // the call.
            yield return (i == 0) ? rectOut1 : rectOut2;
        }
        yield break;
    }


    /// <summary>
    /// Check for intersection, edges included
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public bool Intersects(in CylRect rect)
    {
        if (IsEmpty || rect.IsEmpty) return false;

        if ((NorthICU < rect.SouthICU)
            || (SouthICU > rect.NorthICU))
        {
            return false;
        }

        if (EastICU >= WestICU)
        {
            // simple case, 'self' does not wrap
            if (rect.EastICU >= rect.WestICU)
            {
                return (EastICU >= rect.WestICU) && (!(WestICU > rect.EastICU));
            }
            // With rect crossing, this only needs to reach either of its two pieces.
            return (EastICU >= rect.WestICU) || (!(WestICU > rect.EastICU));
        }
        else if (rect.EastICU < rect.WestICU)
        {
            // Two crossing rects both contain the antimeridian, so overlapping latitudes are
            // enough.
            return true;
        }
        return (EastICU >= rect.WestICU) || (!(WestICU > rect.EastICU));
    }

    public bool Intersects(SPoint sPoint)
    {
        var cr = new CylRect(sPoint);
        return Intersects(in cr);
    }

    public bool Intersects(GeoPoint gp)
    {
        if (gp.IsValid)
        {
            var cr = new CylRect((gp));
            return Intersects(in cr);
        }
        return false;
    }

    /// <summary>
    /// Calculate and return the centre point of the rectangle, taking the antimeridian into account.
    /// </summary>
    /// <returns></returns>
    public SPoint Centre
    {
        get
        {
            if (IsEmpty)
            {
                // Empty has no centre; int.MinValue in both fields marks it.
                return new SPoint(int.MinValue, int.MinValue);
            }
            else
            {
                long centreLat = (((long)NorthICU + SouthICU) / 2);
                // Long sums avoid int overflow. A crossing rect's plain average lies on the
                // opposite side of the globe, hence the 180° shift. Example: west 160°, east -170°
                // gives -5° - 180° = -185°, normalised to 175°.
                long centreLon = (((long)EastICU + WestICU) / 2 - ((EastICU < WestICU) ? MaxLon : 0));

                // Normalise if necessary
                if (centreLon > MaxLon)
                {
                    centreLon -= MaxLonRange;
                }
                if (centreLon < -MaxLon)
                {
                    centreLon += MaxLonRange;
                }
                return new SPoint((int)centreLat, (int)centreLon);
            }
        }
    }

    /// <summary>
    /// Calculate and return the encompassing radius, always defined
    /// </summary>
    /// <returns></returns>
    public Distance EncompassingRadius()
    {
        // A single point needs no radius.
        if (IsEmpty || ((NorthICU == SouthICU) && (EastICU == WestICU)))
        {
            return Distance.Zero;
        } // a point will do

        // Full spans, not halves, are used, so the result is the diagonal length. Example: 1° by
        // 1° at the equator gives sqrt(2) × 60 × 1.02, about 86.5 nm.
        long nSumN_S = GeodeticLatRangeICU;
        long nSumE_W = LonRangeICU;

        // latitude nearest the equator
        int latNearestEquator;
        // The latitude nearest the equator has the widest longitude scale in the rect, so the
        // estimate is not too small.
        if (SouthICU >= 0)
            latNearestEquator = SouthICU;
        else if (NorthICU <= 0)
            latNearestEquator = -NorthICU;
        else
            latNearestEquator = 0;

        // 60 nm per degree, with a 2% margin
        return new Distance(Math.Sqrt((double)nSumN_S * nSumN_S + (double)nSumE_W * nSumE_W * MathX.Sqr(Math.Cos(MathX.Rad(latNearestEquator / 1e7)))) * 60
                    * 1.02 / 1e7, Distance.Units.NauticalMiles);
    }

    /// <summary>
    /// Return the union of two rectangles.<br />
    /// if either rect is empty, return the other
    /// </summary>
    /// <param name="otherRect"></param>
    /// <returns>Return the union of self and that</returns>
    public CylRect Union(in CylRect otherRect)
    {
        if (otherRect.IsEmpty) return this;
        if (IsEmpty) return otherRect;

        int nNorthern = Math.Max(NorthICU, otherRect.NorthICU);
        int nSouthern = Math.Min(SouthICU, otherRect.SouthICU);

        int eastern;
        int nWestern;

        UnionLon(out eastern, out nWestern, EastICU, WestICU, otherRect.EastICU, otherRect.WestICU);

        return FromICU(nNorthern, nSouthern, eastern, nWestern);
    }


    /// <summary>
    /// Return the union of this and the point, and expand
    /// </summary>
    /// <param name="sp"></param>
    /// <returns></returns>
    private CylRect Extend(SPoint sp)
    {
        if (IsEmpty)
        {
            return new CylRect(sp);
        }

        if (Contains(sp))
        {
            return this;
        }

        int northern = Math.Max(NorthICU, sp.GeodeticLatICU);
        int southern = Math.Min(SouthICU, sp.GeodeticLatICU);

        int east = EastICU;
        int west = WestICU;
        // Plain min and max, unlike Union(SPoint). Starting from a point, this never produces a
        // crossing rect: points at 179° and -179° give a 358° span.
        east = Math.Max(east, sp.LonICU);
        west = Math.Min(west, sp.LonICU);

        return CylRect.FromICU(northern, southern, east, west);
    }


    /// <summary>
    /// Union of self and the point creating a rectangle 'containing' the point
    /// </summary>
    /// <param name="sp"></param>
    /// <returns></returns>
    public CylRect Union(SPoint sp)
    {
        if (IsEmpty)
        {
            return new CylRect(sp);
        }

        if (Contains(sp))
        {
            return this;
        }

        int nNorthern = Math.Max(NorthICU, sp.GeodeticLatICU);
        int nSouthern = Math.Min(SouthICU, sp.GeodeticLatICU);

        int nEastern;
        int nWestern;

        // Union bridges the smaller gap, so it can produce a rect crossing the antimeridian.
        UnionLon(out nEastern, out nWestern, EastICU, WestICU, sp.LonICU, sp.LonICU);

        return CylRect.FromICU(nNorthern, nSouthern, nEastern, nWestern);
    }

    /// <summary>
    /// Adjust to give union
    /// </summary>
    /// <param name="self"></param>
    /// <param name="sp"></param>
    public static void UnionWith(ref CylRect self, SPoint sp)
    {
        if (self.IsEmpty)
        {
            self = new CylRect(sp);
            return;
        }

        if (self.Contains(sp))
        { return; }


        int nNorthern = Math.Max(self.NorthICU, sp.GeodeticLatICU);
        int nSouthern = Math.Min(self.SouthICU, sp.GeodeticLatICU);

        int nWestern;
        int nEastern;

        UnionLon(out nEastern, out nWestern, self.EastICU, self.WestICU, sp.LonICU, sp.LonICU);

        self = CylRect.FromICU(nNorthern, nSouthern, nEastern, nWestern);

    }

    /// <summary>
    /// Union of self and other rect for in-place operations
    /// </summary>
    /// <param name="self"></param>
    /// <param name="otherRect"></param>
    public static void UnionWith(ref CylRect self, in CylRect otherRect)
    {
        if (otherRect.IsEmpty)
        {
            return;
        }

        if (self.IsEmpty)
        {
            self = otherRect;
            return;
        }

        int northern = Math.Max(self.NorthICU, otherRect.NorthICU);
        int southern = Math.Min(self.SouthICU, otherRect.SouthICU);

        int nWestern;
        int nEastern;

        UnionLon(out nEastern, out nWestern, self.EastICU, self.WestICU, otherRect.EastICU, otherRect.WestICU);

        self = CylRect.FromICU(northern, southern, nEastern, nWestern);
    }

    /// <summary>
    /// Check for containment. Boundary points return true
    /// </summary>
    /// <param name="cr"></param>
    /// <returns></returns>
    public bool Contains(SPoint cr)
    {
        if ((NorthICU < cr.GeodeticLatICU) || (SouthICU > cr.GeodeticLatICU))
        {
            return false;
        }
        else if (WestICU > EastICU)
        {
            // 'this' covers the anti-meridian
            return (WestICU <= cr.LonICU) || !(EastICU < cr.LonICU);
        }
        else
        {
            // 'this' does not wrap around
            return (WestICU <= cr.LonICU) && !(EastICU < cr.LonICU);
        }
    }

    /// <summary>
    /// Check for containment, not intersection.<br />
    /// Return if this is, contains, or is equal to, the other rect.
    /// </summary>
    /// <param name="cr"></param>
    /// <returns>Return true if 'cr' is within 'this'</returns>
    public bool Contains(in CylRect cr)
    {
        if ((NorthICU < cr.NorthICU) || (SouthICU > cr.SouthICU))
        {
            return false;
        }

        bool thiswrapround = WestICU > EastICU;
        bool otherwrapround = cr.WestICU > cr.EastICU;

        if (thiswrapround == otherwrapround)
        {
            return (WestICU <= cr.WestICU) && !(EastICU < cr.EastICU);
        }
        else
        {
            // Only a crossing rect can hold a non-crossing one, which must lie on the west or east
            // side of the antimeridian.
            return thiswrapround && ((WestICU <= cr.WestICU) || !(EastICU < cr.EastICU));
        }
    }

    /// <summary>
    /// Returns a copy grown by the given amounts on each side; latitudes are clamped at the poles,
    /// and a longitude range of a full circle or more gives all longitudes.
    /// </summary>
    /// <param name="latICU"></param>
    /// <param name="lonICU"></param>
    public CylRect Inflate_ICU(int latICU, int lonICU)
    {
        if (IsEmpty)
        {
            return this;
        }
        int nNorth = NorthICU;
        int nSouth = SouthICU;
        long nEast = EastICU;
        long nWest = WestICU;

        // Each test is written against the room left to the pole, so the sum is never formed and
        // cannot overflow int. A negative amount shrinks the rect.
        if (latICU != 0)
        {
            // normalise
            if (latICU < 9e8 - nNorth)
                nNorth += latICU;
            else nNorth = MaxLat;
            if (latICU < 9e8 + nSouth)
                nSouth -= latICU;
            else nSouth = -MaxLat;

            // A shrink past zero height moves both edges halfway towards each other. When the gap
            // is odd they stay one unit apart, and FromICU returns Empty.
            if (nNorth < nSouth)
            {
                int nMidi = (nSouth - nNorth) / 2;
                nNorth += nMidi;
                nSouth -= nMidi;
            }
        }
        nEast = EastICU;
        nWest = WestICU;

        if (lonICU != 0)
        {
            // long, because the range can exceed int. 3.6e9 or more means all longitudes.
            long nNewRange = 2L * lonICU + LonRangeICU;

            if (nNewRange < 3.6e9)
            {
                // Shrinking by more than the range moves each edge by half the range instead of
                // the full amount.
                long nLonChange = ((nNewRange < 0) ? -LonRangeICU / 2 : lonICU);

                nEast += nLonChange;

                // normalise
                if (nEast > 1.8e9)
                    nEast -= MaxLonRange;
                if (nEast < -1.8e9)
                    nEast += MaxLonRange;

                nWest -= nLonChange;

                // normalise
                if (nWest > 1.8e9)
                    nWest -= MaxLonRange;
                if (nWest < -1.8e9)
                    nWest += MaxLonRange;
            }
            else
            {
                nEast = MaxLonInt64;
                nWest = -MaxLonInt64;
            }
        }

        return FromICU(nNorth, nSouth, (int)nEast, (int)nWest);
    }

    /// <summary>
    /// Returns a copy moved by the offset between the two points.
    /// The latitude shift is limited so that the rectangle stays between the poles.
    /// </summary>
    public CylRect Translate(SPoint from, SPoint to)
    {
        long nNorth = NorthICU;
        long nSouth = SouthICU;
        long nEast = EastICU;
        long nWest = WestICU;
        long nChangeLats = (long)to.GeodeticLatICU - (long)from.GeodeticLatICU;

        // The latitude shift is cut short at a pole, so the height is kept but the rect moves less
        // than asked.
        if (nNorth + nChangeLats > MaxLatInt64)
        {
            nChangeLats = MaxLatInt64 - nNorth;
        }
        else if (nSouth + nChangeLats < -MaxLatInt64)
        {
            nChangeLats = -MaxLatInt64 - nSouth;
        }

        nNorth += nChangeLats;
        nSouth += nChangeLats;

        long nChangeLons = (long)to.LonICU - (long)from.LonICU;

        nEast += nChangeLons;

        // The shift is within ±3.6e9 and the edges within ±1.8e9, so one wrap restores the range.
        if (nEast > 1.8e9)
        {
            nEast -= MaxLonRange;
        }
        else if (nEast < -1.8e9)
        {
            nEast += MaxLonRange;
        }

        nWest += nChangeLons;
        if (nWest > 1.8e9)
        {
            nWest -= MaxLonRange;
        }
        else if (nWest < -1.8e9)
        {
            nWest += MaxLonRange;
        }

        return FromICU((int)nNorth, (int)nSouth, (int)nEast, (int)nWest);
    }

    public override string ToString()
    {
        var f = CultureInfo.InvariantCulture;
        return string.Format(f,
            "{0:F7}..{1:F7}  {2:F7}..{3:F7}",
            NorthGeodeticDegrees,
            SouthGeodeticDegrees,
            EastDegrees,
            WestDegrees);
    }

    /// <summary>
    /// Union of two longitude intervals. Where the intervals are disjoint, the smaller
    /// gap between them is bridged; where they cover the whole circle, all longitudes are returned.
    /// </summary>
    /// <param name="eOut"></param>
    /// <param name="wOut"></param>
    /// <param name="east1"></param>
    /// <param name="west1"></param>
    /// <param name="east2"></param>
    /// <param name="west2"></param>
    private static void UnionLon(out int eOut, out int wOut, int east1, int west1, int east2, int west2)
    {
        // Works on a number line: an interval whose east is below its west has 3.6e9 added to its
        // east, so each reads west..east with east >= west and values below 5.4e9. Example:
        // 170°..-170° becomes 1.7e9..1.9e9.
        long a = west1;
        long b = east1;
        long c = west2;
        long d = east2;

        // unwrap easterlies past the antimeridian
        if (b < a)
        {
            b += MaxLonRange;
        }

        if (d < c)
        {
            d += MaxLonRange;
        }

        // After this the first interval (a..b) starts no further east than the second (c..d).
        if (a > c)
        {
            // order the intervals by their west edge
            long temp = c;
            c = a;
            a = temp;
            temp = d;
            d = b;
            b = temp;
        }
        // If d <= b the second interval lies inside the first, and the first is returned
        // unchanged.
        if (d > b)
        {
            // Overlapping or touching: the result runs from a to d, and is the whole circle once d
            // reaches a plus 360°.
            if (c <= b)
            {
                if (d >= a + MaxLonRange)
                {
                    // covers all longitudes
                    wOut = -MaxLon;
                    eOut = MaxLon;
                    return;
                }
                b = d;
            }
            else
            {
                // The second interval runs on round the circle past the first's west edge, so the
                // result starts at c and ends at whichever east edge reaches further.
                if (d >= a + MaxLonRange)
                {
                    a = c;
                    b = Math.Max(b, d - MaxLonRange);
                }
                else
                {
                    // bridge the smaller gap
                    long gap1 = c - b;
                    long gap2 = MaxLonRange + a - d;
                    // On a tie gap2 is the gap that gets bridged.
                    if (gap1 >= gap2)
                    {
                        a = c;
                    }
                    else
                    {
                        b = d;
                    }
                }
            }
        }

        // Unwrapped values stay below 5.4e9, so one subtraction brings each back within ±1.8e9.
        if (a > MaxLonInt64)
            a -= MaxLonRange;

        if (b > MaxLonInt64)
            b -= MaxLonRange;


        wOut = (int)a;
        eOut = (int)b;
    }

    public override bool Equals(object? o)
    {
        return ((o is CylRect) && Equals((CylRect)o));
    }

    /// <summary>
    /// Exact match, except that all empty rects are equal and east or west at +180 and -180 match each other
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(CylRect other)
    {
        // Empty rects are equal whatever their stored bounds.
        if (IsEmpty && other.IsEmpty) return true;
        // Boundary Test
        if ((NorthICU == other.NorthICU) && (SouthICU == other.SouthICU))
        {
            // +180° and -180° both denote the antimeridian, so they compare equal.
            if ((EastICU == other.EastICU) ||
                ((Math.Abs(EastICU) == MaxLon) && (Math.Abs(other.EastICU) == MaxLon)))
            {
                return (WestICU == other.WestICU) ||
                    ((Math.Abs(WestICU) == MaxLon) && (Math.Abs(other.WestICU) == MaxLon));
            }
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Rects equal by Equals hash alike: every empty rect gives 0, and an edge at -180° hashes
        // as one at +180°.
        if (IsEmpty) return 0;
        return (((((_n.GetHashCode() * 397)
            + (SouthICU.GetHashCode())) * 397)
            + (Math.Abs(EastICU) == MaxLon ? MaxLon : EastICU).GetHashCode()) * 397)
            + (Math.Abs(WestICU) == MaxLon ? MaxLon : WestICU).GetHashCode();
    }

    public static bool operator ==(CylRect lhs, CylRect rhs)
    {
        // ReSharper disable once ConvertIfStatementToReturnStatement
        if (lhs.Equals(rhs)) return true;
        return false;
    }


    public static bool operator !=(CylRect lhs, CylRect rhs)
    {

        return !(lhs == rhs);
    }


    /// <summary>
    /// Lookup of longitude ICU per nautical mile, by whole degree of latitude
    /// </summary>
    private static class CComfPerNm
    {
        const int numEntriesInLookupTable = 81;
        static readonly int[] ComfValues;
        static CComfPerNm()
        {
            ComfValues = new int[numEntriesInLookupTable];
            for (int i = 0; i < numEntriesInLookupTable; i++)
            {
                // Longitude ICU per nautical mile at i+1 degrees, 1e7 / (60 cos). The upper end of
                // each whole-degree band has the smaller cosine, so the entry is no less than the
                // true value anywhere in that band. Example: entry 0 is about 166,692 (cos 1°).
                ComfValues[i] = (int)(1e7 / (60.0 * Math.Cos(Angle.FromDegrees(i + 1).Radians)));
            }
        }

        public static int ComfPerNmLon(SPoint sp)
        {
            // Integer division truncates toward zero before Abs, so -0.5° and 0.5° both use entry
            // 0. All latitudes of 80° and above use entry 80 (81°).
            return ComfValues[MathX.Limit(Math.Abs(sp.GeodeticLatICU / COMF.Value), 0,
                numEntriesInLookupTable - 1)];
        }
    }
}
