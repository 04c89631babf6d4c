/*
 * Reduces a span of 128- or 256-bit vectors of int, float or double to a single minimum. Every
 * vector before the last goes through Avx_Math.Min_one or Sse2_Math.Min_one. The last vector
 * contributes only its first amari lanes, or all of its lanes when amari is 0. The per-vector
 * results fill one slot each in min_all, and Enumerable.Min combines them. An empty span throws:
 * Enumerable.Min fails on an empty sequence when amari is 0, and indexing at -1 fails otherwise.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;

namespace N_88Grph {
	partial class Func {

		/// <summary> 32bitを1つだけMinを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Min_one(ReadOnlySpan<Vector256<float>> vec, int amari) {

			// Holds one partial minimum per input vector, and the final Min over it combines them.
			var min_all = new Span<float>(new float[vec.Length]);
			// With four or more live lanes, the lower 128 bits hold lanes 0 to 3, all of them
			// live, so one SSE call covers them and only the rest are scanned. For example, amari
			// 6 reduces lanes 0-3 through GetLower and then folds in lanes 4 and 5 one at a time.
			if(amari >= 4) {
				// Stops one short because the last vector holds padding past amari and must not go
				// through the full-width reduction.
				for(int i = 0; i < vec.Length - 1; i++) {
					min_all[i] = Avx_Math.Min_one(vec[i]);
				}

				//最後の部分
				min_all[min_all.Length - 1] = Sse2_Math.Min_one(vec[vec.Length - 1].GetLower());
				for(int i = 4; i < amari; i++) {
					min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}

				return min_all.ToArray().Min();
			}
			// With fewer than four live lanes, the last slot is seeded from lane 0 and then folds
			// in lanes 1 to amari-1. So amari 1 takes lane 0 alone, and padding lanes never
			// compete.
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					min_all[i] = Avx_Math.Min_one(vec[i]);
				}
				//最後の部分
				min_all[min_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return min_all.ToArray().Min();
			}

			// amari 0 means the last vector is full, so every vector is reduced whole.
			for(int i = 0; i < vec.Length; i++) {
				min_all[i] = Avx_Math.Min_one(vec[i]);
			}

			return min_all.ToArray().Min();
		}


		/// <summary> 32bitを1つだけMinを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Min_one(ReadOnlySpan<Vector256<int>> vec, int amari) {

			var min_all = new Span<int>(new int[vec.Length]);
			if(amari >= 4) {
				for(int i = 0; i < vec.Length - 1; i++) {
					min_all[i] = Avx_Math.Min_one(vec[i]);
				}

				//最後の部分
				min_all[min_all.Length - 1] = Sse2_Math.Min_one(vec[vec.Length - 1].GetLower());
				for(int i = 4; i < amari; i++) {
					min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}

				return min_all.ToArray().Min();
			}
			if(amari > 0) {
				for(int i = 0; i < vec.Length - 1; i++) {
					min_all[i] = Avx_Math.Min_one(vec[i]);
				}
				//最後の部分
				min_all[min_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
				for(int i = 1; i < amari; i++) {
					min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
				}
				return min_all.ToArray().Min();
			}

			for(int i = 0; i < vec.Length; i++) {
				min_all[i] = Avx_Math.Min_one(vec[i]);
			}

			return min_all.ToArray().Min();
		}

		/// <summary> 64bitを1つだけMinを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Min_one(ReadOnlySpan<Vector256<double>> vec, int amari) {
			var min_all = new Span<double>(new double[vec.Length]);
			// A 256-bit vector holds only four doubles, so there is no half-vector shortcut, and
			// any nonzero amari is scanned lane by lane.
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					min_all[i] = Avx_Math.Min_one(vec[i]);
				}
				return min_all.ToArray().Min();
			}
			for(int i = 0; i < vec.Length - 1; i++) {
				min_all[i] = Avx_Math.Min_one(vec[i]);
			}
			//最後の部分
			min_all[min_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}

			return min_all.ToArray().Min();
		}

		/// <summary> 32bitを1つだけMinを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Min_one(ReadOnlySpan<Vector128<int>> vec, int amari) {

			var min_all = new Span<int>(new int[vec.Length]);
			// Same scheme for 128-bit vectors: a partial last vector of four ints is folded lane
			// by lane from lane 0 up to amari-1.
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					min_all[i] = Sse2_Math.Min_one(vec[i]);
				}
				return min_all.ToArray().Min();
			}

			for(int i = 0; i < vec.Length - 1; i++) {
				min_all[i] = Sse2_Math.Min_one(vec[i]);
			}
			//最後の部分
			min_all[min_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}

			return min_all.ToArray().Min();
		}

		/// <summary> 32bitを1つだけMinを取り出す </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Min_one(ReadOnlySpan<Vector128<float>> vec, int amari) {

			var min_all = new Span<float>(new float[vec.Length]);
			if(amari == 0) {
				for(int i = 0; i < vec.Length; i++) {
					min_all[i] = Sse2_Math.Min_one(vec[i]);
				}
				return min_all.ToArray().Min();
			}
			for(int i = 0; i < vec.Length - 1; i++) {
				min_all[i] = Sse2_Math.Min_one(vec[i]);
			}
			//最後の部分
			min_all[min_all.Length - 1] = vec[vec.Length - 1].GetElement(0);
			for(int i = 1; i < amari; i++) {
				min_all[min_all.Length - 1] = Math.Min(min_all[min_all.Length - 1], vec[vec.Length - 1].GetElement(i));
			}

			return min_all.ToArray().Min();
		}
	}
}
