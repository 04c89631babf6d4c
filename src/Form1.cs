/*
 * Prepares pictures for a target size described by PC_Setting and turns them into colour planes
 * and per-pixel colour codes. Load_bmp decodes a file under a lock and Resize_bmp scales it,
 * optionally centring it on a canvas. The Col_ary_y readers, in scalar, SSE and AVX form, split
 * each bitmap row into B, G and R planes, optionally stretch brightness through Normalize_pix, map
 * every pixel through a 16- or 8-level helper and gather the distinct codes. Rows are split into
 * ranges by PTask.Tsk_init_ary, each range owned by one worker; reading is capped at four workers
 * on bitmap clones, except the first range of the SSE and AVX readers, read from the bitmap
 * itself. The instance Col_ary_y maps each row's distinct colours to indices in a descending
 * table, Dit_stp_high and Dit_stp_low give lighter and darker steps of a colour, and Prev_frm
 * shows a bitmap in its own window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace N_88Grph
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Packs one colour as an opaque 32-bit ARGB int: alpha 0xFF in the top byte, then R, G and
		/// B. For example (0x12, 0x34, 0x56) gives 0xFF123456, which is negative as an int.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Col_conv_argb(byte r, byte g, byte b)
		{
			return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
		}

		/// <summary>
		/// Joins four int arrays into one, in argument order. Array.Resize replaces only the local
		/// reference to array1, so callers must use the returned array. Offsets are in bytes
		/// because Buffer.BlockCopy counts bytes: for lengths 2, 3, 1 and 4, array2 lands at byte
		/// 8, array3 at byte 20 and array4 at byte 24.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int[] Ary_marge(int[] array1, int[] array2, int[] array3, int[] array4)
		{
			int top = Buffer.ByteLength(array1);
			int top2 = Buffer.ByteLength(array2);
			int top3 = Buffer.ByteLength(array3);
			int top4 = Buffer.ByteLength(array4);
			int top3_at = top + top2;
			Array.Resize(ref array1, array1.Length + array2.Length + array3.Length + array4.Length);
			Buffer.BlockCopy(array2, 0, array1, top, top2);
			Buffer.BlockCopy(array3, 0, array1, top3_at, top3);
			Buffer.BlockCopy(array4, 0, array1, top3_at + top3, top4);
			return array1;
		}

		/// <summary>
		/// Gives a lighter step of a colour. low is the colour as passed, in lanes (R, G, B, 0). up
		/// raises the strongest channel or channels by plus and the middle channel by h_plus, each
		/// lane clamped to 255. The branches cover every ordering of the three values, so exactly
		/// one runs. For (200, 100, 50) with plus 40 and h_plus 20, up is (240, 120, 50); (250,
		/// 250, 10) gives (255, 255, 10) after the clamp.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe (Vector128<int> up, Vector128<int> low) Dit_stp_high(int plus, int h_plus, byte r, byte g, byte b)
		{
			// The fourth lane stays 0, so up and low carry only the colour.
			int* rgb = stackalloc int[4];
			rgb[0] = r;
			rgb[1] = g;
			rgb[2] = b;
			rgb[3] = 0;
			// Taken before any change, so low is the unaltered colour.
			Vector128<int> result = Sse2_Math.Ary_to_vec(rgb);
			if (rgb[0] == rgb[1] && rgb[0] == rgb[2])
			{
				rgb[0] += plus;
				rgb[1] += plus;
				rgb[2] += plus;
			}
			else if (rgb[0] == rgb[1] && rgb[1] > rgb[2])
			{
				rgb[0] += plus;
				rgb[1] += plus;
			}
			else if (rgb[0] == rgb[2] && rgb[2] > rgb[1])
			{
				rgb[0] += plus;
				rgb[2] += plus;
			}
			else if (rgb[1] == rgb[2] && rgb[2] > rgb[0])
			{
				rgb[1] += plus;
				rgb[2] += plus;
			}
			else if (rgb[0] > rgb[1] && rgb[0] > rgb[2])
			{
				rgb[0] += plus;
				if (rgb[1] == rgb[2])
				{
					rgb[1] += h_plus;
					rgb[2] += h_plus;
				}
				else if (rgb[1] > rgb[2])
				{
					rgb[1] += h_plus;
				}
				else
				{
					rgb[2] += h_plus;
				}
			}
			else if (rgb[1] > rgb[0] && rgb[1] > rgb[2])
			{
				rgb[1] += plus;
				if (rgb[0] == rgb[2])
				{
					rgb[0] += h_plus;
					rgb[2] += h_plus;
				}
				else if (rgb[0] > rgb[2])
				{
					rgb[0] += h_plus;
				}
				else
				{
					rgb[2] += h_plus;
				}
			}
			else if (rgb[2] > rgb[1] && rgb[2] > rgb[0])
			{
				rgb[2] += plus;
				if (rgb[1] == rgb[0])
				{
					rgb[1] += h_plus;
					rgb[0] += h_plus;
				}
				else if (rgb[1] > rgb[0])
				{
					rgb[1] += h_plus;
				}
				else
				{
					rgb[0] += h_plus;
				}
			}
			// Min lane by lane keeps every channel at most 255; lane 3 stays 0.
			return (up: Sse2_Math.Min(Sse2_Math.Ary_to_vec(rgb), Vector128.Create(255)), low: result);
		}

		/// <summary>
		/// Darker mirror of Dit_stp_high. The weakest channel or channels drop by plus and the
		/// middle one by h_plus, and lanes are clamped at 0; low is again the colour as passed. For
		/// (200, 100, 50) with plus 40 and h_plus 20, up is (200, 80, 10), leaving the strongest
		/// channel unchanged. (5, 5, 200) gives (0, 0, 200).
		/// </summary>
		private unsafe (Vector128<int> up, Vector128<int> low) Dit_stp_low(int plus, int h_plus, byte r, byte g, byte b)
		{
			int* rgb = stackalloc int[4];
			rgb[0] = r;
			rgb[1] = g;
			rgb[2] = b;
			rgb[3] = 0;
			Vector128<int> result = Sse2_Math.Ary_to_vec(rgb);
			if (rgb[0] == rgb[1] && rgb[0] == rgb[2])
			{
				rgb[0] -= plus;
				rgb[1] -= plus;
				rgb[2] -= plus;
			}
			else if (rgb[0] == rgb[1] && rgb[1] < rgb[2])
			{
				rgb[0] -= plus;
				rgb[1] -= plus;
			}
			else if (rgb[0] == rgb[2] && rgb[2] < rgb[1])
			{
				rgb[0] -= plus;
				rgb[2] -= plus;
			}
			else if (rgb[1] == rgb[2] && rgb[2] < rgb[0])
			{
				rgb[1] -= plus;
				rgb[2] -= plus;
			}
			else if (rgb[0] < rgb[1] && rgb[0] < rgb[2])
			{
				rgb[0] -= plus;
				if (rgb[1] == rgb[2])
				{
					rgb[1] -= h_plus;
					rgb[2] -= h_plus;
				}
				else if (rgb[1] < rgb[2])
				{
					rgb[1] -= h_plus;
				}
				else
				{
					rgb[2] -= h_plus;
				}
			}
			else if (rgb[1] < rgb[0] && rgb[1] < rgb[2])
			{
				rgb[1] -= plus;
				if (rgb[0] == rgb[2])
				{
					rgb[0] -= h_plus;
					rgb[2] -= h_plus;
				}
				else if (rgb[0] < rgb[2])
				{
					rgb[0] -= h_plus;
				}
				else
				{
					rgb[2] -= h_plus;
				}
			}
			else if (rgb[2] < rgb[1] && rgb[2] < rgb[0])
			{
				rgb[2] -= plus;
				if (rgb[1] == rgb[0])
				{
					rgb[1] -= h_plus;
					rgb[0] -= h_plus;
				}
				else if (rgb[1] < rgb[0])
				{
					rgb[1] -= h_plus;
				}
				else
				{
					rgb[0] -= h_plus;
				}
			}
			// Max with zero keeps each lane at least 0 after the subtraction.
			return (up: Sse2_Math.Max(Sse2_Math.Ary_to_vec(rgb), Vector128<int>.Zero), low: result);
		}

		/// <summary>
		/// Builds, for each row, the indices in `a_col` of the distinct colours that appear in that
		/// row. The binary search moves the upper bound down when the key is larger, so `a_col`
		/// must be sorted in descending order, and the search starts over the whole of it. The loop
		/// stops only on a match, so every colour looked up is expected to be in the table.
		/// </summary>
		private short[][] Col_ary_y(byte[][][] ret, int[] a_col, PC_Setting pc_sel)
		{
			int[] start;
			// Worker i takes rows from start[i] up to start[i + 1], so each map[y] is written by a
			// single worker.
			PTask.Tsk_init_ary(out var divide_num, out start, max_cpu_para.MaxDegreeOfParallelism, ret[0].Length, 1);
			short[][] map = new short[ret[0].Length][];
			// Both paths read every pixel of the row.
			int _le = ret[0][0].Length;
			// Max_col 16 collects (plane 2, plane 1, plane 0) tuples and packs them later; the
			// other path packs straight into an int. Both yield the same key for the same pixel.
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					for (int y = start[i]; y < end; y++)
					{
						// The set drops repeated pixels, so each distinct colour of the row is
						// searched once. The order of the stored indices follows the set's
						// enumeration, not the row.
						HashSet<(byte, byte, byte)> hashSet = new HashSet<(byte, byte, byte)>();
						for (int x = 0; x < _le; x++)
						{
							hashSet.Add((ret[2][y][x], ret[1][y][x], ret[0][y][x]));
						}
						List<short> list = new List<short>();
						foreach (var item in hashSet)
						{
							// Example: planes 2, 1 and 0 holding 0x12, 0x34 and 0x56 give key
							// 0x123456.
							int key = (item.Item1 << 16) + (item.Item2 << 8) + item.Item3;
							int lo = 0;
							int hi = a_col.Length - 1;
							while (-1 < lo)
							{
								int mid = (hi + lo) / 2;
								int c = a_col[mid];
								// With a_col descending, a key larger than a_col[mid] lies at
								// lower indices. For a_col {50, 30, 10} and key 10, mid 1 holds
								// 30, so lo becomes 2; mid 2 then matches and index 2 is added.
								if (key > c)
								{
									hi = mid - 1;
									continue;
								}
								if (key < c)
								{
									lo = mid + 1;
									continue;
								}
								lo = -1;
								// Indices are kept as short, so a_col may hold at most 32768
								// colours for every index to fit.
								list.Add((short)mid);
								break;
							}
						}
						map[y] = list.ToArray();
					}
				});
			}
			else
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					for (int y = start[i]; y < end; y++)
					{
						HashSet<int> hashSet = new HashSet<int>();
						for (int x = 0; x < _le; x++)
						{
							// The key packs plane 2, 1 and 0 as the 16-colour path does.
							hashSet.Add((ret[2][y][x] << 16) + (ret[1][y][x] << 8) + ret[0][y][x]);
						}
						List<short> list = new List<short>();
						foreach (int item in hashSet)
						{
							// OR-ing in the opaque alpha and masking it off again leaves the
							// 24-bit key as packed above.
							int key = Col_get_argb(item) & 0xFFFFFF;
							int lo = 0;
							int hi = a_col.Length - 1;
							while (-1 < lo)
							{
								int mid = (hi + lo) / 2;
								int c = a_col[mid];
								if (key > c)
								{
									hi = mid - 1;
									continue;
								}
								if (key < c)
								{
									lo = mid + 1;
									continue;
								}
								lo = -1;
								list.Add((short)mid);
								break;
							}
						}
						map[y] = list.ToArray();
					}
				});
			}
			return map;
		}

		/// <summary>
		/// The opaque ARGB colour of a packed (R << 16) + (G << 8) + B key.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int Col_get_argb(int rgb) => unchecked((int)0xFF000000) | rgb;

		/// <summary>
		/// Reads a bitmap into three byte planes per row (0 = B, 1 = G, 2 = R), scales them by _mul
		/// when given and stretches them when is_normalize is set. It then maps each row through
		/// the 16-level helper. It returns the planes, each row's per-pixel codes in _col, and
		/// every distinct code in a_col.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static (byte[][][] ret, int[] a_col, int[][] _col) Col_ary_y(Bitmap bmp, float[] _mul, PC_Setting pc_sel)
		{
			int height = bmp.Height;
			int width = bmp.Width;
			byte[][][] ret = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			List<int> list = new List<int>();
			ParallelOptions parallelOptions = new ParallelOptions();
			// Reading is capped at four workers, whatever max_cpu_para allows.
			parallelOptions.MaxDegreeOfParallelism = ((max_cpu_para.MaxDegreeOfParallelism > 4) ? 4 : max_cpu_para.MaxDegreeOfParallelism);
			int divide_num;
			PTask.Tsk_init_ary(out divide_num, out var start, parallelOptions.MaxDegreeOfParallelism, height, 1);
			// Each worker reads from its own clone and disposes it when done, so no two workers
			// share one Bitmap.
			Bitmap[] nbmp = new Bitmap[divide_num];
			for (int i = 0; i < nbmp.Length; i++)
			{
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Parallel.For(0, divide_num, parallelOptions, delegate(int i)
			{
				int end = start[i + 1];
				BitmapPlus reader = new BitmapPlus(nbmp[i]);
				reader.BeginAccess();
				for (int j = start[i]; j < end; j++)
				{
					byte[] pix = reader.GetPixel_fast_bgr_mixed(j);
					// The row holds B, G and R runs of equal length, so a third of it is one
					// plane.
					int len = pix.Length / 3;
					if (_mul != null)
					{
						ret[0][j] = new byte[len];
						ret[1][j] = new byte[len];
						ret[2][j] = new byte[len];
						for (int k = 0; k < len; k++)
						{
							// _mul[0] scales B, _mul[1] G and _mul[2] R. Products above 255 are
							// clamped: R 230 with _mul[2] 1.2 gives 276, stored as 255.
							int b = (int)(_mul[0] * pix[k]);
							if (b > 255)
							{
								b = 255;
							}
							ret[0][j][k] = (byte)b;
							int g = (int)(_mul[1] * pix[k + len]);
							if (g > 255)
							{
								g = 255;
							}
							ret[1][j][k] = (byte)g;
							int r = (int)(_mul[2] * pix[k + len * 2]);
							if (r > 255)
							{
								r = 255;
							}
							ret[2][j][k] = (byte)r;
						}
					}
					else
					{
						// Without multipliers the three runs are copied out unchanged.
						ret[0][j] = pix.Take(len).ToArray();
						ret[1][j] = pix.Skip(len).Take(len).ToArray();
						ret[2][j] = pix.Skip(len * 2).ToArray();
					}
				}
				reader.EndAccess();
				nbmp[i].Dispose();
			});
			// Normalising waits until every row is read, because the stretch uses the minimum and
			// maximum of the whole picture.
			if (pc_sel.is_normalize)
			{
				ret = Normalize_pix(ret);
			}
			int divide_num2;
			int[][] _col = new int[height][];
			// A second split, now at the full max_cpu_para degree, for the per-row mapping; start
			// is reused.
			PTask.Tsk_init_ary(out divide_num2, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[divide_num2][];
			Parallel.For(0, divide_num2, max_cpu_para, delegate(int i)
			{
				int end = start[i + 1];
				List<int> found = new List<int>();
				for (int j = start[i]; j < end; j++)
				{
					// Rows are resized to width first, so the helper's width-long reads of each
					// plane stay in bounds.
					Col_ary_y_stp(ret, width, j);
					_col[j] = Pal_sr98_one_ary_16(j, width, ret[0][j], ret[1][j], ret[2][j]);
					ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
					for (int k = 0; k < readOnlySpan.Length; k++)
					{
						// Each worker keeps its own list of distinct codes, so the workers share
						// no list while running.
						if (found.IndexOf(readOnlySpan[k]) == -1)
						{
							found.Add(readOnlySpan[k]);
						}
					}
				}
				a_col[i] = found.ToArray();
			});
			// Merged on the calling thread after Parallel.For returns, worker by worker in range
			// order. a_col thus has no duplicates and lists codes in the order first met, from the
			// top row down.
			for (int j = 0; j < a_col.Length; j++)
			{
				ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(a_col[j]);
				for (int k = 0; k < readOnlySpan.Length; k++)
				{
					if (list.IndexOf(readOnlySpan[k]) == -1)
					{
						list.Add(readOnlySpan[k]);
					}
				}
			}
			return (ret: ret, a_col: list.ToArray(), _col: _col);
		}

		/// <summary>
		/// SSE form of the reader. Rows stay as Vector128&lt;byte&gt; while being read and
		/// normalised, then are split into the byte planes in ret and the lane form in o128 as each
		/// row is mapped. Max_col 16 selects the 16-level helper; any other value selects the
		/// 8-level one. No per-channel multipliers are applied here.
		/// </summary>
		public (byte[][][] ret, int[] a_col, int[][] _col, Vector128<long>[][][] o128) Col_ary_y_sse(Bitmap bmp, PC_Setting pc_sel)
		{
			int[] start;
			int height = bmp.Height;
			int width = bmp.Width;
			List<int> list = new List<int>();
			Vector128<byte>[][] vec = new Vector128<byte>[height][];
			int readers = 4;
			if (max_cpu_para.MaxDegreeOfParallelism < 4)
			{
				readers = max_cpu_para.MaxDegreeOfParallelism;
			}
			int divide_num;
			// Range 0 is read on the calling thread from bmp itself. Ranges 1 to task_num go to
			// tasks, each with a clone, so task j reads rows start[j + 1] up to start[j + 2].
			PTask.Tsk_init_ary(out divide_num, out start, readers, height, 1);
			int task_num = divide_num - 1;
			Bitmap[] nbmp = new Bitmap[task_num];
			for (int i = 0; i < nbmp.Length; i++)
			{
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Task[] tasks = new Task[task_num];
			for (int j = 0; j < tasks.Length; j++)
			{
				int lo = start[j + 1];
				int hi = start[j + 2];
				int j_ = j;
				// The bounds and j_ are declared inside the loop, so each task captures its own
				// values rather than a shared loop variable.
				tasks[j_] = Task.Run(delegate
				{
					BitmapPlus reader = new BitmapPlus(nbmp[j_]);
					reader.BeginAccess();
					for (int y = lo; y < hi; y++)
					{
						vec[y] = Func.Ary_to_vec_exec(reader.GetPixel_fast_bgr_mixed(y)).Item1;
					}
					reader.EndAccess();
					nbmp[j_].Dispose();
				});
			}
			BitmapPlus bitmapPlus = new BitmapPlus(bmp);
			bitmapPlus.BeginAccess();
			for (int j = 0; j < start[1]; j++)
			{
				vec[j] = Func.Ary_to_vec_exec(bitmapPlus.GetPixel_fast_bgr_mixed(j)).Item1;
			}
			bitmapPlus.EndAccess();
			// Allocated while the tasks may still be reading; the rows are filled later by
			// Col_ary_y_stp.
			byte[][][] ret = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			// Reached before vec is normalised or read, since the tasks write rows of vec.
			PTask.Tsk_end_ary(ref tasks);
			if (pc_sel.is_normalize)
			{
				vec = Normalize_pix(vec);
			}
			int[][] _col = new int[height][];
			// Per pixel, o128[0] holds (R, G) and o128[1] holds (B, 1), one vector each.
			Vector128<long>[][][] o128 = new Vector128<long>[2][][];
			o128[0] = new Vector128<long>[height][];
			o128[1] = new Vector128<long>[height][];
			PTask.Tsk_init_ary(out divide_num, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[divide_num][];
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					List<int> found = new List<int>();
					for (int j = start[i]; j < end; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o128);
						_col[j] = Pal_sr98_one_ary_16(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (found.IndexOf(readOnlySpan[k]) == -1)
							{
								found.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = found.ToArray();
				});
			}
			else
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					List<int> found = new List<int>();
					for (int j = start[i]; j < end; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o128);
						_col[j] = Pal_sr98_one_ary_8(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (found.IndexOf(readOnlySpan[k]) == -1)
							{
								found.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = found.ToArray();
				});
			}
			// Same merge as the scalar reader: distinct codes, worker by worker in range order.
			for (int j = 0; j < a_col.Length; j++)
			{
				ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(a_col[j]);
				for (int k = 0; k < readOnlySpan.Length; k++)
				{
					if (list.IndexOf(readOnlySpan[k]) == -1)
					{
						list.Add(readOnlySpan[k]);
					}
				}
			}
			return (ret: ret, a_col: list.ToArray(), _col: _col, o128: o128);
		}

		/// <summary>
		/// Makes each plane row exactly `width` long before the row is mapped to the palette.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Col_ary_y_stp(byte[][][] planes, int width, int row)
		{
			for (int i = 0; i < 3; i++)
			{
				if (planes[i][row].Length != width)
				{
					// Array.Resize pads a short row with zeros or cuts a long one; a 318-byte row
					// with width 320 gains two zero bytes.
					Array.Resize(ref planes[i][row], width);
				}
			}
		}

		/// <summary>
		/// Splits row `row` of vec (all B, then all G, then all R) into ret's B, G and R planes and
		/// keeps each pixel's colour in long lanes for Pallete_init_sse's org_pix:
		/// o128[0][row][x] = (R, G) and o128[1][row][x] = (B, 1), the 1 counting the pixel when
		/// lanes are summed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Col_ary_y_stp(Vector128<byte>[][] vec, int width, int row, byte[][][] ret, Vector128<long>[][][] o128)
		{
			// Vec_row includes the padding of the last vector, but Row_split and the loop below
			// use only the first 3 × width bytes.
			byte[] pix = Row_split(Vec_row(vec[row]), width, row, ret);
			// Two longs per pixel make exactly one Vector128<long>, so vector x of the row is
			// pixel x.
			long[] rg = new long[width << 1];
			long[] b1 = new long[width << 1];
			for (int x = 0; x < width; x++)
			{
				// B sits at x, G at x + width and R at x + 2 × width in the mixed row.
				rg[x << 1] = pix[x + width * 2];
				rg[(x << 1) + 1] = pix[x + width];
				b1[x << 1] = pix[x];
				b1[(x << 1) + 1] = 1;
			}
			o128[0][row] = Sse2_Math.Ary_to_vec(ref rg).Item1;
			o128[1][row] = Sse2_Math.Ary_to_vec(ref b1).Item1;
		}

		/// <summary>
		/// AVX counterpart: the planes as above, and o256[row][x] = (R, G, B, 1) for
		/// Pallete_init_avx2's org_pix.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Col_ary_y_stp(Vector256<byte>[][] vec, int width, int row, byte[][][] ret, Vector256<long>[][] o256)
		{
			byte[] pix = Row_split(Vec_row(vec[row]), width, row, ret);
			// Four longs per pixel fill exactly one Vector256<long>.
			long[] rgb = new long[width << 2];
			for (int x = 0; x < width; x++)
			{
				rgb[x << 2] = pix[x + width * 2];
				rgb[(x << 2) + 1] = pix[x + width];
				rgb[(x << 2) + 2] = pix[x];
				rgb[(x << 2) + 3] = 1;
			}
			o256[row] = Avx_Math.Ary_to_vec(ref rgb).Item1;
		}

		/// <summary>
		/// Copies the B, G and R runs of a mixed row into ret[0], ret[1] and ret[2] at `row`.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static byte[] Row_split(byte[] pix, int width, int row, byte[][][] ret)
		{
			// Fresh plane rows are allocated each time, so ret never shares storage with pix.
			for (int i = 0; i < 3; i++)
			{
				ret[i][row] = new byte[width];
				Buffer.BlockCopy(pix, width * i, ret[i][row], 0, width);
			}
			return pix;
		}

		/// <summary>
		/// The bytes of a row of vectors, padding included.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe byte[] Vec_row(ReadOnlySpan<Vector128<byte>> vec)
		{
			// 16 bytes per vector: three vectors give 48 bytes, so a 15-pixel row of 45 bytes
			// comes back with 3 trailing padding bytes.
			byte[] pix = new byte[vec.Length << 4];
			fixed (byte* p = pix)
			{
				Sse2_Math.Vec_to_ary(p, vec);
			}
			return pix;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe byte[] Vec_row(ReadOnlySpan<Vector256<byte>> vec)
		{
			// 32 bytes per vector, so up to 31 padding bytes can follow the pixels.
			byte[] pix = new byte[vec.Length << 5];
			fixed (byte* p = pix)
			{
				Avx_Math.Vec_to_ary(p, vec);
			}
			return pix;
		}

		/// <summary>
		/// Writes the row's bytes straight into caller-owned memory at col1, which must have room
		/// for every vector of the row.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe void Col_ary_y_stp2(Vector128<byte>[] vec, byte* col1)
		{
			Sse2_Math.Vec_to_ary_align(col1, vec);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe void Col_ary_y_stp2(Vector256<byte>[] vec, ref IntPtr col1)
		{
			Avx_Math.Vec_to_ary((byte*)(void*)col1, vec);
		}

		/// <summary>
		/// AVX counterpart of Col_ary_y_sse, using Vector256 rows and o256, whose entry per pixel
		/// is (R, G, B, 1). The read split, the choice on Max_col and the merge work the same way.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public (byte[][][] ret, int[] a_col, int[][] _col, Vector256<long>[][] o256) Col_ary_y_avx(Bitmap bmp, PC_Setting pc_sel)
		{
			int[] start;
			int height = bmp.Height;
			int width = bmp.Width;
			List<int> list = new List<int>();
			Vector256<byte>[][] vec = new Vector256<byte>[height][];
			int readers = 4;
			if (max_cpu_para.MaxDegreeOfParallelism < 4)
			{
				readers = max_cpu_para.MaxDegreeOfParallelism;
			}
			int divide_num;
			PTask.Tsk_init_ary(out divide_num, out start, readers, height, 1);
			int task_num = divide_num - 1;
			Bitmap[] nbmp = new Bitmap[task_num];
			for (int i = 0; i < nbmp.Length; i++)
			{
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Task[] tasks = new Task[task_num];
			for (int j = 0; j < tasks.Length; j++)
			{
				int lo = start[j + 1];
				int hi = start[j + 2];
				int j_ = j;
				tasks[j_] = Task.Run(delegate
				{
					BitmapPlus reader = new BitmapPlus(nbmp[j_]);
					reader.BeginAccess();
					for (int y = lo; y < hi; y++)
					{
						byte[] pix = reader.GetPixel_fast_bgr_mixed(y);
						vec[y] = Avx_Math.Ary_to_vec(ref pix).Item1;
					}
					reader.EndAccess();
					nbmp[j_].Dispose();
				});
			}
			BitmapPlus bitmapPlus = new BitmapPlus(bmp);
			bitmapPlus.BeginAccess();
			for (int j = 0; j < start[1]; j++)
			{
				byte[] pix = bitmapPlus.GetPixel_fast_bgr_mixed(j);
				vec[j] = Avx_Math.Ary_to_vec(ref pix).Item1;
			}
			bitmapPlus.EndAccess();
			byte[][][] ret = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			PTask.Tsk_end_ary(ref tasks);
			if (pc_sel.is_normalize)
			{
				vec = Normalize_pix(vec);
			}
			int[][] _col = new int[height][];
			Vector256<long>[][] o256 = new Vector256<long>[height][];
			PTask.Tsk_init_ary(out divide_num, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[divide_num][];
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					List<int> found = new List<int>();
					for (int j = start[i]; j < end; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o256);
						_col[j] = Pal_sr98_one_ary_16(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (found.IndexOf(readOnlySpan[k]) == -1)
							{
								found.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = found.ToArray();
				});
			}
			else
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int end = start[i + 1];
					List<int> found = new List<int>();
					for (int j = start[i]; j < end; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o256);
						_col[j] = Pal_sr98_one_ary_8(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (found.IndexOf(readOnlySpan[k]) == -1)
							{
								found.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = found.ToArray();
				});
			}
			for (int j = 0; j < a_col.Length; j++)
			{
				ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(a_col[j]);
				for (int k = 0; k < readOnlySpan.Length; k++)
				{
					if (list.IndexOf(readOnlySpan[k]) == -1)
					{
						list.Add(readOnlySpan[k]);
					}
				}
			}
			return (ret: ret, a_col: list.ToArray(), _col: _col, o256: o256);
		}

		/// <summary>
		/// Scales a picture to the target size and returns a new bitmap, disposing the one passed
		/// in, so callers hand it a clone. The screen is Width × x_zoom by Height × y_zoom.
		/// is_adjust_y fits the height, is_adjust_x fits the width, and both together fit inside
		/// while keeping the aspect ratio. The size is then divided by Width_mul and Height_mul,
		/// and with div halved again, rounding up.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Bitmap Resize_bmp(Bitmap bmp, PC_Setting pc_sel, bool div)
		{
			double w = bmp.Width;
			double h = bmp.Height;
			int scr_h = pc_sel.Height * pc_sel.y_zoom;
			int scr_w = pc_sel.Width * pc_sel.x_zoom;
			if (pc_sel.is_adjust_y && pc_sel.is_adjust_x)
			{
				// Example: 1600 × 600 into 640 × 400 first becomes 1066.7 × 400, which is too
				// wide, so it shrinks by 0.6 to 640 × 240.
				double scale = scr_h / h;
				h = scr_h;
				w *= scale;
				if (w > scr_w)
				{
					double shrink = scr_w / w;
					w = scr_w;
					h *= shrink;
				}
			}
			else if (pc_sel.is_adjust_y)
			{
				double scale = scr_h / h;
				h = scr_h;
				w *= scale;
			}
			else if (pc_sel.is_adjust_x)
			{
				double scale = scr_w / w;
				h *= scale;
				w = scr_w;
			}
			int new_h = (int)(h / pc_sel.Height_mul);
			int new_w = (int)(w / pc_sel.Width_mul);
			// is_attr cuts the height to a multiple of 4 and the width to an even number: height
			// 243 becomes 240 and width 161 becomes 160.
			if (pc_sel.is_attr)
			{
				if (new_h % 4 != 0)
				{
					new_h -= new_h % 4;
				}
				if (new_w % 2 == 1)
				{
					new_w--;
				}
			}
			// The lower bounds of 4 rows and 2 columns apply after that rounding.
			if (new_h < 4)
			{
				new_h = 4;
			}
			if (new_w < 2)
			{
				new_w = 2;
			}
			if (div)
			{
				// Halving rounds up: 161 gives 81 and 160 gives 80.
				new_w = (new_w >> 1) + new_w % 2;
				new_h = (new_h >> 1) + new_h % 2;
			}
			Bitmap scaled = new Bitmap(new_w, new_h);
			Graphics graphics = Graphics.FromImage(scaled);
			// Nearest-neighbour keeps hard pixel edges and adds no blended colours.
			graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			graphics.DrawImage(bmp, 0, 0, new_w, new_h);
			bmp.Dispose();
			graphics.Dispose();
			// When fitting both ways, the picture is centred on a canvas of the full size. The
			// shift applies after the subtraction, so 640 - 533 gives an offset of 53. The margins
			// keep the new bitmap's initial pixels.
			if (pc_sel.is_adjust_x && pc_sel.is_adjust_y)
			{
				int can_w = scr_w / pc_sel.Width_mul;
				int can_h = scr_h / pc_sel.Height_mul;
				if (div)
				{
					can_w = (can_w >> 1) + can_w % 2;
					can_h = (can_h >> 1) + can_h % 2;
				}
				Bitmap canvas = new Bitmap(can_w, can_h);
				int off_x = canvas.Width - new_w >> 1;
				int off_y = canvas.Height - new_h >> 1;
				Graphics graphics2 = Graphics.FromImage(canvas);
				graphics2.InterpolationMode = InterpolationMode.NearestNeighbor;
				graphics2.DrawImage(scaled, off_x, off_y, new_w, new_h);
				scaled.Dispose();
				graphics2.Dispose();
				return canvas;
			}
			return scaled;
		}

		/// <summary>
		/// Decodes a picture file into a 32-bit ARGB bitmap. Only the file read runs under the
		/// write lock; any failure there releases the lock and returns null with hyb null. Without
		/// settings, the unscaled copy is returned. Otherwise the picture goes through Resize_bmp,
		/// and with is_hybrid, hyb also gets a half-size copy from the same source.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Bitmap Load_bmp(string filn, PC_Setting pc_sel, ref ReaderWriterLockSlim lok, out Bitmap hyb)
		{
			hyb = null;
			Image image;
			lok.EnterWriteLock();
			try
			{
				image = Image.FromFile(filn);
			}
			catch (Exception)
			{
				lok.ExitWriteLock();
				return null;
			}
			lok.ExitWriteLock();
			// Redrawing into a fresh 32bppArgb bitmap gives one pixel format whatever the file
			// held, and lets the decoded image, and with it the file, be released at once.
			Bitmap argb = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
			Graphics graphics = Graphics.FromImage(argb);
			graphics.DrawImage(image, 0, 0, image.Width, image.Height);
			image.Dispose();
			if (pc_sel == null)
			{
				Bitmap result = (Bitmap)argb.Clone();
				graphics.Dispose();
				argb.Dispose();
				return result;
			}
			// Resize_bmp disposes what it is given, so each call gets its own clone of argb.
			Bitmap ret = Resize_bmp((Bitmap)argb.Clone(), pc_sel, div: false);
			if (pc_sel.is_hybrid)
			{
				hyb = Resize_bmp((Bitmap)argb.Clone(), pc_sel, div: true);
			}
			graphics.Dispose();
			argb.Dispose();
			return ret;
		}

		/// <summary>
		/// Each pixel of a row as its colour at 16 levels a channel; p0 is B, p1 G and p2 R.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_16(int row, int width, byte[] p0, byte[] p1, byte[] p2)
		{
			return Pal_sr98_one_ary(width, p0, p1, p2, is_16: true);
		}

		/// <summary>
		/// The vector overloads pass the row with its padding; only the first 3 × width bytes are
		/// read.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_16(int row, int width, Vector128<byte>[] vec)
		{
			return Pal_sr98_one_ary(width, Vec_row(vec), is_16: true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_8(int row, int width, Vector128<byte>[] vec)
		{
			return Pal_sr98_one_ary(width, Vec_row(vec), is_16: false);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_16(int row, int width, Vector256<byte>[] vec)
		{
			return Pal_sr98_one_ary(width, Vec_row(vec), is_16: true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_8(int row, int width, Vector256<byte>[] vec)
		{
			return Pal_sr98_one_ary(width, Vec_row(vec), is_16: false);
		}

		/// <summary>
		/// A mixed row holds all B, then all G, then all R, `width` bytes each.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int[] Pal_sr98_one_ary(int width, byte[] pix, bool is_16)
		{
			// Example with width 4: B is bytes 0 to 3, G is bytes 4 to 7 and R is bytes 8 to 11;
			// bytes after 11 are not read.
			return Pal_sr98_one_ary(width, pix.AsSpan(0, width), pix.AsSpan(width, width), pix.AsSpan(width * 2, width), is_16);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int[] Pal_sr98_one_ary(int width, ReadOnlySpan<byte> p0, ReadOnlySpan<byte> p1, ReadOnlySpan<byte> p2, bool is_16)
		{
			// One int per pixel, in pixel order, taken from the 16- or 8-level helper.
			int[] ret = new int[width];
			for (int i = 0; i < width; i++)
			{
				// The level helpers take the lanes (R, G, B, 0).
				Vector128<int> c = Vector128.Create(p2[i], p1[i], p0[i], 0);
				ret[i] = is_16 ? Pal_sr98_one_16_org(c, null) : Pal_sr98_one_8_org(c, null);
			}
			return ret;
		}

		/// <summary>
		/// 光度拡張: one linear stretch of the whole picture, all channels together, so that its
		/// darkest value becomes 0 and its brightest 255. A flat picture is returned unchanged.
		/// </summary>
		public static byte[][][] Normalize_pix(byte[][][] pix)
		{
			// Byte planes have no padding, and pad 1 makes Stretch_lut keep every byte, since its
			// trim loop needs len above row.Length. All rows of the three planes are flattened,
			// giving one minimum and maximum for the picture.
			byte[] lut = Stretch_lut(pix.SelectMany((byte[][] p) => p), 1);
			if (lut != null)
			{
				// The table is applied to each row in place, so the returned array is the one
				// passed in.
				Parallel.ForEach(pix.SelectMany((byte[][] p) => p), max_cpu_para, (byte[] row) => Lut_apply(row, lut));
			}
			return pix;
		}

		public static Vector128<byte>[][] Normalize_pix(Vector128<byte>[][] vec)
		{
			// Each vector row becomes bytes, padding included, is stretched, and is packed back
			// into the same vec array.
			byte[][] rows = vec.Select((Vector128<byte>[] v) => Vec_row(v)).ToArray();
			// pad 16 lets Stretch_lut leave up to 15 trailing zeros of each row out of the
			// minimum.
			byte[] lut = Stretch_lut(rows, 16);
			if (lut != null)
			{
				Parallel.For(0, rows.Length, max_cpu_para, (int i) => vec[i] = Func.Ary_to_vec_exec(Lut_apply(rows[i], lut)).Item1);
			}
			return vec;
		}

		public static Vector256<byte>[][] Normalize_pix(Vector256<byte>[][] vec)
		{
			byte[][] rows = vec.Select((Vector256<byte>[] v) => Vec_row(v)).ToArray();
			byte[] lut = Stretch_lut(rows, 32);
			if (lut != null)
			{
				Parallel.For(0, rows.Length, max_cpu_para, (int i) =>
				{
					byte[] row = Lut_apply(rows[i], lut);
					vec[i] = Avx_Math.Ary_to_vec(ref row).Item1;
				});
			}
			return vec;
		}

		/// <summary>
		/// The stretch table for the smallest and largest value of all rows, or null when there is
		/// nothing to stretch. A row of vectors ends in up to pad - 1 zero bytes that are not
		/// pixels, and its width is not known here, so trailing zeros of the last vector are left
		/// out of the minimum (a real zero there is the R of the last pixels).
		/// </summary>
		private static byte[] Stretch_lut(IEnumerable<byte[]> rows, int pad)
		{
			int min = 255, max = 0;
			foreach (byte[] row in rows)
			{
				int len = row.Length;
				// With pad 16 and a 48-byte row, len can fall no lower than 33, so at most 15 zero
				// bytes are skipped.
				while (len > row.Length - pad + 1 && row[len - 1] == 0)
				{
					len--;
				}
				int[] wide = Array.ConvertAll(row.AsSpan(0, len).ToArray(), (byte b) => (int)b);
				var (v, amari) = Sse2_Math.Ary_to_vec(ref wide);
				min = Math.Min(min, Func.Min_one(v, amari));
				max = Math.Max(max, Func.Max_one(v, amari));
			}
			// Returns null when the rows are empty (min stays 255 and max 0), flat, or already
			// span 0 to 255.
			if (max <= min || (min == 0 && max == 255))
			{
				return null;
			}
			// Entries below min stay 0, so padding zeros left out of the minimum still map to 0.
			byte[] lut = new byte[256];
			for (int i = min; i < 256; i++)
			{
				// Rounded to nearest. With min 20 and max 220, 20 maps to 0, 120 maps to (100 ×
				// 255 + 100) / 200 = 128, and 220 maps to 255.
				lut[i] = (byte)Math.Min(255, ((i - min) * 255 + (max - min) / 2) / (max - min));
			}
			return lut;
		}

		/// <summary>
		/// Rewrites the row in place through the table and returns the same array, so callers can
		/// chain it.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static byte[] Lut_apply(byte[] row, byte[] lut)
		{
			for (int i = 0; i < row.Length; i++)
			{
				row[i] = lut[row[i]];
			}
			return row;
		}

		/// <summary>
		/// Shows a picture in a window of its own and returns at once. The window takes `bmp` and
		/// disposes it when closed.
		/// </summary>
		public static void Prev_frm(Bitmap bmp, string title)
		{
			Form frm = new Form { Text = title, ClientSize = bmp.Size };
			frm.Controls.Add(new PictureBox { Image = bmp, Dock = DockStyle.Fill });
			// Disposing only on close keeps the bitmap alive while the PictureBox can still draw
			// it.
			frm.FormClosed += delegate { bmp.Dispose(); };
			frm.Show();
		}
	}
}
