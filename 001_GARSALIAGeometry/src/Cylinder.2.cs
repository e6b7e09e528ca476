/*
 * Models a finite cylinder whose axis is the Frame's z axis, starting at the frame origin and
 * running Length along it, with Radius about that axis. Serialize and the protected constructor
 * read and write the same fields in the same order. The endpoint, ray and line helpers all derive
 * from GetOrigin, GetAxis and Length. StretchLength grows the extent for both Merge and
 * StretchExtentsToFitMesh. Projection maps a point into the frame, sets its cylindric radius to
 * Radius and maps it back, and SimulateMeasurements generates rings of surface points with outward
 * or inward directions.
 */
using System;
using System.Collections.Generic;
using GARSALIA.Geometry.Interfaces;
using GARSALIA.Optimization;
using GARSALIA.Core;
using GARSALIA.Core.Interfaces;
using ExtensionMethods = GARSALIA.Core.ExtensionMethods.ListExtensions;
using System.Threading.Tasks;
using System.Threading;
using GARSALIA.Logging;

namespace GARSALIA.Geometry
{
  /// <summary>
  /// The serializer tag carries schema 1, and the reading constructor skips the one extra integer
  /// that schema 0 data holds.
  /// </summary>
  [Blur("Cylinder", 1)]
  public class Cylinder: GeometryBase, IDirection, IRadius, IRay, ILength, IInwardNormal, INominalLengthProvider, ISimulateMeasurements, IFindLineIntersection
  {
    public double Radius { get; set; }
    public bool InwardPositiveNormals { get; set; }
    public double Length { get; set; }
    public override void Serialize(BlurSerializer s)
    {
      base.Serialize( s );
      // The write order is base, Radius, InwardPositiveNormals, then Length, and the reading
      // constructor depends on exactly this sequence.
      s.Write( Radius ); s.Write( InwardPositiveNormals ); s.Write( Length );
    }

    protected Cylinder( BlurSerializer s )
      : base( s )
    { int schemaVer = s.GetSavedSchema<Cylinder>( this );
      Radius = s.ReadDouble(); InwardPositiveNormals = s.ReadBool(); 
      // Schema 0 stored an integer between the normals flag and Length; reading and discarding it
      // keeps Length aligned with its saved position.
      if( schemaVer < 1)
      { int deprecated = s.ReadInt(); }
      Length = s.ReadDouble(); }

    public Cylinder()
      : base()
    { Length = 1; Radius = 1; }

    public Cylinder( Cylinder source )
    { this.Set( source ); }

    public void Set( Cylinder source )
    {
      this.Frame = source.Frame.MakeCopy();
      this.Radius = source.Radius;
      this.InwardPositiveNormals = source.InwardPositiveNormals;
      this.Length = source.Length;
    }

    public override bool ValidateGeometry()
    { return Radius > 0; }

    public override double? GetSize()
    { return Length; }

    public override bool Merge( GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance )
    {
      // Equality ignores length and position along the axis and treats opposite axes as equal, so
      // a coaxial cylinder with the same radius can merge even when it lies elsewhere on the axis.
      if( !IsEqualWithinTolerance( other, linearEqualityTolerance, angleEqualityTolerance, true ) ) 
        return false;

      Cylinder o = (Cylinder) other;

      o.GetEndPoints( out NVector3 otherStart, out NVector3 otherEnd );
      // The other cylinder's endpoints are mapped into this frame, so their z values are positions
      // along this axis, with 0 at this origin and Length at this far end.
      NTransform frameInv = !this.Frame;
      double z0 = (frameInv * otherStart).z;
      double z1 = (frameInv * otherEnd).z;
      double orderedZ0 = Math.Max( z0, z1 );
      double orderedZ1 = Math.Min( z0, z1 );
      // The start can only move back (to 0 or below) and the end only forward, so the result spans
      // both cylinders. Example: with Length 10 and the other spanning z -2 to 12, newZ0 is -2 and
      // newZ1 is 2, so StretchLength shifts the origin by -2 and adds 4, covering -2 to 12.
      double newZ0 = Math.Min( orderedZ1, 0 );
      double newZ1 = orderedZ0 > this.Length ? orderedZ0 - this.Length : 0;
      this.StretchLength( newZ0, newZ1 );
      return true;
    }

