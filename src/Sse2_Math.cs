/*
 * Static helpers wrap 128-bit x86 intrinsics for lane arithmetic, horizontal reductions, type
 * conversions, clamping, and moving vectors to and from memory. Many methods check for Sse41,
 * Ssse3, Sse3 or Fma support at call time. When the newer instruction is present they use it;
 * otherwise they build the same lane result from SSE2 shuffles, compare masks and unpacks. The
 * shuffle constants, together with Lowlow and Hihi, drive the horizontal and reduction methods.
 * Without newer widening instructions, byte-to-int conversion runs through To_short_2 and
 * To_int_2. No state is shared beyond the constant fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
// ReSharper disable InconsistentNaming
#pragma warning disable format

namespace N_88Grph;

/// <summary>Sse2機能の数学命令が入っています</summary>
internal class Sse2_Math {
	/// <summary>
	/// Shuffle control equal to Mm_Shuffle(1, 0, 3, 2): lanes 0,1 trade places with lanes 2,3, so
	/// [a,b,c,d] becomes [c,d,a,b]. It is the first step of the all-lane reductions and of Max_one.
	/// </summary>
	public const byte h_add1 = 78;
	/// <summary>
	/// Equal to Mm_Shuffle(2, 3, 0, 1): each lane swaps with its neighbour, so [a,b,c,d] becomes
	/// [b,a,d,c]. It is the second reduction step.
	/// </summary>
	public const byte h_add2 = 177;
	/// <summary>
	/// Equal to Mm_Shuffle(0, 1, 2, 3), which reverses the four lanes.
	/// </summary>
	public const byte h_add3 = 27;
	/// <summary>
	/// Equal to Mm_Shuffle(2, 0, 2, 0): it picks the even lanes, so [a,b,c,d] becomes [a,c,a,c].
	/// Paired with h_add_s, it gives the left operand of each adjacent pair.
	/// </summary>
	public const byte h_add_f = 136;
	/// <summary>
	/// Equal to Mm_Shuffle(3, 1, 3, 1): it picks the odd lanes, so [a,b,c,d] becomes [b,d,b,d], the
	/// right operand of each pair.
	/// </summary>
	public const byte h_add_s = 221;
	/// <summary>
	/// Equal to Mm_Shuffle(1, 0, 1, 0): copies the low two 32-bit lanes into the high half, as the
	/// int Lowlow needs.
	/// </summary>
	public const byte l_low1 = 68;
	/// <summary>
	/// Equal to Mm_Shuffle(3, 2, 3, 2): copies the high two 32-bit lanes into the low half, as the
	/// int Hihi needs.
	/// </summary>
	public const byte l_hi1 = 238;

	/// <summary>
	/// Packs four 2-bit lane selectors into a shuffle immediate, with p0 choosing the source for
	/// result lane 0. Each argument must be 0..3, because a larger value spills into the
	/// neighbouring field. Example: (3, 2, 1, 0) gives 192 + 32 + 4 + 0 = 228, the identity
	/// shuffle.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte Mm_Shuffle(byte p3, byte p2, byte p1, byte p0)
		=> (byte)((p3 << 6) | (p2 << 4) | (p1 << 2) | p0);

	/// <summary>
	/// Packs int vectors two at a time into short vectors with signed saturation, so values outside
	/// -32768..32767 clamp to those ends. The returned tail is 1 when the input count is odd; it
	/// marks that the last output's upper four shorts are padding zeros. Example: 5 inputs give mod
	/// 2, tail 1 and three outputs. An empty span gives an empty array and tail 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static (Vector128<short>[] ary, int tail) Int_to_short_ary(ReadOnlySpan<Vector128<int>> val) {
		var (mod, tail) = (val.Length >> 1, val.Length & 1);
		// The work buffer is the returned array, so its size grows with half the input length.
		var wk = new Vector128<short>[mod + tail];

		// Output i takes inputs 2i and 2i+1; the first fills shorts 0..3 and the second fills
		// shorts 4..7.
		for (var i = 0; i < mod; i++)
			wk[i] = To_short(val.Slice(i << 1, 2));
		// A lone last vector is packed with a zero vector so its output still has eight defined
		// lanes.
		if (tail != 0)
			wk[^1] = To_short(val[^1], Vector128<int>.Zero);

		return (wk, tail);
	}

	/// <summary>
	/// Sse.Reciprocal gives an approximation of 1/x with relative error up to 1.5 × 2^-12, not the
	/// exact quotient that Sse.Divide would give.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Inverse(Vector128<float> val)
		=> Sse.Reciprocal(val);

	// 落ちたら剰余
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Amari(Vector128<float> waru, Vector128<float> warareru) {
		// 0..1
		var tmp = Sse.Divide(waru, warareru);
		// -(-1)..0..1 * warareru
		return Sse.Multiply(
			// -1..0..1
			Sse.Subtract(tmp, To_flo(To_int(tmp))),
			warareru);
	}
	/// <summary>
	/// Computes a truncated-division remainder as (q - trunc(q)) * warareru, where q = waru /
	/// warareru, so the result carries the sign of waru. Example: 7 and 3 give q 2.333, trunc 2,
	/// and 0.333 * 3 = 1. For -7 and 3 the result is -0.333 * 3 = -1. Truncation goes through int,
	/// so q must fit in int, and the result is subject to floating-point rounding. The float
	/// overload above follows the same steps.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> Amari(Vector128<double> waru, Vector128<double> warareru) {
		// 0..1
		var tmp = Sse2.Divide(waru, warareru);
		// -(-1)..0..1 * warareru
		return Sse2.Multiply(Sse2.Subtract(
			// -1..0..1
			tmp, To_dou(To_int(tmp))),
			warareru);
	}

	// 6bit intのみ
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Amari_6word_int(Vector128<int> waru, Vector128<int> warareru)
	{
		// With SSE4.1 the result is waru - trunc(waru / warareru) * warareru: the quotient comes
		// from float division and the product from the exact 32-bit lane multiply. Example: 17 and
		// 5 give 3.4, truncated to 3, and 17 - 15 = 2.
		if (Sse41.IsSupported)
			return Sse2.Subtract(waru, Sse41.MultiplyLow(To_int(Sse.Divide(To_flo(waru), To_flo(warareru))), warareru));

		// SSE2 has no 32-bit lane multiply, so the product is formed in float and truncated back
		// to int. The converted divisor is kept so it is converted only once.
		var warareru_tmp = To_flo(warareru);
		return Sse2.Subtract(waru,
			To_int(Sse.Multiply(To_flo(To_int(Sse.Divide(To_flo(waru), warareru_tmp))), warareru_tmp)));
	}

	// gather
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<float> Gather(float* pt, Vector128<int> ind) => Avx_Math.Gather(pt, ind);
	// gather
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<int> Gather(int* pt, Vector128<int> ind) => Avx_Math.Gather(pt, ind);

	/// <summary>
	/// Rotates the 16 bytes right by shift: for shift 0..15, result byte i is byte (i + shift) mod
	/// 16 of val.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_right_loop_byte(Vector128<int> val, byte shift) {
		// Aligning val against itself yields the rotation in one SSSE3 instruction.
		if (Ssse3.IsSupported) return Ssse3.AlignRight(val, val, shift);
		// Without SSSE3, the bytes that fall off the low end are brought to the top by a left
		// shift of 16 - shift bytes and merged by Or. Example, shift 4: the right shift moves
		// bytes 4..15 to 0..11, and the left shift by 12 moves bytes 0..3 to 12..15. With shift 0
		// the left shift is 16 bytes, which clears the vector, so the result is val.
		var left = Shift_log_left_byte(val, unchecked((byte)(16 - shift)));
		var right = Shift_log_right_byte(val, shift);
		return Sse2.Or(left, right);
	}
	/// <summary>
	/// Shifts the whole 128-bit register by bytes, not each lane. Vacated bytes become zero, and
	/// counts above 15 clear the vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_log_right_byte(Vector128<int> val, byte shift) => Sse2.ShiftRightLogical128BitLane(val, shift);
	/// <summary>
	/// Left counterpart of the byte shift above, with the same whole-register behaviour.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_log_left_byte(Vector128<int> val, byte shift) => Sse2.ShiftLeftLogical128BitLane(val, shift);

	/// <summary>
	/// Byte-vector form of the rotation above, with the same SSSE3 path and shift-and-merge
	/// fallback.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> Shift_right_loop_byte(Vector128<byte> val, byte shift) {
		if (Ssse3.IsSupported) return Ssse3.AlignRight(val, val, shift);
		var left = Shift_log_left_byte(val, unchecked((byte)(16 - shift)));
		var right = Shift_log_right_byte(val, shift);
		return Sse2.Or(left, right);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> Shift_log_right_byte(Vector128<byte> val, byte shift) => Sse2.ShiftRightLogical128BitLane(val, shift);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> Shift_log_left_byte(Vector128<byte> val, byte shift) => Sse2.ShiftLeftLogical128BitLane(val, shift);


	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_ari_div(Vector128<int> val, byte shift) => Sse2.ShiftRightArithmetic(val, shift);
	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> Shift_ari_div(Vector128<short> val, byte shift) => Sse2.ShiftRightArithmetic(val, shift);

	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_log_div(Vector128<int> val, byte shift) => Sse2.ShiftRightLogical(val, shift);
	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> Shift_log_div(Vector128<short> val, byte shift) => Sse2.ShiftRightLogical(val, shift);

	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Shift_log_mul(Vector128<int> val, byte shift) => Sse2.ShiftLeftLogical(val, shift);
	// splat
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> Shift_log_mul(Vector128<short> val, byte shift) => Sse2.ShiftLeftLogical(val, shift);


	/// <summary>
	/// Copies lanes 2 and 3 into both halves, so [a,b,c,d] becomes [c,d,c,d].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Hihi(Vector128<float> ooxy) => Sse.MoveHighToLow(ooxy, ooxy);
	/// <summary>
	/// The int form reaches the same layout with a shuffle, because MoveHighToLow takes float
	/// vectors.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Hihi(Vector128<int> ooxy) => Sse2.Shuffle(ooxy, l_hi1);

	/// <summary>
	/// Copies lanes 0 and 1 into both halves, so [a,b,c,d] becomes [a,b,a,b].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Lowlow(Vector128<float> xy00) => Sse.MoveLowToHigh(xy00, xy00);
	/// <summary>
	/// HorizontalMultiply and HorizontalDivide use this int form to spread their two results over
	/// all four lanes.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Lowlow(Vector128<int> xy00) => Sse2.Shuffle(xy00, l_low1);

	// sub - mul1 * mul2
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> SubtractMultiply(Vector128<double> sub, Vector128<double> mula, Vector128<double> mulb)
		=> Fma.IsSupported ? Fma.MultiplyAddNegated(mula, mulb, sub) : Sse2.Subtract(sub, Sse2.Multiply(mula, mulb));

	// sub - mul1 * mul2
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> SubtractMultiply(Vector128<float> sub, Vector128<float> mula, Vector128<float> mulb)
		=> Fma.IsSupported ? Fma.MultiplyAddNegated(mula, mulb, sub) : Sse.Subtract(sub, Sse.Multiply(mula, mulb));

	// mul1 * mul2 - sub
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> MultiplySubtract(Vector128<double> mula, Vector128<double> mulb, Vector128<double> sub)
		=> Fma.IsSupported ? Fma.MultiplySubtract(mula, mulb, sub) : Sse2.Subtract(Sse2.Multiply(mula, mulb), sub);

	// mul1 * mul2 - sub
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> MultiplySubtract(Vector128<float> mula, Vector128<float> mulb, Vector128<float> sub)
		=> Fma.IsSupported ? Fma.MultiplySubtract(mula, mulb, sub) : Sse.Subtract(Sse.Multiply(mula, mulb), sub);

	// mul1 * mul2 + add
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> MultiplyAdd(Vector128<double> mula, Vector128<double> mulb, Vector128<double> add)
		=> Fma.IsSupported ? Fma.MultiplyAdd(mula, mulb, add) : Sse2.Add(Sse2.Multiply(mula, mulb), add);

	// mul1 * mul2 + add
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> MultiplyAdd(Vector128<float> mula, Vector128<float> mulb, Vector128<float> add)
		=> Fma.IsSupported ? Fma.MultiplyAdd(mula, mulb, add) : Sse.Add(Sse.Multiply(mula, mulb), add);

	/// <summary>
	/// The even-lane and odd-lane shuffles place [v0,v2] and [v1,v3] in the two lanes the double
	/// conversion reads, so the result is [v0*v1, v2*v3]. Working in double keeps products that
	/// exceed int range. Example: [3,4,5,6] gives [12,30].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> HorizontalMultiply_IntToDou(Vector128<int> val)
		=> Sse2.Multiply(To_dou(Sse2.Shuffle(val, h_add_f)), To_dou(Sse2.Shuffle(val, h_add_s)));

	/// <summary>
	/// Forms the same products, truncates them back to int, and spreads them with Lowlow to [v0*v1,
	/// v2*v3, v0*v1, v2*v3]. The double-to-int conversion fills lanes 0 and 1 and zeroes the upper
	/// two, which Lowlow then overwrites.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> HorizontalMultiply(Vector128<int> val)
		=> Lowlow(To_int(Sse2.Multiply(To_dou(Sse2.Shuffle(val, h_add_f)), To_dou(Sse2.Shuffle(val, h_add_s)))));

	/// <summary>
	/// Float pairs are multiplied directly as [v0,v2,v0,v2] * [v1,v3,v1,v3]. Example: [2,3,4,5]
	/// gives [6,20,6,20].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> HorizontalMultiply(Vector128<float> val)
		=> Sse.Multiply(Sse.Shuffle(val, val, h_add_f), Sse.Shuffle(val, val, h_add_s));
	/// <summary>
	/// Shuffle immediate 1 swaps the two doubles, so lane 0 holds v0 * v1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double HorizontalMultiply(Vector128<double> val)
		=> Sse2.Multiply(val, Sse2.Shuffle(val, val, 1)).ToScalar();

	/// <summary>
	/// Divides each even lane by its odd neighbour in double and truncates toward zero. Example:
	/// [7,2,9,4] gives 3.5 and 2.25, which become [3,2,3,2].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> HorizontalDivide(Vector128<int> val)
		=> Lowlow(To_int(Sse2.Divide(To_dou(Sse2.Shuffle(val, h_add_f)), To_dou(Sse2.Shuffle(val, h_add_s)))));

	/// <summary>
	/// Float form gives [v0/v1, v2/v3, v0/v1, v2/v3] without truncation.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> HorizontalDivide(Vector128<float> val)
		=> Sse.Divide(Sse.Shuffle(val, val, h_add_f), Sse.Shuffle(val, val, h_add_s));
	/// <summary>
	/// Dividing val by its swapped copy leaves v0 / v1 in lane 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double HorizontalDivide(Vector128<double> val)
		=> Sse2.Divide(val, Sse2.Shuffle(val, val, 1)).ToScalar();


	/// <summary>
	/// On both paths lanes 0 and 1 hold s0+s1 and s2+s3, wrapping on overflow. ShuffleLow reorders
	/// only the low four shorts and leaves the upper four in place.
	/// </summary>
	public static Vector128<short> HorizontalAdd(Vector128<short> low)
		=> Ssse3.IsSupported
			?	Ssse3.HorizontalAdd(low, low)
			:	Sse2.Add(Sse2.ShuffleLow(low, h_add_f), Sse2.ShuffleLow(low, h_add_s));

	/// <summary>
	/// Adds adjacent pairs to give [v0+v1, v2+v3, v0+v1, v2+v3] on both paths. The SSE2 form adds
	/// the even-lane shuffle to the odd-lane shuffle. Integer sums wrap on overflow.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> HorizontalAdd(Vector128<int> val)
		=> Ssse3.IsSupported
			?	Ssse3.HorizontalAdd(val, val)
			:	Sse2.Add(Sse2.Shuffle(val, h_add_f), Sse2.Shuffle(val, h_add_s));

	/// <summary>
	/// Float form with the same lane layout; SSE3 supplies the single-instruction version.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> HorizontalAdd(Vector128<float> val)
		=> Sse3.IsSupported
			?	Sse3.HorizontalAdd(val, val)
			:	Sse.Add(Sse.Shuffle(val, val, h_add_f), Sse.Shuffle(val, val, h_add_s));

	/// <summary>
	/// Returns v0 + v1; the fallback adds val to its swapped copy and reads lane 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double HorizontalAdd(Vector128<double> val)
		=> Sse3.IsSupported
			?	Sse3.HorizontalAdd(val, val).ToScalar()
			:	Sse2.Add(val, Sse2.Shuffle(val, val, 1)).ToScalar();

	/// <summary>
	/// On both paths lanes 0 and 1 hold s0-s1 and s2-s3; the SSE2 form reorders only the low four
	/// shorts.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> HorizontalSubtract(Vector128<short> low)
		=> Ssse3.IsSupported
			?	Ssse3.HorizontalSubtract(low, low)
			:	Sse2.Subtract(Sse2.ShuffleLow(low, h_add_f), Sse2.ShuffleLow(low, h_add_s));

	/// <summary>
	/// Subtracts each odd lane from its even neighbour to give [v0-v1, v2-v3, v0-v1, v2-v3].
	/// Example: [9,4,7,1] gives [5,6,5,6].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> HorizontalSubtract(Vector128<int> val)
		=> Ssse3.IsSupported
			?	Ssse3.HorizontalSubtract(val, val)
			:	Sse2.Subtract(Sse2.Shuffle(val, h_add_f), Sse2.Shuffle(val, h_add_s));

	/// <summary>
	/// Float form with the same lane layout and operand order.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> HorizontalSubtract(Vector128<float> val)
		=> Sse3.IsSupported
			? Sse3.HorizontalSubtract(val, val)
			: Sse.Subtract(Sse.Shuffle(val, val, h_add_f), Sse.Shuffle(val, val, h_add_s));

	/// <summary>
	/// Returns v0 - v1 on both paths.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double HorizontalSubtract(Vector128<double> val)
		=> Sse3.IsSupported
			? Sse3.HorizontalSubtract(val, val).ToScalar()
			: Sse2.Subtract(val, Sse2.Shuffle(val, val, 1)).ToScalar();


	/// <summary>
	/// First step of the full-vector reduction: adding the half-swapped copy gives [v0+v2, v1+v3,
	/// v2+v0, v3+v1].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<float> HorizontalAdd_atOnce(Vector128<float> val)
		=> Sse.Add(Sse.Shuffle(val, val, h_add1), val);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<int> HorizontalAdd_atOnce(Vector128<int> val)
		=> Sse2.Add(Sse2.Shuffle(val, h_add1), val);
	/// <summary>
	/// Second step: once the first step has run, adding the neighbour-swapped copy puts the sum of
	/// all four lanes into every lane.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<float> HorizontalAdd_Twice(Vector128<float> val)
		=> Sse.Add(Sse.Shuffle(val, val, h_add2), val);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<int> HorizontalAdd_Twice(Vector128<int> val)
		=> Sse2.Add(Sse2.Shuffle(val, h_add2), val);
	/// <summary>
	/// The subtraction steps take the shuffled copy minus val, so after the first step the lanes
	/// hold [v2-v0, v3-v1, v0-v2, v1-v3].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<float> HorizontalSub_atOnce(Vector128<float> val)
		=> Sse.Subtract(Sse.Shuffle(val, val, h_add1), val);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<float> HorizontalSub_Twice(Vector128<float> val)
		=> Sse.Subtract(Sse.Shuffle(val, val, h_add2), val);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<int> HorizontalSub_atOnce(Vector128<int> val)
		=> Sse2.Subtract(Sse2.Shuffle(val, h_add1), val);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static Vector128<int> HorizontalSub_Twice(Vector128<int> val)
		=> Sse2.Subtract(Sse2.Shuffle(val, h_add2), val);

	/// <summary>
	/// Sums all four lanes by running the two steps in order. Example: [1,2,3,4] becomes [4,6,4,6]
	/// after the first step, and then 10 in every lane.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float HorizontalAdd_All(Vector128<float> val)
		=> HorizontalAdd_Twice(HorizontalAdd_atOnce(val)).ToScalar();
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int HorizontalAdd_All(Vector128<int> val)
		=> HorizontalAdd_Twice(HorizontalAdd_atOnce(val)).ToScalar();
	/// <summary>
	/// Chaining the two subtraction steps leaves v0 - v1 - v2 + v3 in lane 0. Example: [1,2,3,4]
	/// gives [2,2,-2,-2] after the first step, and lane 0 of the second is 2 - 2 = 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static float HorizontalSubtract_All(Vector128<float> val)
		=> HorizontalSub_Twice(HorizontalSub_atOnce(val)).ToScalar();
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static int HorizontalSubtract_All(Vector128<int> val)
		=> HorizontalSub_Twice(HorizontalSub_atOnce(val)).ToScalar();

	/// <summary>
	/// Truncates toward zero to int, then packs with signed saturation. Lanes 0..3 hold the results
	/// and lanes 4..7 repeat them. Example: 40000.7 becomes 40000, which saturates to 32767.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(Vector128<float> val) {
		var low = Sse2.ConvertToVector128Int32WithTruncation(val);
		return Sse2.PackSignedSaturate(low, low);
	}

	/// <summary>
	/// The double conversion fills only int lanes 0 and 1 and zeroes lanes 2 and 3. So shorts 0 and
	/// 1 carry the values, shorts 2 and 3 are zero, and shorts 4..7 repeat that pattern.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(Vector128<double> val) {
		var low = Sse2.ConvertToVector128Int32WithTruncation(val);
		return Sse2.PackSignedSaturate(low, low);
	}

	/// <summary>
	/// Packing one vector with itself makes the four saturated shorts appear twice.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(Vector128<int> val)
		=> Sse2.PackSignedSaturate(val, val);

	/// <summary>
	/// Reads span elements 0 and 1; a shorter span throws from the indexer.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(ReadOnlySpan<Vector128<int>> val)
		=> Sse2.PackSignedSaturate(val[0], val[1]);

	/// <summary>
	/// val0 fills shorts 0..3 and val1 fills shorts 4..7.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(Vector128<int> val0, Vector128<int> val1)
		=> Sse2.PackSignedSaturate(val0, val1);

	/// <summary>
	/// Zero-extends the low eight bytes to shorts, so values 0..255 stay 0..255. SSE4.1 widens
	/// directly; the SSSE3 control uses 0x80, whose set high bit writes zero into each upper byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> To_short(Vector128<byte> val) {
		if (Sse41.IsSupported) return Sse41.ConvertToVector128Int16(val);
		if (Ssse3.IsSupported) return Vector128.AsInt16(Ssse3.Shuffle(
			val, Vector128.Create(0, 0x80, 1, 0x80, 2, 0x80, 3, 0x80, 4, 0x80, 5, 0x80, 6, 0x80, 7, 0x80)));

		// 0~255の画素はshortで正しく扱われないので (short)256を足しておく
		var lookup_256 = Vector128.Create((short)256);
		var sgn_byte = Vector128.AsSByte(val);
		// The SSE2 path first sign-extends: bytes 128..255 read as sbyte -128..-1, and
		// interleaving with the negative mask gives shorts of the same value.
		var sh_sgn_low = Vector128.AsInt16(Sse2.UnpackLow(sgn_byte, Sse2.CompareGreaterThan(Vector128<sbyte>.Zero, sgn_byte)));
		// Adding 256 maps those negatives back to 128..255, while lanes that were non-negative
		// rise to 256 or more.
		var sh_low = Sse2.Add(sh_sgn_low, lookup_256);
		// The mask marks lanes below 256, which are exactly the lanes that were negative after
		// sign extension.
		var mask_low = Sse2.CompareGreaterThan(lookup_256, sh_low);
		// Marked lanes take the corrected value and the others keep the sign-extended one.
		// Example: byte 200 reads as -56, and adding 256 gives 200, which is under 256, so 200 is
		// kept. Byte 5 gives 261, which is not under 256, so 5 is kept.
		return Sse2.Or(Sse2.And(mask_low, sh_low), Sse2.AndNot(mask_low, sh_sgn_low));
	}
	/// <summary>
	/// Zero-extends all 16 bytes, bytes 0..7 into *low and bytes 8..15 into *hi; both pointers must
	/// be writable. Only SSSE3 is checked. Without it, the add-256 correction from To_short runs
	/// once per half.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void To_short_2(Vector128<byte> val, Vector128<short>* low, Vector128<short>* hi) {
		if (Ssse3.IsSupported) {
			*low = Vector128.AsInt16(Ssse3.Shuffle(
				val, Vector128.Create(0, 0x80, 1, 0x80, 2, 0x80, 3, 0x80, 4, 0x80, 5, 0x80, 6, 0x80, 7, 0x80)));
			*hi	= Vector128.AsInt16(Ssse3.Shuffle(
				val, Vector128.Create(8, 0x80, 9, 0x80, 10, 0x80, 11, 0x80, 12, 0x80, 13, 0x80, 14, 0x80, 15, 0x80)));
			return;
		}

		var lookup_256 = Vector128.Create((short)256);
		var val_sb = Vector128.AsSByte(val);
		// One sign mask serves both halves, because UnpackLow and UnpackHigh each take the
		// matching mask bytes.
		var zero_mask_sb = Sse2.CompareGreaterThan(Vector128<sbyte>.Zero, val_sb);

		var sb16_sgn_low = Vector128.AsInt16(Sse2.UnpackLow(val_sb, zero_mask_sb));
		var sb16_low = Sse2.Add(sb16_sgn_low, lookup_256);
		var sb16_mask_low = Sse2.CompareGreaterThan(lookup_256, sb16_low);
		*low = Sse2.Or(Sse2.And(sb16_mask_low, sb16_low), Sse2.AndNot(sb16_mask_low, sb16_sgn_low));

		var sb16_sgn_hi = Vector128.AsInt16(Sse2.UnpackHigh(val_sb, zero_mask_sb));
		var sb16_hi = Sse2.Add(sb16_sgn_hi, lookup_256);
		var sb16_mask_hi = Sse2.CompareGreaterThan(lookup_256, sb16_hi);
		*hi	= Sse2.Or(Sse2.And(sb16_mask_hi, sb16_hi), Sse2.AndNot(sb16_mask_hi, sb16_sgn_hi));
	}

	/// <summary>
	/// Packs with unsigned saturation, clamping each short to 0..255, so -5 becomes 0 and 300
	/// becomes 255. Both halves of the result hold the same eight bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> To_byte(Vector128<short> val)
		=> Sse2.PackUnsignedSaturate(val, val);

	/// <summary>
	/// val0 fills bytes 0..7 and val1 fills bytes 8..15.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> To_byte(Vector128<short> val0, Vector128<short> val1)
		=> Sse2.PackUnsignedSaturate(val0, val1);

	/// <summary>
	/// Reads span elements 0 and 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> To_byte(ReadOnlySpan<Vector128<short>> val)
		=> Sse2.PackUnsignedSaturate(val[0], val[1]);

	/// <summary>
	/// Narrows four int vectors to 16 bytes in argument order, saturating first to short and then
	/// to 0..255. The order low2, low1, hi1, hi2 matches the outputs of the four-pointer To_int_4,
	/// so passing those back restores the original bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> To_byte(Vector128<int> low2, Vector128<int> low1, Vector128<int> hi1, Vector128<int> hi2)
		=> To_byte(To_short(low2, low1), To_short(hi1, hi2));

	/// <summary>
	/// Reads elements 0..3: val[..2] supplies elements 0 and 1, and To_short on val[2..] reads only
	/// the next two.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<byte> To_byte(ReadOnlySpan<Vector128<int>> val)
		=> To_byte(To_short(val[..2]), To_short(val[2..]));

	// 4-longになるが数は半分になる
	// pmovsx 系
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<long> To_long(Vector128<int> val)
		=> Sse41.IsSupported
			? Sse41.ConvertToVector128Int64(val)
			: Vector128.AsInt64(Sse2.UnpackLow(val, Sse2.CompareGreaterThan(Vector128<int>.Zero, val)));

	/// <summary>
	/// Zero-extends bytes 0..3 to ints; the SSSE3 control clears bytes 1..3 of each lane with 0x80.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> To_int(Vector128<byte> val) {
		if (Sse41.IsSupported) return Sse41.ConvertToVector128Int32(val);
		if (Ssse3.IsSupported) return Vector128.AsInt32(Ssse3.Shuffle(
			val, Vector128.Create(0, 0x80, 0x80, 0x80,1, 0x80, 0x80, 0x80, 2, 0x80, 0x80, 0x80, 3, 0x80, 0x80, 0x80)));
		// On plain SSE2 the bytes are first zero-extended to shorts. Those shorts are never
		// negative, so the sign-extending short-to-int step keeps them intact.
		return To_int(To_short(val));
	}

	/// <summary>
	/// Sign-extends shorts 0..3 to ints.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> To_int(Vector128<short> val) {
		if (Sse41.IsSupported) return Sse41.ConvertToVector128Int32(val);

		// bit unpack
		var sign = Sse2.CompareGreaterThan(Vector128<short>.Zero, val);
		// Interleaving each short with its sign mask supplies the upper half of each int. Example:
		// -3 (0xFFFD) paired with 0xFFFF gives int -3.
		return Vector128.AsInt32(Sse2.UnpackLow(val, sign));
	}
	/// <summary>
	/// Sign-extends all eight shorts, 0..3 into *low and 4..7 into *hi, using only SSE2.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void To_int_2(Vector128<short> val, Vector128<int>* low, Vector128<int>* hi) {
		// bit unpack
		var sign = Sse2.CompareGreaterThan(Vector128<short>.Zero, val);
		*low = Vector128.AsInt32(Sse2.UnpackLow(val, sign));
		*hi = Vector128.AsInt32(Sse2.UnpackHigh(val, sign));
	}

	/// <summary>
	/// Zero-extends the 16 bytes into four int vectors, bytes 0..3 into vec[0] through bytes 12..15
	/// into vec[3]. vec must have at least four elements or the indexer throws.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void To_int_4(Vector128<byte> val, ref Span<Vector128<int>> vec) {
		// SSE4.1 widens only the lowest four bytes, so the working copy is shifted right four
		// bytes before each later conversion.
		if (Sse41.IsSupported) {
			var work = val;
			vec[0] = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[1] = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[2] = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[3] = Sse41.ConvertToVector128Int32(work);
			return;
		}
		// Each SSSE3 control selects four source bytes and zeroes the other twelve.
		if (Ssse3.IsSupported) {
			vec[0] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				0, 0x80, 0x80, 0x80,1, 0x80, 0x80, 0x80, 2, 0x80, 0x80, 0x80, 3, 0x80, 0x80, 0x80)));
			vec[1] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				4, 0x80, 0x80, 0x80,5, 0x80, 0x80, 0x80, 6, 0x80, 0x80, 0x80, 7, 0x80, 0x80, 0x80)));
			vec[2] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				8, 0x80, 0x80, 0x80,9, 0x80, 0x80, 0x80, 10, 0x80, 0x80, 0x80, 11, 0x80, 0x80, 0x80)));
			vec[3] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				12, 0x80, 0x80, 0x80,13, 0x80, 0x80, 0x80, 14, 0x80, 0x80, 0x80, 15, 0x80, 0x80, 0x80)));
			return;
		}
		// The SSE2 path goes byte to short to int through two stack buffers. conv32 is reused for
		// both halves, so each pair is copied out before the second To_int_2 call overwrites it.
		var conv16 = stackalloc Vector128<short>[2];
		To_short_2(val, conv16, conv16 + 1);
		var conv32 = stackalloc Vector128<int>[2];
		var conv32_hi = conv32 + 1;
		To_int_2(*conv16, conv32, conv32_hi);
		vec[0] = *conv32;
		vec[1] = conv32[1];
		To_int_2(conv16[1], conv32, conv32_hi);
		vec[2] = *conv32;
		vec[3] = conv32[1];
	}
	/// <summary>
	/// Pointer variant with the same three paths; vec must point to four writable vectors.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void To_int_4(Vector128<byte> val, Vector128<int>* vec) {
		if (Sse41.IsSupported) {
			var work = val;
			*vec = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[1] = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[2] = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			vec[3] = Sse41.ConvertToVector128Int32(work);
			return;
		}
		if (Ssse3.IsSupported) {
			*vec = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				0, 0x80, 0x80, 0x80,1, 0x80, 0x80, 0x80, 2, 0x80, 0x80, 0x80, 3, 0x80, 0x80, 0x80)));
			vec[1] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				4, 0x80, 0x80, 0x80,5, 0x80, 0x80, 0x80, 6, 0x80, 0x80, 0x80, 7, 0x80, 0x80, 0x80)));
			vec[2] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				8, 0x80, 0x80, 0x80,9, 0x80, 0x80, 0x80, 10, 0x80, 0x80, 0x80, 11, 0x80, 0x80, 0x80)));
			vec[3] = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				12, 0x80, 0x80, 0x80,13, 0x80, 0x80, 0x80, 14, 0x80, 0x80, 0x80, 15, 0x80, 0x80, 0x80)));
			return;
		}
		var conv16 = stackalloc Vector128<short>[2];
		To_short_2(val, conv16, conv16 + 1);
		var conv32 = stackalloc Vector128<int>[2];
		var conv32_hi = conv32 + 1;
		To_int_2(*conv16, conv32, conv32_hi);
		*vec = *conv32;
		vec[1] = conv32[1];
		To_int_2(conv16[1], conv32, conv32_hi);
		vec[2] = *conv32;
		vec[3] = conv32[1];
	}
	/// <summary>
	/// Writes bytes 0..3 to *low2, 4..7 to *low1, 8..11 to *hi1 and 12..15 to *hi2. All four
	/// pointers must be writable.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void To_int_4(Vector128<byte> val, Vector128<int>* low2, Vector128<int>* low1, Vector128<int>* hi1, Vector128<int>* hi2) {
		if (Sse41.IsSupported) {
			var work = val;
			*low2 = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			*low1 = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			*hi1 = Sse41.ConvertToVector128Int32(work);
			work = Shift_log_right_byte(work, 4);
			*hi2 = Sse41.ConvertToVector128Int32(work);
			return;
		}
		if (Ssse3.IsSupported) {
			*low2 = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				0, 0x80, 0x80, 0x80,1, 0x80, 0x80, 0x80, 2, 0x80, 0x80, 0x80, 3, 0x80, 0x80, 0x80)));
			*low1 = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				4, 0x80, 0x80, 0x80,5, 0x80, 0x80, 0x80, 6, 0x80, 0x80, 0x80, 7, 0x80, 0x80, 0x80)));
			*hi1 = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				8, 0x80, 0x80, 0x80,9, 0x80, 0x80, 0x80, 10, 0x80, 0x80, 0x80, 11, 0x80, 0x80, 0x80)));
			*hi2 = Vector128.AsInt32(Ssse3.Shuffle(val, Vector128.Create(
				12, 0x80, 0x80, 0x80,13, 0x80, 0x80, 0x80, 14, 0x80, 0x80, 0x80, 15, 0x80, 0x80, 0x80)));
			return;
		}
		var conv16 = stackalloc Vector128<short>[2];
		To_short_2(val, conv16, conv16 + 1);
		var conv32 = stackalloc Vector128<int>[2];
		var conv32_hi = conv32 + 1;
		To_int_2(*conv16, conv32, conv32_hi);
		*low2 = *conv32;
		*low1 = conv32[1];
		To_int_2(conv16[1], conv32, conv32_hi);
		*hi1 = *conv32;
		*hi2 = conv32[1];
	}

	/// <summary>
	/// Truncates toward zero; lanes that are NaN or out of int range come back as int.MinValue.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> To_int(Vector128<float> val) => Sse2.ConvertToVector128Int32WithTruncation(val);

	/// <summary>
	/// The two doubles become int lanes 0 and 1, and lanes 2 and 3 are zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> To_int(Vector128<double> val) => Sse2.ConvertToVector128Int32WithTruncation(val);

	/// <summary>
	/// Conversion rounds under the current rounding mode, so ints beyond 2^24 in magnitude may not
	/// be exact.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> To_flo(Vector128<int> val) => Sse2.ConvertToVector128Single(val);

	/// <summary>
	/// The two doubles become float lanes 0 and 1, and the upper two lanes are zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> To_flo(Vector128<double> val) => Sse2.ConvertToVector128Single(val);

	/// <summary>
	/// Only int lanes 0 and 1 are converted, because two doubles fill the vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> To_dou(Vector128<int> val) => Sse2.ConvertToVector128Double(val);

	/// <summary>
	/// Only float lanes 0 and 1 are widened.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> To_dou(Vector128<float> val) => Sse2.ConvertToVector128Double(val);

	/// <summary>
	/// Returns the largest of the 16 unsigned bytes. Each step takes the lane-wise max against a
	/// shuffled copy, halving the set of candidates, until lane 0 holds the maximum.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe byte Max_one(Vector128<byte> vec) {
		if (Ssse3.IsSupported) {
			var vec1 = Sse2.Max(vec, // [0]<->[8], [1]<->[9], [2]<->[10], ...
				Ssse3.Shuffle(vec, Vector128.Create((byte)8, 9, 10, 11, 12, 13, 14, 15, 0, 1, 2, 3, 4, 5, 6, 7)));
			var vec2 = Sse2.Max(vec1, // [0]<->[4], [1]<->[5], [2]<->[6], [3]<->[7], [4]<->[12], ...
				Ssse3.Shuffle(vec1, Vector128.Create((byte)4, 5, 6, 7, 0, 1, 2, 3, 12, 13, 14, 15, 8, 9, 10, 11)));
			var vec3 = Sse2.Max(vec2, // [0]<->[1], [2]<->[3], [4]<->[5], [6]<->[7], [8]<->[9], [10]<->[11], [12]<->[13], [14]<->[15]
				Ssse3.Shuffle(vec2, Vector128.Create((byte)1, 0, 3, 2, 5, 4, 7, 6, 9, 8, 11, 10, 13, 12, 15, 14)));
			// After the third step lane 0 covers bytes 0,1,4,5,8,9,12,13 and lane 2 covers the
			// other eight, so one more max finishes the reduction.
			return Sse2.Max(vec3, // 最後に[0]<->[2]を比較して終了
				Ssse3.Shuffle(vec3, Vector128.Create((byte)2, 3, 0, 1, 6, 7, 4, 5, 10, 11, 8, 9, 14, 15, 12, 13))).ToScalar();
		}
		// SSSE3以前はビット演算で求めた方が簡単そう
		var conv16 = stackalloc Vector128<short>[2];
		// The bytes are zero-extended to two short vectors and each half is reduced. The values
		// stay in 0..255, so the signed short max orders them as bytes and the cast back is
		// lossless.
		To_short_2(vec, conv16, conv16 + 1);
		return (byte)Math.Max(Max_one(*conv16), Max_one(conv16[1])); // 未検証
	}

	/// <summary>
	/// Reduces the low and high four shorts separately, because ShuffleLow and ShuffleHigh reorder
	/// only within their half. The low maximum is read from lane 0 and the high one from lane 4,
	/// then Math.Max picks the larger. The comparison is signed.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short Max_one(Vector128<short> vec) {
		var vec1 = Sse2.Max(vec, // [0]<->[2], [1]<->[3]
			Sse2.ShuffleLow(vec, h_add1));
		var vec2 = Sse2.Max(vec, // [4]<->[6], [5]<->[7]
			Sse2.ShuffleHigh(vec, h_add1));
		return Math.Max(Sse2.Max(vec1, // [0]<->[1]
			Sse2.ShuffleLow(vec1, h_add2)).ToScalar(),Sse2.Max(vec2, // [4]<->[5]
			Sse2.ShuffleHigh(vec2, h_add2)).GetElement(4));
	}

	/// <summary>
	/// Shuffle immediate 1 swaps the two doubles, so lane 0 holds the larger value.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double Max_one(Vector128<double> vec)
		=> Sse2.Max(vec, Sse2.Shuffle(vec, vec, 0b_01)).ToScalar();

	/// <summary>
	/// A half-swap step followed by a neighbour-swap step (the patterns of h_add1 and h_add2)
	/// leaves the maximum of all four lanes in lane 0. Example: [3,9,1,4] becomes [3,9,3,9] and
	/// then 9.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Max_one(Vector128<float> vec) {
		var work = Sse.Max(vec, Sse.Shuffle(vec, vec, 0b_01_00_11_10));
		return Sse.Max(work, Sse.Shuffle(work, work, 0b_10_11_00_01)).ToScalar();
	}

	/// <summary>
	/// Same reduction using the int Max below, which falls back to compare-and-select without
	/// SSE4.1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int Max_one(Vector128<int> vec) {
		var work = Max(vec, Sse2.Shuffle(vec, 0b_01_00_11_10));
		return Max(work, Sse2.Shuffle(work, 0b_10_11_00_01)).ToScalar();
	}

	/// <summary>
	/// Minimum counterpart of the double reduction.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double Min_one(Vector128<double> vec)
		=> Sse2.Min(vec, Sse2.Shuffle(vec, vec, 0b_01)).ToScalar();

	/// <summary>
	/// Minimum counterpart using the same two shuffle steps.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Min_one(Vector128<float> vec) {
		var work = Sse.Min(vec, Sse.Shuffle(vec, vec, 0b_01_00_11_10));
		return Sse.Min(work, Sse.Shuffle(work, work, 0b_10_11_00_01)).ToScalar();
	}

	/// <summary>
	/// Uses the int Min below, with its SSE2 fallback.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int Min_one(Vector128<int> vec) {
		var work = Min(vec, Sse2.Shuffle(vec, 0b_01_00_11_10));
		return Min(work, Sse2.Shuffle(work, 0b_10_11_00_01)).ToScalar();
	}

	/// <summary>
	/// Without SSE4.1, the signed greater-than mask picks val1 where it is larger and max
	/// elsewhere. Equal lanes take max, which holds the same value.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Max(Vector128<int> val1, Vector128<int> max) {
		if (Sse41.IsSupported) return Sse41.Max(val1, max);

		var mask = Sse2.CompareGreaterThan(val1, max);
		return Sse2.Or(Sse2.And(mask, val1), Sse2.AndNot(mask, max));
	}

	/// <summary>
	/// Without SSE4.1, the less-than mask picks val1 where it is smaller and min elsewhere.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Min(Vector128<int> val1, Vector128<int> min) {
		if (Sse41.IsSupported) return Sse41.Min(val1, min);

		var mask = Sse2.CompareLessThan(val1, min);
		return Sse2.Or(Sse2.And(mask, val1), Sse2.AndNot(mask, min));
	}

	/// <summary>
	/// Clears only the sign bit: -0f has just that bit set and AndNot computes ~mask &amp; val. So
	/// -2.5 becomes 2.5 and -0 becomes +0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Abs(Vector128<float> val)
		=> Sse.AndNot(Vector128.Create(-0f), val);
	/// <summary>
	/// Double form of the same sign-bit clear.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> Abs(Vector128<double> val)
		=> Sse2.AndNot(Vector128.Create(-0d), val);

	/// <summary>
	/// Without SSSE3 the mask is all ones for negative lanes, and (val ^ mask) - mask equals ~val +
	/// 1, the two's complement negation. Example: -7 gives 6 + 1 = 7. int.MinValue has no positive
	/// counterpart and comes back unchanged on both paths.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Abs(Vector128<int> val) {
		if (Ssse3.IsSupported) return Vector128.AsInt32(Ssse3.Abs(val));

		var mask = Sse2.CompareGreaterThan(Vector128<int>.Zero, val);
		return Sse2.Subtract(Sse2.Xor(val, mask), mask);
	}

	/// <summary>
	/// Short form of the same negation; short.MinValue stays unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> Abs(Vector128<short> val) {
		if (Ssse3.IsSupported) return Vector128.AsInt16(Ssse3.Abs(val));

		var mask = Sse2.CompareGreaterThan(Vector128<short>.Zero, val);
		return Sse2.Subtract(Sse2.Xor(val, mask), mask);
	}

	/// <summary>
	/// Clamps val into min..max by raising it to min and then lowering it to max; note the
	/// max-before-min parameter order. If min exceeds max, max wins: val 5, max 3, min 4 gives
	/// Max(5,4) = 5, then Min(5,3) = 3.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int Min_max_range(int val, int max, int min) => Math.Min(Math.Max(val, min), max);

	/// <summary>
	/// Vector form of the same clamp, using the int Max and Min with their SSE2 fallbacks.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<int> Min_max_range(Vector128<int> val, int max, int min)
		=> Min(Max(val, Vector128.Create(min)), Vector128.Create(max));

	/// <summary>
	/// SSE2 has native signed short max and min, so no fallback is needed.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<short> Min_max_range(Vector128<short> val, short max, short min)
		=> Sse2.Min(Sse2.Max(val, Vector128.Create(min)), Vector128.Create(max));

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<float> Min_max_range(Vector128<float> val, float max, float min)
		=> Sse.Min(Sse.Max(val, Vector128.Create(min)), Vector128.Create(max));

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector128<double> Min_max_range(Vector128<double> val, double max, double min)
		=> Sse2.Min(Sse2.Max(val, Vector128.Create(min)), Vector128.Create(max));

	/// <summary>
	/// Stores vector i at dm + i * 4 floats, writing vec.Length * 16 contiguous bytes. StoreAligned
	/// requires dm to be 16-byte aligned.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(float* dm, ReadOnlySpan<Vector128<float>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse.StoreAligned(dm + (i << 2), vec[i]);
	}
	/// <summary>
	/// Two longs per vector, hence the step i &lt;&lt; 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(long* dm, ReadOnlySpan<Vector128<long>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.StoreAligned(dm + (i << 1), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(double* dm, ReadOnlySpan<Vector128<double>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.StoreAligned(dm + (i << 1), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(int* dm, ReadOnlySpan<Vector128<int>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.StoreAligned(dm + (i << 2), vec[i]);
	}
	/// <summary>
	/// Eight shorts per vector, hence the step i &lt;&lt; 3.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(short* dm, ReadOnlySpan<Vector128<short>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.StoreAligned(dm + (i << 3), vec[i]);
	}
	/// <summary>
	/// Sixteen bytes per vector, hence the step i &lt;&lt; 4.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary_align(byte* dm, ReadOnlySpan<Vector128<byte>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.StoreAligned(dm + (i << 4), vec[i]);
	}

	/// <summary>
	/// Unaligned store variant: dm needs room for vec.Length * 16 bytes but no alignment.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(float* dm, ReadOnlySpan<Vector128<float>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse.Store(dm + (i << 2), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(long* dm, ReadOnlySpan<Vector128<long>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.Store(dm + (i << 1), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(double* dm, ReadOnlySpan<Vector128<double>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.Store(dm + (i << 1), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(int* dm, ReadOnlySpan<Vector128<int>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.Store(dm + (i << 2), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(short* dm, ReadOnlySpan<Vector128<short>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.Store(dm + (i << 3), vec[i]);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe void Vec_to_ary(byte* dm, ReadOnlySpan<Vector128<byte>> vec) {
		for (var i = 0; i < vec.Length; i++)
			Sse2.Store(dm + (i << 4), vec[i]);
	}

	/// <summary>
	/// Both ary and count*16 bytes from it must be 16-byte aligned and readable. The vectors are
	/// loaded into a heap array, and a negative count throws.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<float>[] Ary_to_vec_align(float* ary, int count) {
		var vec = new Vector128<float>[count];
		// Each load starts 4 floats after the previous one, so the source is read as one
		// contiguous block.
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse.LoadAlignedVector128(ary + (i << 2));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<int>[] Ary_to_vec_align(int* ary, int count) {
		var vec = new Vector128<int>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadAlignedVector128(ary + (i << 2));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<double>[] Ary_to_vec_align(double* ary, int count) {
		var vec = new Vector128<double>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadAlignedVector128(ary + (i << 1));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<long>[] Ary_to_vec_align(long* ary, int count) {
		var vec = new Vector128<long>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadAlignedVector128(ary + (i << 1));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<short>[] Ary_to_vec_align(short* ary, int count) {
		var vec = new Vector128<short>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadAlignedVector128(ary + (i << 3));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<byte>[] Ary_to_vec_align(byte* ary, int count) {
		var vec = new Vector128<byte>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadAlignedVector128(ary + (i << 4));
		return vec;
	}

	/// <summary>
	/// Unaligned loads with the same stride into a heap array of count vectors.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<float>[] Ary_to_vec(float* ary, int count) {
		// Unaligned counterpart: the source must still hold count * 16 readable bytes.
		var vec = new Vector128<float>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse.LoadVector128(ary + (i << 2));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<int>[] Ary_to_vec(int* ary, int count) {	
		var vec = new Vector128<int>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadVector128(ary + (i << 2));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<double>[] Ary_to_vec(double* ary, int count) {
		var vec = new Vector128<double>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadVector128(ary + (i << 1));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<long>[] Ary_to_vec(long* ary, int count) {
		var vec = new Vector128<long>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadVector128(ary + (i << 1));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<short>[] Ary_to_vec(short* ary, int count) {
		var vec = new Vector128<short>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadVector128(ary + (i << 3));
		return vec;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<byte>[] Ary_to_vec(byte* ary, int count) {
		var vec = new Vector128<byte>[count];
		for (var i = 0; i < vec.Length; i++)
			vec[i] = Sse2.LoadVector128(ary + (i << 4));
		return vec;
	}

	/// <summary>
	/// Single-vector load; the pointer must be 16-byte aligned.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<float> Ary_to_vec_align(float* ary) => Sse.LoadAlignedVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<int> Ary_to_vec_align(int* ary) => Sse2.LoadAlignedVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<double> Ary_to_vec_align(double* ary) => Sse2.LoadAlignedVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<short> Ary_to_vec_align(short* ary) => Sse2.LoadAlignedVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<byte> Ary_to_vec_align(byte* ary) => Sse2.LoadAlignedVector128(ary);
	/// <summary>
	/// Single unaligned load of 16 bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<float> Ary_to_vec(float* ary) => Sse.LoadVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<int> Ary_to_vec(int* ary) => Sse2.LoadVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<double> Ary_to_vec(double* ary) => Sse2.LoadVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<short> Ary_to_vec(short* ary) => Sse2.LoadVector128(ary);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe Vector128<byte> Ary_to_vec(byte* ary) => Sse2.LoadVector128(ary);

	/// <summary>
	/// Aligned_mem.Align_calc supplies n, used here as the vector count, and t, which is returned
	/// unchanged. The caller's array is replaced through the ref with one of exactly n * 4
	/// elements: zero-padded when it grows, cut when it shrinks.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<float>[], int) Ary_to_vec(ref float[] ary) {
		Aligned_mem.Align_calc(Vector128<float>.Count, ary.Length, sizeof(float), out var n, out var t);
		// Resizing before pinning keeps the n loads inside the array, because n * 4 floats are
		// exactly n vectors.
		Array.Resize(ref ary, n << 2);
		fixed (float* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
	/// <summary>
	/// Byte form: sixteen elements per vector, hence n &lt;&lt; 4.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<byte>[], int) Ary_to_vec(ref byte[] ary) {
		Aligned_mem.Align_calc(Vector128<byte>.Count, ary.Length, sizeof(byte), out var n, out var t);
		Array.Resize(ref ary, n << 4);
		fixed (byte* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
	/// <summary>
	/// Eight shorts per vector, hence n &lt;&lt; 3.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<short>[], int) Ary_to_vec(ref short[] ary) {
		Aligned_mem.Align_calc(Vector128<short>.Count, ary.Length, sizeof(short), out var n, out var t);
		Array.Resize(ref ary, n << 3);
		fixed (short* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
	/// <summary>
	/// Four ints per vector, hence n &lt;&lt; 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<int>[], int) Ary_to_vec(ref int[] ary) {
		Aligned_mem.Align_calc(Vector128<int>.Count, ary.Length, sizeof(int), out var n, out var t);
		Array.Resize(ref ary, n << 2);
		fixed (int* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
	/// <summary>
	/// Two doubles per vector, hence n &lt;&lt; 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<double>[], int) Ary_to_vec(ref double[] ary) {
		Aligned_mem.Align_calc(Vector128<double>.Count, ary.Length, sizeof(double), out var n, out var t);
		Array.Resize(ref ary, n << 1);
		fixed (double* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
	/// <summary>
	/// Two longs per vector, hence n &lt;&lt; 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static unsafe (Vector128<long>[], int) Ary_to_vec(ref long[] ary) {
		Aligned_mem.Align_calc(Vector128<long>.Count, ary.Length, sizeof(long), out var n, out var t);
		Array.Resize(ref ary, n << 1);
		fixed (long* ptr = ary)
			return (Ary_to_vec(ptr, n), t);
	}
}
