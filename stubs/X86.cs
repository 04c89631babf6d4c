// Stand-in for System.Runtime.Intrinsics.X86 (Sse .. Avx2, Fma), which .NET Framework 4.8 does not have: each member computes lane by lane,
// in software, what its Intel instruction is documented to do; only the members and overloads that the code calls. See README.md (stubs).
using System.Runtime.CompilerServices;

namespace System.Runtime.Intrinsics.X86
{
    /// <summary>Shared pieces: bitwise operations over the whole register, 256-bit values from two 128-bit halves, float/int conversions.</summary>
    internal static class SoftLanes
    {
        internal const int And = 0, Or = 1, Xor = 2, AndNot = 3;

        /// <summary>A bitwise operation on all 128 bits, whatever the lane type; AndNot is ~a &amp; b.</summary>
        internal static Vector128<T> Bits<T>(Vector128<T> a, Vector128<T> b, int op) where T : struct
        {
            ref var x = ref Unsafe.As<Vector128<T>, Vector128<ulong>>(ref a);
            var y = Unsafe.As<Vector128<T>, Vector128<ulong>>(ref b);
            for (var i = 0; i < 2; i++)
                x[i] = op == And ? x[i] & y[i] : op == Or ? x[i] | y[i] : op == Xor ? x[i] ^ y[i] : ~x[i] & y[i];
            return a;
        }

        internal static Vector128<byte> Bytes(Vector128<int> v) => Unsafe.As<Vector128<int>, Vector128<byte>>(ref v);

        internal static Vector256<T> Join<T>(Vector128<T> lower, Vector128<T> upper) where T : struct
        {
            Vector256<T> r = default;
            r.Lower = lower;
            r.Upper = upper;
            return r;
        }

        /// <summary>cvtt* rule: truncate toward zero; NaN and values outside int give 0x80000000 (the "integer indefinite").</summary>
        internal static int Truncate(double d) => d > -2147483649.0 && d < 2147483648.0 ? (int)d : int.MinValue;

        internal static short SaturateToInt16(int v) => (short)(v > short.MaxValue ? short.MaxValue : v < short.MinValue ? short.MinValue : v);
        internal static byte SaturateToByte(short v) => (byte)(v > byte.MaxValue ? byte.MaxValue : v < 0 ? 0 : v);

        /// <summary>Bytes of a:b (a the upper 16) shifted right by count bytes, the low 16 kept (palignr); zero past 31.</summary>
        internal static Vector128<byte> AlignRight(Vector128<byte> a, Vector128<byte> b, byte count)
        {
            Vector128<byte> r = default;
            for (var i = 0; i < 16; i++)
            {
                var k = i + count;
                r[i] = k < 16 ? b[k] : k < 32 ? a[k - 16] : (byte)0;
            }
            return r;
        }

        /// <summary>Bytes moved up (pslldq, left) or down (psrldq, right) by count, zeros shifted in; all zero past 15.</summary>
        internal static Vector128<byte> ByteShift(Vector128<byte> v, byte count, bool left)
        {
            Vector128<byte> r = default;
            for (var i = 0; i < 16; i++)
            {
                var k = left ? i - count : i + count;
                r[i] = k >= 0 && k < 16 ? v[k] : (byte)0;
            }
            return r;
        }
    }

    public abstract class Sse
    {
        /// <summary>
        /// The value is fixed at true. Sse2 through Avx2 and Fma declare no IsSupported of their
        /// own, so each of them reports true through this one on any machine. In .NET, each class
        /// reports whether the CPU has that instruction set, and calling the members of an
        /// unsupported one throws PlatformNotSupportedException. Here every member runs in software
        /// everywhere.
        /// </summary>
        public static bool IsSupported => true;

