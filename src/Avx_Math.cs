/*
 * Static SIMD helpers for 256-bit vectors, covering gathers, remainders, byte and bit shifts,
 * multiply-add, horizontal reductions, width and type conversions, min/max and clamping, and bulk
 * copies between pointers or arrays and vector arrays. Most methods test Avx2 or Fma support at
 * run time. Without it they split the vector into two 128-bit halves, run the Sse2_Math
 * counterpart on each half and rejoin them with the To_int, To_short or To_byte concatenation
 * helpers. Plain AVX instructions run with no check, so every method needs AVX hardware. The class
 * keeps no state, and the pointer methods move 32 bytes per vector with no bounds checks, so
 * callers must size every buffer.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace N_88Grph;

internal class Avx_Math
{
    // AVX
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<float> Inverse(Vector256<float> val)
        => Avx.Reciprocal(val);

    #region Gather

    // Gather
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector128<float> Gather(float* pt, Vector128<int> ind)
    {
        // With AVX2 a single hardware gather loads pt[ind[i]] into each of the four lanes. The
        // scale of 4 bytes turns each index into a byte offset that matches the float size.
        // Indices are never range-checked on either path, so each one must point into readable
        // memory.
        if (Avx2.IsSupported)
        {
            return Avx2.GatherVector128(pt, ind, sizeof(int));
        }

        // The fallback spills the four indices to a stack buffer and reads each element through
        // ordinary pointer indexing. For example, ind (3,0,0,1) yields (pt[3], pt[0], pt[0],
        // pt[1]), the same result the gather gives.
        int* indPt = stackalloc int[4];
        Sse2.Store(indPt, ind);
        return Vector128.Create(pt[*indPt], pt[*(indPt + 1)], pt[*(indPt + 2)], pt[*(indPt + 3)]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector128<int> Gather(int* pt, Vector128<int> ind)
    {
        // Works like the float overload. A repeated index simply loads the same int into several
        // lanes.
        if (Avx2.IsSupported)
        {
            return Avx2.GatherVector128(pt, ind, sizeof(int));
        }

        int* indPt = stackalloc int[4];
        Sse2.Store(indPt, ind);
        return Vector128.Create(pt[*indPt], pt[*(indPt + 1)], pt[*(indPt + 2)], pt[*(indPt + 3)]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<double> Gather(double* pt, Vector128<int> ind)
    {
        if (Avx2.IsSupported)
        {
            // Four 32-bit indices choose four doubles, and the scale of 8 bytes means index 2
            // reads from byte offset 16.
            return Avx2.GatherVector256(pt, ind, sizeof(double));
        }

        // The fallback only has to store four indices, because the result still has just four
        // double lanes.
        int* indPt = stackalloc int[4];
        Sse2.Store(indPt, ind);
        return Vector256.Create(pt[*indPt], pt[*(indPt + 1)], pt[*(indPt + 2)], pt[*(indPt + 3)]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<int> Gather(int* pt, Vector256<int> ind)
    {
        // Eight indices select eight ints. The scale of 4 bytes matches sizeof(int).
        if (Avx2.IsSupported)
        {
            return Avx2.GatherVector256(pt, ind, sizeof(int));
        }

        // The fallback spills all eight indices to the stack with one 256-bit store and then reads
        // each element separately.
        int* indPt = stackalloc int[8];
        Avx.Store(indPt, ind);
        return Vector256.Create(pt[*indPt], pt[*(indPt + 1)], pt[*(indPt + 2)], pt[*(indPt + 3)], pt[*(indPt + 4)], pt[*(indPt + 5)], pt[*(indPt + 6)], pt[*(indPt + 7)]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<float> Gather(float* pt, Vector256<int> ind)
    {
        if (Avx2.IsSupported)
        {
            // Eight float lanes are loaded. The scale is sizeof(int), which is also the size of a
            // float.
            return Avx2.GatherVector256(pt, ind, sizeof(int));
        }

        // Same eight-index spill as the int overload, this time reading floats.
        int* indPt = stackalloc int[8];
        Avx.Store(indPt, ind);
        return Vector256.Create(pt[*indPt], pt[*(indPt + 1)], pt[*(indPt + 2)], pt[*(indPt + 3)], pt[*(indPt + 4)], pt[*(indPt + 5)], pt[*(indPt + 6)], pt[*(indPt + 7)]);
    }

    #endregion

    #region Amari

    /// <summary>
    /// Computes the integer remainder waru - trunc(waru/warareru)*warareru per lane, dividing in
    /// double so no integer divide is needed. For 7 and 3 the quotient 2.33 truncates to 2, giving
    /// 7-6=1. For -7 and 3 it gives -1, so the sign follows the dividend like the % operator. A
    /// zero divisor leaves waru unchanged: the infinite or NaN quotient truncates to int.MinValue,
    /// and that times zero is 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<int> Amari_avx(Vector128<int> waru, Vector128<int> warareru) => Sse2.Subtract(waru, Sse41.MultiplyLow(To_int(Avx.Divide(To_dou(waru), To_dou(warareru))), warareru));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> Amari(Vector256<double> waru, Vector256<double> warareru)
    {
        // Gives the remainder as the fractional part of the quotient times the divisor. For 7.5
        // and 2: 3.75 - 3 = 0.75, and 0.75*2 = 1.5. For -7.5 it gives -1.5. The truncation goes
        // through a 32-bit int conversion, so each quotient must fit in int.
        var div = Avx.Divide(waru, warareru);
        return Avx.Multiply(Avx.Subtract(div, To_dou(To_int(div))), warareru);
    }
    #endregion

    #region Shift

    // シフト演算。byte単位で動くだけなので注意。
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_right_loop_byte(Vector256<int> val, byte shift)
    {
        // AlignRight of val with itself rotates the bytes of each 128-bit lane separately, toward
        // element 0, by shift bytes. For ints, shift 4 turns lane [a,b,c,d] into [b,c,d,a]. Bytes
        // never move between the two lanes. Both paths agree for shift 0 to 15.
        if (Avx2.IsSupported)
        {
            return Avx2.AlignRight(val, val, shift);
        }

        // Rebuilds the rotation from two zero-filling shifts. With shift 4, the right shift gives
        // [b,c,d,0] and the left shift by 12 gives [0,0,0,a], and OR merges them into [b,c,d,a].
        // With shift 0, the left shift by 16 clears everything and the right shift returns val
        // unchanged.
        var l = Avx_Math.Shift_log_left_byte(val, (byte)(16 - shift));
        var r = Avx_Math.Shift_log_right_byte(val, shift);
        return Avx_Math.Or(l, r);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_log_right_byte(Vector256<int> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Shifts each 128-bit lane right by shift bytes with zero fill, and each lane is
            // handled on its own. Because of this, the fallback can shift the lower and upper
            // halves separately and get the same result.
            return Avx2.ShiftRightLogical128BitLane(val, shift);
        }

        return Avx_Math.To_int(Sse2_Math.Shift_log_right_byte(val.GetLower(), shift), Sse2_Math.Shift_log_right_byte(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_log_left_byte(Vector256<int> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Per-lane byte shift toward the high end with zero fill. Bytes shifted out of the
            // lower lane are dropped; they never enter the upper lane.
            return Avx2.ShiftLeftLogical128BitLane(val, shift);
        }

        return Avx_Math.To_int(Sse2_Math.Shift_log_left_byte(val.GetLower(), shift), Sse2_Math.Shift_log_left_byte(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> Shift_right_loop_byte(Vector256<byte> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Same per-lane rotation as the int overload, applied to bytes. For example, shift 1
            // turns lane bytes b0..b15 into b1..b15,b0.
            return Avx2.AlignRight(val, val, shift);
        }

        // The fallback combines a left shift by 16-shift and a right shift by shift with OR,
        // exactly as the int overload does.
        var l = Avx_Math.Shift_log_left_byte(val, (byte)(16 - shift));
        var r = Avx_Math.Shift_log_right_byte(val, shift);
        return Avx_Math.Or(l, r);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> Shift_log_right_byte(Vector256<byte> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            return Avx2.ShiftRightLogical128BitLane(val, shift);
        }

        return Avx_Math.To_byte(Sse2_Math.Shift_log_right_byte(val.GetLower(), shift), Sse2_Math.Shift_log_right_byte(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> Shift_log_left_byte(Vector256<byte> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            return Avx2.ShiftLeftLogical128BitLane(val, shift);
        }

        return Avx_Math.To_byte(Sse2_Math.Shift_log_left_byte(val.GetLower(), shift), Sse2_Math.Shift_log_left_byte(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_ari_div(Vector256<int> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Shifts each int right by shift bits and copies the sign bit in, which divides by
            // 2^shift rounding toward negative infinity. So -5 with shift 1 gives -3, not the -2
            // that integer division would give.
            return Avx2.ShiftRightArithmetic(val, shift);
        }

        return Avx_Math.To_int(Sse2_Math.Shift_ari_div(val.GetLower(), shift), Sse2_Math.Shift_ari_div(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> Shift_ari_div(Vector256<short> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Same sign-copying shift on sixteen shorts. For example, -8 with shift 2 gives -2.
            return Avx2.ShiftRightArithmetic(val, shift);
        }

        return Avx_Math.To_short(Sse2_Math.Shift_ari_div(val.GetLower(), shift), Sse2_Math.Shift_ari_div(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_log_div(Vector256<int> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Shifts in zeros regardless of sign, so the ints behave as unsigned. For example, -1
            // with shift 1 gives 0x7FFFFFFF.
            return Avx2.ShiftRightLogical(val, shift);
        }

        return Avx_Math.To_int(Sse2_Math.Shift_log_div(val.GetLower(), shift), Sse2_Math.Shift_log_div(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> Shift_log_div(Vector256<short> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Zero-filling shift on shorts. For example, -1 (0xFFFF) with shift 1 gives 0x7FFF.
            return Avx2.ShiftRightLogical(val, shift);
        }

        return Avx_Math.To_short(Sse2_Math.Shift_log_div(val.GetLower(), shift), Sse2_Math.Shift_log_div(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Shift_log_mul(Vector256<int> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Multiplies by 2^shift and drops any bits pushed past the top. For example,
            // 0x40000000 with shift 1 gives int.MinValue.
            return Avx2.ShiftLeftLogical(val, shift);
        }

        return Avx_Math.To_int(Sse2_Math.Shift_log_mul(val.GetLower(), shift), Sse2_Math.Shift_log_mul(val.GetUpper(), shift));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> Shift_log_mul(Vector256<short> val, byte shift)
    {
        if (Avx2.IsSupported)
        {
            // Left shift on each short. For example, 0x4000 with shift 1 gives short.MinValue.
            return Avx2.ShiftLeftLogical(val, shift);
        }

        return Avx_Math.To_short(Sse2_Math.Shift_log_mul(val.GetLower(), shift), Sse2_Math.Shift_log_mul(val.GetUpper(), shift));
    }
    #endregion // Shift

    #region 演算

    /// <summary>
    /// [(mula*mulb)-sub]
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> MultiplySubtract(Vector256<double> mula, Vector256<double> mulb, Vector256<double> sub)
    {
        if (Fma.IsSupported)
        {
            // FMA rounds a*b-c only once. The fallback rounds the product first and then the
            // difference, so the two paths can differ in the last bit.
            return Fma.MultiplySubtract(mula, mulb, sub);
        }
        else
        {
            return Avx.Subtract(Avx.Multiply(mula, mulb), sub);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> MultiplySubtract(Vector256<float> mula, Vector256<float> mulb, Vector256<float> sub)
    {
        if (Fma.IsSupported)
        {
            // Float version of the same single-rounding versus double-rounding split.
            return Fma.MultiplySubtract(mula, mulb, sub);
        }
        else
        {
            return Avx.Subtract(Avx.Multiply(mula, mulb), sub);
        }
    }

    /// <summary>
    /// [(mula*mulb)+add]
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> MultiplyAdd(Vector256<double> mula, Vector256<double> mulb, Vector256<double> add)
    {
        if (Fma.IsSupported)
        {
            // Fused a*b+c with one rounding. The fallback rounds twice, so results can differ
            // slightly between machines with and without FMA.
            return Fma.MultiplyAdd(mula, mulb, add);
        }
        else
        {
            return Avx.Add(Avx.Multiply(mula, mulb), add);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> MultiplyAdd(Vector256<float> mula, Vector256<float> mulb, Vector256<float> add)
    {
        if (Fma.IsSupported)
        {
            // Float fused multiply-add with the same fallback behavior.
            return Fma.MultiplyAdd(mula, mulb, add);
        }
        else
        {
            return Avx.Add(Avx.Multiply(mula, mulb), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> HorizontalMultiply(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // The two permutes build [v0,v2,v0,v2] and [v1,v3,v1,v3], so the product is [v0*v1,
            // v2*v3, v0*v1, v2*v3]. For input 1 2 3 4 this gives 2 12 2 12.
            return Avx.Multiply(Avx2.Permute4x64(val, 0b_10_00_10_00), Avx2.Permute4x64(val, 0b_11_01_11_01));
        }
        else
        {
            // Shuffle control 0b0101 swaps neighbours within each lane, giving [v1,v0,v3,v2]. The
            // products in elements 0 and 2 are then repeated to match the AVX2 layout.
            var tmp = Avx.Multiply(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            var v0 = tmp.ToScalar();
            var v2 = tmp.GetElement(2);
            return Vector256.Create(v0, v2, v0, v2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<double> HorizontalMultiply_To128(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Same pairing as HorizontalMultiply, keeping only the lower half (v0*v1, v2*v3).
            return Avx.Multiply(Avx2.Permute4x64(val, 0b_10_00_10_00), Avx2.Permute4x64(val, 0b_11_01_11_01)).GetLower();
        }
        else
        {
            var tmp = Avx.Multiply(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            return Vector128.Create(tmp.ToScalar(), tmp.GetElement(2));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> HorizontalDivide(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Divides each even element by the odd element after it. For input 8 2 9 3 the result
            // is [4, 3, 4, 3]. Division by zero follows IEEE rules.
            return Avx.Divide(
                Avx2.Permute4x64(val, 0b_10_00_10_00), // 0, 2, 0, 2
                Avx2.Permute4x64(val, 0b_11_01_11_01) // 1, 3, 1, 3
                );
        }
        else
        {
            // val divided by its neighbour-swapped copy is [v0/v1, v1/v0, v2/v3, v3/v2]. Only
            // elements 0 and 2 are kept, so the reversed quotients are thrown away.
            var tmp = Avx.Divide(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            var v0 = tmp.ToScalar();
            var v2 = tmp.GetElement(2);
            return Vector256.Create(v0, v2, v0, v2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<double> HorizontalDivide_To128(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Returns (v0/v1, v2/v3) as a 128-bit vector.
            return Avx.Divide(Avx2.Permute4x64(val, 0b_10_00_10_00), Avx2.Permute4x64(val, 0b_11_01_11_01)).GetLower();
        }
        else
        {
            var tmp = Avx.Divide(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            return Vector128.Create(tmp.ToScalar(), tmp.GetElement(2));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> HorizontalAdd(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // The permutes give [v0,v1,v0,v1] and [v2,v3,v2,v3], and the lane-wise hadd turns
            // these into [v0+v1, v2+v3, v0+v1, v2+v3]. For 1 2 3 4 the result is 3 7 3 7.
            return Avx.HorizontalAdd(Avx2.Permute4x64(val, 0b_01_00_01_00), Avx2.Permute4x64(val, 0b_11_10_11_10));
        }
        else
        {
            // Adding the neighbour-swapped copy puts v0+v1 in element 0 and v2+v3 in element 2.
            // Those two sums are then repeated.
            var tmp = Avx.Add(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            var v0 = tmp.ToScalar();
            var v2 = tmp.GetElement(2);
            return Vector256.Create(v0, v2, v0, v2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<double> HorizontalAdd_To128(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Adds the even elements to the odd ones and keeps the lower half, giving (v0+v1,
            // v2+v3).
            return Avx.Add(Avx2.Permute4x64(val, 0b_10_00_10_00), Avx2.Permute4x64(val, 0b_11_01_11_01)).GetLower();
        }
        else
        {
            var tmp = Avx.Add(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            return Vector128.Create(tmp.ToScalar(), tmp.GetElement(2));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> HorizontalSubtract(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Same permute trick as HorizontalAdd, but with hsub, giving [v0-v1, v2-v3, v0-v1,
            // v2-v3]. For 1 2 3 4 this is -1 -1 -1 -1.
            return Avx.HorizontalSubtract(Avx2.Permute4x64(val, 0b_01_00_01_00), Avx2.Permute4x64(val, 0b_11_10_11_10));
        }
        else
        {
            // val minus its swapped copy has v0-v1 in element 0 and v2-v3 in element 2. Elements 1
            // and 3, which hold the reversed differences, are dropped.
            var tmp = Avx.Subtract(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            var v0 = tmp.ToScalar();
            var v2 = tmp.GetElement(2);
            return Vector256.Create(v0, v2, v0, v2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<double> HorizontalSubtract_To128(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Returns (v0-v1, v2-v3). Like the other versions, the even element is the minuend.
            return Avx.Subtract(Avx2.Permute4x64(val, 0b_10_00_10_00), Avx2.Permute4x64(val, 0b_11_01_11_01)).GetLower();
        }
        else
        {
            var tmp = Avx.Subtract(val, Avx.Shuffle(val, val, 0b_00_00_01_01));
            return Vector128.Create(tmp.ToScalar(), tmp.GetElement(2));
        }
    }

    // 1 2 3 4 を　4 6 4 6 に
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector256<double> HorizontalAdd_atOnce_Avx2(Vector256<double> val)
    {
        // Permute 0b_01_00_11_10 selects [v2,v3,v0,v1], so each element gets added to the element
        // two places away.
        return Avx.Add(Avx2.Permute4x64(val, 0b_01_00_11_10), val);
    }

    // 4 6 4 6 を　10 10 10 10 に
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector256<double> HorizontalAdd_Twice_Avx2(Vector256<double> val)
    {
        // Permute 0b_10_11_00_01 swaps neighbours to [w1,w0,w3,w2], so adding it leaves the total
        // in every element.
        return Avx.Add(Avx2.Permute4x64(val, 0b_10_11_00_01), val);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector256<double> HorizontalSubtract_atOnce_Avx2(Vector256<double> val)
    {
        // Subtracts the input from its half-swapped copy, giving [v2-v0, v3-v1, v0-v2, v1-v3]. The
        // signs are reversed relative to the add version.
        return Avx.Subtract(Avx2.Permute4x64(val, 0b_01_00_11_10), val);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector256<double> HorizontalSubtract_Twice_Avx2(Vector256<double> val)
    {
        // Element 0 becomes w1-w0. After the first step that equals v0-v1-v2+v3, so for 1 2 3 4
        // the steps give [2,2,-2,-2] and then 0.
        return Avx.Subtract(Avx2.Permute4x64(val, 0b_10_11_00_01), val);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double HorizontalAdd_All(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Sums as (v0+v2)+(v1+v3). The fallback adds within each half first, so the two paths
            // may round differently in the last bit.
            return HorizontalAdd_Twice_Avx2(HorizontalAdd_atOnce_Avx2(val)).ToScalar();
        }
        else
        {
            return Sse2_Math.HorizontalAdd(val.GetLower()) + Sse2_Math.HorizontalAdd(val.GetUpper());
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double HorizontalSubtract_All(Vector256<double> val)
    {
        if (Avx2.IsSupported)
        {
            // Element 0 of the two-step chain gives v0-v1-v2+v3. The fallback instead combines the
            // Sse2_Math.HorizontalSubtract results of the two halves.
            return HorizontalSubtract_Twice_Avx2(HorizontalSubtract_atOnce_Avx2(val)).ToScalar();
        }
        else
        {
            return Sse2_Math.HorizontalSubtract(val.GetLower()) - Sse2_Math.HorizontalSubtract(val.GetUpper());
        }
    }
    #endregion

    #region To

    /// <summary>
    /// Pure concatenation: low becomes elements 0-7 and hi becomes elements 8-15, and no values
    /// change.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> To_short(Vector128<short> low, Vector128<short> hi)
        => low.ToVector256().WithUpper(hi);

    // Saturated shorts of the eight ints fill the lower half; the upper half is zero.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> To_short(Vector256<int> val)
    {
        // The mask takes shorts 0-3 from the conversion of ints 0-3 and shorts 4-7 from the
        // conversion of ints 4-7, so the eight results stay in input order.
        var and = Vector128.Create((short)-1, -1, -1, -1, 0, 0, 0, 0);
        var lo = val.GetLower();
        var hi = val.GetUpper();
        return To_short(
                    Sse2.Or(Sse2.And(and, Sse2_Math.To_short(lo)), Sse2.AndNot(and, Sse2_Math.To_short(hi))),
                    new Vector128<short>()
                    );
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<byte> To_byte(Vector256<int> low, Vector256<int> hi)
    {
        // Reinterprets each int as four little-endian bytes, so byte 0 of each int is its lowest 8
        // bits.
        var lo = Vector256.AsByte(low);
        var hi2 = Vector256.AsByte(hi);
        // Each pshufb picks bytes 0, 4, 8 and 12, the low byte of four ints, into its own quarter
        // of the result. Index 128 has the high bit set, which writes zero. OR merges the four
        // quarters, so the sixteen ints are truncated rather than saturated; for example, 300
        // becomes 44. This path uses SSSE3 with no check.
        return Sse2.Or(Sse2.Or(Sse2.Or(
                Ssse3.Shuffle(lo.GetLower(), Vector128.Create((byte)0, 4, 8, 12, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128)),
                Ssse3.Shuffle(lo.GetUpper(), Vector128.Create((byte)128, 128, 128, 128, 0, 4, 8, 12, 128, 128, 128, 128, 128, 128, 128, 128))),
                Ssse3.Shuffle(hi2.GetLower(), Vector128.Create((byte)128, 128, 128, 128, 128, 128, 128, 128, 0, 4, 8, 12, 128, 128, 128, 128))),
                Ssse3.Shuffle(hi2.GetUpper(), Vector128.Create((byte)128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 0, 4, 8, 12)));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> To_byte(Vector256<int> low2, Vector256<int> low1, Vector256<int> hi1, Vector256<int> hi2)
    {
        // Each group of four 128-bit pieces becomes one 128-bit byte vector through
        // Sse2_Math.To_byte. low2 and low1 fill bytes 0-15, and hi1 and hi2 fill bytes 16-31.
        return To_byte(Sse2_Math.To_byte(low2.GetLower(), low2.GetUpper(), low1.GetLower(), low1.GetUpper()), Sse2_Math.To_byte(hi1.GetLower(), hi1.GetUpper(), hi2.GetLower(), hi2.GetUpper()));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> To_byte(ReadOnlySpan<Vector256<int>> vec)
    {
        // The span needs at least four vectors, since the span indexer throws for indices 0-3
        // otherwise. Elements 0 and 1 fill the lower 16 bytes and elements 2 and 3 fill the upper
        // 16.
        return To_byte(Sse2_Math.To_byte(vec[0].GetLower(), vec[0].GetUpper(), vec[1].GetLower(), vec[1].GetUpper()), Sse2_Math.To_byte(vec[2].GetLower(), vec[2].GetUpper(), vec[3].GetLower(), vec[3].GetUpper()));
    }

    // high bit is removed
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> To_byte(Vector256<short> val)
    {
        // The mask keeps bytes 0-7 from the conversion of shorts 0-7 and bytes 8-15 from that of
        // shorts 8-15. The upper 128 bits of the result are zero.
        var and = Vector128.Create((byte)0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0, 0, 0);
        var lo = val.GetLower();
        var hi = val.GetUpper();
        return To_byte(
            Sse2.Or(Sse2.And(and, Sse2_Math.To_byte(lo)), Sse2.AndNot(and, Sse2_Math.To_byte(hi))),
            new Vector128<byte>());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> To_byte(Vector128<byte> low, Vector128<byte> hi)
        => low.ToVector256().WithUpper(hi);


    /// <summary>
    /// Truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2. NaN or values outside the int
    /// range become int.MinValue, the x86 integer-indefinite value. Four doubles yield four ints.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<int> To_int(Vector256<double> val)
            => Avx.ConvertToVector128Int32WithTruncation(val);

    /// <summary>
    /// Same truncation rules, applied to eight floats.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> To_int(Vector256<float> val)
            => Avx.ConvertToVector256Int32WithTruncation(val);

    // high 16 bit is removed
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void To_int_2(Vector256<short> val, Vector256<int>* low, Vector256<int>* hi)
    {
        // Sign-extends sixteen shorts into two vectors of eight ints. low receives shorts 0-7 and
        // hi receives shorts 8-15.
        if (Avx2.IsSupported)
        {
            // 負の数の場合上位16bitをりセットするために必要
            var sub = Avx2.CompareGreaterThan(new Vector256<short>(), val);

            // The unpacks interleave each short with its mask word within each 128-bit lane. The
            // mask word becomes the upper 16 bits, so -2 (0xFFFE) followed by 0xFFFF reads as int
            // -2. Because unpack works per lane, lo holds shorts 0-3 and 8-11 and hi1 holds shorts
            // 4-7 and 12-15. The two To_int calls that follow restore the input order.
            var lo = Avx2.UnpackLow(val, sub).AsInt32();
            var hi1 = Avx2.UnpackHigh(val, sub).AsInt32();

            *low = To_int(lo.GetLower(), hi1.GetLower());
            *hi = To_int(lo.GetUpper(), hi1.GetUpper());
        }
        else
        {
            // Two-slot stack buffer filled by Sse2_Math.To_int_2. It is reused for the upper half
            // only after the lower result has already been written to *low.
            var vec_tmp = stackalloc Vector128<int>[2];
            var v1 = vec_tmp + 1;
            Sse2_Math.To_int_2(val.GetLower(), vec_tmp, v1);
            *low = To_int(vec_tmp[0], vec_tmp[1]);
            Sse2_Math.To_int_2(val.GetUpper(), vec_tmp, v1);
            *hi = To_int(vec_tmp[0], vec_tmp[1]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void To_int_4(Vector256<byte> val, Vector256<int>* low2, Vector256<int>* low1, Vector256<int>* hi1, Vector256<int>* hi2)
    {
        if (Avx2.IsSupported)
        {
            // ConvertToVector256Int32 on bytes zero-extends the first 8 bytes. So low2 gets bytes
            // 0-7, and 255 becomes 255, never -1.
            var lo = val.GetLower();
            *low2 = Avx2.ConvertToVector256Int32(lo);
            // Shifting right by 8 bytes moves bytes 8-15 to the front for the second conversion.
            // In the same way, hi1 and hi2 receive bytes 16-23 and 24-31.
            lo = Sse2_Math.Shift_log_right_byte(lo, 8);
            *low1 = Avx2.ConvertToVector256Int32(lo);

            var hi = val.GetUpper();
            *hi1 = Avx2.ConvertToVector256Int32(hi);
            hi = Sse2_Math.Shift_log_right_byte(hi, 8);
            *hi2 = Avx2.ConvertToVector256Int32(hi);
        }
        else
        {
            // The fallback asks Sse2_Math.To_int_4 for four 128-bit int vectors per half and pairs
            // them into 256-bit outputs in the same order as the AVX2 path.
            var vec_tmp = stackalloc Vector128<int>[4];
            Sse2_Math.To_int_4(val.GetLower(), vec_tmp);
            *low2 = To_int(vec_tmp[0], vec_tmp[1]);
            *low1 = To_int(vec_tmp[2], vec_tmp[3]);

            Sse2_Math.To_int_4(val.GetUpper(), vec_tmp);
            *hi1 = To_int(vec_tmp[0], vec_tmp[1]);
            *hi2 = To_int(vec_tmp[2], vec_tmp[3]);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void To_int_4(Vector256<byte> val, ref Span<Vector256<int>> vec)
    {
        // Same widening as the pointer overload, written into vec[0] to vec[3]. The span must hold
        // at least four vectors.
        if (Avx2.IsSupported)
        {
            var lo = val.GetLower();
            vec[0] = Avx2.ConvertToVector256Int32(lo);
            lo = Sse2_Math.Shift_log_right_byte(lo, 8);
            vec[1] = Avx2.ConvertToVector256Int32(lo);

            var hi = val.GetUpper();
            vec[2] = Avx2.ConvertToVector256Int32(hi);
            hi = Sse2_Math.Shift_log_right_byte(hi, 8);
            vec[3] = Avx2.ConvertToVector256Int32(hi);
        }
        else
        {
            var vec_tmp = stackalloc Vector128<int>[4];
            Sse2_Math.To_int_4(val.GetLower(), vec_tmp);
            vec[0] = To_int(vec_tmp[0], vec_tmp[1]);
            vec[1] = To_int(vec_tmp[2], vec_tmp[3]);

            Sse2_Math.To_int_4(val.GetUpper(), vec_tmp);
            vec[2] = To_int(vec_tmp[0], vec_tmp[1]);
            vec[3] = To_int(vec_tmp[2], vec_tmp[3]);
        }

    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    // high 16 bit is removed
    public static unsafe Vector256<int> To_int(Vector256<short> val)
    {
        // Converts only shorts 0-7, sign-extended, to eight ints. The upper 128 bits of val are
        // ignored.
        if (Avx2.IsSupported)
        {
            // 負の数の場合上位16bitをりセットするために必要
            var sub = Avx2.CompareGreaterThan(new Vector256<short>(), val);

            var lo = Avx2.UnpackLow(val, sub).AsInt32();
            var hi1 = Avx2.UnpackHigh(val, sub).AsInt32();

            return To_int(lo.GetLower(), hi1.GetLower());
        }
        else
        {
            // The fallback widens only the lower half; both buffer slots become the result.
            var vec_tmp = stackalloc Vector128<int>[2];
            Sse2_Math.To_int_2(val.GetLower(), vec_tmp, vec_tmp + 1);
            return To_int(*vec_tmp, vec_tmp[1]);
        }
    }

    /// <summary>
    /// ToVector256 zeroes the upper four ints.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> To_int(Vector128<int> val)
        => val.ToVector256();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> To_int(Vector128<int> low, Vector128<int> hi)
        => low.ToVector256().WithUpper(hi);

    // 下位2ビットをCopyして下位4ビットを作る
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> To_int_lowlow(Vector128<int> val)
        => val.ToVector256().WithUpper(val);

    /// <summary>
    /// Narrows four doubles to floats using the current rounding mode, which is round-to-nearest by
    /// default.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector128<float> To_flo(Vector256<double> val)
            => Avx.ConvertToVector128Single(val);

    /// <summary>
    /// Ints above 2^24 in magnitude may not be exact as floats. For example, 16777217 becomes
    /// 16777216.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> To_flo(Vector256<int> val)
            => Avx.ConvertToVector256Single(val);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> To_flo(Vector128<float> low, Vector128<float> hi)
        => low.ToVector256().WithUpper(hi);

    // 下位2要素を2つのディスパッチへ変換
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> To_float_lowlow(Vector128<float> val)
        => val.ToVector256().WithUpper(val);

    /// <summary>
    /// Every int fits exactly in a double, so this widening is exact.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> To_dou(Vector128<int> val)
            => Avx.ConvertToVector256Double(val);

    /// <summary>
    /// Float to double is always exact.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> To_dou(Vector128<float> val)
            => Avx.ConvertToVector256Double(val);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> To_dou(Vector128<double> low, Vector128<double> hi)
        => low.ToVector256().WithUpper(hi);

    // 下位2要素を2つのディスパッチへ変換
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> To_dou_lowlow(Vector128<double> val)
        => val.ToVector256().WithUpper(val);
    #endregion To

    #region Max・Min
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Max_one(Vector256<double> vec)
    {
        // Max with the half-swapped copy, then max with the neighbour-swapped copy, leaves the
        // largest value in every element. Element 0 is returned.
        if (Avx2.IsSupported)
        {
            var vec1 = Avx.Max(vec, Avx2.Permute4x64(vec, 0b_01_00_11_10));
            var vec2 = Avx.Max(vec1, Avx2.Permute4x64(vec1, 0b_10_11_00_01));
            return vec2.ToScalar();
        }
        else
        {
            return Math.Max(Sse2_Math.Max_one(vec.GetLower()), Sse2_Math.Max_one(vec.GetUpper()));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Max_one(Vector256<float> vec)
    {
        if (Avx2.IsSupported)
        {
            // The index vector 4..7,0..3 swaps the 128-bit halves, so preMax holds the lane-wise
            // maximum of the two halves.
            var preMax = Avx.Max(vec, Avx2.PermuteVar8x32(vec, Vector256.Create(0b_100, 0b_101, 0b_110, 0b_111, 0b_000, 0b_001, 0b_010, 0b_011))).GetLower();
            // Shuffle 0b_01_00_11_10 pairs each element with the one two places away, and
            // 0b_00_01_10_11 then reverses the order. Together they bring the overall maximum into
            // element 0.
            var max1 = Sse.Max(preMax, Sse.Shuffle(preMax, preMax, 0b_01_00_11_10));
            var max2 = Sse.Max(max1, Sse.Shuffle(max1, max1, 0b_00_01_10_11));
            return max2.ToScalar();
        }
        else
        {
            return Math.Max(Sse2_Math.Max_one(vec.GetLower()), Sse2_Math.Max_one(vec.GetUpper()));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Max_one(Vector256<int> vec)
    {
        if (Avx2.IsSupported)
        {
            // Same reduction as the float version: fold the halves, then fold within the remaining
            // 128 bits.
            var perMax = Avx2.Max(vec, Avx2.PermuteVar8x32(vec, Vector256.Create(0b_100, 0b_101, 0b_110, 0b_111, 0b_000, 0b_001, 0b_010, 0b_011))).GetLower();
            var max1 = Sse2_Math.Max(perMax, Sse2.Shuffle(perMax, 0b_01_00_11_10));
            var max2 = Sse2_Math.Max(max1, Sse2.Shuffle(max1, 0b_00_01_10_11));
            return max2.ToScalar();
        }
        else
        {
            return Math.Max(Sse2_Math.Max_one(vec.GetLower()), Sse2_Math.Max_one(vec.GetUpper()));
        }
    }

    /// <summary>
    /// Sse2.Max on bytes compares them as unsigned, so 200 beats 100. The sixteen folded bytes are
    /// then reduced by Sse2_Math.Max_one.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Max_one(Vector256<byte> vec)
            => Sse2_Math.Max_one(Sse2.Max(vec.GetLower(), vec.GetUpper()));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Max_one(Vector256<short> vec)
    {
        if (Avx2.IsSupported)
        {
            // ShuffleLow and ShuffleHigh only rearrange shorts 0-3 or 4-7 of each 128-bit lane.
            // Two max steps therefore reduce each group of four, leaving their maxima at elements
            // 0, 8, 4 and 12.
            var pair = Avx2.Max(vec, Avx2.ShuffleLow(vec, 0b_01_00_11_10));
            var pair2 = Avx2.Max(pair, Avx2.ShuffleLow(pair, 0b_10_11_00_01));
            var pair3 = Avx2.Max(vec, Avx2.ShuffleHigh(vec, 0b_01_00_11_10));
            var pair4 = Avx2.Max(pair3, Avx2.ShuffleHigh(pair3, 0b_10_11_00_01));
            // The four group maxima are copied into a heap array, and LINQ Max picks the largest.
            var maxArray = new Span<short>(new short[4] { pair2.ToScalar(), pair2.GetElement(8), pair4.GetElement(4), pair4.GetElement(12) }).ToArray();
            return maxArray.Max();
        }
        else
        {
            return Math.Max(Sse2_Math.Max_one(vec.GetLower()), Sse2_Math.Max_one(vec.GetUpper()));
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Min_one(Vector256<int> vec)
    {
        if (Avx2.IsSupported)
        {
            // Same half-fold and in-lane shuffles as Max_one, using Min, so the smallest int ends
            // in element 0.
            var preMin = Avx2.Min(vec, Avx2.PermuteVar8x32(vec, Vector256.Create(0b_100, 0b_101, 0b_110, 0b_111, 0b_000, 0b_001, 0b_010, 0b_011))).GetLower();
            var min1 = Sse2_Math.Min(preMin, Sse2.Shuffle(preMin, 0b_01_00_11_10));
            var min2 = Sse2_Math.Min(min1, Sse2.Shuffle(min1, 0b_00_01_10_11));
            return min2.ToScalar();
        }
        else
        {
            return Math.Min(Sse2_Math.Min_one(vec.GetLower()), Sse2_Math.Min_one(vec.GetUpper()));
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Min_one(Vector256<float> vec)
    {
        if (Avx2.IsSupported)
        {
            // Float minimum reduction, using the same pattern as the int version.
            var preMin = Avx.Min(vec, Avx2.PermuteVar8x32(vec, Vector256.Create(0b_100, 0b_101, 0b_110, 0b_111, 0b_000, 0b_001, 0b_010, 0b_011))).GetLower();
            var min1 = Sse.Min(preMin, Sse.Shuffle(preMin, preMin, 0b_01_00_11_10));
            var min2 = Sse.Min(min1, Sse.Shuffle(min1, min1, 0b_00_01_10_11));
            return min2.ToScalar();
        }
        else
        {
            return Math.Min(Sse2_Math.Min_one(vec.GetLower()), Sse2_Math.Min_one(vec.GetUpper()));
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Min_one(Vector256<double> vec)
    {
        if (Avx2.IsSupported)
        {
            // Min with the half-swapped copy, then with the neighbour-swapped copy, puts the
            // minimum in every element.
            var vec1 = Avx.Min(vec, Avx2.Permute4x64(vec, 0b_01_00_11_10));
            var vec2 = Avx.Min(vec1, Avx2.Permute4x64(vec1, 0b_10_11_00_01));
            return vec2.ToScalar();
        }
        else
            return Math.Min(Sse2_Math.Min_one(vec.GetLower()), Sse2_Math.Min_one(vec.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Max(Vector256<int> val1, Vector256<int> max)
    {
        // Element-wise signed maximum, computed as two 128-bit halves without AVX2.
        if (Avx2.IsSupported)
            return Avx2.Max(val1, max);
        else
            return To_int(Sse2_Math.Max(val1.GetLower(), max.GetLower()), Sse2_Math.Max(val1.GetUpper(), max.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Min(Vector256<int> val1, Vector256<int> min)
    {
        // Element-wise signed minimum.
        if (Avx2.IsSupported)
            return Avx2.Min(val1, min);
        else
            return To_int(Sse2_Math.Min(val1.GetLower(), min.GetLower()), Sse2_Math.Min(val1.GetUpper(), min.GetUpper()));
    }

    public static Vector256<int> Abs(Vector256<int> val)
    {
        if (Avx2.IsSupported)
        {
            // Avx2.Abs returns unsigned lanes, which are reinterpreted here. int.MinValue has no
            // positive counterpart and comes back as int.MinValue.
            return Avx2.Abs(val).AsInt32();
        }
        else
        {
            return Avx_Math.To_int(Sse2_Math.Abs(val.GetLower()), Sse2_Math.Abs(val.GetUpper()));
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<short> Abs(Vector256<short> val)
    {
        if (Avx2.IsSupported)
        {
            // Same rule for shorts: short.MinValue stays short.MinValue.
            return Avx2.Abs(val).AsInt16();
        }
        else
        {
            return Avx_Math.To_short(Sse2_Math.Abs(val.GetLower()), Sse2_Math.Abs(val.GetUpper()));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> Abs(Vector256<double> val)
    {
        // -0.0 has only the sign bit set, so AndNot clears the sign bit of every lane. -3.5
        // becomes 3.5, -0.0 becomes 0.0, and NaN stays NaN.
        return Avx.AndNot(Vector256.Create(-0.0), val);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> Abs(Vector256<float> val)
    {
        // Clears the float sign bit with the same mask trick.
        return Avx.AndNot(Vector256.Create(-0.0F), val);
    }
    #endregion

    #region Range

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Min_max_range(Vector256<int> val, int max, int min)
    {
        // Note that the parameter order is max before min. Values are first raised to min and then
        // lowered to max. If min > max, every lane ends up as max: val 5 with min 10 and max 3
        // gives Max(5,10)=10, then Min(10,3)=3.
        if (Avx2.IsSupported)
            return Avx2.Min(Avx2.Max(val, Vector256.Create(min)), Vector256.Create(max));
        else
            return To_int(Sse2_Math.Min_max_range(val.GetLower(), max, min), Sse2_Math.Min_max_range(val.GetUpper(), max, min));
    }
    /// <summary>
    /// Because x86 max returns its second operand when one input is NaN, a NaN lane comes out as
    /// min, provided min ≤ max.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<float> Min_max_range(Vector256<float> val, float max, float min)
        => Avx.Min(Avx.Max(val, Vector256.Create(min)), Vector256.Create(max));

    /// <summary>
    /// Clamps doubles with the same order and NaN behavior as the float overload.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<double> Min_max_range(Vector256<double> val, double max, double min)
        => Avx.Min(Avx.Max(val, Vector256.Create(min)), Vector256.Create(max));
    #endregion

    #region DangerousCreate

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(long* dm, ReadOnlySpan<Vector256<long>> vec)
    {
        // Byte length of the vectors: each Vector256 is 32 bytes, so three vectors give 96.
        var count = vec.Length << 5;
        // pt comes from Aligned_mem, and the using statement disposes that instance when the
        // method returns, after every store has finished.
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        for (int i = 0; i < vec.Length; i++, pt += sizeof(long) * 4)
        {
            // StoreAligned requires pt to be a multiple of 32, and each step advances exactly one
            // 32-byte vector.
            Avx.StoreAligned((long*)pt, vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(double* dm, ReadOnlySpan<Vector256<double>> vec)
    {
        var count = vec.Length << 5;
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        for (int i = 0; i < vec.Length; ++i, pt += sizeof(double) * 4)
        {
            Avx.StoreAligned((double*)pt, vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(float* dm, ReadOnlySpan<Vector256<float>> vec)
    {
        var count = vec.Length << 5;
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        // 8 floats * 4 bytes = 32 bytes per step, matching the vector width.
        for (int i = 0; i < vec.Length; ++i, pt += sizeof(float) * 8)
        {
            Avx.StoreAligned((float*)pt, vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(int* dm, ReadOnlySpan<Vector256<int>> vec)
    {
        var count = vec.Length << 5;
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        for (int i = 0; i < vec.Length; ++i, pt += sizeof(int) * 8)
        {
            Avx.StoreAligned((int*)pt, vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(short* dm, ReadOnlySpan<Vector256<short>> vec)
    {
        var count = vec.Length << 5;
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        for (int i = 0; i < vec.Length; ++i, pt += sizeof(short) * 16)
        {
            Avx.StoreAligned((short*)pt, vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Vec_to_ary_align(byte* dm, ReadOnlySpan<Vector256<byte>> vec)
    {
        var count = vec.Length << 5;
        using var align = new Aligned_mem((nint)dm, (nuint)count, out nint pt, 32);
        for (int i = 0; i < vec.Length; ++i, pt += 32)
        {
            Avx.StoreAligned((byte*)pt, vec[i]);
        }
    }

    // vectorをポインタに開く
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(float* dm, ReadOnlySpan<Vector256<float>> vec)
    {
        // Unaligned stores: vector i goes to dm + i*8 floats, i.e. 32 bytes each. dm must have
        // room for vec.Length*32 bytes, and an empty span writes nothing.
        for (int i = 0; i < vec.Length; i++)
        {
            Avx.Store(dm + (i << 3), vec[i]);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(long* dm, ReadOnlySpan<Vector256<long>> vec)
    {
        for (int i = 0; i < vec.Length; i++)
        {
            // Four longs per vector, so the element offset is i<<2.
            Avx.Store(dm + (i << 2), vec[i]);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(double* dm, ReadOnlySpan<Vector256<double>> vec)
    {
        for (int i = 0; i < vec.Length; i++)
        {
            Avx.Store(dm + (i << 2), vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(int* dm, ReadOnlySpan<Vector256<int>> vec)
    {
        for (int i = 0; i < vec.Length; i++)
        {
            Avx.Store(dm + (i << 3), vec[i]);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(short* dm, ReadOnlySpan<Vector256<short>> vec)
    {
        for (int i = 0; i < vec.Length; i++)
        {
            // Sixteen shorts per vector, so the offset is i<<4.
            Avx.Store(dm + (i << 4), vec[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Vec_to_ary(byte* dm, ReadOnlySpan<Vector256<byte>> vec)
    {
        for (int i = 0; i < vec.Length; i++)
        {
            // Thirty-two bytes per vector, so the offset is i<<5.
            Avx.Store(dm + (i << 5), vec[i]);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<float>[] Ary_to_vec(float* ary, int count)
    {
        // Loads count vectors of 32 bytes each straight into a heap array.
        var vec = new Vector256<float>[count];
        // Reads count*32 bytes from ary with unaligned loads. A count of 0 returns an empty array,
        // and a negative count makes the array allocation throw.
        for (int i = 0; i < vec.Length; i++)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 3));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<int>[] Ary_to_vec(int* ary, int count)
    {
        var vec = new Vector256<int>[count];
        for (int i = 0; i < vec.Length; ++i)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 3));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<short>[] Ary_to_vec(short* ary, int count)
    {
        var vec = new Vector256<short>[count];
        for (int i = 0; i < vec.Length; i++)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 4));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<byte>[] Ary_to_vec(byte* ary, int count)
    {
        var vec = new Vector256<byte>[count];
        for (int i = 0; i < vec.Length; i++)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 5));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<double>[] Ary_to_vec(double* ary, int count)
    {
        var vec = new Vector256<double>[count];
        for (int i = 0; i < vec.Length; i++)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 2));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe Vector256<long>[] Ary_to_vec(long* ary, int count)
    {
        var vec = new Vector256<long>[count];
        for (int i = 0; i < vec.Length; i++)
        {
            vec[i] = Avx.LoadVector256(ary + (i << 2));
        }

        return vec;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<byte>[], int) Ary_to_vec(ref byte[] ary)
    {
        // Aligned_mem.Align_calc produces count, the number of vectors, and add; add is returned
        // as is.
        Aligned_mem.Align_calc(Vector256<byte>.Count, ary.Length, sizeof(byte), out var count, out var add);
        // count vectors of 32 bytes each need count*32 byte elements. For example, 3 vectors need
        // 96 bytes.
        var new_count = count << 5; // vec = count * 256/8
        // Resizes the caller's array through ref so it holds exactly count vectors' worth of
        // elements. Growing pads with zeros and shrinking drops the tail, and when the size
        // changes the caller's variable ends up pointing at a new array.
        Array.Resize(ref ary, new_count);
        // Pins the resized array so the loads read from a fixed address while they run.
        fixed (byte* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<short>[], int) Ary_to_vec(ref short[] ary)
    {
        Aligned_mem.Align_calc(Vector256<short>.Count, ary.Length, sizeof(short), out var count, out var add);
        // Sixteen shorts per vector: 3 vectors need 48 shorts.
        var new_count = count << 4; // vec = count * 256/16
        Array.Resize(ref ary, new_count);
        fixed (short* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<int>[], int) Ary_to_vec(ref int[] ary)
    {
        Aligned_mem.Align_calc(Vector256<int>.Count, ary.Length, sizeof(int), out var count, out var add);
        // Eight ints per vector: 3 vectors need 24 ints.
        var new_count = count << 3; // vec = count * 256/32
        Array.Resize(ref ary, new_count);
        fixed (int* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<double>[], int) Ary_to_vec(ref double[] ary)
    {
        Aligned_mem.Align_calc(Vector256<double>.Count, ary.Length, sizeof(double), out var count, out var add);
        // Four doubles per vector: 3 vectors need 12 doubles.
        var new_count = count << 2; // vec = count * 256/64
        Array.Resize(ref ary, new_count);
        fixed (double* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<long>[], int) Ary_to_vec(ref long[] ary)
    {
        Aligned_mem.Align_calc(Vector256<long>.Count, ary.Length, sizeof(long), out var count, out var add);
        // Four longs per vector, using the same resize-then-load sequence as the other overloads.
        var new_count = count << 2; // vec = count * 256/64
        Array.Resize(ref ary, new_count);
        fixed (long* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe (Vector256<float>[], int) Ary_to_vec(ref float[] ary)
    {
        Aligned_mem.Align_calc(Vector256<float>.Count, ary.Length, sizeof(float), out var count, out var add);
        // Eight floats per vector. The array is resized before pinning, so the load never reads
        // past its end.
        var new_count = count << 3; // vec = count * 256/32
        Array.Resize(ref ary, new_count);
        fixed (float* pt = ary)
        {
            return (Ary_to_vec(pt, count), add);
        }
    }
    #endregion // DangerousCreate

    #region And・Or・Xor・cmp

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Or(Vector256<int> vec1, Vector256<int> vec2)
    {
        // Bitwise OR. Without AVX2 it is computed on each 128-bit half.
        if (Avx2.IsSupported)
            return Avx2.Or(vec1, vec2);
        else
            return To_int(Sse2.Or(vec1.GetLower(), vec2.GetLower()), Sse2.Or(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<byte> Or(Vector256<byte> vec1, Vector256<byte> vec2)
    {
        if (Avx2.IsSupported)
            return Avx2.Or(vec1, vec2);
        else
            return To_byte(Sse2.Or(vec1.GetLower(), vec2.GetLower()), Sse2.Or(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> And(Vector256<int> vec1, Vector256<int> vec2)
    {
        if (Avx2.IsSupported)
            return Avx2.And(vec1, vec2);
        else
            return To_int(Sse2.And(vec1.GetLower(), vec2.GetLower()), Sse2.And(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> AndNot(Vector256<int> vec1, Vector256<int> vec2)
    {
        // Computes (~vec1) & vec2: the first operand is the one inverted, so swapping the
        // arguments changes the result.
        if (Avx2.IsSupported)
            return Avx2.AndNot(vec1, vec2);
        else
            return To_int(Sse2.AndNot(vec1.GetLower(), vec2.GetLower()), Sse2.AndNot(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Xor(Vector256<int> vec1, Vector256<int> vec2)
    {
        if (Avx2.IsSupported)
            return Avx2.Xor(vec1, vec2);
        else
            return To_int(Sse2.Xor(vec1.GetLower(), vec2.GetLower()), Sse2.Xor(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> CompareEqual(Vector256<int> vec1, Vector256<int> vec2)
    {
        // Each lane becomes -1 (all bits set) where the ints are equal and 0 elsewhere, which
        // makes the result usable directly as an And mask.
        if (Avx2.IsSupported)
            return Avx2.CompareEqual(vec1, vec2);
        else
            return To_int(Sse2.CompareEqual(vec1.GetLower(), vec2.GetLower()), Sse2.CompareEqual(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> CompareGreaterThan(Vector256<int> vec1, Vector256<int> vec2)
    {

        // Signed comparison: -1 is not greater than 0, even though 0xFFFFFFFF is larger as an
        // unsigned value. True lanes are -1.
        if (Avx2.IsSupported)
            return Avx2.CompareGreaterThan(vec1, vec2);
        else
            return To_int(Sse2.CompareGreaterThan(vec1.GetLower(), vec2.GetLower()), Sse2.CompareGreaterThan(vec1.GetUpper(), vec2.GetUpper()));
    }
    #endregion

    #region Math

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Add(Vector256<int> vec1, Vector256<int> vec2)
    {
        // Adds with wraparound: int.MaxValue + 1 gives int.MinValue, with no saturation or
        // exception.
        if (Avx2.IsSupported)
            return Avx2.Add(vec1, vec2);
        else
            return To_int(Sse2.Add(vec1.GetLower(), vec2.GetLower()), Sse2.Add(vec1.GetUpper(), vec2.GetUpper()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector256<int> Subtract(Vector256<int> vec1, Vector256<int> vec2)
    {
        // Subtracts with wraparound: int.MinValue - 1 gives int.MaxValue.
        if (Avx2.IsSupported)
            return Avx2.Subtract(vec1, vec2);
        else
            return To_int(Sse2.Subtract(vec1.GetLower(), vec2.GetLower()), Sse2.Subtract(vec1.GetUpper(), vec2.GetUpper()));
    }
    #endregion
}
