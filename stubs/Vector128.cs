// Stand-in for System.Runtime.Intrinsics.Vector128<T>, Vector256<T> and their static Vector128/Vector256 helpers, which .NET Framework 4.8
// does not have: plain 16- and 32-byte unmanaged structs whose lanes are read and written in software; see README.md (stubs).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Runtime.Intrinsics
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct Vector128<T> where T : struct
    {
        private ulong _lo, _hi;

        /// <summary>
        /// Any struct T gives 16 divided by its size here. A 16-byte struct such as decimal gives
        /// 1, and so does a 12-byte one, by integer division. In .NET, Vector128&lt;T&gt;.Count
        /// throws NotSupportedException for a T that is not a supported numeric type.
        /// </summary>
        public static int Count => 16 / Unsafe.SizeOf<T>();
        public static Vector128<T> Zero => default;

        /// <summary>Lane i, read or written in place.</summary>
        internal T this[int i]
        {
            // The index is not range-checked here, in either the getter or the setter. The public
            // Vector128<T> indexer in .NET throws ArgumentOutOfRangeException for an index outside
            // 0..Count-1.
            readonly get => Unsafe.Add(ref Unsafe.As<Vector128<T>, T>(ref Unsafe.AsRef(in this)), i);
            set => Unsafe.Add(ref Unsafe.As<Vector128<T>, T>(ref this), i) = value;
        }

        /// <summary>
        /// This compares the raw 128 bits, while .NET compares lane by lane with T's own equality.
        /// With float or double lanes, two identical NaNs compare equal here but unequal in .NET. A
        /// lane of 0.0 against one of -0.0 is unequal here but equal in .NET.
        /// </summary>
        public static bool operator ==(Vector128<T> a, Vector128<T> b) => a._lo == b._lo && a._hi == b._hi;
        public static bool operator !=(Vector128<T> a, Vector128<T> b) => !(a == b);
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct Vector256<T> where T : struct
    {
        private Vector128<T> _lo, _hi;

        public static int Count => 32 / Unsafe.SizeOf<T>();

        internal T this[int i]
        {
            readonly get => Unsafe.Add(ref Unsafe.As<Vector256<T>, T>(ref Unsafe.AsRef(in this)), i);
            set => Unsafe.Add(ref Unsafe.As<Vector256<T>, T>(ref this), i) = value;
        }

        internal Vector128<T> Lower { readonly get => _lo; set => _lo = value; }
        internal Vector128<T> Upper { readonly get => _hi; set => _hi = value; }
    }

    /// <summary>The Vector128 helpers that the code calls: Create, the As* reinterpretations and lane access.</summary>
    public static class Vector128
    {
        public static Vector128<byte> Create(byte e0, byte e1, byte e2, byte e3, byte e4, byte e5, byte e6, byte e7,
            byte e8, byte e9, byte e10, byte e11, byte e12, byte e13, byte e14, byte e15)
        {
            Vector128<byte> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3; r[4] = e4; r[5] = e5; r[6] = e6; r[7] = e7;
            r[8] = e8; r[9] = e9; r[10] = e10; r[11] = e11; r[12] = e12; r[13] = e13; r[14] = e14; r[15] = e15;
            return r;
        }
        public static Vector128<short> Create(short e0, short e1, short e2, short e3, short e4, short e5, short e6, short e7)
        {
            Vector128<short> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3; r[4] = e4; r[5] = e5; r[6] = e6; r[7] = e7;
            return r;
        }
        public static Vector128<int> Create(int e0, int e1, int e2, int e3)
        {
            Vector128<int> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3;
            return r;
        }
        public static Vector128<float> Create(float e0, float e1, float e2, float e3)
        {
            Vector128<float> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3;
            return r;
        }
        public static Vector128<double> Create(double e0, double e1)
        {
            Vector128<double> r = default;
            r[0] = e0; r[1] = e1;
            return r;
        }
        public static Vector128<short> Create(short value) => Create(value, value, value, value, value, value, value, value);
        public static Vector128<int> Create(int value) => Create(value, value, value, value);
        public static Vector128<float> Create(float value) => Create(value, value, value, value);
        public static Vector128<double> Create(double value) => Create(value, value);

        public static Vector128<sbyte> AsSByte<T>(this Vector128<T> vector) where T : struct => Unsafe.As<Vector128<T>, Vector128<sbyte>>(ref vector);
        public static Vector128<short> AsInt16<T>(this Vector128<T> vector) where T : struct => Unsafe.As<Vector128<T>, Vector128<short>>(ref vector);
        public static Vector128<int> AsInt32<T>(this Vector128<T> vector) where T : struct => Unsafe.As<Vector128<T>, Vector128<int>>(ref vector);
        public static Vector128<long> AsInt64<T>(this Vector128<T> vector) where T : struct => Unsafe.As<Vector128<T>, Vector128<long>>(ref vector);

        public static T GetElement<T>(this Vector128<T> vector, int index) where T : struct
            => (uint)index < (uint)Vector128<T>.Count ? vector[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public static T ToScalar<T>(this Vector128<T> vector) where T : struct => vector[0];
        /// <summary>The vector as the lower half of a Vector256, the upper half zero.</summary>
        public static Vector256<T> ToVector256<T>(this Vector128<T> vector) where T : struct
        {
            Vector256<T> r = default;
            r.Lower = vector;
            return r;
        }
    }

    /// <summary>The Vector256 helpers that the code calls: Create, the As* reinterpretations, halves and lane access.</summary>
    public static class Vector256
    {
        public static Vector256<int> Create(int e0, int e1, int e2, int e3, int e4, int e5, int e6, int e7)
        {
            Vector256<int> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3; r[4] = e4; r[5] = e5; r[6] = e6; r[7] = e7;
            return r;
        }
        public static Vector256<float> Create(float e0, float e1, float e2, float e3, float e4, float e5, float e6, float e7)
        {
            Vector256<float> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3; r[4] = e4; r[5] = e5; r[6] = e6; r[7] = e7;
            return r;
        }
        public static Vector256<double> Create(double e0, double e1, double e2, double e3)
        {
            Vector256<double> r = default;
            r[0] = e0; r[1] = e1; r[2] = e2; r[3] = e3;
            return r;
        }
        public static Vector256<int> Create(int value) => Create(value, value, value, value, value, value, value, value);
        public static Vector256<float> Create(float value) => Create(value, value, value, value, value, value, value, value);
        public static Vector256<double> Create(double value) => Create(value, value, value, value);

        public static Vector256<byte> AsByte<T>(this Vector256<T> vector) where T : struct => Unsafe.As<Vector256<T>, Vector256<byte>>(ref vector);
        public static Vector256<short> AsInt16<T>(this Vector256<T> vector) where T : struct => Unsafe.As<Vector256<T>, Vector256<short>>(ref vector);
        public static Vector256<int> AsInt32<T>(this Vector256<T> vector) where T : struct => Unsafe.As<Vector256<T>, Vector256<int>>(ref vector);

        public static T GetElement<T>(this Vector256<T> vector, int index) where T : struct
            => (uint)index < (uint)Vector256<T>.Count ? vector[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public static T ToScalar<T>(this Vector256<T> vector) where T : struct => vector[0];
        public static Vector128<T> GetLower<T>(this Vector256<T> vector) where T : struct => vector.Lower;
        public static Vector128<T> GetUpper<T>(this Vector256<T> vector) where T : struct => vector.Upper;
        public static Vector256<T> WithUpper<T>(this Vector256<T> vector, Vector128<T> value) where T : struct
        {
            vector.Upper = value;
            return vector;
        }
    }
}
