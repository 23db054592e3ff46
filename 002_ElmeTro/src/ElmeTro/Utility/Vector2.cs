using System;

namespace ElmeTro.Utility
{
    /// <summary>
    /// A point or size in two dimensions. The fields are public so callers can change one axis in
    /// place (v.X += 10).
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float Distance(Vector2 other)
        {
            return (this - other).Length();
        }

        /// <summary>
        /// The mean of the distances along both axes: (|dx| + |dy|) / 2.
        /// </summary>
        public float DistanceAvr(Vector2 other)
        {
            return (Math.Abs(X - other.X) + Math.Abs(Y - other.Y)) / 2f;
        }

        /// <summary>
        /// This vector turned by an angle in degrees, the way glRotatef turns a quad on the screen.
        /// </summary>
        public Vector2 Rotated(float degrees)
        {
            double angle = degrees * Math.PI / 180.0;
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return new Vector2(X * cos - Y * sin, X * sin + Y * cos);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator -(Vector2 a)
        {
            return new Vector2(-a.X, -a.Y);
        }

        /// <summary>
        /// Component-wise product, used to turn a fraction of a size into units.
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X * b.X, a.Y * b.Y);
        }

        public static Vector2 operator *(Vector2 a, float f)
        {
            return new Vector2(a.X * f, a.Y * f);
        }

        public static Vector2 operator *(float f, Vector2 a)
        {
            return new Vector2(a.X * f, a.Y * f);
        }

        public static Vector2 operator /(Vector2 a, float f)
        {
            return new Vector2(a.X / f, a.Y / f);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
