/*
 * Models a planar ellipse centered at the frame origin, lying in the frame's xy plane with its
 * normal along z; the semi-axes are MajorAxis and MinorAxis. Serialize and the protected
 * constructor mirror each other, with a schema check for an older layout. Equality, difference
 * scoring and Merge compare origin, axes and sizes, and Merge only tests and never modifies.
 * Projection is delegated to a shared math provider and run in parallel for batches, and
 * SimulateMeasurements samples the curve with a point count derived from an approximate
 * circumference.
 */
using System;
using GARSALIA.Core;
using GARSALIA.Core.ExtensionMethods;
using GARSALIA.Core.Interfaces;
using GARSALIA.Geometry.Interfaces;
using GARSALIA.Logging;
using GARSALIA.Optimization;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    /// <summary>
    /// Schema 1; schema 0 data has an extra integer after the normals flag, which the reading
    /// constructor skips.
    /// </summary>
    [Blur( "Ellipse", 1 )]
    public class Ellipse : GeometryBase, IDirection, IPlanar, IInwardNormal, IPointReducible, INominalLengthProvider, ISimulateMeasurements, IFindLineIntersection
    {
        public double MajorAxis { get; set; }
        public double MinorAxis { get; set; }
        public bool InwardPositiveNormals { get; set; }

        public override void Serialize( BlurSerializer s )
        {
            base.Serialize( s );
            s.Write( MajorAxis );
            s.Write( MinorAxis );
            s.Write( InwardPositiveNormals );
        }

        protected Ellipse( BlurSerializer s )
            : base( s )
        {
            int schemaVer = s.GetSavedSchema<Ellipse>( this );
            MajorAxis = s.ReadDouble();
            MinorAxis = s.ReadDouble();
            InwardPositiveNormals = s.ReadBool();
            if( schemaVer < 1 )
            {
                int deprecated = s.ReadInt();
            }
        }

        public Ellipse()
        {
            // New ellipses default to inward normals with semi-axes 2 and 1.
            InwardPositiveNormals = true;
            this.MajorAxis = 2.0;
            this.MinorAxis = 1.0;
        }

        public Ellipse( Ellipse source )
        {
            Set( source );
        }

        public void Set( Ellipse source )
        {
            this.Frame = source.Frame.MakeCopy();
            MajorAxis = source.MajorAxis;
            MinorAxis = source.MinorAxis;
            InwardPositiveNormals = source.InwardPositiveNormals;
        }

        public override bool ValidateGeometry()
        {
            // Both axes must be positive; MajorAxis is not required to be the larger one.
            return this.MajorAxis > 0 && this.MinorAxis > 0;
        }

        /// <summary>
        /// Size is the mean of the two axes, so 2 and 1 give 1.5; it also scales the angular term
        /// in GetDifferenceScore.
        /// </summary>
        public override double? GetSize()
        { return (this.MajorAxis + this.MinorAxis) / 2; }

        public override double GetDifferenceScore( GeometryBase other )
        {
            Ellipse e = other as Ellipse;
            if( e == null )
                return double.MaxValue;

            // The terms are the center distance, the two axis differences and the axis-angle error
            // as a distance, reduced with MaxAbs; a non-ellipse scores double.MaxValue.
            NVector3 origin = this.GetOrigin();
            NVector3 oOrigin = e.GetOrigin();
            var list = new List<double>
            {
                origin.Distance( ref oOrigin ),
                e.MajorAxis - this.MajorAxis,
                e.MinorAxis - this.MinorAxis
            };
            NVector3 z = this.GetAxis();
            NVector3 oz = e.GetAxis();
            double angle = z.AngleBetweenIgnoreSign( ref oz );
            list.Add( WeightingTools.GetAngularErrorAsDistance( angle, this.GetSize().GetValueOrDefault( 1.0 ) ) );
            return list.MaxAbs();
        }
        public Plane GetPlane()
        { return new Plane() { Frame = new NTransform( this.Frame ) }; }
        /// <summary>
        /// Flipping z while keeping x reverses the normal without rotating the major axis within
        /// the plane.
        /// </summary>
        public void ReverseNormalDirection()
        { this.Frame.FlipZAxisWhilePreservingXAxis(); }
        public NVector3 GetDirection()
        { return GetAxis(); }
        public void ReverseDirection()
        { ReverseNormalDirection(); }

        /// <summary>
        /// Only reports whether the two match within tolerance and leaves this ellipse unchanged;
        /// opposite normals count as different because the default flag is used.
        /// </summary>
        public override bool Merge( GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance )
        { return this.IsEqualWithinTolerance( other, linearEqualityTolerance, angleEqualityTolerance ); }

        public NVector3 GetReduciblePoint()
        { return GetOrigin(); }

        public override void ScaleLength( double s )
        {
            this.MajorAxis *= s;
            this.MinorAxis *= s;
        }
        public override void ScaleAngle( double s )
        {
            // This is theoretically possible to implement, if needed
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            double r0 = Globals.Rand.GetDouble( 2, 10 );
            // The ranges overlap (2–10 against 1–5), so the values are swapped when needed to keep
            // MajorAxis at least MinorAxis.
            double r1 = Globals.Rand.GetDouble( 1, 5 );
            if( r0 > r1 )
            {
                this.MajorAxis = r0;
                this.MinorAxis = r1;
            }
            else
            {
                this.MajorAxis = r1;
                this.MinorAxis = r0;
            }
        }

        public override string ToString()
        {
            return $"{base.ToString()}, MajorAxis: {MajorAxis}, MinorAxis: {MinorAxis}, InwardPositiveNormals: {InwardPositiveNormals}";
        }

        public override bool IsEqualWithinTolerance( GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false )
        {
            Ellipse e = geom as Ellipse;
            if( e == null )
                return false;
            NVector3 origin = this.GetOrigin();
            NVector3 oOrigin = e.GetOrigin();
            if( !origin.IsEqualWithinTolerance( ref oOrigin, linearTolerance ) )
                return false;
            // The circle test compares this ellipse's own two axes. When they match, an in-plane
            // rotation leaves the shape unchanged, so only the normal is checked; otherwise both
            // the z and x axes must align.
            if( !this.MajorAxis.IsEqualWithinTolerance( this.MinorAxis, linearTolerance ) )
            {
                // Not a circle... check both axes
                if( !origin.IsEqualWithinTolerance( ref oOrigin, linearTolerance ) )
                    return false;
                if( !this.Frame.GetZAxis().IsEqualWithinToleranceDegrees( e.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
                    return false;
                if( !this.Frame.GetXAxis().IsEqualWithinToleranceDegrees( e.Frame.GetXAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
                    return false;
            }
            else
            {
                // A circle... only the normal axis matters
                if( !origin.IsEqualWithinTolerance( ref oOrigin, linearTolerance ) )
                    return false;
                if( !this.Frame.GetZAxis().IsEqualWithinToleranceDegrees( e.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual ) )
                    return false;
            }
            // Axis lengths are compared last, so a circle still differs from an ellipse whose axes
            // differ.
            if( !this.MajorAxis.IsEqualWithinTolerance( e.MajorAxis, linearTolerance ) )
                return false;
            if( !this.MinorAxis.IsEqualWithinTolerance( e.MinorAxis, linearTolerance ) )
                return false;
            return true;
        }

        public override PointAndNormal ProjectPoint( NVector3 measuredPt, NVector3f measuredDirPartToInst )
        {
            // The shared math provider is called with null for the direction, and a false result
            // from it yields null instead of a PointAndNormal.
            return GeometryMathProviderInstance.geomMathProvider.ProjectPointToEllipse( this, measuredPt, null, out NVector3 projPt, out NVector3 snappedMeasureDirPartToInst ) ? new PointAndNormal( projPt, snappedMeasureDirPartToInst ) : null;
        }
        public override IList<PointAndNormal> ProjectPoints( List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default )
        {
            var results = new PointAndNormal[measuredPts.Count];
            // Each parallel iteration writes only its own slot, so null entries mark points the
            // provider could not project.
            Parallel.For( 0, measuredPts.Count, ( i ) =>
            {
                results[i] = ProjectPoint( measuredPts[i], NVector3f.Invalid );
            } );
            return results;
        }

        protected override List<double?> GetLengthCharacteristics()
        {
            List<double?> lengthChars = base.GetLengthCharacteristics();
            // Adds full diameters, twice each semi-axis, to the base characteristics.
            lengthChars.Add( this.MajorAxis * 2 );
            lengthChars.Add( this.MinorAxis * 2 );
            return lengthChars;
        }

        /// <summary>
        /// Returns measurement points and directions for this ellipse.
        /// Points are in the global coordinate system.
        /// The point count is based on the circumference approximation from this site:
        /// https://www.cuemath.com/measurement/circumference-of-ellipse/
        /// </summary>
        public (List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements( double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset )
        {
            // With inward normals the offset shrinks the radius, so an offset that reaches the
            // smaller semi-axis returns nulls.
            if( this.InwardPositiveNormals && radialOffset >= Math.Min( this.MajorAxis, this.MinorAxis ) )
                return (null, null);

            double aSquared = this.MajorAxis * this.MajorAxis;
            double bSquared = this.MinorAxis * this.MinorAxis;
            double axisSum = this.MajorAxis + this.MinorAxis;
            double numerator = this.MajorAxis * this.MinorAxis;
            // Ramanujan's approximation π(3(a+b) − √((3a+b)(a+3b))). Example: for a 2 and b 1 it
            // gives 9 − √35 ≈ 3.084, times π ≈ 9.69, so spacing 1 yields 10 points and a step of
            // 2π/10.
            double circumference = Math.PI * (3 * axisSum - Math.Sqrt( (3 * this.MajorAxis + this.MinorAxis) * (this.MajorAxis + 3 * this.MinorAxis) ));
            int numPts = (int) Math.Round( circumference / measurementSpacing );
            double delta = 2.0 * Math.PI / numPts;

            var simPts = Core.ExtensionMethods.ListExtensions.CreateListWithSize<NVector3>( numPts );
            var simDirs = Core.ExtensionMethods.ListExtensions.CreateListWithSize<NVector3>( numPts );
            Parallel.For( 0, numPts, (i ) =>
            {
                double angle = delta * i;
                double cos = Math.Cos( angle );
                double sin = Math.Sin( angle );
                // Polar radius of the ellipse from its center at this angle: ab/√(b²cos² + a²sin²)
                // gives a at angle 0 and b at π/2, which places MajorAxis on the frame x axis.
                double radToCenter = numerator / Math.Sqrt( bSquared * cos * cos + aSquared * sin * sin );
                double randomOffset = noiseMagnitude > 0 ? Globals.Rand.GetDouble( -noiseMagnitude / 2, noiseMagnitude / 2 ) : 0;
                double radius = radToCenter + randomOffset;
                if( this.InwardPositiveNormals )
                    radius -= radialOffset;
                else
                    radius += radialOffset;
                // A non-positive radius skips this point, and its slot keeps the list's initial
                // content.
                if( radius <= 0 )
                    return; // Happens when adjusting tube radius to be tangent to surface.

                // Map to the global coordinate system.
                NVector3 pt = new NVector3( radius * cos, radius * sin, planarOffset );
                pt = pt.MapPointToWorld( this.Frame );

                // The direction is the unit radial vector at this angle, negated for inward
                // normals.
                NVector3 meaDir = new NVector3( cos, sin, 0 ).MapDirectionToWorld( this.Frame );
                if( this.InwardPositiveNormals )
                    meaDir = -1 * meaDir;
                simPts[i] = pt;
                simDirs[i] = meaDir;
            } );

            return (simPts, simDirs);
        }
    }
}