    public override void StretchExtentsToFitMesh( NMesh mesh )
    {
      // Uses the same grow-only rule as Merge, applied to the mesh's vertex z extent in this
      // frame: a min above 0 or a max below Length leaves that end unchanged.
      mesh.GetVertexExtremaAlongZAxis( this.Frame, out double min, out double max );
      double db = Math.Min( 0, min );
      double de = max > this.Length ? max - this.Length : 0;
      this.StretchLength( db, de );
    }

    public override IList<NVector3> GetRepresentativePoints()
    {
      var retPts = new List<NVector3>();

      // Three rings sample the start, middle and far end; each circle's transform is built from
      // this frame and then has its translation moved along the axis.
      Circle circleEnd0 = new Circle() { Radius = this.Radius, Frame = new NTransform( this.Frame ) };
      IList<NVector3> pts = circleEnd0.GetRepresentativePoints();
      retPts.AddRange( pts );
      Circle circleMid = new Circle() { Radius = this.Radius, Frame = new NTransform( this.Frame ) };
      NTransform mid = circleMid.Frame;
      NVector3 pos = this.Frame * new NVector3( 0, 0, this.Length / 2.0 );
      mid.SetTranslation( ref pos );
      IList<NVector3> middle = circleMid.GetRepresentativePoints();
      retPts.AddRange( middle );
      Circle circleEnd1 = new Circle() { Radius = this.Radius, Frame = new NTransform( this.Frame ) };
      NTransform end = circleEnd1.Frame;
      pos = this.Frame * new NVector3( 0, 0, this.Length );
      end.SetTranslation( ref pos );
      IList<NVector3> midEnd1 = circleEnd1.GetRepresentativePoints();
      retPts.AddRange( midEnd1 );
      // Four axial lines at angles 15, 105, 195 and 285 each get ten points from Length/11 to
      // 10·Length/11, so these points never fall on an end ring.
      double delta = 90;
      double th = 15;
      for( int i = 0; i < 4; i++, th += delta ) 
      {
        double zDelta = this.Length / 11;
        double z = zDelta;
        for( int j = 0; j < 10; j++, z += zDelta )
        {
          var cyl = new NVectorCylindric( this.Radius, th, z );
          NVector3 cart = cyl.GetCartesian();
          retPts.Add( Frame * cart );
        }
      }
      return retPts;
    }

    /// <summary>
    /// The score uses four terms: the perpendicular distance from this center to the other's axis
    /// ray, how far that center lies beyond the ray's bounds (0 when none is reported), the radius
    /// difference, and the axis angle turned into a distance with Length as size. These terms are
    /// reduced with MaxAbs, and a non-cylinder scores double.MaxValue.
    /// </summary>
    public override double GetDifferenceScore( GeometryBase other )
    {
      Cylinder o = other as Cylinder;
      if( o == null ) 
      { return double.MaxValue; }

      var errors = new List<double>();
      Ray oRay = o.GetRay();
      NVector3 origin = this.GetCenter();
      double lineDist = oRay.DistanceFromRayToPoint( origin );
      errors.Add( lineDist );
      double axialDist = oRay.DistanceAlongRayBeyondBounds( origin ) ?? 0;
      errors.Add( axialDist );
      double rDiff = o.Radius - this.Radius;
      errors.Add( rDiff );
      double angleDist = 0;
      NVector3 thiz = this.GetAxis();
      NVector3 oz = o.GetAxis();
      double angle = thiz.AngleBetweenIgnoreSign( ref oz );
      angleDist = WeightingTools.GetAngularErrorAsDistance( angle, this.GetSize() ?? 1 );
      errors.Add( angleDist );
      return errors.MaxAbs();
    }

    public override string ToString()
    {
      return $"{base.ToString()}, Radius: {Radius}, Length: {Length}, InwardPositiveNormals: {InwardPositiveNormals}";
    }

