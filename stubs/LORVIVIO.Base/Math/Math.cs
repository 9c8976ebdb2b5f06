// Stand-in for the maker's math library (LORVIVIO.Base.Math): the constructors the parts call.
namespace LORVIVIO.Base.Math
{
    public struct Vector3f
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString()
        {
            return X + " " + Y + " " + Z;
        }
    }

    public struct Quaternionf
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternionf(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>
    /// A 3x4 matrix as four column vectors: three axes and the translation.
    /// </summary>
    public struct Matrix34f
    {
        public Vector3f A;
        public Vector3f B;
        public Vector3f C;
        public Vector3f D;

        public Matrix34f(Vector3f a, Vector3f b, Vector3f c, Vector3f d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public override string ToString()
        {
            return "[" + A + "] [" + B + "] [" + C + "] [" + D + "]";
        }
    }
}
