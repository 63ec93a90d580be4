// Stand-in for the game engine (UnityEngine): vectors, rotations, colours and the other value types.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 delta = target - current;
            float distance = delta.magnitude;
            if (distance <= maxDistanceDelta || distance == 0f) return target;
            return current + delta * (maxDistanceDelta / distance);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);

        /// <summary>
        /// Any index other than 0 or 1 reads and writes z in this stub, unlike Unity, which throws
        /// IndexOutOfRangeException for an index outside 0 to 2.
        /// </summary>
        public float this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : z;
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public void Normalize() => this = normalized;

        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < 1e-15f) return 0f;
            return Mathf.Acos(Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f)) * Mathf.Rad2Deg;
        }

        /// <summary>Turns the direction by at most maxRadiansDelta and moves the length by at most maxMagnitudeDelta.</summary>
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float currentLength = current.magnitude;
            float targetLength = target.magnitude;
            float length = Mathf.MoveTowards(currentLength, targetLength, maxMagnitudeDelta);
            if (currentLength < 1e-6f || targetLength < 1e-6f) return Vector3.MoveTowards(current, target, maxMagnitudeDelta);
            Vector3 from = current / currentLength;
            Vector3 to = target / targetLength;
            float angle = Mathf.Acos(Mathf.Clamp(Dot(from, to), -1f, 1f));
            if (angle <= maxRadiansDelta || angle < 1e-6f) return to * length;
            Vector3 axis = Cross(from, to);
            if (axis.sqrMagnitude < 1e-10f) axis = Cross(from, Mathf.Abs(from.y) < 0.9f ? up : right);
            return Quaternion.AngleAxis(maxRadiansDelta * Mathf.Rad2Deg, axis.normalized) * from * length;
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 delta = target - current;
            float distance = delta.magnitude;
            if (distance <= maxDistanceDelta || distance == 0f) return target;
            return current + delta / distance * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

        public override string ToString() => ToString("F2");

        public string ToString(string format) =>
            "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ", " +
            z.ToString(format, CultureInfo.InvariantCulture) + ")";
    }

    [Serializable]
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);
    }

    [Serializable]
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = Mathf.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, Mathf.Cos(half));
        }

        /// <summary>Rotates about z, then x, then y, as the engine does.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(Mathf.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        internal static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = Mathf.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q.Normalized();
        }

        private Quaternion Normalized()
        {
            float m = Mathf.Sqrt(x * x + y * y + z * z + w * w);
            return m < 1e-8f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return n < 1e-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public Vector3 eulerAngles
        {
            get
            {
                float m02 = 2f * (x * z + w * y);
                float m12 = 2f * (y * z - w * x);
                float m22 = 1f - 2f * (x * x + y * y);
                float m10 = 2f * (x * y + w * z);
                float m11 = 1f - 2f * (x * x + z * z);
                float ex = Mathf.Asin(Mathf.Clamp(-m12, -1f, 1f));
                float ey;
                float ez;
                if (Mathf.Abs(m12) < 0.9999f)
                {
                    ey = Mathf.Atan2(m02, m22);
                    ez = Mathf.Atan2(m10, m11);
                }
                else
                {
                    float m00 = 1f - 2f * (y * y + z * z);
                    float m20 = 2f * (x * z - w * y);
                    ey = Mathf.Atan2(-m20, m00);
                    ez = 0f;
                }
                return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
            }
        }

        private static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees < 0f ? degrees + 360f : degrees;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 u = new Vector3(rotation.x, rotation.y, rotation.z);
            float s = rotation.w;
            return 2f * Vector3.Dot(u, point) * u + (s * s - Vector3.Dot(u, u)) * point + 2f * s * Vector3.Cross(u, point);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    public struct Matrix4x4
    {
        private readonly float[] m;

        private Matrix4x4(float[] values)
        {
            m = values;
        }

        /// <summary>
        /// A default Matrix4x4 has no array, so this stub reads it as the identity and
        /// MultiplyPoint3x4 returns the point unchanged. Unity's default Matrix4x4 is all zeros.
        /// </summary>
        private float this[int row, int column] => m == null ? (row == column ? 1f : 0f) : m[row * 4 + column];

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 r = rotation * new Vector3(scale.x, 0f, 0f);
            Vector3 u = rotation * new Vector3(0f, scale.y, 0f);
            Vector3 f = rotation * new Vector3(0f, 0f, scale.z);
            return new Matrix4x4(new[]
            {
                r.x, u.x, f.x, position.x,
                r.y, u.y, f.y, position.y,
                r.z, u.z, f.z, position.z,
                0f, 0f, 0f, 1f
            });
        }

        public static Matrix4x4 identity => new Matrix4x4(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public Quaternion rotation
        {
            get
            {
                Vector3 r = new Vector3(this[0, 0], this[1, 0], this[2, 0]).normalized;
                Vector3 u = new Vector3(this[0, 1], this[1, 1], this[2, 1]).normalized;
                Vector3 f = new Vector3(this[0, 2], this[1, 2], this[2, 2]).normalized;
                return Quaternion.FromBasis(r, u, f);
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[] result = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += lhs[row, k] * rhs[k, column];
                    result[row * 4 + column] = sum;
                }
            }
            return new Matrix4x4(result);
        }

        /// <summary>General inverse by Gauss-Jordan elimination.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                double[,] a = new double[4, 8];
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++) a[row, column] = this[row, column];
                    a[row, row + 4] = 1d;
                }
                for (int column = 0; column < 4; column++)
                {
                    int pivot = column;
                    for (int row = column + 1; row < 4; row++)
                    {
                        if (Math.Abs(a[row, column]) > Math.Abs(a[pivot, column])) pivot = row;
                    }
                    if (Math.Abs(a[pivot, column]) < 1e-12) return identity;
                    for (int k = 0; k < 8; k++)
                    {
                        double swap = a[column, k];
                        a[column, k] = a[pivot, k];
                        a[pivot, k] = swap;
                    }
                    double scale = a[column, column];
                    for (int k = 0; k < 8; k++) a[column, k] /= scale;
                    for (int row = 0; row < 4; row++)
                    {
                        if (row == column) continue;
                        double factor = a[row, column];
                        for (int k = 0; k < 8; k++) a[row, k] -= factor * a[column, k];
                    }
                }
                float[] result = new float[16];
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++) result[row * 4 + column] = (float)a[row, column + 4];
                }
                return new Matrix4x4(result);
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
            this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
            this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
    }

    public struct Mathf
    {
        public const float PI = 3.1415927f;
        public const float Deg2Rad = 0.017453292f;
        public const float Rad2Deg = 57.295776f;

        public static float Abs(float f) => Math.Abs(f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1754944E-38f * 8f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class ColorUtility
    {
        private static int Byte(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);

        public static string ToHtmlStringRGBA(Color color) =>
            Byte(color.r).ToString("X2") + Byte(color.g).ToString("X2") + Byte(color.b).ToString("X2") + Byte(color.a).ToString("X2");
    }

    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point) => SetMinMax(Min(min, point), Max(max, point));

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        private static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        private static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
    }

    public struct Ray
    {
        private Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => directionValue;
            set => directionValue = value.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + directionValue * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed gives the same sequence on every run in this stub, unlike Unity, which
        /// seeds its generator from an arbitrary value at startup.
        /// </summary>
        private static System.Random random = new System.Random(12345);

        /// <summary>
        /// NextDouble never returns 1, so this stub's value lies in [0, 1), while Unity's
        /// Random.value range includes 1.0.
        /// </summary>
        public static float value => (float)random.NextDouble();

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
    }
}
