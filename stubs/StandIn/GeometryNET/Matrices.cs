// Stand-in for the host's API (Bentley.GeometryNET), not the real library: 3x3 and 4x4 matrices and
// affine transforms, written from the add-in's call sites.
using System;

namespace Bentley.GeometryNET
{
    public struct DMatrix3d
    {
        // Row-major: m<row><column>.
        private readonly double m00, m01, m02, m10, m11, m12, m20, m21, m22;

        internal DMatrix3d(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02;
            this.m10 = m10; this.m11 = m11; this.m12 = m12;
            this.m20 = m20; this.m21 = m21; this.m22 = m22;
        }

        public static DMatrix3d Zero => default;
        public static DMatrix3d Identity => new DMatrix3d(1, 0, 0, 0, 1, 0, 0, 0, 1);
        internal static DMatrix3d UniformScale(double s) => new DMatrix3d(s, 0, 0, 0, s, 0, 0, 0, s);
        internal static DMatrix3d FromColumns(DVector3d x, DVector3d y, DVector3d z) =>
            new DMatrix3d(x.X, y.X, z.X, x.Y, y.Y, z.Y, x.Z, y.Z, z.Z);

        // Right-handed rotation about the axis (counterclockwise looking down the axis toward its
        // origin). A zero axis gives the identity.
        public static DMatrix3d Rotation(DVector3d axis, Angle angle)
        {
            if (!axis.TryNormalize(out var k)) { return Identity; }
            double c = Math.Cos(angle.Radians), s = Math.Sin(angle.Radians), t = 1 - c;
            return new DMatrix3d(
                t * k.X * k.X + c, t * k.X * k.Y - s * k.Z, t * k.X * k.Z + s * k.Y,
                t * k.X * k.Y + s * k.Z, t * k.Y * k.Y + c, t * k.Y * k.Z - s * k.X,
                t * k.X * k.Z - s * k.Y, t * k.Y * k.Z + s * k.X, t * k.Z * k.Z + c);
        }

        internal DVector3d Column(int index) =>
            index == 0 ? new DVector3d(m00, m10, m20) : index == 1 ? new DVector3d(m01, m11, m21) : new DVector3d(m02, m12, m22);

        internal DVector3d Multiply(DVector3d v) =>
            new DVector3d(m00 * v.X + m01 * v.Y + m02 * v.Z, m10 * v.X + m11 * v.Y + m12 * v.Z, m20 * v.X + m21 * v.Y + m22 * v.Z);

        internal DPoint3d Multiply(DPoint3d p) => (DPoint3d)Multiply(new DVector3d(p.X, p.Y, p.Z));

        // a * b: applying the product is applying b, then a.
        internal static DMatrix3d Multiply(DMatrix3d a, DMatrix3d b) =>
            FromColumns(a.Multiply(b.Column(0)), a.Multiply(b.Column(1)), a.Multiply(b.Column(2)));

        internal double Determinant() =>
            m00 * (m11 * m22 - m12 * m21) - m01 * (m10 * m22 - m12 * m20) + m02 * (m10 * m21 - m11 * m20);

        internal bool TryInverse(out DMatrix3d inverse)
        {
            double det = Determinant();
            if (det == 0 || double.IsNaN(det)) { inverse = Zero; return false; }
            double f = 1 / det;
            inverse = new DMatrix3d(
                (m11 * m22 - m12 * m21) * f, (m02 * m21 - m01 * m22) * f, (m01 * m12 - m02 * m11) * f,
                (m12 * m20 - m10 * m22) * f, (m00 * m22 - m02 * m20) * f, (m02 * m10 - m00 * m12) * f,
                (m10 * m21 - m11 * m20) * f, (m01 * m20 - m00 * m21) * f, (m00 * m11 - m01 * m10) * f);
            return true;
        }
    }

    public struct DMatrix4d
    {
        // Row-major 4x4; a default (never built) matrix has no storage and acts as the identity.
        private readonly double[] m;

        private DMatrix4d(double[] m) { this.m = m; }

        public static DMatrix4d Identity => new DMatrix4d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        // Homogeneous product of (x, y, z, 1), divided by the resulting weight.
        internal DPoint3d MultiplyAndRenormalize(DPoint3d p)
        {
            if (m == null) { return p; }
            double x = m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3];
            double y = m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7];
            double z = m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11];
            double w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return w == 1 || w == 0 ? new DPoint3d(x, y, z) : new DPoint3d(x / w, y / w, z / w);
        }
    }

    // Affine transform p -> Matrix * p + Translation.
    public struct DTransform3d
    {
        private readonly DMatrix3d matrix;
        private readonly DVector3d translation;

        internal DTransform3d(DMatrix3d matrix, DVector3d translation) { this.matrix = matrix; this.translation = translation; }

        internal DMatrix3d Matrix => matrix;
        internal DVector3d Translation => translation;
        internal static DTransform3d Identity => new DTransform3d(DMatrix3d.Identity, default);

        // The fixed point maps onto itself: p -> M (p - F) + F.
        public static DTransform3d FromMatrixAndFixedPoint(DMatrix3d matrix, DPoint3d fixedPoint) =>
            new DTransform3d(matrix, fixedPoint - matrix.Multiply(fixedPoint));

        public static DTransform3d FromMatrixAndTranslation(DMatrix3d matrix, DPoint3d translation) =>
            new DTransform3d(matrix, new DVector3d(translation.X, translation.Y, translation.Z));

        public static DTransform3d FromTranslation(DVector3d translation) => new DTransform3d(DMatrix3d.Identity, translation);

        public static DTransform3d FromUniformScaleAndFixedPoint(DPoint3d fixedPoint, double scale) =>
            FromMatrixAndFixedPoint(DMatrix3d.UniformScale(scale), fixedPoint);

        internal DPoint3d Multiply(DPoint3d p) => matrix.Multiply(p) + translation;

        // Vectors (directions, offsets) take only the matrix part.
        internal DVector3d MultiplyVector(DVector3d v) => matrix.Multiply(v);

        // a * b: applying the product is applying b, then a.
        internal static DTransform3d Multiply(DTransform3d a, DTransform3d b) =>
            new DTransform3d(DMatrix3d.Multiply(a.matrix, b.matrix), DVector3d.Sum(a.matrix.Multiply(b.translation), a.translation));

        internal bool TryInverse(out DTransform3d inverse)
        {
            if (!matrix.TryInverse(out var mi)) { inverse = default; return false; }
            inverse = new DTransform3d(mi, -mi.Multiply(translation));
            return true;
        }
    }
}
