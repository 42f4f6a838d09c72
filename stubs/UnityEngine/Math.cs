// Stand-in for Unity's vector, quaternion, matrix, rect, bounds and colour types and Mathf; the
// arithmetic is handed on to System.Numerics.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(SN.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal SN.Vector3 Sn => new SN.Vector3(x, y, z);

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static float Distance(Vector3 a, Vector3 b) => SN.Vector3.Distance(a.Sn, b.Sn);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.Sn * b.Sn);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.Sn + b.Sn);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.Sn - b.Sn);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.Sn * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.Sn / d);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        const float Deg = MathF.PI / 180f;
        public float x, y, z, w;

        internal Quaternion(SN.Quaternion q)
        {
            (x, y, z, w) = (q.X, q.Y, q.Z, q.W);
        }

        internal SN.Quaternion Sn => new SN.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(SN.Quaternion.Identity);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Sn * b.Sn);
        public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(SN.Vector3.Transform(v.Sn, q.Sn));
        public static Quaternion Inverse(Quaternion q) => new Quaternion(SN.Quaternion.Inverse(q.Sn));

        /// <summary>
        /// Z, then X, then Y, in degrees, as Unity turns.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(SN.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg));

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward vector normalizes to NaN here, so the rotation comes out as NaN;
            // Unity instead returns the identity rotation and logs a message.
            var f = SN.Vector3.Normalize(forward.Sn);
            var r = SN.Vector3.Normalize(SN.Vector3.Cross(upwards.Sn, f));
            var u = SN.Vector3.Cross(f, r);
            return new Quaternion(SN.Quaternion.CreateFromRotationMatrix(new SN.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
        }

        /// <summary>
        /// Degrees from 0 to 360, in the order Euler takes them.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                var (f, r, u) = (this * Vector3.forward, this * Vector3.right, this * Vector3.up);
                float Angle(float radians) => (radians / Deg % 360f + 360f) % 360f;
                return new Vector3(Angle(MathF.Atan2(-f.y, MathF.Sqrt(f.x * f.x + f.z * f.z))), Angle(MathF.Atan2(f.x, f.z)), Angle(MathF.Atan2(r.y, u.y)));
            }
        }
    }

    public struct Matrix4x4
    {
        internal SN.Matrix4x4 m;

        public float this[int row, int column] => m[row, column];
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = a.m * b.m };
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m = SN.Matrix4x4.CreateScale(v.Sn) };

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1f / MathF.Tan(fov * MathF.PI / 360f);
            var m = new SN.Matrix4x4 { M11 = f / aspect, M22 = f, M33 = -(zFar + zNear) / (zFar - zNear), M34 = -2f * zFar * zNear / (zFar - zNear), M43 = -1f };
            return new Matrix4x4 { m = m };
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            (this.x, this.y, this.width, this.height) = (x, y, width, height);
        }

        public Vector2 size => new Vector2(width, height);
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size / 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            var (lo, hi) = (SN.Vector3.Min(min.Sn, point.Sn), SN.Vector3.Max(max.Sn, point.Sn));
            center = new Vector3((lo + hi) / 2f);
            size = new Vector3(hi - lo);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            (this.r, this.g, this.b, this.a) = (r, g, b, a);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        /// <summary>
        /// Channels are cut down to whole numbers and not clamped here. Unity clamps each to 0–1
        /// and rounds, so 0.999 gives 254 here (254.745 truncated) and 255 in Unity. Values outside
        /// 0–1 are not held to 0–255.
        /// </summary>
        public static implicit operator Color32(Color c) =>
            new Color32 { r = (byte)(c.r * 255), g = (byte)(c.g * 255), b = (byte)(c.b * 255), a = (byte)(c.a * 255) };
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max; Unity's Mathf.Clamp
        /// does not throw in that case.
        /// </summary>
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    }
}
