/*
 * Reduces a span of vectors to a single maximum, mirroring the Min_one overloads, and also wraps
 * Sse2_Math.Ary_to_vec. In each Max_one overload, amari is the number of live lanes in the last
 * vector, with 0 meaning all of them. Vectors before the last are reduced whole by
 * Avx_Math.Max_one or Sse2_Math.Max_one. The live lanes of the last vector are folded in with
 * Math.Max, and Enumerable.Max combines the per-vector values. Lanes past amari are skipped, so
 * callers must pass the count that produced the padding, or padding values can enter the result.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;

namespace N_88Grph {
	partial class Func {
		/// <summary> A row as 16-byte vectors, the last one padded with zeros; Item2 is Align_calc's remainder. </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static (Vector128<byte>[], int) Ary_to_vec_exec(byte[] ary) => Sse2_Math.Ary_to_vec(ref ary);

		/// <summary> 32bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Max_one(ReadOnlySpan<Vector256<float>> vec, int amari) {

			// One partial maximum per input vector; the last slot is built separately whenever
			// amari is nonzero.
			var max_all = new Span<float>(new float[vec.Length]);
			// Once amari is 4 or more, the lower 128 bits carry lanes 0 to 3, all of them live.
			// For example, amari 5 reduces lanes 0-3 with Sse2_Math.Max_one on GetLower and then
			// compares lane 4 alone.
			if(amari >= 4) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}

				//最後の部分
				max_all[max_all.Length - 1] = Sse2_Math.Max_one(vec[vec.Length - 1].GetLower());
				for(int i = 4; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			// With fewer than four live lanes, the last slot is seeded with lane 0 and lanes 1 to
			// amari-1 are folded in.
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}
				max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			// Every vector is full here, including the last.
			for(int i = 0; i < vec.Length; i++) {
				max_all[i] = Avx_Math.Max_one(vec[i]);
			}
			return max_all.ToArray().Max();
		}


		/// <summary> 32bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Max_one(ReadOnlySpan<Vector256<int>> vec, int amari) {

			var max_all = new Span<int>(new int[vec.Length]);
			if(amari >= 4) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}

				//最後の部分
				max_all[max_all.Length - 1] = Sse2_Math.Max_one(vec[vec.Length - 1].GetLower());
				for(int i = 4; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}
				max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			for(int i = 0; i < vec.Length; i++) {
				max_all[i] = Avx_Math.Max_one(vec[i]);
			}
			return max_all.ToArray().Max();
		}

		/// <summary> 16bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Max_one(ReadOnlySpan<Vector128<short>> vec, int amari) {

			var max_all = new Span<short>(new short[vec.Length]);
			// A 128-bit vector holds eight shorts, but the shortcut threshold here is four. The
			// last vector goes through Sse2_Math.To_int and Sse2_Math.Max_one, the result is cast
			// back to short, and lanes 4 to amari-1 are then folded in one at a time.
			if(amari >= 4) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Sse2_Math.Max_one(vec[i]);
				}

				//最後の部分
				max_all[max_all.Length - 1] = (short)Sse2_Math.Max_one(Sse2_Math.To_int(vec[vec.Length - 1]));
				// Lane indices count shorts of the original vector, so amari 7 folds in lanes 4, 5
				// and 6.
				for(int i = 4; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}

				return max_all.ToArray().Max();
			}
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Sse2_Math.Max_one(vec[i]);
				}
				max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			for(int i = 0; i < vec.Length; i++) {
				max_all[i] = Sse2_Math.Max_one(vec[i]);
			}
			return max_all.ToArray().Max();
		}


		/// <summary> 16bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Max_one(ReadOnlySpan<Vector256<short>> vec, int amari) {

			// Partial results are kept as shorts even though the method returns int; the final
			// short maximum is widened on return.
			var max_all = new Span<short>(new short[vec.Length]);
			// A 256-bit vector holds sixteen shorts. With eight or more live, lanes 0 to 7 go
			// through Avx_Math.To_int and Avx_Math.Max_one, and lanes 8 to amari-1 follow singly.
			// For example, amari 10 adds lanes 8 and 9.
			if(amari >= 8) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}

				//最後の部分
				max_all[max_all.Length - 1] = (short)Avx_Math.Max_one(Avx_Math.To_int(vec[vec.Length - 1]));
				for(int i = 8; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}

				return max_all.ToArray().Max();
			}
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}
				max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return max_all.ToArray().Max();
			}
			for(int i = 0; i < vec.Length; i++) {
				max_all[i] = Avx_Math.Max_one(vec[i]);
			}
			return max_all.ToArray().Max();
		}


		/// <summary> 64bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Max_one(ReadOnlySpan<Vector256<double>> vec, int amari) {
			var max_all = new Span<double>(new double[vec.Length]);
			// Four doubles per vector, so a partial last vector is scanned lane by lane rather
			// than through a half-vector call.
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					max_all[i] = Avx_Math.Max_one(vec[i]);
				}
				return max_all.ToArray().Max();
			}
			for(int i = 0; i < vec.Length - 1; i++) {
				max_all[i] = Avx_Math.Max_one(vec[i]);
			}
			//最後の部分
			max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}
			return max_all.ToArray().Max();
		}

		/// <summary> 32bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Max_one(ReadOnlySpan<Vector128<float>> vec, int amari) {

			var max_all = new Span<float>(new float[vec.Length]);
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					max_all[i] = Sse2_Math.Max_one(vec[i]);
				}
				return max_all.ToArray().Max();
			}
			// Stops before the last vector because its lanes past amari are padding.
			for(int i = 0; i < vec.Length - 1; i++) {
				max_all[i] = Sse2_Math.Max_one(vec[i]);
			}
			//最後の部分
			max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}

			return max_all.ToArray().Max();
		}

		/// <summary> 32bitを1つだけMaxを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Max_one(ReadOnlySpan<Vector128<int>> vec, int amari) {

			var max_all = new Span<int>(new int[vec.Length]);
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					max_all[i] = Sse2_Math.Max_one(vec[i]);
				}
				return max_all.ToArray().Max();
			}

			for(int i = 0; i < vec.Length - 1; i++) {
				max_all[i] = Sse2_Math.Max_one(vec[i]);
			}
			//最後の部分
			max_all[max_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				max_all[max_all.Length - 1] = Math.Max(max_all[max_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}

			return max_all.ToArray().Max();
		}
	}
}
