/*
 * Immutable 2-D float vector that computes its Euclidean length and its direction angle.
 */
namespace Zensalor.Core
{
    public struct Vector
    {
        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public float Length()
        {
            return (float)System.Math.Sqrt(this.X*this.X + this.Y * this.Y);
        }

        /// <summary>
        /// Atan2 gives radians from the positive X axis, between -π and π; for example, (0,1) gives
        /// about 1.5708.
        /// </summary>
        public float Angle()
        {
            return (float)System.Math.Atan2(this.Y, this.X);
        }
    }
}
