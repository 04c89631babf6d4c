using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace N_88Grph {
	public partial class Form1 : Form {
		/// <summary>
		/// Half the logical processors, never fewer than 1: 8 gives 4, and 1 gives 1.
		/// </summary>
		public static readonly ParallelOptions max_cpu_para = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount > 1 ? Environment.ProcessorCount >> 1 : 1 };
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private (short[][] rgb, short[][] ex, short[][] rgb2, short[][] ex2, int[] iro_cnt, short[][] cyu, short[][] cyu2) Dot_add(int max, PC_Setting pc_sel, byte[][][] col, int[] a_col) {
			#region アナログ16色高速
			// When an analog image already has no more colours than the palette allows, it is
			// mapped directly. Only rgb and the colour list come back, and every other slot is
			// null.
			if (pc_sel.is_analog && a_col.Length <= pc_sel.Max_col) {
				return (Col_ary_y(col, a_col, pc_sel), null, null, null, a_col, null, null);
			}
			#endregion
			Vector128<short>[] zpal = null;
			// The palette is built while the diffusion runs. Tsk_end must be reached before any
			// loop reads zpal, or the workers could see null.
			Task t_pal = Task.Run(() => zpal = Palette_default_new(pc_sel));
			int leng = col[0].Length, length = col[0][0].Length;
			byte[][][] r_pix = new byte[3][][];
			short[][] ret1 = new short[leng][], ex1 = new short[leng][], cyu1 = new short[leng][];
			// Rows are split into max_para chunks, and worker ix handles rows start[ix] up to but
			// not including start[ix + 1].
			PTask.Tsk_init_ary(out int max_para, out int[] start, max_cpu_para.MaxDegreeOfParallelism, leng, 1);
			if (pc_sel.tiling) {
				int kaku = 1;
				// The diffusion step is 64 for 16 colours and 128 for 8 or fewer.
				byte sa = 64;
				if (pc_sel.Max_col <= 8) {
					sa = 128;
				}
				r_pix = Cyu.Kakusan_proc(col, kaku, sa, 1, 0, max);
				short[][] ret2 = new short[leng][], ex2 = new short[leng][], cyu2 = new short[leng][];
				PTask.Tsk_end(ref t_pal);
				if (pc_sel.Max_col == 16) {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							// yoko alternates 0, -1 by row parity and tate cycles 0, -1, -2 over
							// three rows. Row 5, for example, gives yoko -1 and tate -2.
							int yoko = -(j % 2), tate = -(j % 3);
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_16(zpal, true, yoko, tate,
								r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
							(ret2[j], ex2[j], cyu2[j]) = Col_ary_16(zpal, false, yoko, tate,
								col[0][j], col[1][j], col[2][j], pc_sel);
						}
					});
				} else {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							int yoko = -(j % 2), tate = -(j % 3);
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_8(zpal, true, yoko, tate,
							r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
							(ret2[j], ex2[j], cyu2[j]) = Col_ary_8(zpal, false, yoko, tate,
								col[0][j], col[1][j], col[2][j], pc_sel);
						}
					});
				}
				// Tiling returns the diffused result and the raw-colour result side by side.
				return (ret1, ex1, ret2, ex2, null, cyu1, cyu2);
			} else if (pc_sel.is_analog) {
				r_pix = Ana_Dot_add(col);
				PTask.Tsk_end(ref t_pal);
				//dis_ckしないcyu_16を算出
				if (pc_sel.Max_col == 16) {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_16(zpal, false, -(j % 2), -(j % 3),
							r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
						}
					});
				} else {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_8(zpal, false, -(j % 2), -(j % 3),
							r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
						}
					});
				}
				return (ret1, ex1, null, null, null, cyu1, null);
			} else {//アナログ2/8/4
				const bool is_dis = true;
				byte sa = 255;
				int kaku = 2;
				double _g = 1, _w = 0, _s = 0;
				if (pc_sel.Max_col == 8) {
					kaku = 1;
					_s = 1;
					_w = 213.0;
				} else if (pc_sel.Max_col == 4) {
					kaku = 1;
					_s = 1;
					_w = 201;
				}
				r_pix = Cyu.Kakusan_proc(col, kaku, sa, _g, _s, _w);
				PTask.Tsk_end(ref t_pal);
				if (pc_sel.Max_col == 16) {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_16(zpal, is_dis, -(j % 2), -(j % 3),
								r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
						}
					});
				} else {
					Parallel.For(0, max_para, max_cpu_para, (int ix) => {
						for (int i = start[ix + 1], j = start[ix]; j < i; j++) {
							(ret1[j], ex1[j], cyu1[j]) = Col_ary_8(zpal, is_dis, -(j % 2), -(j % 3),
							r_pix[0][j], r_pix[1][j], r_pix[2][j], pc_sel);
						}
					});
				}
			}
			return (ret1, ex1, null, null, null, cyu1, null);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static byte[][][] Ana_Dot_add(byte[][][] col) {
			// Channels 0 and 1 are refined on tasks while channel 2 runs on this thread. Both
			// tasks are awaited before returning.
			byte[][][] r_pix = Cyu.Kakusan_proc(col, 4, 64, 1, 1, 0);
			Span<Task> ret = new Task[] { Task.Run(()=>Ana_Dot_add_tsk(ref r_pix[0],col[0] ,0.75f)),
			Task.Run(()=>Ana_Dot_add_tsk(ref r_pix[1],col[1] ,0.75f))};
			Ana_Dot_add_tsk(ref r_pix[2], col[2], 0.75f);
			PTask.Tsk_end_ary(ref ret);
			return r_pix;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private (short[][] c_col, int[]) Gray(byte[][] col, PC_Setting pc_sel, int kakusan) {
			const double _g = 1.0, _w = 1.0;
			int col_len = col.Length;
			int[] pallete = Gray_pallete(pc_sel);
			short[][] ret = new short[col_len][];
			byte[][] gosa = Cyu.Kakusan1(col, kakusan, 1, 1, _g, _w);
			PTask.Tsk_init_ary(out int max_para, out int[] start, max_cpu_para.MaxDegreeOfParallelism, col_len, 1);
			int plus = 4;
			switch (pc_sel.Max_col) {
				// plus is 4 by default, 8 for 8 or 2 colours, and 16 for 4 colours.
				case 8: plus <<= 1; break;
				case 4: plus <<= 2; break;
				case 2: plus <<= 1; break;
				default: break;
			}
			Parallel.For(0, max_para, max_cpu_para, (int i) => {
				Span<int> mono_rgb = stackalloc int[col[0].Length];
				for (int j = start[i + 1], loop = start[i]; loop < j; loop++) {
					int yoko = -(loop % 2), tate = -(loop % 3);
					mono_rgb = Mono_ary(col[loop], pc_sel, tate, yoko, plus);
					for (int k = 0; k < col[loop].Length; k++) {
						// 0 from Mono_ary means no fixed level, so the error-diffused value is
						// taken. int.MaxValue is forced to black.
						if (mono_rgb[k] == 0) {
							mono_rgb[k] = gosa[loop][k];
						} else if (mono_rgb[k] == int.MaxValue) {
							/*モノクロの都合上、上限であれば黒決め打ち*/
							mono_rgb[k] = 0;
						}
					}
					ret[loop] = Ok_gray_dot(mono_rgb, yoko);
				}
			});
			return (ret, pallete);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Col_conv_byte_gray(byte byt) => unchecked((int)0xFF_00_00_00) | (byt << 16) | (byt << 8) | byt;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Gray16_analog_set(int col) {
			Span<short> mono16_16 = stackalloc short[]{
				0, 15, 31, 47,
				63, 79, 95, 111,
				127, 143, 159, 175,
				191, 207, 223, 239,
				255, 271
			};

			int pixel = 0;
			// The table starts at index 1, so 15 maps to level 0. Within ±5 of an entry gives
			// level i - 1. Above that but at least 5 below the next entry gives i + 99, a
			// between-levels code. Col 20 gives 0 and col 22 gives 100. With no match the result
			// is 0.
			for (int i = 1; i < 17; i++) {
				int lev = col - mono16_16[i];
				if (lev > -5 && lev <= 5) {
					pixel = i - 1;
					break;
				} else if (lev > 5 && col <= (mono16_16[i + 1] - 5)) {
					pixel = i + 99;
					break;
				}
			}
			return pixel;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Gray8_analog_set(int col) {
			Span<short> mono16_8 = stackalloc short[]{
				0, 15, 31, 47,
				63, 79, 95, 111,
				127, 143, 159, 175,
				191, 207, 223, 239,
				255, 271, 287
			};
			int pixel = 0;
			// Every second entry is used with a ±10 window. Col 31 gives level 0. Between entries
			// the result is (i >> 1) + 99.
			for (int i = 2; i < 17; i += 2) {
				int lev = col - mono16_8[i];
				if (lev > -10 && lev <= 10) {
					pixel = (i >> 1) - 1;
					break;
				} else if (lev > 10 && col <= (mono16_8[i + 2] - 10)) {
					pixel = (i >> 1) + 99;
					break;
				}
			}
			return pixel;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Gray4_analog_set(int col) {
			Span<short> mono16_4 = stackalloc short[]{
				0,
				255 >> 2,
				255 >> 1,
				255,
				255+255
			};
			// The tolerance widens with the level: 7, 15, 31, 63. Col 64 misses level 0 (64 is
			// more than 7 away and above 48) and gives level 1. Between levels the result is i +
			// 100.
			Span<short> sa = stackalloc short[] { 63 >> 3, 127 >> 3, 255 >> 3, 255 >> 2, 255 };
			int pixel = 0;
			for (int i = 0; i < 4; i++) {
				int lev = col - mono16_4[i];
				if (lev > -sa[i] && lev <= sa[i]) {
					pixel = i;
					break;
				} else if (lev > sa[i] && col <= (mono16_4[i + 1] - sa[i + 1])) {
					pixel = i + 100;
					break;
				}
			}
			return pixel;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Gray2_digital_set(int col) {
			// Above 234 gives 1, 203 to 234 gives 100, 160 to 202 gives 99, and anything else
			// gives 0.
			if (col > 234) {
				return 1;
			} else if (col > 202) {
				return 100;
			} else if (col > 159) {
				return 99;
			}
			return 0;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static string File_set() {
			using (var openFileDialog1 = new OpenFileDialog()) {
				openFileDialog1.FileName = "";//デフォルトで表示されているFileName
				openFileDialog1.InitialDirectory = "";//デフォルトで表示されるフォルダ
				openFileDialog1.Filter = "";
				openFileDialog1.RestoreDirectory = true;
				openFileDialog1.CheckFileExists = true;
				openFileDialog1.CheckPathExists = true;
				if (openFileDialog1.ShowDialog() == DialogResult.OK) {
					return openFileDialog1.FileName;
				}
				// An empty string means the dialog was cancelled.
				return "";
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Dic_set(int tmp, ref Dictionary<int, uint> sel) {
			// Counts how many times each colour value occurs.
			if (sel.ContainsKey(tmp)) {
				sel[tmp] += 1;
			} else {
				sel.Add(tmp, 1);
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Vector128<short>[] Palette_default_new(PC_Setting pc_sel) {
			ReadOnlySpan<byte> bs1 = new byte[]{
				0, 0, 255, 255, 0, 0, 255, 255, 0, 127, 127, 0, 0, 127, 127, 63,
				0, 63, 63, 0, 0, 63, 31, 0, 31, 31, 0, 0, 31
			};
			ReadOnlySpan<byte> bs2 = new byte[]{
				0, 0, 0, 0, 255, 255, 255, 255, 0, 0, 0, 127, 127, 127, 127, 63,
				0, 0, 0, 63, 63, 63, 31, 0, 0, 0, 31, 31, 31
			};
			ReadOnlySpan<byte> bs3 = new byte[]{
				0, 255, 0, 255, 0, 255, 0, 255, 127, 0, 127, 0, 127, 0, 127, 63,
				63, 0, 63, 0, 63, 0, 31, 31, 0, 31, 0, 31, 0
			};
			if (pc_sel.Max_col == 16) {
				// The 29 table entries are packed two per vector, giving (29 >> 1) + 1 = 15
				// vectors. The loop fills entries 0 to 27, and entry 28 goes alone into the last
				// vector with its upper half zero.
				int max = (bs1.Length >> 1) + 1;
				Vector128<short>[] ret = new Vector128<short>[max];
				for (int i = 0; i < bs1.Length - 2; i += 2) {
					int j = i + 1;
					ret[i >> 1] = Vector128.Create((short)bs1[i], (short)bs2[i], (short)bs3[i], 0, (short)bs1[j], (short)bs2[j], (short)bs3[j], 0);
				}
				ret[ret.Length - 1] = Vector128.Create((short)bs1[bs1.Length - 1], (short)bs2[bs2.Length - 1], (short)bs3[bs3.Length - 1], 0, 0, 0, 0, 0);
				return ret;
			} else if (pc_sel.Max_col <= 8) {
				// Up to 8 colours, only the first 22 entries are packed, as 11 pairs.
				Vector128<short>[] ret = new Vector128<short>[11];
				for (int i = 0; i < 22; i += 2) {
					int j = i + 1;
					ret[i >> 1] = Vector128.Create((short)bs1[i], (short)bs2[i], (short)bs3[i], 0, (short)bs1[j], (short)bs2[j], (short)bs3[j], 0);
				}
				return ret;
			}
			// Any colour count above 8 other than 16 gets no palette.
			return null;
		}
		unsafe private static int Pal_sr98_one_16_org(Vector128<int> c_rgb0, PC_Setting pc_sel) {
			var _16f = Vector128.Create(16.0f);
			var _m1 = Vector128.Create(-1.0f);
			int* v = stackalloc int[4];
			// Each of the first three lanes becomes ((c + 9) / 16) * 16 - 1, and any result of 15
			// or less is zeroed. For c = 0 this always gives 0 whatever the rounding, so black
			// stays black. The fourth lane is stored but never read.
			var p1 = Sse2.Add(c_rgb0, Vector128.Create(9));
			var p1f = Sse.Divide(Sse2_Math.To_flo(p1), _16f);
			var pi = Sse2_Math.To_int(p1f);
			var pif = Sse2_Math.To_flo(pi);
			var p2 = Sse2_Math.MultiplyAdd(pif, _16f, _m1);
			var p2i = Sse2_Math.To_int(p2);
			var p3 = Sse2.And(Sse2.CompareGreaterThan(p2i, Vector128.Create(15)), p2i);
			Sse2.Store(v, p3);
			return Col_conv_argb((byte)*v, (byte)v[1], (byte)v[2]);
		}
		unsafe private static int Pal_sr98_one_8_org(Vector128<int> c_rgb0, PC_Setting pc_sel) {
			var _32f = Vector128.Create(32.0f);
			var _m1 = Vector128.Create(-1.0f);
			int* ret = stackalloc int[4];
			// The same scheme on a 32 step: ((c + 17) / 32) * 32 - 1, and results of 31 or less
			// become 0.
			var p1 = Sse2.Add(c_rgb0, Vector128.Create(17));
			var p1f = Sse.Divide(Sse2_Math.To_flo(p1), _32f);
			var pi = Sse2_Math.To_int(p1f);
			var pif = Sse2_Math.To_flo(pi);
			var p2 = Sse2_Math.MultiplyAdd(pif, _32f, _m1);
			var p2i = Sse2_Math.To_int(p2);
			var p3 = Sse2.And(Sse2.CompareGreaterThan(p2i, Vector128.Create(31)), p2i);
			Sse2.Store(ret, p3);
			return Col_conv_argb((byte)*ret, (byte)ret[1], (byte)ret[2]);
		}
		/// <summary>
		/// Pallete_init_sse with its state, one object a call, as folder mode runs two at once:
		/// new Pal_sse().Pallete_init_sse(...). col keeps all the slots' picks afterwards.
		/// </summary>
		private sealed class Pal_sse : Pal_init {
			Vector128<long>[] all_ave1, all_ave2;
		public Span<int> Pallete_init_sse(int[][] col_pix, PC_Setting _pc_sel, ref Dictionary<int, int> ex_pal, ReadOnlySpan<int> min_pal, Vector128<long>[][][] org_pix) {
			bool hi_over = false;
			if (_pc_sel.is_analog && _pc_sel.Max_col == 8) {
				hi_over = true;
			}
			col = Palette_default(_pc_sel);
			#region アナログゼロ色高価値
			//出力が2階調でない場合
			if (_pc_sel.is_analog) {
				all_ave1 = new Vector128<long>[29];
				all_ave2 = new Vector128<long>[29];
				pal = new Dictionary<int, uint>[col.Length];
				for (int k = 0; k < pal.Length; k++) {
					pal[k] = new Dictionary<int, uint>();
				}
				lok = new ReaderWriterLockSlim();
				lok2 = new ReaderWriterLockSlim();
				int max_para;
				PTask.Tsk_init_ary(out max_para, out start, max_cpu_para.MaxDegreeOfParallelism, col_pix.Length, 1);
				zpal = Palette_default_new(_pc_sel);
				// The locks are used only inside this parallel pass and are disposed straight
				// after it, so they must not be touched later.
				Parallel.For(0, max_para, max_cpu_para, Count_rows);
				lok2.Dispose();
				lok.Dispose();
				srt = new List<int>[col.Length];
				l_srt = new int[col.Length];
				PTask.Tsk_init_ary(out max_para, out start, max_cpu_para.MaxDegreeOfParallelism, col.Length, 1);
				if (_pc_sel.Max_col <= 8) {
					Parallel.For(0, max_para, max_cpu_para, Pick_8);
				} else {
					Parallel.For(0, max_para, max_cpu_para, Pick_16);
				}
				for (int i = 1; i < col.Length; i++) {
					// If any sorted pick appears again further on, two slots want the same colour,
					// so the candidate lists are searched for a set with no clashes. Otherwise
					// l_srt is used as it is.
					if (Array.IndexOf(l_srt, l_srt[i - 1], i) != -1) {
						col = Pal_sr98(srt, col, _pc_sel, min_pal, hi_over);
						goto lop3;
					}
				}
				col = l_srt;
			}
		lop3:
			#endregion
			foreach (var kv in ex_pal) {
				// Only keys already in ex_pal are refreshed, each with the final colour at that
				// index, so every key has to be a valid index into col.
				ex_pal[kv.Key] = col[kv.Key];
			}
			// Digital 8 or fewer colours returns the first 8 entries. Analog 8-colour (hi_over)
			// and 16-colour return 16.
			if (_pc_sel.Max_col <= 8 && !hi_over) {
				return new Span<int>(col, 0, 8);
			} else {
				return new Span<int>(col, 0, 16);
			}
			// Each picture colour counts under the entry of zpal nearest to it; org_pix adds the
			// pixel's (R, G) and (B, 1) to that slot's sums.
			void Count_rows(int ix) => Count(ix, col_pix, (y, x, s) => {
				Add(ref all_ave1[s], org_pix[0][y][x]);
				Add(ref all_ave2[s], org_pix[1][y][x]);
			});
			void Pick_8(int ix) => Pick(ix, Pal_sr98_one_8_org, Sums);
			void Pick_16(int ix) => Pick(ix, Pal_sr98_one_16_org, Sums);
			(long, long, long, long) Sums(int s) => (all_ave1[s].GetElement(0), all_ave1[s].GetElement(1), all_ave2[s].GetElement(0), all_ave2[s].GetElement(1));
		}
		}
		/// <summary>
		/// Pallete_init_avx2 with its state, as Pal_sse.
		/// </summary>
		private sealed class Pal_avx2 : Pal_init {
			Vector256<long>[] all_ave2;
		public Span<int> Pallete_init_avx2(int[][] col_pix, PC_Setting _pc_sel, ref Dictionary<int, int> ex_pal, ReadOnlySpan<int> min_pal, Vector256<long>[][] org_pix) {
			bool hi_over = false;
			if (_pc_sel.is_analog && _pc_sel.Max_col == 8) {
				hi_over = true;
			}
			col = Palette_default(_pc_sel);
			#region アナログ ゼロ色高価値
			//出力が2階調でない場合
			if (_pc_sel.is_analog) {
				all_ave2 = new Vector256<long>[29];
				pal = new Dictionary<int, uint>[col.Length];
				for (int k = 0; k < pal.Length; k++) {
					pal[k] = new Dictionary<int, uint>();
				}
				lok = new ReaderWriterLockSlim();
				lok2 = new ReaderWriterLockSlim();
				int max_para;
				PTask.Tsk_init_ary(out max_para, out start, max_cpu_para.MaxDegreeOfParallelism, col_pix.Length, 1);
				zpal = Palette_default_new(_pc_sel);
				Parallel.For(0, max_para, max_cpu_para, Count_rows);
				lok2.Dispose();
				lok.Dispose();
				srt = new List<int>[col.Length];
				l_srt = new int[col.Length];
				PTask.Tsk_init_ary(out max_para, out start, max_cpu_para.MaxDegreeOfParallelism, col.Length, 1);
				if (_pc_sel.Max_col <= 8) {
					Parallel.For(0, max_para, max_cpu_para, Pick_8);
				} else {
					Parallel.For(0, max_para, max_cpu_para, Pick_16);
				}
				for (int i = 1; i < col.Length; i++) {
					if (Array.IndexOf(l_srt, l_srt[i - 1], i) != -1) {
						col = Pal_sr98(srt, col, _pc_sel, min_pal, hi_over);
						goto lop3;
					}
				}
				col = l_srt;
			}
		lop3:
			#endregion
			foreach (var kv in ex_pal) {
				ex_pal[kv.Key] = col[kv.Key];
			}
			if (_pc_sel.Max_col <= 8 && !hi_over) {
				return new Span<int>(col, 0, 8);
			} else {
				return new Span<int>(col, 0, 16);
			}
			// As Pal_sse's Count_rows, with the pixel's (R, G, B, 1) in one vector.
			void Count_rows(int ix) => Count(ix, col_pix, (y, x, s) => Add(ref all_ave2[s], org_pix[y][x]));
			void Pick_8(int ix) => Pick(ix, Pal_sr98_one_8_org, Sums);
			void Pick_16(int ix) => Pick(ix, Pal_sr98_one_16_org, Sums);
			(long, long, long, long) Sums(int s) => (all_ave2[s].GetElement(0), all_ave2[s].GetElement(1), all_ave2[s].GetElement(2), all_ave2[s].GetElement(3));
		}
		}
		/// <summary>
		/// Every slot starts on the first entry of its candidate list. Pal_ck_only returns the slot
		/// that must move on, or int.MaxValue once the set is accepted. When a slot runs off the
		/// end of its list, pp counts a restart from entry 0. Once the restarts reach the list
		/// length, the slot takes its default colour from org and is parked at int.MaxValue.
		/// </summary>
		private static int[] Pal_sr98(IList<int>[] col, ReadOnlySpan<int> org, PC_Setting pc_sel, ReadOnlySpan<int> min_pal, bool hi_over) {
			const int max_c = int.MaxValue;
			int[] l_col = new int[col.Length];
			int[] p = new int[col.Length];
			Span<int> pp = stackalloc int[col.Length];
			for (int i = 0; i < l_col.Length; i++) {
				l_col[i] = col[i][0];
				p[i] += 1;
			}
			while (true) {
				int i = Pal_ck_only(l_col, p, pc_sel, min_pal, hi_over);
				if (i == max_c) {
					break;
				}
				// p holds the next index to read, not the current one, so it equals Count once the
				// last entry is in use.
				if (p[i] >= col[i].Count) {
					pp[i]++;
					if (pp[i] < col[i].Count) {
						p[i] = 0;
						l_col[i] = col[i][p[i]];
						p[i]++;
						continue;
					} else {
						l_col[i] = org[i];
						p[i] = max_c;
						continue;
					}
				}
				l_col[i] = col[i][p[i]];
				p[i]++;
			}
			return l_col;
		}
		/// <summary>
		/// One row mapped to Palette_default_new entries: item1 the entry drawn, item2 the other
		/// entry of the dither pair (item1 where nothing is dithered), item3 the Cyu.loc_cyu_e index
		/// of the intermediate colour drawn in its place, or -32768 for none. 16 colours step half
		/// as far as 8 because their table also holds the 31 level.
		/// </summary>
		private (short[], short[], short[]) Col_ary_16(Vector128<short>[] zpal, bool is_dis, int yoko, int tate, byte[] p0, byte[] p1, byte[] p2, PC_Setting pc_sel)
			=> Col_ary_dis(zpal, is_dis, yoko, p0, p1, p2, 32, 16);
		private (short[], short[], short[]) Col_ary_8(Vector128<short>[] zpal, bool is_dis, int yoko, int tate, byte[] p0, byte[] p1, byte[] p2, PC_Setting pc_sel)
			=> Col_ary_dis(zpal, is_dis, yoko, p0, p1, p2, 64, 32);
		private (short[], short[], short[]) Col_ary_dis(Vector128<short>[] zpal, bool is_dis, int yoko, byte[] p0, byte[] p1, byte[] p2, int plus, int h_plus) {
			if (Cyu.loc_cyu_e == null) {
				Cyu_init();
			}
			// Pairs two channels apart are allowed once lim_dist reaches 2 * 255 * 255, and so on.
			int lim = Math.Min(Cyu.lim_dist / (255 * 255), 3) - 1;
			Vector128<short>[] cyu_pal = Cyu.is_cyukan && lim >= 0 ? Cyu.col_cyu[lim] : null;
			short[] ret = new short[p0.Length], ex = new short[p0.Length], cyu = new short[p0.Length];
			// Rows repeat colours, above all after diffusion, so each colour is looked up once.
			var near = new Dictionary<int, (int, int)>();
			(int, int) Near(Vector128<short>[] pal, Vector128<int> c, int tag) {
				int key = (tag << 24) | (c.GetElement(0) << 16) | (c.GetElement(1) << 8) | c.GetElement(2);
				if (!near.TryGetValue(key, out var v)) {
					near.Add(key, v = Cyu.Bunsan2_exe(pal, c));
				}
				return v;
			}
			for (int k = 0; k < p0.Length; k++) {
				byte r = p2[k], g = p1[k], b = p0[k];
				var org = Vector128.Create(r, g, b, 0);
				var (t, dis) = Near(zpal, org, 0);
				int a = t, e = t;
				// A colour on or near an entry is not dithered, or flat areas would turn to tiles.
				if (is_dis && dis > (plus * plus >> 2)) {
					a = Near(zpal, Dit_stp_high(plus, h_plus, r, g, b).up, 0).Item1;
					e = Near(zpal, Dit_stp_low(plus, h_plus, r, g, b).up, 0).Item1;
					if (a == e) {
						e = t;
					}
					// A checkerboard: the row phase yoko shifts it by one each row.
					if (((k + yoko) & 1) != 0) {
						(a, e) = (e, a);
					}
				}
				ret[k] = (short)a;
				ex[k] = (short)e;
				cyu[k] = -32768;
				if (cyu_pal != null) {
					var (m, dm) = Near(cyu_pal, org, 1);
					if (dm < dis) {
						cyu[k] = (short)m;
					}
				}
			}
			return (ret, ex, cyu);
		}
		/// <summary>
		/// The intermediate colours: every pair of the digital colours 0-7 (loc_cyu_e &lt;
		/// loc_cyu_e2), ordered by how many channels differ, so the pairs within a distance are a
		/// prefix. col_cyu[n] holds the averages of the pairs up to n + 1 channels apart, packed two
		/// a vector as Palette_default_new is, so Bunsan2_exe returns the pair index.
		/// </summary>
		private static void Cyu_init() {
			var e = new List<short>();
			var e2 = new List<short>();
			var mix = new List<short>();
			var col_cyu = new Vector128<short>[3][];
			for (int bits = 1; bits <= 3; bits++) {
				for (int i = 0; i < 8; i++) {
					for (int j = i + 1; j < 8; j++) {
						int x = i ^ j;
						if ((x & 1) + (x >> 1 & 1) + (x >> 2) == bits) {
							e.Add((short)i);
							e2.Add((short)j);
							// Index bits B = 1, R = 2, G = 4; lanes R, G, B, 0.
							mix.AddRange(new short[] { (short)(((i & 2) + (j & 2)) * 255 / 4), (short)(((i & 4) + (j & 4)) * 255 / 8),
								(short)(((i & 1) + (j & 1)) * 255 / 2), 0 });
						}
					}
				}
				col_cyu[bits - 1] = new Vector128<short>[mix.Count / 8];
				for (int m = 0; m < mix.Count; m += 8) {
					col_cyu[bits - 1][m / 8] = Vector128.Create(mix[m], mix[m + 1], mix[m + 2], mix[m + 3], mix[m + 4], mix[m + 5], mix[m + 6], mix[m + 7]);
				}
			}
			// loc_cyu_e goes last: it is the flag that the tables are ready.
			Cyu.col_cyu = col_cyu;
			Cyu.loc_cyu_e2 = e2.ToArray();
			Cyu.loc_cyu_e = e.ToArray();
		}
		/// <summary>
		/// Blends the diffused plane with the original in place: weight of the diffused value and
		/// the rest of the original. Ana_Dot_add diffuses to levels 0 to 64 (its dot), so they are
		/// first stretched back to 0 to 255.
		/// </summary>
		private static void Ana_Dot_add_tsk(ref byte[][] r_pix, byte[][] col, float weight) {
			const float dot = 64;
			for (int y = 0; y < r_pix.Length; y++) {
				for (int x = 0; x < r_pix[y].Length; x++) {
					r_pix[y][x] = (byte)Math.Min(255, weight * 255 / dot * r_pix[y][x] + (1 - weight) * col[y][x] + 0.5f);
				}
			}
		}
		/// <summary>
		/// Palette_default_new as ARGB. Analog and 16 colours keep all 29 entries, as
		/// Pal_ck_only's order16 reaches 28; the others take the 22 that their zpal holds.
		/// </summary>
		private static int[] Palette_default(PC_Setting pc_sel) {
			bool all = pc_sel.is_analog || pc_sel.Max_col == 16;
			var v = Palette_default_new(all ? new PC_Setting { Max_col = 16 } : new PC_Setting { Max_col = 8 });
			int[] ret = new int[all ? 29 : 22];
			for (int i = 0; i < ret.Length; i++) {
				int o = (i & 1) * 4;
				ret[i] = Col_conv_argb((byte)v[i >> 1].GetElement(o), (byte)v[i >> 1].GetElement(o + 1), (byte)v[i >> 1].GetElement(o + 2));
			}
			return ret;
		}
		/// <summary>
		/// The state that Pallete_init_sse and Pallete_init_avx2 share, and the work of their
		/// parallel bodies.
		/// </summary>
		private abstract class Pal_init {
			public int[] col;
			protected Dictionary<int, uint>[] pal;
			protected ReaderWriterLockSlim lok, lok2;
			protected int[] start;
			protected Vector128<short>[] zpal;
			protected List<int>[] srt;
			protected int[] l_srt;
			/// <summary>
			/// Rows start[ix] to start[ix + 1]: each colour under the nearest zpal entry into pal
			/// (under lok), then ave(y, x, slot) for the sums (under lok2).
			/// </summary>
			protected void Count(int ix, int[][] col_pix, Action<int, int, int> ave) {
				var near = new Dictionary<int, int>();
				for (int y = start[ix]; y < start[ix + 1]; y++) {
					int[] row = col_pix[y], s = new int[row.Length];
					for (int x = 0; x < row.Length; x++) {
						int c = row[x];
						if (!near.TryGetValue(c, out s[x])) {
							near.Add(c, s[x] = Cyu.Bunsan2_exe(zpal, Vector128.Create(c >> 16 & 255, c >> 8 & 255, c & 255, 0)).Item1);
						}
					}
					lok.EnterWriteLock();
					for (int x = 0; x < row.Length; x++) {
						Dic_set(row[x], ref pal[s[x]]);
					}
					lok.ExitWriteLock();
					lok2.EnterWriteLock();
					for (int x = 0; x < row.Length; x++) {
						ave(y, x, s[x]);
					}
					lok2.ExitWriteLock();
				}
			}
			/// <summary>
			/// Slots start[ix] to start[ix + 1]: the candidates by count, led by the average of the
			/// slot's pixels on the level grid of lev; a slot with no pixels has only its default
			/// colour. Only the first 8 are kept, as Pal_sr98 may try each one as often as the
			/// list is long.
			/// </summary>
			protected void Pick(int ix, Func<Vector128<int>, PC_Setting, int> lev, Func<int, (long r, long g, long b, long n)> ave) {
				for (int s = start[ix]; s < start[ix + 1]; s++) {
					var (keys, _) = Sort_dic(pal[s], int.MinValue, int.MaxValue);
					var (r, g, b, n) = ave(s);
					if (n > 0) {
						int a = lev(Vector128.Create((int)(r / n), (int)(g / n), (int)(b / n), 0), null);
						keys.Remove(a);
						keys.Insert(0, a);
					} else {
						keys.Add(col[s]);
					}
					srt[s] = keys.Take(8).ToList();
					l_srt[s] = keys[0];
				}
			}
			protected static unsafe void Add(ref Vector128<long> sum, Vector128<long> v) {
				fixed (Vector128<long>* p = &sum) {
					((long*)p)[0] += v.GetElement(0);
					((long*)p)[1] += v.GetElement(1);
				}
			}
			protected static unsafe void Add(ref Vector256<long> sum, Vector256<long> v) {
				fixed (Vector256<long>* p = &sum) {
					for (int i = 0; i < 4; i++) {
						((long*)p)[i] += v.GetElement(i);
					}
				}
			}
		}
		/// <summary>
		/// The grey of each level of Gray16/8/4_analog_set and Gray2_digital_set: 16 and 8 levels
		/// on the grids of Pal_sr98_one_16_org and _8_org, 4 as Gray4_analog_set's table.
		/// </summary>
		private static int[] Gray_pallete(PC_Setting pc_sel) {
			int[] ret = new int[pc_sel.Max_col];
			for (int i = 1; i < ret.Length; i++) {
				ret[i] = pc_sel.Max_col switch { 16 => i * 16 + 15, 8 => i * 32 + 31, 4 => 255 >> (3 - i), _ => 255 };
			}
			return Array.ConvertAll(ret, c => Col_conv_byte_gray((byte)c));
		}
		/// <summary>
		/// Each pixel's level code: a level, 0 for none (Gray takes the diffused 0 or 1, so Gray
		/// calls Kakusan1 with the grey of level 1 as its top), int.MaxValue for black below plus,
		/// and 100 + n between levels n and n + 1. Two levels have no level between to alternate
		/// with, so Gray2_digital_set's light codes darken one pixel in three on the tate phase:
		/// fully for 99, and half of them (code 100) for 100.
		/// </summary>
		private static int[] Mono_ary(byte[] row, PC_Setting pc_sel, int tate, int yoko, int plus) {
			int[] ret = new int[row.Length];
			for (int k = 0; k < row.Length; k++) {
				int v = row[k];
				if (v < plus) {
					ret[k] = int.MaxValue;
				} else if (pc_sel.Max_col == 16) {
					ret[k] = Gray16_analog_set(v);
				} else if (pc_sel.Max_col == 8) {
					ret[k] = Gray8_analog_set(v);
				} else if (pc_sel.Max_col == 4) {
					ret[k] = Gray4_analog_set(v);
				} else {
					ret[k] = Gray2_digital_set(v);
					if (ret[k] >= 99) {
						ret[k] = (k - tate) % 3 != 0 ? 1 : ret[k] == 99 ? int.MaxValue : 100;
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// The palette index of each code: a level or the diffused 0/1 as it is, and 100 + n as n + 1
		/// and n on a checkerboard that the row phase yoko shifts.
		/// </summary>
		private static short[] Ok_gray_dot(Span<int> mono, int yoko) {
			short[] ret = new short[mono.Length];
			for (int k = 0; k < mono.Length; k++) {
				ret[k] = (short)(mono[k] < 99 ? mono[k] : mono[k] - 100 + ((k + yoko) & 1 ^ 1));
			}
			return ret;
		}
		/// <summary>
		/// The colour of pal nearest to c.
		/// </summary>
		private static int Near_col(IEnumerable<int> pal, int c) {
			return pal.OrderBy(p => Cyu.Calc_dis_squ(p >> 16 & 255, p >> 8 & 255, p & 255, c >> 16 & 255, c & 255, c >> 8 & 255)).First();
		}
		/// <summary>
		/// Analog colour (PC88SR, PC98VM): rows of ARGB on the machine's level grid in at most
		/// Max_col colours. A picture that already fits is drawn, when pc.color_ck, in its own
		/// colours; any other is drawn with the palette of Pallete_init_sse / _avx2, entries past
		/// it and colours past Max_col going to the nearest colour kept.
		/// </summary>
		private int[][] Conv_analog(Bitmap bmp, PC_Setting pc) {
			byte[][][] planes;
			int[] a_col;
			int[][] _col;
			Vector128<long>[][][] o128 = null;
			Vector256<long>[][] o256 = null;
			if (pc.is_avx2) {
				(planes, a_col, _col, o256) = Col_ary_y_avx(bmp, pc);
			} else {
				(planes, a_col, _col, o128) = Col_ary_y_sse(bmp, pc);
			}
			bool few = a_col.Length <= pc.Max_col;
			if (few && pc.color_ck) {
				// The picture's own colours are already on the machine's grid. (Dot_add's first
				// branch gives only each row's list of colours, which draws nothing.)
				return _col;
			}
			// Unchecked, such a picture is drawn with a chosen palette too: Dot_add gets a colour
			// list too long for its first branch.
			var d = Dot_add(0, pc, planes, few ? new int[pc.Max_col + 1] : a_col);
			short[][] idx = pc.tiling ? d.rgb2 : d.rgb;
			var ex_pal = new Dictionary<int, int>();
			Pal_init pi;
			int[] pal;
			if (pc.is_avx2) {
				var p = new Pal_avx2();
				pal = p.Pallete_init_avx2(_col, pc, ref ex_pal, default, o256).ToArray();
				pi = p;
			} else {
				var p = new Pal_sse();
				pal = p.Pallete_init_sse(_col, pc, ref ex_pal, default, o128).ToArray();
				pi = p;
			}
			int[] full = pi.col.Select(c => Near_col(pal, c)).ToArray();
			Array.Copy(pal, full, pal.Length);
			int[][] ret = new int[idx.Length][];
			var cnt = new Dictionary<int, int>();
			for (int y = 0; y < idx.Length; y++) {
				ret[y] = Array.ConvertAll(idx[y], i => full[i]);
				foreach (int c in ret[y]) {
					cnt[c] = cnt.TryGetValue(c, out int n) ? n + 1 : 1;
				}
			}
			if (cnt.Count > pc.Max_col) {
				// Analog 8 colours gets 16 slots back: the Max_col most used stay.
				var keep = cnt.OrderByDescending(kv => kv.Value).Take(pc.Max_col).Select(kv => kv.Key).ToArray();
				var to = cnt.Keys.ToDictionary(c => c, c => Near_col(keep, c));
				foreach (int[] row in ret) {
					for (int x = 0; x < row.Length; x++) {
						row[x] = to[row[x]];
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Mono and grey (PC8801_mono, PC88SR_gray, PC98VM_gray, PC80Mk2_mono): rows of ARGB in at
		/// most Max_col greys.
		/// </summary>
		private int[][] Conv_gray(Bitmap bmp, PC_Setting pc) {
			byte[][][] rgb = Cyu.Col_ary_y(bmp);
			if (pc.is_normalize) {
				rgb = Normalize_pix(rgb);
			}
			var lum = new byte[rgb[0].Length][];
			for (int y = 0; y < lum.Length; y++) {
				lum[y] = new byte[rgb[0][y].Length];
				for (int x = 0; x < lum[y].Length; x++) {
					lum[y][x] = (byte)((rgb[0][y][x] * 299 + rgb[1][y][x] * 587 + rgb[2][y][x] * 114 + 500) / 1000);
				}
			}
			// Kakusan1 prints 1 from the grey of level 1 up.
			var (c_col, pal) = Gray(lum, pc, Gray_pallete(pc)[1] & 255);
			return Array.ConvertAll(c_col, row => Array.ConvertAll(row, i => pal[i]));
		}
	}
}
