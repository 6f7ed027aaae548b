// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
using System;
using System.Drawing;

namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// A two-dimensional vector of floats, used for velocities.
    /// </summary>
    public struct VectorF
    {
        public float X;
        public float Y;

        public VectorF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Magnitude
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
        }

        public static VectorF operator *(VectorF vector, float factor)
        {
            return new VectorF(vector.X * factor, vector.Y * factor);
        }

        public static VectorF operator /(VectorF vector, float divisor)
        {
            return new VectorF(vector.X / divisor, vector.Y / divisor);
        }

        public static VectorF operator +(VectorF left, VectorF right)
        {
            return new VectorF(left.X + right.X, left.Y + right.Y);
        }

        public static explicit operator VectorF(SizeF size)
        {
            return new VectorF(size.Width, size.Height);
        }
    }
}