    public NVector3 GetDirection()
    { return GetAxis(); }
    public void ReverseDirection()
    { Reverse(); }
    public Ray GetRay()
    { return new Ray( GetOrigin(), GetAxis(), Length ); }
    /// <summary>
    /// Set(origin, direction) resets Length to 1, so a ray without a length yields a unit-length
    /// cylinder.
    /// </summary>
    public void Set( Ray ray )
    { 
      Set( ray.startPoint, ray.normal );
      if( ray.Length != null )
        this.Length = ray.Length.Value;
    }
    public void Set( NVector3 origin, NVector3 direction )
    {
      Frame.SetOriginAndZAxis( origin, direction );
      Length = 1;
    }
    public NVector3 GetMidPoint()
    { return GetRay().GetMidPoint(); }
    public void GetEndPoints( out NVector3 ptA, out NVector3 ptB )
    {
      ptA = GetOrigin();
      ptB = ptA + GetDirection() * Length;
    }
    /// <summary>
    /// Sets the start point, end point, direction and length.
    /// </summary>
    public void SetEndPoints( NVector3 ptA, NVector3 ptB )
    {
      // Set resets Length to 1, so the true distance must be assigned after it.
      Set( ptA, (ptB - ptA).Normalize() );
      Length = ptA.Distance( ptB );
    }
    /// <summary>
    /// Adjust the length and center point of the cylinder by offsetting the Origin and Extent by the specified
    /// distances along the <see cref="GetDirection"/>.
    /// </summary>
    public void StretchLength( double distAlongNormalForOrigin, double distAlongNormalForEnd )
    {
      // The origin moves by the first distance along the axis, the end moves by the second, and
      // the length changes by their difference. Example: (-1, 3) shifts the origin back 1 and adds
      // 4 to Length.
      NVector3 originDelta = GetDirection() * distAlongNormalForOrigin;
      double deltaLength = -distAlongNormalForOrigin + distAlongNormalForEnd;
      Frame.SetTranslation( Frame.GetTranslation() + originDelta );
      Length += deltaLength;
    }
    public NVector3 GetCenter() => GetMidPoint();
    public Circle GetCircle( bool farEnd )
    {
      var f = Frame.MakeCopy();
      if( farEnd )
        f.ShiftTranslationAlongZAxis( Length );
      return new Circle() { Frame = f, Radius = Radius };
    }
    public Line ToLine()
    { 
      this.GetEndPoints( out NVector3 end0, out NVector3 end1 ); 
      Line line = new Line();
      line.SetFromEndpoints( end0, end1 );
      return line;
    }
    public void Reverse()
    { this.GetEndPoints( out NVector3 end0, out NVector3 end1 ); SetEndPoints( end1, end0 ); }

