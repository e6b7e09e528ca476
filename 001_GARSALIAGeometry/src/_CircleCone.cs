/*
 * Defines two measurable primitives, a circle and a cone, each placed by the inherited Frame. The
 * circle lies in the frame's local XY plane around the origin, with local Z as its normal. The
 * cone's apex is at the frame origin and it opens along local +Z for Length. Serialize writes
 * fields in the same order the protected BlurSerializer constructors read them back, and the saved
 * schema number decides which legacy fields are skipped or present. Projection maps world points
 * into the frame, finds the nearest surface point and maps it back. The equality and difference
 * scores drive Merge, and the circle can also produce simulated measurement points.
 */
using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Optimization;
using System.Numerics;
using GARSALIA.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    [Blur( "Circle", 1 )]
    public class Circle : GeometryBase, IRadius, IDirection, IPlanar, 
        IPointReducible, Interfaces.IInwardNormal, INominalLengthProvider, Core.Interfaces.ISimulateMeasurements, IFindLineIntersection
    {
        public double Radius { get; set; }
        /// <summary>
        /// When true, projected normals point toward the centre instead of away from it, and
        /// SimulateMeasurements shrinks the radius by radialOffset instead of growing it.
        /// </summary>
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// The write order (base, Radius, flag) must match the read order in the protected
        /// constructor below.
        /// </summary>
        public override void Serialize( BlurSerializer s )
        {
            base.Serialize( s );
            s.Write( this.Radius );
            s.Write( this.InwardPositiveNormals );
        }

        protected Circle( BlurSerializer s ) : base( s )
        {
            int schemaVer = s.GetSavedSchema(this);
            this.Radius = s.ReadDouble();
            this.InwardPositiveNormals = s.ReadBool();
            // Data saved with a schema below 1 holds an extra int after the flag; it is read and
            // discarded so later reads stay aligned.
            if( schemaVer < 1 )
                s.ReadInt();
        }

        /// <summary>
        /// The circle's plane is perpendicular to normal and passes through origin; only the frame
        /// and radius change, so InwardPositiveNormals keeps its value.
        /// </summary>
        public void Set( NVector3 origin, NVector3 normal, double radius )
        {
            this.Frame.SetOriginAndZAxis( origin, normal );
            this.Radius = radius;
        }

        public Circle()
        {
            this.Radius = 1.0;
        }

        public Circle( Circle source )
        {
            Set( source );
        }

        /// <summary>
        /// The frame is taken through MakeCopy rather than by assigning the source's Frame
        /// reference.
        /// </summary>
        public void Set( Circle source )
        {
            this.Frame = source.Frame.MakeCopy();
            this.Radius = source.Radius;
            this.InwardPositiveNormals = source.InwardPositiveNormals;
        }

        public override double? GetSize()
        {
            return this.Radius;
        }

        public override IList<NVector3> GetRepresentativePoints()
        {
            // Ten points spaced 36 degrees apart on the circle itself, via GetPointsAroundCircle.
            return this.GetPointsAroundCircle( 10 );
        }

        /// <summary>
        /// Returns the largest absolute value of three errors: origin distance, radius difference,
        /// and the axis angle turned into a distance over this radius. The axis angle ignores sign,
        /// so a flipped normal adds no error. Example: origins 0.2 apart, radii 5 and 5.3, parallel
        /// axes give 0.3. A non-circle scores double.MaxValue.
        /// </summary>
        public override double GetDifferenceScore( GeometryBase other )
        {
            var cir = other as Circle;
            if( cir == null )
                return double.MaxValue;
            var errors = new List<double>();

            // positional error
            errors.Add( this.GetOrigin().Distance( cir.GetOrigin() ) );
            // radius error
            errors.Add( cir.Radius - this.Radius );

            // error in normal
            var ang = this.GetAxis().AngleBetweenIgnoreSign( cir.GetAxis() );
            // GetSize here returns Radius, so the fallback of 1 is not reached for a circle.
            errors.Add( WeightingTools.GetAngularErrorAsDistance( ang, this.GetSize()?? 1 ) );
            return errors.MaxAbs();
        }
        /// <summary>
        /// Merge only reports whether the two circles match; it leaves this circle unchanged.
        /// </summary>
        public override bool Merge( GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance )
        {
            return this.IsEqualWithinTolerance( other, linearEqualityTolerance, angleEqualityTolerance );
        }

        public override bool ValidateGeometry()
        {
            return this.Radius > 0;
        }

        /// <summary>
        /// Origin, axis and radius must each match; the 1E-14 defaults demand a near-exact match.
        /// treatOppositeDirectionAsEqual applies only to the axis test.
        /// </summary>
        public override bool IsEqualWithinTolerance( GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false )
        {
            var g = geom as Circle;
            if( g == null )
                return false;

            if( !this.GetOrigin().IsEqualWithinTolerance( g.GetOrigin(), linearTolerance ) )
                return false;

            if( !this.GetAxis().IsEqualWithinToleranceDegrees( g.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
                return false;

            // Radius is compared with the linear tolerance, like the origin.
            if( !this.Radius.IsEqualWithinTolerance( g.Radius, linearTolerance ) )
                return false;

            return true;
        }

        public override void ScaleLength( double s )
        {
            // Only the radius scales; the frame origin is left where it is.
            this.Radius *= s;
        }

        public override void ScaleAngle( double s )
        {
            // do nothing as this is not applicable.
        }


        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            // The radius is drawn between 2 and 10 after the base class randomizes the frame.
            this.Radius = Globals.Rand.GetDouble( 2, 10 );
        }

        public override string ToString()
        {
            return base.ToString() + string.Format( ",  Radius: {0}, InwardPositiveNormals: {1}", this.Radius, this.InwardPositiveNormals );
        }

        public NVector3 GetReduciblePoint()
        {
            return this.GetOrigin();
        }

        public Plane GetPlane()
        {
            var ret = new Plane();
            // The plane shares the circle's orientation, so its normal is the circle's axis.
            ret.Frame = new NTransform( this.Frame );
            return ret;
        }

        public void ReverseNormalDirection()
        {
            // The point set of the circle is unchanged; only the normal, and therefore
            // GetDirection and the projected normals, reverse.
            this.Frame.FlipZAxisWhilePreservingXAxis();
        }

        public void ReverseDirection()
        {
            this.ReverseNormalDirection();
        }

        public NVector3 GetDirection()
        {
            return this.GetAxis();
        }

        public override PointAndNormal ProjectPoint( NVector3 measuredPt, NVector3f measuredDirPartToInst )
        {
            // The measured direction is not used; the point is mapped into the circle's frame and
            // projected there.
            return this.ProjectPointInternal( measuredPt.MapPointFromWorld( this.Frame ), NVector3f.Invalid );
        }

        public override IList<PointAndNormal> ProjectPoints( List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default( CancellationToken ) )
        {
            var results = new PointAndNormal[ measuredPts.Count ];
            // The frame is inverted once here and reused for every point, instead of mapping each
            // point from world separately.
            NTransform inv = !this.Frame;
            // Each iteration writes only its own slot of results, so the parallel loop needs no
            // locking.
            Parallel.For( 0, measuredPts.Count, i =>
            {
                results[ i ] = this.ProjectPointInternal( inv * measuredPts[ i ], NVector3f.Invalid );
            } );
            return results;
        }

        /// <summary>
        /// Drops the local z, takes the polar angle of (x, y) and places the result on the circle
        /// at that angle. Example: local (3, 4, 7) with radius 10 gives angle atan2(4, 3) and point
        /// (6, 8, 0), with radial normal (0.6, 0.8, 0) before mapping to world. A point on the axis
        /// has Atan2(0, 0) = 0 and projects to (Radius, 0, 0).
        /// </summary>
        PointAndNormal ProjectPointInternal( NVector3 ptInGeom, NVector3f dirInGeomPartToInst )
        {
            double x = ptInGeom.x;
            double y = ptInGeom.y;

            var ang = Math.Atan2( y, x );

            var ptLocal = new NVector3( this.Radius * Math.Cos( ang ), this.Radius * Math.Sin( ang ), 0 );
            var ptWorld = ptLocal.MapPointToWorld( this.Frame );
            // The local point is also the radial direction from the centre, so mapping it as a
            // direction and normalizing gives the in-plane outward normal.
            var n = ptLocal.MapDirectionToWorld( this.Frame ).Normalize();
            if( this.InwardPositiveNormals )
                n = n.Reverse();
            return new PointAndNormal( ptWorld, n );
        }

        public PointAndNormal ProjectPointToPrimitivePlane( NVector3 measuredPt )
        {
            var ret = new PointAndNormal();

            var ptLocal = measuredPt.MapPointFromWorld( this.Frame );
            // Unlike ProjectPoint this drops the point into the circle's plane rather than onto
            // the circle, and the normal is the axis.
            ptLocal = ptLocal.ZeroZComponent();

            ret.point = ptLocal.MapPointToWorld( this.Frame );
            ret.normal = this.GetAxis();
            return ret;
        }

        public List<NVector3> GetPointsAroundCircle( int numPoints )
        {
            var points = new List<NVector3>();
            // NVectorCylindric takes its angle in degrees here, so the step is 360 / numPoints; 4
            // points fall at 0, 90, 180 and 270. For zero or negative numPoints the loop does not
            // run and the list is empty.
            var deltaAngle = 360.0 / numPoints;
            double currentAngle = 0;
            for( int i = 0; i < numPoints; i++, currentAngle += deltaAngle )
            {
                var nvc = new NVectorCylindric( this.Radius, currentAngle, 0 );
                var nvcartesian = nvc.GetCartesian();
                var nvcWorld = nvcartesian.MapPointToWorld( this.Frame );
                points.Add( nvcWorld );
            }
            return points;
        }

        /// <summary>
        /// The count is the circumference divided by the spacing, rounded. Example: radius 5,
        /// spacing 1 gives 31.4159, rounded to 31. A non-positive radius gives 0.
        /// </summary>
        public static int CalculateNumSimMeas( double radius, double measurementSpacing )
        {
            if( radius <= 0 )
                return 0;
            var circum = 2 * Math.PI * radius;
            return (int)Math.Round( circum / measurementSpacing );
        }
        public (List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements( double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset )
        {
            // The angular step and the point count both come from the nominal Radius, so
            // radialOffset changes the ring's size but not how many points are on it.
            var deltaAngle = Math.PI *2/ CalculateNumSimMeas( this.Radius, measurementSpacing );
            var r = this.Radius;
            // planarOffset shifts every point along the circle's axis.
            var z = 0 + planarOffset;

            // An inward offset as large as the radius would leave no ring, so nothing is
            // simulated.
            if( this.InwardPositiveNormals && radialOffset >= this.Radius )
                return (null, null);

            // Inward normals move the simulated surface toward the centre; outward ones move it
            // away.
            if( this.InwardPositiveNormals )
                r = r - radialOffset;
            else
                r = r + radialOffset;
            
            // This also catches an outward case where a negative radialOffset exceeds the radius.
            if( r <= 0 )
                return (null, null);

            int numPts = CalculateNumSimMeas( this.Radius, measurementSpacing );
            // The lists are created at full size so the parallel loop can assign by index.
            var simPts = ListExtensions.CreateListWithSize<NVector3>( numPts );
            var simDirs = ListExtensions.CreateListWithSize<NVector3>( numPts );
            Parallel.For( 0, numPts, i =>
             {
                 // Every simulated direction is the circle's axis, not the radial direction.
                 var dir = this.GetAxis();

                 var xLocal = r * Math.Cos( deltaAngle * i );
                 var yLocal = r * Math.Sin( deltaAngle * i );
                 var zLocal = z;
                 var ptLocal = new NVector3( xLocal, yLocal, zLocal );

                 if( noiseMagnitude > 0 )
                 {
                     // get the error in the radius direction
                     double errMag = Globals.Rand.GetDouble( -noiseMagnitude, noiseMagnitude );
                     // Radial noise rescales the point along its direction from the frame origin.
                     // With a nonzero planarOffset that direction includes the z component, so the
                     // radial noise also moves z slightly.
                     ptLocal = ptLocal.Normalize() * (ptLocal.Magnitude() + errMag);
                     // get the error in the z direction
                     errMag = Globals.Rand.GetDouble( -noiseMagnitude, noiseMagnitude );
                     // A second independent draw in the same range then adds noise along the axis.
                     ptLocal = ptLocal.V3WithZ( ptLocal.z + errMag );
                 }

                 var ptWorld = ptLocal.MapPointToWorld( this.Frame );
                 simPts[ i ] = ptWorld;
                 simDirs[ i ] = dir;
             } );

            return (simPts, simDirs);
        }
    }

    [Blur( "Cone", 2 )]
    public class Cone : GeometryBase, IDirection, IPointReducible, IRay, Interfaces.IInwardNormal , ILength, INominalLengthProvider, Core.Interfaces.ISimulateMeasurements, IFindLineIntersection
    {
        /// <summary>
        /// Full apex angle in degrees; the code halves it and converts to radians before taking the
        /// tangent.
        /// </summary>
        public double IncludedAngle { get; set; }
        /// <summary>
        /// Distance along the axis from the apex to the open end; GetSize returns it, and
        /// AdjustLengthUsingPoints, Merge and StretchExtentsToFitMesh change it.
        /// </summary>
        public double Length { get; set; }
        public bool InwardPositiveNormals { get; set; }

        /// <summary>
        /// Scaled together with Length, and randomized to at most half the length.
        /// </summary>
        public double StartOffsetFromOrigin { get; set; }

        public override void Serialize( BlurSerializer s )
        {
            base.Serialize( s );
            s.Write( this.IncludedAngle );
            s.Write( this.Length );
            s.Write( this.InwardPositiveNormals );
            s.Write( this.StartOffsetFromOrigin );
        }

        protected Cone( BlurSerializer s ) : base( s )
        {
            int schemaVer = s.GetSavedSchema(this);
            this.IncludedAngle = s.ReadDouble();
            this.Length = s.ReadDouble();
            this.InwardPositiveNormals = s.ReadBool();
            // Schema below 2 stored an extra int, which is skipped. Schema 0 has no
            // StartOffsetFromOrigin, so it stays at its default of 0.
            if( schemaVer < 2 ) s.ReadInt();
            if( schemaVer >= 1 ) this.StartOffsetFromOrigin = s.ReadDouble();
        }

        public Cone()
        {
            // Defaults are a 10-degree cone of length 1.
            this.IncludedAngle = 10;
            this.Length = 1;
        }

        public Cone( Cone source ) { Set( source ); }

        public void Set( Cone source )
        {
            this.Frame = source.Frame.MakeCopy();
            this.IncludedAngle = source.IncludedAngle;
            this.Length = source.Length;
            this.InwardPositiveNormals = source.InwardPositiveNormals;
            this.StartOffsetFromOrigin = source.StartOffsetFromOrigin;
        }

        public override bool ValidateGeometry()
        {
            // Only the angle is checked; Length is not tested here.
            return this.IncludedAngle > 0;
        }

        public override double? GetSize()
        {
            return this.Length;
        }

        /// <summary>
        /// Collects the apex, then 10 points on each of 4 circles at z = L/4, L/2, 3L/4 and L. It
        /// then adds 10 points on each of 4 generator lines at 0, 90, 180 and 270 degrees, at z =
        /// L/11 through 10L/11, for 81 points in all.
        /// </summary>
        public override IList<NVector3> GetRepresentativePoints()
        {
            var pts = new List<NVector3>() { this.GetOrigin() };
            var fracLength = this.Length / 4;

            // for the circles of the cone, just generate 10 points on each circle
            var currentZ = fracLength;
            for( int i = 0; i < 4; i++, currentZ += fracLength )
            {
                // Forcing the last circle to exactly Length keeps repeated addition of fracLength
                // from drifting off the end.
                if( i == 3 )
                    currentZ = this.Length;
                var c = new Circle();
                // The cone radius at height z is z times tan(half angle); with 10 degrees and z =
                // 1 that is tan 5°, about 0.0875.
                c.Radius = currentZ * Math.Tan( this.IncludedAngle / 2 * Math.PI / 180.0 );
                c.Frame = new NTransform( this.Frame );
                // Each circle keeps the cone's orientation and is moved to the point currentZ
                // along the axis.
                c.Frame.SetTranslation( this.Frame * new NVector3( 0, 0, currentZ ) );
                var cirPts = c.GetRepresentativePoints();
                pts.AddRange( cirPts );
            }

            // for the side pieces of the cone, get 10 points on 4 axes on the side of the cone
            var deltaAngle = 90.0;
            var currentAngle = 0.0;
            for( int j = 0; j < 4; j++, currentAngle += deltaAngle )
            {
                var deltaZ = this.Length / 11;
                var currZ = deltaZ;
                for( int i = 0; i < 10; i++, currZ += deltaZ )
                {
                    var v = new NVectorCylindric( currZ * Math.Tan( this.IncludedAngle / 2 * Math.PI / 180.0 ), currentAngle, currZ );
                    var ptLocal = v.GetCartesian();
                    pts.Add( this.Frame * ptLocal );
                }
            }
            return pts;
        }

        /// <summary>
        /// Takes the largest absolute value of the apex distance, the axis angle and the
        /// included-angle difference. Both angles are turned into distances over Length. Unlike
        /// Circle, the axis angle here uses AngleBetween, so its sign and direction count. A
        /// non-cone scores double.MaxValue.
        /// </summary>
        public override double GetDifferenceScore( GeometryBase other )
        {
            var cone = other as Cone;
            if( cone == null )
                return double.MaxValue;
            var errors = new List<double>();

            // error in deviation of location
            errors.Add( this.GetOrigin().Distance( cone.GetOrigin() ) );
            // error in deviation of angle
            var ang = this.GetAxis().AngleBetween( cone.GetAxis() );
            errors.Add( WeightingTools.GetAngularErrorAsDistance( ang, this.GetSize() ?? 1 ) );
            // error in cone aperature
            var angleError = this.IncludedAngle - cone.IncludedAngle;
            errors.Add( WeightingTools.GetAngularErrorAsDistance( angleError, this.GetSize() ?? 1 ) );
            return errors.MaxAbs();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format( ", IncludedAngle: {0}, Length: {1}, InwardPositiveNormals: {2}, StartOffsetFromOrigin: {3}", this.IncludedAngle, this.Length, this.InwardPositiveNormals, this.StartOffsetFromOrigin );
        }

        public override void ScaleLength( double s )
        {
            this.Length *= s;
            this.StartOffsetFromOrigin *= s;
        }

        public override void ScaleAngle( double s )
        {
            this.IncludedAngle *= s;
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            this.IncludedAngle = Globals.Rand.GetDouble( 2, 45 );
            this.Length = Globals.Rand.GetDouble( 1, 5 );
            this.StartOffsetFromOrigin = Globals.Rand.GetDouble( 0, this.Length / 2 );
        }

        // the length of many cones are arbitrarily set. This function adjust the cone length to match
        // that of the given points
        public void AdjustLengthUsingPoints( IEnumerable<NVector3> pts )
        {
            // Uses the largest local z of the points, starting from 0, so points behind the apex
            // never make Length negative. Example: local z values 2, 5 and -1 give Length 5. If
            // the largest z is 0, including for an empty sequence, Length becomes 1 so the cone
            // does not collapse.
            var inv = !this.Frame;
            double maxZ = 0;
            foreach( var p in pts )
            {
                var ptInConeCoordinate = ( inv * p );
                maxZ = Math.Max( maxZ, ptInConeCoordinate.z );
            }
            this.Length = maxZ;
            if( this.Length == 0 )
                this.Length = 1;
        }

        public NVector3 GetReduciblePoint()
        {
            return this.GetOrigin();
        }

        public NVector3 GetDirection()
        {
            return this.GetAxis();
        }

        public void ReverseDirection()
        {
            // The apex stays in place and the cone now opens the other way.
            this.Frame.FlipZAxisWhilePreservingXAxis();
        }

        public Ray GetRay()
        {
            // The ray runs from the apex along the axis for Length, so the midpoint lies halfway
            // along the cone.
            return new Ray( this.GetOrigin(), this.GetAxis(), this.Length );
        }

        public NVector3 GetMidPoint()
        {
            return this.GetRay().GetMidPoint();
        }

        /// <summary>
        /// If the cones match, this cone keeps its apex, axis and angle and takes the longer of the
        /// two lengths.
        /// </summary>
        public override bool Merge( GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance )
        {
            if( !this.IsEqualWithinTolerance( other, linearEqualityTolerance, angleEqualityTolerance ) )
                return false;

            // lengthen the cone if necessary
            var othLength = ( (Cone)other ).Length;
            if( othLength > this.Length )
                this.Length = othLength;

            return true;
        }
        public override void StretchExtentsToFitMesh( NMesh mesh )
        {
            // Finds the mesh vertex extent along the cone's local Z axis; only the maximum is
            // used, and Length can only grow.
            mesh.GetVertexExtremaAlongZAxis( this.Frame, out var minDist, out var maxDist );
            this.Length = Math.Max( this.Length, maxDist );
        }
        /// <summary>
        /// Compares the apex, axis and included angle. The angle uses the degree tolerance. Length
        /// is not compared, which lets Merge join cones of different lengths.
        /// </summary>
        public override bool IsEqualWithinTolerance( GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false )
        {
            var g = geom as Cone;
            if( g == null )
                return false;

            if( !this.GetOrigin().IsEqualWithinTolerance( g.GetOrigin(), linearTolerance ) )
                return false;

            if( !this.GetAxis().IsEqualWithinToleranceDegrees( g.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
                return false;

            if( !this.IncludedAngle.IsEqualWithinTolerance( g.IncludedAngle, angleToleranceDeg ) )
                return false;

            return true;
        }

        public override PointAndNormal ProjectPoint( NVector3 measuredPt, NVector3f measuredDirPartToInst )
        {
            // Projection is handed to the shared geometry math provider; when it reports failure
            // the result is null. The measured direction is not passed on.
            if( !GeometryMathProviderInstance.geomMathProvider.ProjectPointToCone( this, measuredPt, null, out var myPt, out var myDir ) )
                return null;
            return new PointAndNormal( myPt, myDir );
        }


        public override IList<PointAndNormal> ProjectPoints( List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default( CancellationToken ) )
        {
            var results = new PointAndNormal[ measuredPts.Count ];
            // Each slot is filled independently, so results can hold null entries where projection
            // failed.
            Parallel.For( 0, measuredPts.Count, i =>
            {
                results[ i ] = this.ProjectPoint( measuredPts[ i ], NVector3f.Invalid );
            } );
            return results;
        }

        public override PointAndNormal ProjectPointBounded( NVector3 measuredPt )
        {
            // The bounds test uses the measured point's own height along the axis, not the height
            // of its projection.
            var ptInGeom = measuredPt.MapPointFromWorld( this.Frame );
            // if proposed point is outside the bounds of the cone, no good
            if( ptInGeom.z < 0 || ptInGeom.z > this.Length )
                return null;

            return this.ProjectPoint( measuredPt, NVector3f.Invalid );
        }


        /// <summary>
        /// Example: a 20-degree cone at distance 3 has radius 3 × tan 10°, about 0.529.
        /// </summary>
        public double GetRadiusAtDistanceFromVertex( double distance )
        {
            return distance * Math.Tan( this.IncludedAngle / 2 * Math.PI / 180.0 );
        }
    }

}
