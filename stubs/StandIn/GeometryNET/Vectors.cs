// Stand-in for the host's API (Bentley.GeometryNET), not the real library: angles, points and
// vectors, written from the add-in's call sites.
using System;
using System.Globalization;

namespace Bentley.GeometryNET
{
    public struct Angle
    {
        private readonly double radians;

        private Angle(double radians) { this.radians = radians; }

        internal static Angle FromRadians(double radians) => new Angle(radians);
        public static Angle FromDegrees(double degrees) => new Angle(degrees * Math.PI / 180.0);
        public static double RadiansToDegrees(double radians) => radians * 180.0 / Math.PI;

        public double Radians => radians;
        public double Degrees => RadiansToDegrees(radians);
        public double Cos => Math.Cos(radians);

        public static Angle operator *(double scale, Angle angle) => new Angle(scale * angle.radians);
        public static Angle operator -(Angle angle) => new Angle(-angle.radians);

        public override string ToString() => Degrees.ToString("R", CultureInfo.InvariantCulture) + "°";
    }

    public struct DPoint2d
    {
        public DPoint2d(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct DPoint3d : IEquatable<DPoint3d>
    {
        public DPoint3d(double x, double y) : this(x, y, 0) { }
        public DPoint3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static DPoint3d Zero => new DPoint3d(0, 0, 0);
        public static DPoint3d FromXY(double x, double y) => new DPoint3d(x, y, 0);
        public static DPoint3d FromXYZ(double x, double y, double z) => new DPoint3d(x, y, z);

        public static DPoint3d Add(DPoint3d origin, DVector3d vector) => origin + vector;
        public static DPoint3d Add(DPoint3d origin, DVector3d vector, double scale) =>
            new DPoint3d(origin.X + vector.X * scale, origin.Y + vector.Y * scale, origin.Z + vector.Z * scale);
        public static DPoint3d Add(DPoint3d origin, DVector3d vectorA, double scaleA, DVector3d vectorB, double scaleB) =>
            new DPoint3d(origin.X + vectorA.X * scaleA + vectorB.X * scaleB,
                         origin.Y + vectorA.Y * scaleA + vectorB.Y * scaleB,
                         origin.Z + vectorA.Z * scaleA + vectorB.Z * scaleB);

        // Point at fraction of the way from a to b (0 gives a, 1 gives b).
        public static DPoint3d Interpolate(DPoint3d a, double fraction, DPoint3d b) =>
            new DPoint3d(a.X + fraction * (b.X - a.X), a.Y + fraction * (b.Y - a.Y), a.Z + fraction * (b.Z - a.Z));

        public double Distance(DPoint3d other) => (other - this).Magnitude;
        public double DistanceXY(DPoint3d other)
        {
            double dx = other.X - X, dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static DPoint3d operator +(DPoint3d a, DVector3d b) => new DPoint3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static DPoint3d operator -(DPoint3d a, DVector3d b) => new DPoint3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static DVector3d operator -(DPoint3d a, DPoint3d b) => new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static explicit operator DPoint3d(DVector3d v) => new DPoint3d(v.X, v.Y, v.Z);

        // Exact value equality (List.Distinct, comparisons with Zero); -0.0 hashes like 0.0.
        public bool Equals(DPoint3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is DPoint3d p && Equals(p);
        public override int GetHashCode() => Hash.Of(X, Y, Z);
        public static bool operator ==(DPoint3d a, DPoint3d b) => a.Equals(b);
        public static bool operator !=(DPoint3d a, DPoint3d b) => !a.Equals(b);

        public override string ToString() => Hash.Format(X, Y, Z);
    }

    public struct DVector3d : IEquatable<DVector3d>
    {
        // Vector from start to end (end - start).
        public DVector3d(DPoint3d start, DPoint3d end) : this(end.X - start.X, end.Y - start.Y, end.Z - start.Z) { }
        public DVector3d(double x, double y) : this(x, y, 0) { }
        internal DVector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static DVector3d UnitX => new DVector3d(1, 0, 0);
        internal static DVector3d UnitY => new DVector3d(0, 1, 0);
        public static DVector3d UnitZ => new DVector3d(0, 0, 1);

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        internal double DotProduct(DVector3d other) => X * other.X + Y * other.Y + Z * other.Z;
        public DVector3d CrossProduct(DVector3d other) =>
            new DVector3d(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
        internal static DVector3d Sum(DVector3d a, DVector3d b) => new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        // Unit vector in this direction; false (and the zero vector unchanged) when the length is 0.
        public bool TryNormalize(out DVector3d result)
        {
            double m = Magnitude;
            if (m == 0 || double.IsNaN(m)) { result = this; return false; }
            result = new DVector3d(X / m, Y / m, Z / m);
            return true;
        }

        // Unsigned angle between the two vectors in 3D, 0 to 180 degrees.
        public Angle AngleTo(DVector3d other) =>
            Angle.FromRadians(Math.Atan2(CrossProduct(other).Magnitude, DotProduct(other)));

        // Signed angle in the XY plane from this vector to other, counterclockwise positive (-180..180).
        public Angle AngleToXY(DVector3d other) =>
            Angle.FromRadians(Math.Atan2(X * other.Y - Y * other.X, X * other.X + Y * other.Y));

        // Direction of the vector in the XY plane, counterclockwise from the X axis.
        public Angle AngleXY => Angle.FromRadians(Math.Atan2(Y, X));

        // Signed XY angle that turns vectorB onto vectorA, counterclockwise positive (-180..180). Both
        // callers pass (outgoing, incoming) and read a positive value as a counterclockwise (left)
        // turn of the path, so the angle is measured from the second argument to the first.
        public static Angle AngleXYBetween(DVector3d vectorA, DVector3d vectorB) => vectorB.AngleToXY(vectorA);

        public DVector3d Rotate90CCWXY() => new DVector3d(-Y, X, Z);
        public DVector3d Rotate90CWXY() => new DVector3d(Y, -X, Z);

        public static DVector3d operator *(DVector3d v, double s) => new DVector3d(v.X * s, v.Y * s, v.Z * s);
        public static DVector3d operator *(double s, DVector3d v) => new DVector3d(v.X * s, v.Y * s, v.Z * s);
        public static DVector3d operator /(DVector3d v, double s) => new DVector3d(v.X / s, v.Y / s, v.Z / s);
        public static DVector3d operator -(DVector3d v) => new DVector3d(-v.X, -v.Y, -v.Z);

        public bool Equals(DVector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is DVector3d v && Equals(v);
        public override int GetHashCode() => Hash.Of(X, Y, Z);
        public static bool operator ==(DVector3d a, DVector3d b) => a.Equals(b);
        public static bool operator !=(DVector3d a, DVector3d b) => !a.Equals(b);

        public override string ToString() => Hash.Format(X, Y, Z);
    }

    internal static class Hash
    {
        // Adding 0.0 turns -0.0 into 0.0, so values that compare equal hash alike.
        internal static int Of(double x, double y, double z)
        {
            unchecked
            {
                int h = (x + 0.0).GetHashCode();
                h = h * 397 ^ (y + 0.0).GetHashCode();
                return h * 397 ^ (z + 0.0).GetHashCode();
            }
        }

        internal static string Format(double x, double y, double z) =>
            string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", x, y, z);
    }
}