    public override bool IsEqualWithinTolerance( GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false )
    {
      Cylinder o = geom as Cylinder;
      if( o == null )
        return false;

      NVector3 thisAxis = GetAxis();
      if( !thisAxis.IsEqualWithinToleranceDegrees( o.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
        return false;
      NVector3 thisOrigin = GetOrigin();
      NVector3 o0 = o.GetOrigin();
      NVector3 oAxis = o.GetAxis();
      // Measures from this origin to the other's infinite axis line, so cylinders shifted along a
      // shared axis still compare equal.
      double dist = thisOrigin.DistanceFromAxisToPointGivenStartAndDirection( ref o0, ref oAxis );
      if( !dist.IsZeroWithinTolerance( linearTolerance ) )
        return false;
      if( !Radius.IsEqualWithinTolerance( o.Radius, linearTolerance ) )
        return false;
      return true;
    }

    public override void ScaleLength( double s )
    {
      this.Radius *= s;
      this.Length *= s;
    }
    public override void ScaleAngle( double s )
    {
      // This is theoretically possible to implement, if needed
    }

    public override void SetWithRandomData()
    {
      base.SetWithRandomData();
      this.Radius = Globals.Rand.GetDouble( 1, 3 );
      this.Length = Globals.Rand.GetDouble( 2, 5 );
    }

    public override PointAndNormal ProjectPoint( NVector3 measuredPt, NVector3f measuredDirPartToInst )
    {
      NVector3 inGeo = measuredPt.MapPointFromWorld( Frame );
      return ProjectPointInternal( inGeo, NVector3f.Invalid );
    }
    public override IList<PointAndNormal> ProjectPoints( List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default )
    {
      var results = new PointAndNormal[measuredPts.Count];
      // The inverse frame is computed once and shared by all parallel iterations, and each
      // iteration writes only its own result slot.
      NTransform worldToGeom = !Frame;
      Parallel.For( 0, measuredPts.Count, ( i ) =>
      {
        results[i] = ProjectPointInternal( worldToGeom * measuredPts[i], NVector3f.Invalid );
      } );
      return results;
    }
    /// <summary>
    /// Keeping the angle and height while forcing r to Radius projects radially onto the infinite
    /// surface, so points past either end project past that end. Example: with Radius 2, the frame
    /// point (3, 0, 5) projects to (2, 0, 5). The normal is the radial xy direction, reversed when
    /// InwardPositiveNormals is set.
    /// </summary>
    PointAndNormal ProjectPointInternal( NVector3 ptInGeom, NVector3f dirInGeomPartToInst )
    {
      // Get projected point in terms of cylindrical coordinates
      NVectorCylindric cyl = new NVectorCylindric( ptInGeom ) { r = Radius };
      // Convert back to cartesian and map to world.
      NVector3 projectedPt = cyl.GetCartesian().MapPointToWorld( Frame );
      // Get normal in instance coordinate system
      NVector3 normalInGeo = new NVector3( ptInGeom.x, ptInGeom.y, 0 );
      if( InwardPositiveNormals )
        normalInGeo = normalInGeo.Reverse();
      // Map normal to world coordinates and return.
      NVector3 worldDir = normalInGeo.MapDirectionToWorld( Frame ).Normalize();
      return new PointAndNormal( projectedPt, worldDir );
    }

    public override PointAndNormal ProjectPointBounded( NVector3 measuredPt )
    {
      NVector3 geomPt = measuredPt.MapPointFromWorld( Frame );
      // A point whose axial coordinate falls outside 0..Length yields null rather than a
      // projection.
      if( geomPt.z < 0 || geomPt.z > Length )
        return null;
      return ProjectPoint( measuredPt, NVector3f.Invalid );
    }
    public PointAndNormal ProjectPointBoundedSnapToEnds( NVector3 measuredPt )
    {
      // Projects onto the infinite surface first, then clamps the axial coordinate to 0 or Length
      // and sets edgeProjection; the normal stays radial.
      PointAndNormal proj = ProjectPoint( measuredPt, NVector3f.Invalid );
      NVector3 geomPt = proj.point.MapPointFromWorld( Frame );
      if( geomPt.z < 0 )
      {
        geomPt = geomPt.ZeroZComponent();
        proj.edgeProjection = true;
      }
      else if( geomPt.z > Length )
      {
        geomPt = new NVector3( geomPt.x, geomPt.y, Length );
        proj.edgeProjection = true;
      }
      proj.point = geomPt.MapPointToWorld( Frame );
      return proj;
    }

    public (List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements( double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset )
    {
      // With inward normals the offset shrinks the radius, so an offset at or above Radius leaves
      // no surface and returns nulls.
      if( this.InwardPositiveNormals && radialOffset >= this.Radius )
        return (null, null);

      // Example: Radius 1 and spacing 0.5 give a circumference of 6.28 and 13 points per ring.
      // Length 2 gives (int)4+1 = 5 slices at heights 0 through 2.0, which makes 65 slots and an
      // angular step of 360/13.
      double circumference = Math.PI * 2 * Radius;
      int numPts = (int) Math.Round( circumference / measurementSpacing );
      int numSlices = (int) (this.Length / measurementSpacing) + 1;
      int numTotalMeasurements = numPts * numSlices;
      double deltaAngle = 360.0 / numPts;

      List<NVector3> simPts = ExtensionMethods.CreateListWithSize<NVector3>( numTotalMeasurements );
      List<NVector3> simDirs = ExtensionMethods.CreateListWithSize<NVector3>( numTotalMeasurements );
      
      // Synthesize Data
      Parallel.For( 0, numSlices, ( sliceIdx ) =>
      {
        // Each slice fills the block that starts at sliceIdx·numPts, so parallel slices never
        // share an index.
        double height = measurementSpacing * sliceIdx;
        for( int ptIdx = 0; ptIdx < numPts; ptIdx++ )
        {
          double angle = deltaAngle * ptIdx;
          double randomOffset = noiseMagnitude > 0 ? Globals.Rand.GetDouble( -noiseMagnitude / 2, noiseMagnitude / 2 ) : 0;
          double radius = this.Radius + randomOffset;
          if( InwardPositiveNormals )
            radius -= radialOffset;
          else
            radius += radialOffset;
          // A non-positive radius ends the rest of this slice, and its later slots keep whatever
          // the list was created with.
          if( radius <= 0 )
            break; // Happens when adjusting tube radius to be tangent to surface.
          var cyl = new NVectorCylindric( radius, angle, height );
          var cartPt = cyl.GetCartesian();
          NVector3 mPt = cartPt.MapPointToWorld( Frame );
          var dirCyl = new NVectorCylindric( 1, angle, 0 );
          var dirPt = dirCyl.GetCartesian();
          if( InwardPositiveNormals )
            dirPt = dirPt.Reverse();
          var mDir = dirPt.MapDirectionToWorld( Frame );
          int idx = sliceIdx * numPts + ptIdx;
          simPts[idx] = mPt;
          simDirs[idx] = mDir;
        }
      } );

      return (simPts, simDirs);
    }
  }
}