        public static Vector128<float> Add(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] += right[i];
            return left;
        }
        public static Vector128<float> Subtract(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] -= right[i];
            return left;
        }
        public static Vector128<float> Multiply(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] *= right[i];
            return left;
        }
        public static Vector128<float> Divide(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] /= right[i];
            return left;
        }
        /// <summary>minps: left &lt; right ? left : right, so a NaN in either gives the right lane.</summary>
        public static Vector128<float> Min(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] = left[i] < right[i] ? left[i] : right[i];
            return left;
        }
        /// <summary>maxps: left &gt; right ? left : right.</summary>
        public static Vector128<float> Max(Vector128<float> left, Vector128<float> right)
        {
            for (var i = 0; i < 4; i++) left[i] = left[i] > right[i] ? left[i] : right[i];
            return left;
        }
        public static Vector128<float> AndNot(Vector128<float> left, Vector128<float> right) => SoftLanes.Bits(left, right, SoftLanes.AndNot);
        /// <summary>rcpps is an approximation; the exact 1/x is within its error bound.</summary>
        public static Vector128<float> Reciprocal(Vector128<float> value)
        {
            for (var i = 0; i < 4; i++) value[i] = 1f / value[i];
            return value;
        }
        /// <summary>shufps: lanes 0, 1 from left and 2, 3 from right, each chosen by two bits of control.</summary>
        public static Vector128<float> Shuffle(Vector128<float> left, Vector128<float> right, byte control)
        {
            Vector128<float> r = default;
            r[0] = left[control & 3];
            r[1] = left[(control >> 2) & 3];
            r[2] = right[(control >> 4) & 3];
            r[3] = right[(control >> 6) & 3];
            return r;
        }
        /// <summary>movhlps: right's upper two lanes, then left's upper two.</summary>
        public static Vector128<float> MoveHighToLow(Vector128<float> left, Vector128<float> right)
        {
            left[0] = right[2];
            left[1] = right[3];
            return left;
        }
        /// <summary>movlhps: left's lower two lanes, then right's lower two.</summary>
        public static Vector128<float> MoveLowToHigh(Vector128<float> left, Vector128<float> right)
        {
            left[2] = right[0];
            left[3] = right[1];
            return left;
        }
        public static unsafe Vector128<float> LoadVector128(float* address) => Unsafe.ReadUnaligned<Vector128<float>>(address);
        /// <summary>
        /// There is no alignment check here, so any address is read. LoadAlignedVector128 in .NET
        /// maps to movaps, which requires a 16-byte-aligned address. StoreAligned below likewise
        /// writes to any address, while its movaps requires the same alignment.
        /// </summary>
        public static unsafe Vector128<float> LoadAlignedVector128(float* address) => *(Vector128<float>*)address;
        public static unsafe void Store(float* address, Vector128<float> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void StoreAligned(float* address, Vector128<float> source) => *(Vector128<float>*)address = source;
    }

    public abstract class Sse2 : Sse
    {
        public static Vector128<short> Add(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) left[i] = unchecked((short)(left[i] + right[i]));
            return left;
        }
        public static Vector128<int> Add(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = unchecked(left[i] + right[i]);
            return left;
        }
        public static Vector128<double> Add(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] += right[i];
            return left;
        }
        public static Vector128<short> Subtract(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) left[i] = unchecked((short)(left[i] - right[i]));
            return left;
        }
        public static Vector128<int> Subtract(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = unchecked(left[i] - right[i]);
            return left;
        }
        public static Vector128<double> Subtract(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] -= right[i];
            return left;
        }
        public static Vector128<double> Multiply(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] *= right[i];
            return left;
        }
        /// <summary>pmullw: the low 16 bits of each product.</summary>
        public static Vector128<short> MultiplyLow(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) left[i] = unchecked((short)(left[i] * right[i]));
            return left;
        }
        public static Vector128<double> Divide(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] /= right[i];
            return left;
        }

        /// <summary>pmaxub (unsigned bytes).</summary>
        public static Vector128<byte> Max(Vector128<byte> left, Vector128<byte> right)
        {
            for (var i = 0; i < 16; i++) if (right[i] > left[i]) left[i] = right[i];
            return left;
        }
        public static Vector128<short> Max(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) if (right[i] > left[i]) left[i] = right[i];
            return left;
        }
        /// <summary>maxpd: left &gt; right ? left : right.</summary>
        public static Vector128<double> Max(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] = left[i] > right[i] ? left[i] : right[i];
            return left;
        }
        public static Vector128<short> Min(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) if (right[i] < left[i]) left[i] = right[i];
            return left;
        }
        /// <summary>minpd: left &lt; right ? left : right.</summary>
        public static Vector128<double> Min(Vector128<double> left, Vector128<double> right)
        {
            for (var i = 0; i < 2; i++) left[i] = left[i] < right[i] ? left[i] : right[i];
            return left;
        }

        public static Vector128<byte> And(Vector128<byte> left, Vector128<byte> right) => SoftLanes.Bits(left, right, SoftLanes.And);
        public static Vector128<short> And(Vector128<short> left, Vector128<short> right) => SoftLanes.Bits(left, right, SoftLanes.And);
        public static Vector128<int> And(Vector128<int> left, Vector128<int> right) => SoftLanes.Bits(left, right, SoftLanes.And);
        public static Vector128<byte> Or(Vector128<byte> left, Vector128<byte> right) => SoftLanes.Bits(left, right, SoftLanes.Or);
        public static Vector128<short> Or(Vector128<short> left, Vector128<short> right) => SoftLanes.Bits(left, right, SoftLanes.Or);
        public static Vector128<int> Or(Vector128<int> left, Vector128<int> right) => SoftLanes.Bits(left, right, SoftLanes.Or);
        public static Vector128<short> Xor(Vector128<short> left, Vector128<short> right) => SoftLanes.Bits(left, right, SoftLanes.Xor);
        public static Vector128<int> Xor(Vector128<int> left, Vector128<int> right) => SoftLanes.Bits(left, right, SoftLanes.Xor);
        /// <summary>pandn/andnpd: ~left &amp; right.</summary>
        public static Vector128<byte> AndNot(Vector128<byte> left, Vector128<byte> right) => SoftLanes.Bits(left, right, SoftLanes.AndNot);
        public static Vector128<short> AndNot(Vector128<short> left, Vector128<short> right) => SoftLanes.Bits(left, right, SoftLanes.AndNot);
        public static Vector128<int> AndNot(Vector128<int> left, Vector128<int> right) => SoftLanes.Bits(left, right, SoftLanes.AndNot);
        public static Vector128<double> AndNot(Vector128<double> left, Vector128<double> right) => SoftLanes.Bits(left, right, SoftLanes.AndNot);

        /// <summary>Compares give all ones (-1) where true, zero where false.</summary>
        public static Vector128<int> CompareEqual(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = left[i] == right[i] ? -1 : 0;
            return left;
        }
        public static Vector128<sbyte> CompareGreaterThan(Vector128<sbyte> left, Vector128<sbyte> right)
        {
            for (var i = 0; i < 16; i++) left[i] = (sbyte)(left[i] > right[i] ? -1 : 0);
            return left;
        }
        public static Vector128<short> CompareGreaterThan(Vector128<short> left, Vector128<short> right)
        {
            for (var i = 0; i < 8; i++) left[i] = (short)(left[i] > right[i] ? -1 : 0);
            return left;
        }
        public static Vector128<int> CompareGreaterThan(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = left[i] > right[i] ? -1 : 0;
            return left;
        }
        public static Vector128<int> CompareLessThan(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = left[i] < right[i] ? -1 : 0;
            return left;
        }

        /// <summary>cvtps2pd: the lower two floats.</summary>
        public static Vector128<double> ConvertToVector128Double(Vector128<float> value)
        {
            Vector128<double> r = default;
            r[0] = value[0];
            r[1] = value[1];
            return r;
        }
        /// <summary>cvtdq2pd: the lower two ints.</summary>
        public static Vector128<double> ConvertToVector128Double(Vector128<int> value)
        {
            Vector128<double> r = default;
            r[0] = value[0];
            r[1] = value[1];
            return r;
        }
        /// <summary>cvtdq2ps, rounded to nearest.</summary>
        public static Vector128<float> ConvertToVector128Single(Vector128<int> value)
        {
            Vector128<float> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[i];
            return r;
        }
        /// <summary>cvtpd2ps: two floats in the lower lanes, the upper two zero.</summary>
        public static Vector128<float> ConvertToVector128Single(Vector128<double> value)
        {
            Vector128<float> r = default;
            r[0] = (float)value[0];
            r[1] = (float)value[1];
            return r;
        }
        /// <summary>cvttps2dq.</summary>
        public static Vector128<int> ConvertToVector128Int32WithTruncation(Vector128<float> value)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = SoftLanes.Truncate(value[i]);
            return r;
        }
        /// <summary>cvttpd2dq: two ints in the lower lanes, the upper two zero.</summary>
        public static Vector128<int> ConvertToVector128Int32WithTruncation(Vector128<double> value)
        {
            Vector128<int> r = default;
            r[0] = SoftLanes.Truncate(value[0]);
            r[1] = SoftLanes.Truncate(value[1]);
            return r;
        }

        /// <summary>packssdw: left's four ints then right's, each clamped to short.</summary>
        public static Vector128<short> PackSignedSaturate(Vector128<int> left, Vector128<int> right)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 4; i++)
            {
                r[i] = SoftLanes.SaturateToInt16(left[i]);
                r[i + 4] = SoftLanes.SaturateToInt16(right[i]);
            }
            return r;
        }
        /// <summary>packuswb: left's eight shorts then right's, each clamped to 0..255.</summary>
        public static Vector128<byte> PackUnsignedSaturate(Vector128<short> left, Vector128<short> right)
        {
            Vector128<byte> r = default;
            for (var i = 0; i < 8; i++)
            {
                r[i] = SoftLanes.SaturateToByte(left[i]);
                r[i + 8] = SoftLanes.SaturateToByte(right[i]);
            }
            return r;
        }

        /// <summary>Shifts by an immediate bit count: past the lane width, logical shifts give 0 and the arithmetic one fills with the sign.</summary>
        public static Vector128<short> ShiftLeftLogical(Vector128<short> value, byte count)
        {
            for (var i = 0; i < 8; i++) value[i] = count > 15 ? (short)0 : unchecked((short)(value[i] << count));
            return value;
        }
        public static Vector128<int> ShiftLeftLogical(Vector128<int> value, byte count)
        {
            for (var i = 0; i < 4; i++) value[i] = count > 31 ? 0 : value[i] << count;
            return value;
        }
        public static Vector128<short> ShiftRightLogical(Vector128<short> value, byte count)
        {
            for (var i = 0; i < 8; i++) value[i] = count > 15 ? (short)0 : unchecked((short)((ushort)value[i] >> count));
            return value;
        }
        public static Vector128<int> ShiftRightLogical(Vector128<int> value, byte count)
        {
            for (var i = 0; i < 4; i++) value[i] = count > 31 ? 0 : (int)((uint)value[i] >> count);
            return value;
        }
        public static Vector128<short> ShiftRightArithmetic(Vector128<short> value, byte count)
        {
            for (var i = 0; i < 8; i++) value[i] = (short)(value[i] >> (count > 15 ? 15 : count));
            return value;
        }
        public static Vector128<int> ShiftRightArithmetic(Vector128<int> value, byte count)
        {
            for (var i = 0; i < 4; i++) value[i] = value[i] >> (count > 31 ? 31 : count);
            return value;
        }
        /// <summary>pslldq / psrldq: whole-register byte shifts, whatever the lane type.</summary>
        public static Vector128<byte> ShiftLeftLogical128BitLane(Vector128<byte> value, byte numBytes) => SoftLanes.ByteShift(value, numBytes, true);
        public static Vector128<int> ShiftLeftLogical128BitLane(Vector128<int> value, byte numBytes)
            => SoftLanes.ByteShift(SoftLanes.Bytes(value), numBytes, true).AsInt32();
        public static Vector128<byte> ShiftRightLogical128BitLane(Vector128<byte> value, byte numBytes) => SoftLanes.ByteShift(value, numBytes, false);
        public static Vector128<int> ShiftRightLogical128BitLane(Vector128<int> value, byte numBytes)
            => SoftLanes.ByteShift(SoftLanes.Bytes(value), numBytes, false).AsInt32();

        /// <summary>pshufd: lane i is value[(control &gt;&gt; 2i) &amp; 3].</summary>
        public static Vector128<int> Shuffle(Vector128<int> value, byte control)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[(control >> (2 * i)) & 3];
            return r;
        }
        /// <summary>shufpd: lane 0 from left by bit 0, lane 1 from right by bit 1.</summary>
        public static Vector128<double> Shuffle(Vector128<double> left, Vector128<double> right, byte control)
        {
            Vector128<double> r = default;
            r[0] = left[control & 1];
            r[1] = right[(control >> 1) & 1];
            return r;
        }
        /// <summary>pshuflw: the lower four shorts shuffled by control, the upper four kept.</summary>
        public static Vector128<short> ShuffleLow(Vector128<short> value, byte control)
        {
            var r = value;
            for (var i = 0; i < 4; i++) r[i] = value[(control >> (2 * i)) & 3];
            return r;
        }
        /// <summary>pshufhw: the upper four shorts shuffled by control, the lower four kept.</summary>
        public static Vector128<short> ShuffleHigh(Vector128<short> value, byte control)
        {
            var r = value;
            for (var i = 0; i < 4; i++) r[4 + i] = value[4 + ((control >> (2 * i)) & 3)];
            return r;
        }

        /// <summary>punpckl*: the lower halves interleaved, left first; punpckh*: the upper halves.</summary>
        public static Vector128<sbyte> UnpackLow(Vector128<sbyte> left, Vector128<sbyte> right)
        {
            Vector128<sbyte> r = default;
            for (var i = 0; i < 8; i++) { r[2 * i] = left[i]; r[2 * i + 1] = right[i]; }
            return r;
        }
        public static Vector128<short> UnpackLow(Vector128<short> left, Vector128<short> right)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 4; i++) { r[2 * i] = left[i]; r[2 * i + 1] = right[i]; }
            return r;
        }
        public static Vector128<int> UnpackLow(Vector128<int> left, Vector128<int> right)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 2; i++) { r[2 * i] = left[i]; r[2 * i + 1] = right[i]; }
            return r;
        }
        public static Vector128<sbyte> UnpackHigh(Vector128<sbyte> left, Vector128<sbyte> right)
        {
            Vector128<sbyte> r = default;
            for (var i = 0; i < 8; i++) { r[2 * i] = left[8 + i]; r[2 * i + 1] = right[8 + i]; }
            return r;
        }
        public static Vector128<short> UnpackHigh(Vector128<short> left, Vector128<short> right)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 4; i++) { r[2 * i] = left[4 + i]; r[2 * i + 1] = right[4 + i]; }
            return r;
        }

        public static unsafe Vector128<byte> LoadVector128(byte* address) => Unsafe.ReadUnaligned<Vector128<byte>>(address);
        public static unsafe Vector128<short> LoadVector128(short* address) => Unsafe.ReadUnaligned<Vector128<short>>(address);
        public static unsafe Vector128<int> LoadVector128(int* address) => Unsafe.ReadUnaligned<Vector128<int>>(address);
        public static unsafe Vector128<long> LoadVector128(long* address) => Unsafe.ReadUnaligned<Vector128<long>>(address);
        public static unsafe Vector128<double> LoadVector128(double* address) => Unsafe.ReadUnaligned<Vector128<double>>(address);
        /// <summary>
        /// As in Sse, these aligned loads and stores accept any address. The movdqa and movapd that
        /// they map to in .NET require 16-byte alignment.
        /// </summary>
        public static unsafe Vector128<byte> LoadAlignedVector128(byte* address) => *(Vector128<byte>*)address;
        public static unsafe Vector128<short> LoadAlignedVector128(short* address) => *(Vector128<short>*)address;
        public static unsafe Vector128<int> LoadAlignedVector128(int* address) => *(Vector128<int>*)address;
        public static unsafe Vector128<long> LoadAlignedVector128(long* address) => *(Vector128<long>*)address;
        public static unsafe Vector128<double> LoadAlignedVector128(double* address) => *(Vector128<double>*)address;
        public static unsafe void Store(byte* address, Vector128<byte> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(short* address, Vector128<short> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(int* address, Vector128<int> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(long* address, Vector128<long> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(double* address, Vector128<double> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void StoreAligned(byte* address, Vector128<byte> source) => *(Vector128<byte>*)address = source;
        public static unsafe void StoreAligned(short* address, Vector128<short> source) => *(Vector128<short>*)address = source;
        public static unsafe void StoreAligned(int* address, Vector128<int> source) => *(Vector128<int>*)address = source;
        public static unsafe void StoreAligned(long* address, Vector128<long> source) => *(Vector128<long>*)address = source;
        public static unsafe void StoreAligned(double* address, Vector128<double> source) => *(Vector128<double>*)address = source;
    }

    public abstract class Sse3 : Sse2
    {
        /// <summary>haddps: left0+left1, left2+left3, right0+right1, right2+right3.</summary>
        public static Vector128<float> HorizontalAdd(Vector128<float> left, Vector128<float> right)
        {
            Vector128<float> r = default;
            for (var i = 0; i < 2; i++)
            {
                r[i] = left[2 * i] + left[2 * i + 1];
                r[2 + i] = right[2 * i] + right[2 * i + 1];
            }
            return r;
        }
        /// <summary>haddpd: left0+left1, right0+right1.</summary>
        public static Vector128<double> HorizontalAdd(Vector128<double> left, Vector128<double> right)
        {
            Vector128<double> r = default;
            r[0] = left[0] + left[1];
            r[1] = right[0] + right[1];
            return r;
        }
        /// <summary>hsubps: left0-left1, left2-left3, right0-right1, right2-right3.</summary>
        public static Vector128<float> HorizontalSubtract(Vector128<float> left, Vector128<float> right)
        {
            Vector128<float> r = default;
            for (var i = 0; i < 2; i++)
            {
                r[i] = left[2 * i] - left[2 * i + 1];
                r[2 + i] = right[2 * i] - right[2 * i + 1];
            }
            return r;
        }
        /// <summary>hsubpd: left0-left1, right0-right1.</summary>
        public static Vector128<double> HorizontalSubtract(Vector128<double> left, Vector128<double> right)
        {
            Vector128<double> r = default;
            r[0] = left[0] - left[1];
            r[1] = right[0] - right[1];
            return r;
        }
    }

    public abstract class Ssse3 : Sse3
    {
        /// <summary>pabsw: |v| as unsigned, so -32768 gives 32768.</summary>
        public static Vector128<ushort> Abs(Vector128<short> value)
        {
            Vector128<ushort> r = default;
            for (var i = 0; i < 8; i++) r[i] = (ushort)(value[i] < 0 ? -value[i] : value[i]);
            return r;
        }
        /// <summary>pabsd: |v| as unsigned, so int.MinValue gives 0x80000000.</summary>
        public static Vector128<uint> Abs(Vector128<int> value)
        {
            Vector128<uint> r = default;
            for (var i = 0; i < 4; i++) r[i] = unchecked((uint)(value[i] < 0 ? -value[i] : value[i]));
            return r;
        }
        /// <summary>palignr: left:right as 32 bytes, shifted right by mask bytes, the low 16 kept (a byte count whatever the lane type).</summary>
        public static Vector128<byte> AlignRight(Vector128<byte> left, Vector128<byte> right, byte mask) => SoftLanes.AlignRight(left, right, mask);
        public static Vector128<int> AlignRight(Vector128<int> left, Vector128<int> right, byte mask)
            => SoftLanes.AlignRight(SoftLanes.Bytes(left), SoftLanes.Bytes(right), mask).AsInt32();
        /// <summary>pshufb: byte i is 0 when mask[i] has its top bit set, else value[mask[i] &amp; 15].</summary>
        public static Vector128<byte> Shuffle(Vector128<byte> value, Vector128<byte> mask)
        {
            Vector128<byte> r = default;
            for (var i = 0; i < 16; i++)
            {
                var m = mask[i];
                r[i] = (m & 0x80) != 0 ? (byte)0 : value[m & 15];
            }
            return r;
        }
        /// <summary>phaddw: pairs of left, then pairs of right, wrapping.</summary>
        public static Vector128<short> HorizontalAdd(Vector128<short> left, Vector128<short> right)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 4; i++)
            {
                r[i] = unchecked((short)(left[2 * i] + left[2 * i + 1]));
                r[4 + i] = unchecked((short)(right[2 * i] + right[2 * i + 1]));
            }
            return r;
        }
        /// <summary>phaddd: left0+left1, left2+left3, right0+right1, right2+right3, wrapping.</summary>
        public static Vector128<int> HorizontalAdd(Vector128<int> left, Vector128<int> right)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 2; i++)
            {
                r[i] = unchecked(left[2 * i] + left[2 * i + 1]);
                r[2 + i] = unchecked(right[2 * i] + right[2 * i + 1]);
            }
            return r;
        }
        /// <summary>phsubw: even minus odd lane of each pair, left's pairs first.</summary>
        public static Vector128<short> HorizontalSubtract(Vector128<short> left, Vector128<short> right)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 4; i++)
            {
                r[i] = unchecked((short)(left[2 * i] - left[2 * i + 1]));
                r[4 + i] = unchecked((short)(right[2 * i] - right[2 * i + 1]));
            }
            return r;
        }
        /// <summary>phsubd: left0-left1, left2-left3, right0-right1, right2-right3.</summary>
        public static Vector128<int> HorizontalSubtract(Vector128<int> left, Vector128<int> right)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 2; i++)
            {
                r[i] = unchecked(left[2 * i] - left[2 * i + 1]);
                r[2 + i] = unchecked(right[2 * i] - right[2 * i + 1]);
            }
            return r;
        }
    }

    public abstract class Sse41 : Ssse3
    {
        /// <summary>pmovzxbw: the lower eight bytes, zero-extended.</summary>
        public static Vector128<short> ConvertToVector128Int16(Vector128<byte> value)
        {
            Vector128<short> r = default;
            for (var i = 0; i < 8; i++) r[i] = value[i];
            return r;
        }
        /// <summary>pmovzxbd: the lower four bytes, zero-extended.</summary>
        public static Vector128<int> ConvertToVector128Int32(Vector128<byte> value)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[i];
            return r;
        }
        /// <summary>pmovsxwd: the lower four shorts, sign-extended.</summary>
        public static Vector128<int> ConvertToVector128Int32(Vector128<short> value)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[i];
            return r;
        }
        /// <summary>pmovsxdq: the lower two ints, sign-extended.</summary>
        public static Vector128<long> ConvertToVector128Int64(Vector128<int> value)
        {
            Vector128<long> r = default;
            r[0] = value[0];
            r[1] = value[1];
            return r;
        }
        public static Vector128<int> Max(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) if (right[i] > left[i]) left[i] = right[i];
            return left;
        }
        public static Vector128<int> Min(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) if (right[i] < left[i]) left[i] = right[i];
            return left;
        }
        /// <summary>pmulld: the low 32 bits of each product.</summary>
        public static Vector128<int> MultiplyLow(Vector128<int> left, Vector128<int> right)
        {
            for (var i = 0; i < 4; i++) left[i] = unchecked(left[i] * right[i]);
            return left;
        }
    }

    public abstract class Sse42 : Sse41 { }

    /// <summary>The 256-bit float forms work on each 128-bit half with the Sse/Sse2 forms, except where the instruction crosses halves.</summary>
    public abstract class Avx : Sse42
    {
        public static Vector256<float> Add(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.Add(left.Lower, right.Lower), Sse.Add(left.Upper, right.Upper));
        public static Vector256<double> Add(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Add(left.Lower, right.Lower), Sse2.Add(left.Upper, right.Upper));
        public static Vector256<float> Subtract(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.Subtract(left.Lower, right.Lower), Sse.Subtract(left.Upper, right.Upper));
        public static Vector256<double> Subtract(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Subtract(left.Lower, right.Lower), Sse2.Subtract(left.Upper, right.Upper));
        public static Vector256<float> Multiply(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.Multiply(left.Lower, right.Lower), Sse.Multiply(left.Upper, right.Upper));
        public static Vector256<double> Multiply(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Multiply(left.Lower, right.Lower), Sse2.Multiply(left.Upper, right.Upper));
        public static Vector256<double> Divide(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Divide(left.Lower, right.Lower), Sse2.Divide(left.Upper, right.Upper));
        public static Vector256<float> Min(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.Min(left.Lower, right.Lower), Sse.Min(left.Upper, right.Upper));
        public static Vector256<double> Min(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Min(left.Lower, right.Lower), Sse2.Min(left.Upper, right.Upper));
        public static Vector256<float> Max(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.Max(left.Lower, right.Lower), Sse.Max(left.Upper, right.Upper));
        public static Vector256<double> Max(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.Max(left.Lower, right.Lower), Sse2.Max(left.Upper, right.Upper));
        public static Vector256<float> AndNot(Vector256<float> left, Vector256<float> right)
            => SoftLanes.Join(Sse.AndNot(left.Lower, right.Lower), Sse.AndNot(left.Upper, right.Upper));
        public static Vector256<double> AndNot(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse2.AndNot(left.Lower, right.Lower), Sse2.AndNot(left.Upper, right.Upper));
        public static Vector256<float> Reciprocal(Vector256<float> value)
            => SoftLanes.Join(Sse.Reciprocal(value.Lower), Sse.Reciprocal(value.Upper));

        /// <summary>vhaddpd: left0+left1, right0+right1, left2+left3, right2+right3 (per 128-bit half).</summary>
        public static Vector256<double> HorizontalAdd(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse3.HorizontalAdd(left.Lower, right.Lower), Sse3.HorizontalAdd(left.Upper, right.Upper));
        /// <summary>vhsubpd: left0-left1, right0-right1, left2-left3, right2-right3.</summary>
        public static Vector256<double> HorizontalSubtract(Vector256<double> left, Vector256<double> right)
            => SoftLanes.Join(Sse3.HorizontalSubtract(left.Lower, right.Lower), Sse3.HorizontalSubtract(left.Upper, right.Upper));
        /// <summary>vshufpd: in each 128-bit half, lane 0 from value and lane 1 from right, by one control bit each (bits 0-1 low half, 2-3 high).</summary>
        public static Vector256<double> Shuffle(Vector256<double> value, Vector256<double> right, byte control)
            => SoftLanes.Join(Sse2.Shuffle(value.Lower, right.Lower, control), Sse2.Shuffle(value.Upper, right.Upper, (byte)(control >> 2)));

        /// <summary>vcvtps2pd: four floats.</summary>
        public static Vector256<double> ConvertToVector256Double(Vector128<float> value)
        {
            Vector256<double> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[i];
            return r;
        }
        /// <summary>vcvtdq2pd: four ints.</summary>
        public static Vector256<double> ConvertToVector256Double(Vector128<int> value)
        {
            Vector256<double> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[i];
            return r;
        }
        /// <summary>vcvtdq2ps.</summary>
        public static Vector256<float> ConvertToVector256Single(Vector256<int> value)
            => SoftLanes.Join(Sse2.ConvertToVector128Single(value.Lower), Sse2.ConvertToVector128Single(value.Upper));
        /// <summary>vcvtpd2ps: four doubles to four floats.</summary>
        public static Vector128<float> ConvertToVector128Single(Vector256<double> value)
        {
            Vector128<float> r = default;
            for (var i = 0; i < 4; i++) r[i] = (float)value[i];
            return r;
        }
        /// <summary>vcvttpd2dq: four doubles to four ints, truncated.</summary>
        public static Vector128<int> ConvertToVector128Int32WithTruncation(Vector256<double> value)
        {
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = SoftLanes.Truncate(value[i]);
            return r;
        }
        /// <summary>vcvttps2dq.</summary>
        public static Vector256<int> ConvertToVector256Int32WithTruncation(Vector256<float> value)
            => SoftLanes.Join(Sse2.ConvertToVector128Int32WithTruncation(value.Lower), Sse2.ConvertToVector128Int32WithTruncation(value.Upper));

        public static unsafe Vector256<byte> LoadVector256(byte* address) => Unsafe.ReadUnaligned<Vector256<byte>>(address);
        public static unsafe Vector256<short> LoadVector256(short* address) => Unsafe.ReadUnaligned<Vector256<short>>(address);
        public static unsafe Vector256<int> LoadVector256(int* address) => Unsafe.ReadUnaligned<Vector256<int>>(address);
        public static unsafe Vector256<long> LoadVector256(long* address) => Unsafe.ReadUnaligned<Vector256<long>>(address);
        public static unsafe Vector256<float> LoadVector256(float* address) => Unsafe.ReadUnaligned<Vector256<float>>(address);
        public static unsafe Vector256<double> LoadVector256(double* address) => Unsafe.ReadUnaligned<Vector256<double>>(address);
        public static unsafe void Store(byte* address, Vector256<byte> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(short* address, Vector256<short> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(int* address, Vector256<int> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(long* address, Vector256<long> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(float* address, Vector256<float> source) => Unsafe.WriteUnaligned(address, source);
        public static unsafe void Store(double* address, Vector256<double> source) => Unsafe.WriteUnaligned(address, source);
        /// <summary>
        /// These aligned stores accept any address. The vmovdqa, vmovaps and vmovapd that the .NET
        /// StoreAligned forms map to require 32-byte alignment.
        /// </summary>
        public static unsafe void StoreAligned(byte* address, Vector256<byte> source) => *(Vector256<byte>*)address = source;
        public static unsafe void StoreAligned(short* address, Vector256<short> source) => *(Vector256<short>*)address = source;
        public static unsafe void StoreAligned(int* address, Vector256<int> source) => *(Vector256<int>*)address = source;
        public static unsafe void StoreAligned(long* address, Vector256<long> source) => *(Vector256<long>*)address = source;
        public static unsafe void StoreAligned(float* address, Vector256<float> source) => *(Vector256<float>*)address = source;
        public static unsafe void StoreAligned(double* address, Vector256<double> source) => *(Vector256<double>*)address = source;
    }

    /// <summary>The 256-bit integer forms: per 128-bit half with the 128-bit forms (as the instructions themselves work, for unpack,
    /// shuffle, byte shift and alignr), except the permutes, the widening conversion and the gathers.</summary>
    public abstract class Avx2 : Avx
    {
        public static Vector256<int> Add(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.Add(left.Lower, right.Lower), Sse2.Add(left.Upper, right.Upper));
        public static Vector256<int> Subtract(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.Subtract(left.Lower, right.Lower), Sse2.Subtract(left.Upper, right.Upper));
        public static Vector256<short> Max(Vector256<short> left, Vector256<short> right)
            => SoftLanes.Join(Sse2.Max(left.Lower, right.Lower), Sse2.Max(left.Upper, right.Upper));
        public static Vector256<int> Max(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse41.Max(left.Lower, right.Lower), Sse41.Max(left.Upper, right.Upper));
        public static Vector256<int> Min(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse41.Min(left.Lower, right.Lower), Sse41.Min(left.Upper, right.Upper));
        public static Vector256<ushort> Abs(Vector256<short> value) => SoftLanes.Join(Ssse3.Abs(value.Lower), Ssse3.Abs(value.Upper));
        public static Vector256<uint> Abs(Vector256<int> value) => SoftLanes.Join(Ssse3.Abs(value.Lower), Ssse3.Abs(value.Upper));

        public static Vector256<int> And(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.And(left.Lower, right.Lower), Sse2.And(left.Upper, right.Upper));
        public static Vector256<byte> Or(Vector256<byte> left, Vector256<byte> right)
            => SoftLanes.Join(Sse2.Or(left.Lower, right.Lower), Sse2.Or(left.Upper, right.Upper));
        public static Vector256<int> Or(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.Or(left.Lower, right.Lower), Sse2.Or(left.Upper, right.Upper));
        public static Vector256<int> Xor(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.Xor(left.Lower, right.Lower), Sse2.Xor(left.Upper, right.Upper));
        /// <summary>vpandn: ~left &amp; right.</summary>
        public static Vector256<int> AndNot(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.AndNot(left.Lower, right.Lower), Sse2.AndNot(left.Upper, right.Upper));

        public static Vector256<int> CompareEqual(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.CompareEqual(left.Lower, right.Lower), Sse2.CompareEqual(left.Upper, right.Upper));
        public static Vector256<short> CompareGreaterThan(Vector256<short> left, Vector256<short> right)
            => SoftLanes.Join(Sse2.CompareGreaterThan(left.Lower, right.Lower), Sse2.CompareGreaterThan(left.Upper, right.Upper));
        public static Vector256<int> CompareGreaterThan(Vector256<int> left, Vector256<int> right)
            => SoftLanes.Join(Sse2.CompareGreaterThan(left.Lower, right.Lower), Sse2.CompareGreaterThan(left.Upper, right.Upper));

        public static Vector256<short> ShiftLeftLogical(Vector256<short> value, byte count)
            => SoftLanes.Join(Sse2.ShiftLeftLogical(value.Lower, count), Sse2.ShiftLeftLogical(value.Upper, count));
        public static Vector256<int> ShiftLeftLogical(Vector256<int> value, byte count)
            => SoftLanes.Join(Sse2.ShiftLeftLogical(value.Lower, count), Sse2.ShiftLeftLogical(value.Upper, count));
        public static Vector256<short> ShiftRightLogical(Vector256<short> value, byte count)
            => SoftLanes.Join(Sse2.ShiftRightLogical(value.Lower, count), Sse2.ShiftRightLogical(value.Upper, count));
        public static Vector256<int> ShiftRightLogical(Vector256<int> value, byte count)
            => SoftLanes.Join(Sse2.ShiftRightLogical(value.Lower, count), Sse2.ShiftRightLogical(value.Upper, count));
        public static Vector256<short> ShiftRightArithmetic(Vector256<short> value, byte count)
            => SoftLanes.Join(Sse2.ShiftRightArithmetic(value.Lower, count), Sse2.ShiftRightArithmetic(value.Upper, count));
        public static Vector256<int> ShiftRightArithmetic(Vector256<int> value, byte count)
            => SoftLanes.Join(Sse2.ShiftRightArithmetic(value.Lower, count), Sse2.ShiftRightArithmetic(value.Upper, count));
        /// <summary>vpslldq / vpsrldq: byte shifts within each 128-bit half.</summary>
        public static Vector256<byte> ShiftLeftLogical128BitLane(Vector256<byte> value, byte numBytes)
            => SoftLanes.Join(Sse2.ShiftLeftLogical128BitLane(value.Lower, numBytes), Sse2.ShiftLeftLogical128BitLane(value.Upper, numBytes));
        public static Vector256<int> ShiftLeftLogical128BitLane(Vector256<int> value, byte numBytes)
            => SoftLanes.Join(Sse2.ShiftLeftLogical128BitLane(value.Lower, numBytes), Sse2.ShiftLeftLogical128BitLane(value.Upper, numBytes));
        public static Vector256<byte> ShiftRightLogical128BitLane(Vector256<byte> value, byte numBytes)
            => SoftLanes.Join(Sse2.ShiftRightLogical128BitLane(value.Lower, numBytes), Sse2.ShiftRightLogical128BitLane(value.Upper, numBytes));
        public static Vector256<int> ShiftRightLogical128BitLane(Vector256<int> value, byte numBytes)
            => SoftLanes.Join(Sse2.ShiftRightLogical128BitLane(value.Lower, numBytes), Sse2.ShiftRightLogical128BitLane(value.Upper, numBytes));
        /// <summary>vpalignr: palignr on each 128-bit half.</summary>
        public static Vector256<byte> AlignRight(Vector256<byte> left, Vector256<byte> right, byte mask)
            => SoftLanes.Join(Ssse3.AlignRight(left.Lower, right.Lower, mask), Ssse3.AlignRight(left.Upper, right.Upper, mask));
        public static Vector256<int> AlignRight(Vector256<int> left, Vector256<int> right, byte mask)
            => SoftLanes.Join(Ssse3.AlignRight(left.Lower, right.Lower, mask), Ssse3.AlignRight(left.Upper, right.Upper, mask));

        /// <summary>vpshuflw / vpshufhw: the same control on each 128-bit half.</summary>
        public static Vector256<short> ShuffleLow(Vector256<short> value, byte control)
            => SoftLanes.Join(Sse2.ShuffleLow(value.Lower, control), Sse2.ShuffleLow(value.Upper, control));
        public static Vector256<short> ShuffleHigh(Vector256<short> value, byte control)
            => SoftLanes.Join(Sse2.ShuffleHigh(value.Lower, control), Sse2.ShuffleHigh(value.Upper, control));
        /// <summary>vpunpcklwd / vpunpckhwd: interleaving within each 128-bit half (low: 0-3 and 8-11, high: 4-7 and 12-15).</summary>
        public static Vector256<short> UnpackLow(Vector256<short> left, Vector256<short> right)
            => SoftLanes.Join(Sse2.UnpackLow(left.Lower, right.Lower), Sse2.UnpackLow(left.Upper, right.Upper));
        public static Vector256<short> UnpackHigh(Vector256<short> left, Vector256<short> right)
            => SoftLanes.Join(Sse2.UnpackHigh(left.Lower, right.Lower), Sse2.UnpackHigh(left.Upper, right.Upper));

        /// <summary>vpermpd: lane i is value[(control &gt;&gt; 2i) &amp; 3], across the whole register.</summary>
        public static Vector256<double> Permute4x64(Vector256<double> value, byte control)
        {
            Vector256<double> r = default;
            for (var i = 0; i < 4; i++) r[i] = value[(control >> (2 * i)) & 3];
            return r;
        }
        /// <summary>vpermd / vpermps: lane i is left[control[i] &amp; 7].</summary>
        public static Vector256<int> PermuteVar8x32(Vector256<int> left, Vector256<int> control)
        {
            Vector256<int> r = default;
            for (var i = 0; i < 8; i++) r[i] = left[control[i] & 7];
            return r;
        }
        public static Vector256<float> PermuteVar8x32(Vector256<float> left, Vector256<int> control)
        {
            Vector256<float> r = default;
            for (var i = 0; i < 8; i++) r[i] = left[control[i] & 7];
            return r;
        }

        /// <summary>vpmovzxbd: the lower eight bytes, zero-extended.</summary>
        public static Vector256<int> ConvertToVector256Int32(Vector128<byte> value)
        {
            Vector256<int> r = default;
            for (var i = 0; i < 8; i++) r[i] = value[i];
            return r;
        }

        /// <summary>Gathers: lane i is read at (byte*)baseAddress + index[i] * scale; scale must be 1, 2, 4 or 8.</summary>
        public static unsafe Vector128<int> GatherVector128(int* baseAddress, Vector128<int> index, byte scale)
        {
            var b = (byte*)baseAddress;
            var s = Scale(scale);
            Vector128<int> r = default;
            for (var i = 0; i < 4; i++) r[i] = Unsafe.ReadUnaligned<int>(b + index[i] * s);
            return r;
        }
        public static unsafe Vector128<float> GatherVector128(float* baseAddress, Vector128<int> index, byte scale)
        {
            var b = (byte*)baseAddress;
            var s = Scale(scale);
            Vector128<float> r = default;
            for (var i = 0; i < 4; i++) r[i] = Unsafe.ReadUnaligned<float>(b + index[i] * s);
            return r;
        }
        public static unsafe Vector256<int> GatherVector256(int* baseAddress, Vector256<int> index, byte scale)
        {
            var b = (byte*)baseAddress;
            var s = Scale(scale);
            Vector256<int> r = default;
            for (var i = 0; i < 8; i++) r[i] = Unsafe.ReadUnaligned<int>(b + index[i] * s);
            return r;
        }
        public static unsafe Vector256<float> GatherVector256(float* baseAddress, Vector256<int> index, byte scale)
        {
            var b = (byte*)baseAddress;
            var s = Scale(scale);
            Vector256<float> r = default;
            for (var i = 0; i < 8; i++) r[i] = Unsafe.ReadUnaligned<float>(b + index[i] * s);
            return r;
        }
        public static unsafe Vector256<double> GatherVector256(double* baseAddress, Vector128<int> index, byte scale)
        {
            var b = (byte*)baseAddress;
            var s = Scale(scale);
            Vector256<double> r = default;
            for (var i = 0; i < 4; i++) r[i] = Unsafe.ReadUnaligned<double>(b + index[i] * s);
            return r;
        }
        private static long Scale(byte scale)
            => scale == 1 || scale == 2 || scale == 4 || scale == 8 ? scale : throw new ArgumentOutOfRangeException(nameof(scale));
    }

    /// <summary>a*b+c with one rounding on the hardware; here float goes through double (exact product, rounded twice at worst) and
    /// double is a*b+c in double.</summary>
    public abstract class Fma : Avx
    {
        public static Vector128<float> MultiplyAdd(Vector128<float> a, Vector128<float> b, Vector128<float> c)
        {
            for (var i = 0; i < 4; i++) a[i] = (float)((double)a[i] * b[i] + c[i]);
            return a;
        }
        public static Vector128<double> MultiplyAdd(Vector128<double> a, Vector128<double> b, Vector128<double> c)
        {
            // This rounds twice, once for the product and once for the sum, while the vfmadd
            // instruction rounds once. The same holds for MultiplySubtract and MultiplyAddNegated
            // below and for the 256-bit double forms built on them. Results can differ most where
            // a*b and c nearly cancel. For example, with c set to minus the rounded a*b, this
            // gives 0, while the fused instruction gives the rounding error of a*b.
            for (var i = 0; i < 2; i++) a[i] = a[i] * b[i] + c[i];
            return a;
        }
        /// <summary>a*b-c.</summary>
        public static Vector128<float> MultiplySubtract(Vector128<float> a, Vector128<float> b, Vector128<float> c)
        {
            for (var i = 0; i < 4; i++) a[i] = (float)((double)a[i] * b[i] - c[i]);
            return a;
        }
        public static Vector128<double> MultiplySubtract(Vector128<double> a, Vector128<double> b, Vector128<double> c)
        {
            for (var i = 0; i < 2; i++) a[i] = a[i] * b[i] - c[i];
            return a;
        }
        /// <summary>-(a*b)+c.</summary>
        public static Vector128<float> MultiplyAddNegated(Vector128<float> a, Vector128<float> b, Vector128<float> c)
        {
            for (var i = 0; i < 4; i++) a[i] = (float)(c[i] - (double)a[i] * b[i]);
            return a;
        }
        public static Vector128<double> MultiplyAddNegated(Vector128<double> a, Vector128<double> b, Vector128<double> c)
        {
            for (var i = 0; i < 2; i++) a[i] = c[i] - a[i] * b[i];
            return a;
        }
        public static Vector256<float> MultiplyAdd(Vector256<float> a, Vector256<float> b, Vector256<float> c)
            => SoftLanes.Join(MultiplyAdd(a.Lower, b.Lower, c.Lower), MultiplyAdd(a.Upper, b.Upper, c.Upper));
        public static Vector256<double> MultiplyAdd(Vector256<double> a, Vector256<double> b, Vector256<double> c)
            => SoftLanes.Join(MultiplyAdd(a.Lower, b.Lower, c.Lower), MultiplyAdd(a.Upper, b.Upper, c.Upper));
        public static Vector256<float> MultiplySubtract(Vector256<float> a, Vector256<float> b, Vector256<float> c)
            => SoftLanes.Join(MultiplySubtract(a.Lower, b.Lower, c.Lower), MultiplySubtract(a.Upper, b.Upper, c.Upper));
        public static Vector256<double> MultiplySubtract(Vector256<double> a, Vector256<double> b, Vector256<double> c)
            => SoftLanes.Join(MultiplySubtract(a.Lower, b.Lower, c.Lower), MultiplySubtract(a.Upper, b.Upper, c.Upper));
    }
}
namespace System.Runtime.Intrinsics.Arm
{
    /// <summary>Present so that the using lines bind; nothing here calls it.</summary>
    public abstract class ArmBase { }
}
