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
		/// Packs the three channels into one opaque ARGB int, for example r=0x12, g=0x34, b=0x56
		/// gives 0xFF123456.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Col_conv_argb(byte r, byte g, byte b)
		{
			return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
		}

		/// <summary>
		/// Joins four int arrays in order. Array.Resize hands back a new array, so callers must use
		/// the return value. The BlockCopy offsets are in bytes: for lengths 2, 3, 1 and 4 the
		/// copies start at bytes 8, 20 and 24.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int[] Ary_marge(int[] array1, int[] array2, int[] array3, int[] array4)
		{
			int top = Buffer.ByteLength(array1);
			int top2 = Buffer.ByteLength(array2);
			int top3 = Buffer.ByteLength(array3);
			int top4 = Buffer.ByteLength(array4);
			int num = top + top2;
			Array.Resize(ref array1, array1.Length + array2.Length + array3.Length + array4.Length);
			Buffer.BlockCopy(array2, 0, array1, top, top2);
			Buffer.BlockCopy(array3, 0, array1, num, top3);
			Buffer.BlockCopy(array4, 0, array1, num + top3, top4);
			return array1;
		}

		/// <summary>
		/// Brightens a colour by channel rank. The largest channel, or tied largest channels, gains
		/// `plus`. When one channel leads, the next largest gains `h_plus`, and both lower channels
		/// gain it if they are equal. `up` is clamped to 255 and `low` is the unchanged colour. For
		/// example r=100, g=50, b=50 with plus=20 and h_plus=10 gives up=(120,60,60).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe (Vector128<int> up, Vector128<int> low) Dit_stp_high(int plus, int h_plus, byte r, byte g, byte b)
		{
			// The fourth lane is zeroed so the vector load reads no stack garbage.
			byte* ptr = stackalloc byte[16];
			*(int*)ptr = r;
			*(int*)(ptr + 4) = g;
			((int*)ptr)[2] = b;
			((int*)ptr)[3] = 0;
			int* ptr2 = (int*)ptr;
			Vector128<int> result = Sse2_Math.Ary_to_vec(ptr2);
			// When all three channels are equal, all of them move by `plus`, so grey stays grey.
			if (*ptr2 == ptr2[1] && *ptr2 == ptr2[2])
			{
				*ptr2 += plus;
				ptr2[1] += plus;
				ptr2[2] += plus;
			}
			else if (*ptr2 == ptr2[1] && ptr2[1] > ptr2[2])
			{
				*ptr2 += plus;
				ptr2[1] += plus;
			}
			else if (*ptr2 == ptr2[2] && ptr2[2] > ptr2[1])
			{
				*ptr2 += plus;
				ptr2[2] += plus;
			}
			else if (ptr2[1] == ptr2[2] && ptr2[2] > *ptr2)
			{
				ptr2[1] += plus;
				ptr2[2] += plus;
			}
			else if (*ptr2 > ptr2[1] && *ptr2 > ptr2[2])
			{
				*ptr2 += plus;
				if (ptr2[1] == ptr2[2])
				{
					ptr2[1] += h_plus;
					ptr2[2] += h_plus;
				}
				else if (ptr2[1] > ptr2[2])
				{
					ptr2[1] += h_plus;
				}
				else
				{
					ptr2[2] += h_plus;
				}
			}
			else if (ptr2[1] > *ptr2 && ptr2[1] > ptr2[2])
			{
				ptr2[1] += plus;
				if (*ptr2 == ptr2[2])
				{
					*ptr2 += h_plus;
					ptr2[2] += h_plus;
				}
				else if (*ptr2 > ptr2[2])
				{
					*ptr2 += h_plus;
				}
				else
				{
					ptr2[2] += h_plus;
				}
			}
			else if (ptr2[2] > ptr2[1] && ptr2[2] > *ptr2)
			{
				ptr2[2] += plus;
				if (ptr2[1] == *ptr2)
				{
					ptr2[1] += h_plus;
					*ptr2 += h_plus;
				}
				else if (ptr2[1] > *ptr2)
				{
					ptr2[1] += h_plus;
				}
				else
				{
					*ptr2 += h_plus;
				}
			}
			// The addition can pass 255, so `up` is clamped back into byte range.
			return (up: Sse2_Math.Min(Sse2_Math.Ary_to_vec(ptr2), Vector128.Create(255)), low: result);
		}

		/// <summary>
		/// Mirror of Dit_stp_high. The smallest channel, or tied smallest channels, loses `plus`,
		/// and the next smallest loses `h_plus`. `up` is clamped at 0, and `low` keeps the original
		/// colour.
		/// </summary>
		private unsafe (Vector128<int> up, Vector128<int> low) Dit_stp_low(int plus, int h_plus, byte r, byte g, byte b)
		{
			byte* ptr = stackalloc byte[16];
			*(int*)ptr = r;
			*(int*)(ptr + 4) = g;
			((int*)ptr)[2] = b;
			((int*)ptr)[3] = 0;
			int* ptr2 = (int*)ptr;
			Vector128<int> result = Sse2_Math.Ary_to_vec(ptr2);
			if (*ptr2 == ptr2[1] && *ptr2 == ptr2[2])
			{
				*ptr2 -= plus;
				ptr2[1] -= plus;
				ptr2[2] -= plus;
			}
			else if (*ptr2 == ptr2[1] && ptr2[1] < ptr2[2])
			{
				*ptr2 -= plus;
				ptr2[1] -= plus;
			}
			else if (*ptr2 == ptr2[2] && ptr2[2] < ptr2[1])
			{
				*ptr2 -= plus;
				ptr2[2] -= plus;
			}
			else if (ptr2[1] == ptr2[2] && ptr2[2] < *ptr2)
			{
				ptr2[1] -= plus;
				ptr2[2] -= plus;
			}
			else if (*ptr2 < ptr2[1] && *ptr2 < ptr2[2])
			{
				*ptr2 -= plus;
				if (ptr2[1] == ptr2[2])
				{
					ptr2[1] -= h_plus;
					ptr2[2] -= h_plus;
				}
				else if (ptr2[1] < ptr2[2])
				{
					ptr2[1] -= h_plus;
				}
				else
				{
					ptr2[2] -= h_plus;
				}
			}
			else if (ptr2[1] < *ptr2 && ptr2[1] < ptr2[2])
			{
				ptr2[1] -= plus;
				if (*ptr2 == ptr2[2])
				{
					*ptr2 -= h_plus;
					ptr2[2] -= h_plus;
				}
				else if (*ptr2 < ptr2[2])
				{
					*ptr2 -= h_plus;
				}
				else
				{
					ptr2[2] -= h_plus;
				}
			}
			else if (ptr2[2] < ptr2[1] && ptr2[2] < *ptr2)
			{
				ptr2[2] -= plus;
				if (ptr2[1] == *ptr2)
				{
					ptr2[1] -= h_plus;
					*ptr2 -= h_plus;
				}
				else if (ptr2[1] < *ptr2)
				{
					ptr2[1] -= h_plus;
				}
				else
				{
					*ptr2 -= h_plus;
				}
			}
			// The subtraction can go below 0, so `up` is clamped to zero.
			return (up: Sse2_Math.Max(Sse2_Math.Ary_to_vec(ptr2), Vector128<int>.Zero), low: result);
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
			PTask.Tsk_init_ary(out var divide_num, out start, max_cpu_para.MaxDegreeOfParallelism, ret[0].Length, 1);
			short[][] map = new short[ret[0].Length][];
			// Both paths read every pixel of the row.
			int _le = ret[0][0].Length;
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int num = start[i + 1];
					for (int num2 = start[i]; num2 < num; num2++)
					{
						HashSet<(byte, byte, byte)> hashSet = new HashSet<(byte, byte, byte)>();
						for (int num3 = 0; num3 < _le; num3++)
						{
							// The key puts plane 2 in the high byte and plane 0 in the low byte,
							// matching the packing at the search.
							hashSet.Add((ret[2][num2][num3], ret[1][num2][num3], ret[0][num2][num3]));
						}
						List<short> list = new List<short>();
						foreach (var item2 in hashSet)
						{
							int num4 = (item2.Item1 << 16) + (item2.Item2 << 8) + item2.Item3;
							int num5 = 0;
							int num6 = a_col.Length - 1;
							while (-1 < num5)
							{
								int num7 = (num6 + num5) / 2;
								int num8 = a_col[num7];
								if (num4 > num8)
								{
									num6 = num7 - 1;
									continue;
								}
								if (num4 < num8)
								{
									num5 = num7 + 1;
									continue;
								}
								num5 = -1;
								list.Add((short)num7);
								break;
							}
						}
						map[num2] = list.ToArray();
					}
				});
			}
			else
			{
				Parallel.For(0, divide_num, max_cpu_para, delegate(int i)
				{
					int num9 = start[i + 1];
					for (int num10 = start[i]; num10 < num9; num10++)
					{
						HashSet<int> hashSet = new HashSet<int>();
						for (int num11 = 0; num11 < _le; num11++)
						{
							// The key packs plane 2, 1 and 0 as the 16-colour path does.
							hashSet.Add((int)((uint)(ret[2][num10][num11] << 16) + (uint)(ret[1][num10][num11] << 8) + ret[0][num10][num11]));
						}
						List<short> list2 = new List<short>();
						foreach (int item in hashSet)
						{
							int key = Col_get_argb(item) & 0xFFFFFF;
							int num12 = 0;
							int num13 = a_col.Length - 1;
							while (-1 < num12)
							{
								int num14 = (num13 + num12) / 2;
								int num15 = a_col[num14];
								if (key > num15)
								{
									num13 = num14 - 1;
									continue;
								}
								if (key < num15)
								{
									num12 = num14 + 1;
									continue;
								}
								num12 = -1;
								list2.Add((short)num14);
								break;
							}
						}
						map[num10] = list2.ToArray();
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
		/// Splits each row into three colour planes, with optional per-channel gain and optional
		/// normalisation. It then maps every row to palette colours and gathers the distinct
		/// colours across the whole image.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static (byte[][][] ret, int[] a_col, int[][] _col) Col_ary_y(Bitmap bmp, float[] _mul, PC_Setting pc_sel)
		{
			int height = bmp.Height;
			int width = bmp.Width;
			byte[][][] array;
			array = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			List<int> list = new List<int>();
			ParallelOptions parallelOptions = new ParallelOptions();
			// Row reading is capped at four workers. Each worker clones the bitmap, so memory
			// grows with the worker count.
			parallelOptions.MaxDegreeOfParallelism = ((max_cpu_para.MaxDegreeOfParallelism > 4) ? 4 : max_cpu_para.MaxDegreeOfParallelism);
			int divide_num;
			PTask.Tsk_init_ary(out divide_num, out var start, parallelOptions.MaxDegreeOfParallelism, height, 1);
			Bitmap[] nbmp = new Bitmap[divide_num];
			for (int i = 0; i < nbmp.Length; i++)
			{
				// Every worker locks its own clone, so no two workers access the same bitmap's
				// pixels at once.
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Parallel.For(0, divide_num, parallelOptions, delegate(int i)
			{
				int num = start[i + 1];
				BitmapPlus bitmapPlus2 = new BitmapPlus(nbmp[i]);
				bitmapPlus2.BeginAccess();
				for (int j = start[i]; j < num; j++)
				{
					byte[] array4 = bitmapPlus2.GetPixel_fast_bgr_mixed(j);
					int num2 = array4.Length / 3;
					if (_mul != null)
					{
						array[0][j] = new byte[num2];
						array[1][j] = new byte[num2];
						array[2][j] = new byte[num2];
						for (int k = 0; k < num2; k++)
						{
							byte[] array5 = array[0][j];
							// The gain can push a value past 255, so it is clamped before the byte
							// cast.
							int num3 = (int)(_mul[0] * (float)(int)array4[k]);
							if (num3 > 255)
							{
								num3 = 255;
							}
							array5[k] = (byte)num3;
							byte[] array6 = array[1][j];
							int num4 = k + num2;
							int num5 = (int)(_mul[1] * (float)(int)array4[num4]);
							if (num5 > 255)
							{
								num5 = 255;
							}
							array6[k] = (byte)num5;
							byte[] array7 = array[2][j];
							int num6 = k + num2 * 2;
							int num7 = (int)(_mul[2] * (float)(int)array4[num6]);
							if (num7 > 255)
							{
								num7 = 255;
							}
							array7[k] = (byte)num7;
						}
					}
					else
					{
						array[0][j] = array4.Take(num2).ToArray();
						array[1][j] = array4.Skip(num2).Take(num2).ToArray();
						array[2][j] = array4.Skip(num2 * 2).ToArray();
					}
				}
				bitmapPlus2.EndAccess();
				nbmp[i].Dispose();
			});
			if (pc_sel.is_normalize)
			{
				// Normalisation needs all rows, so it runs only after every reader has finished.
				array = Normalize_pix(array);
			}
			int divide_num2;
			int[][] _col = new int[height][];
			PTask.Tsk_init_ary(out divide_num2, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[divide_num2][];
			Parallel.For(0, divide_num2, max_cpu_para, delegate(int i)
			{
				int num17 = start[i + 1];
				List<int> list2 = new List<int>();
				for (int j = start[i]; j < num17; j++)
				{
					// The row must be prepared by Col_ary_y_stp before it is mapped to the
					// palette.
					Col_ary_y_stp(array, width, j);
					_col[j] = Pal_sr98_one_ary_16(j, width, array[0][j], array[1][j], array[2][j]);
					ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
					for (int k = 0; k < readOnlySpan.Length; k++)
					{
						// Each worker collects its own distinct list without locking. The lists
						// are merged afterwards in worker order, so the first occurrence sets the
						// order of the final list.
						if (list2.IndexOf(readOnlySpan[k]) == -1)
						{
							list2.Add(readOnlySpan[k]);
						}
					}
				}
				a_col[i] = list2.ToArray();
			});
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
			return (ret: array, a_col: list.ToArray(), _col: _col);
		}

		/// <summary>
		/// Vector version of the row split. It returns the planes, the distinct colours, the
		/// per-row palette colours and the `o128` outputs.
		/// </summary>
		public (byte[][][] ret, int[] a_col, int[][] _col, Vector128<long>[][][] o128) Col_ary_y_sse(Bitmap bmp, PC_Setting pc_sel)
		{
			int[] start;
			int height = bmp.Height;
			int width = bmp.Width;
			List<int> list = new List<int>();
			Vector128<byte>[][] vec = new Vector128<byte>[height][];
			int num = 4;
			if (max_cpu_para.MaxDegreeOfParallelism < 4)
			{
				num = max_cpu_para.MaxDegreeOfParallelism;
			}
			int num2;
			PTask.Tsk_init_ary(out num2, out start, num, height, 1);
			// The calling thread reads the first chunk from the original bitmap, so only the
			// remaining chunks get clones and tasks.
			int num3 = num2 - 1;
			Bitmap[] nbmp = new Bitmap[num3];
			for (int i = 0; i < nbmp.Length; i++)
			{
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Task[] array = new Task[num3];
			for (int j = 0; j < array.Length; j++)
			{
				// Task j covers chunk j+1, because chunk 0 belongs to the calling thread.
				int lo = start[j + 1];
				int hi = start[j + 2];
				// A copy of the loop variable is taken so each delegate keeps its own index.
				int j_ = j;
				array[j_] = Task.Run(delegate
				{
					BitmapPlus bitmapPlus2 = new BitmapPlus(nbmp[j_]);
					bitmapPlus2.BeginAccess();
					for (int num4 = lo; num4 < hi; num4++)
					{
						vec[num4] = Func.Ary_to_vec_exec(bitmapPlus2.GetPixel_fast_bgr_mixed(num4)).Item1;
					}
					bitmapPlus2.EndAccess();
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
			byte[][][] ret;
			ret = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			// All tasks must finish before `vec` is normalised or read.
			PTask.Tsk_end_ary(ref array);
			if (pc_sel.is_normalize)
			{
				vec = Normalize_pix(vec);
			}
			int[][] _col = new int[height][];
			Vector128<long>[][][] o128 = new Vector128<long>[2][][];
			o128[0] = new Vector128<long>[height][];
			o128[1] = new Vector128<long>[height][];
			PTask.Tsk_init_ary(out num2, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[num2][];
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, num2, max_cpu_para, delegate(int i)
				{
					int num18 = start[i + 1];
					List<int> list2 = new List<int>();
					for (int j = start[i]; j < num18; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o128);
						_col[j] = Pal_sr98_one_ary_16(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (list2.IndexOf(readOnlySpan[k]) == -1)
							{
								list2.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = list2.ToArray();
				});
			}
			else
			{
				Parallel.For(0, num2, max_cpu_para, delegate(int i)
				{
					int num19 = start[i + 1];
					List<int> list3 = new List<int>();
					for (int j = start[i]; j < num19; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o128);
						_col[j] = Pal_sr98_one_ary_8(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (list3.IndexOf(readOnlySpan[k]) == -1)
							{
								list3.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = list3.ToArray();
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
			byte[] pix = Row_split(Vec_row(vec[row]), width, row, ret);
			long[] rg = new long[width << 1];
			long[] b1 = new long[width << 1];
			for (int x = 0; x < width; x++)
			{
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
			byte[] pix = new byte[vec.Length << 5];
			fixed (byte* p = pix)
			{
				Avx_Math.Vec_to_ary(p, vec);
			}
			return pix;
		}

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
		/// AVX counterpart of Col_ary_y_sse. Its chunking and ownership rules are the same, with
		/// 256-bit vectors in place of 128-bit ones.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public (byte[][][] ret, int[] a_col, int[][] _col, Vector256<long>[][] o256) Col_ary_y_avx(Bitmap bmp, PC_Setting pc_sel)
		{
			int[] start;
			int height = bmp.Height;
			int width = bmp.Width;
			List<int> list = new List<int>();
			Vector256<byte>[][] vec = new Vector256<byte>[height][];
			int num = 4;
			if (max_cpu_para.MaxDegreeOfParallelism < 4)
			{
				num = max_cpu_para.MaxDegreeOfParallelism;
			}
			int num2;
			PTask.Tsk_init_ary(out num2, out start, num, height, 1);
			int num3 = num2 - 1;
			Bitmap[] nbmp = new Bitmap[num3];
			for (int i = 0; i < nbmp.Length; i++)
			{
				nbmp[i] = (Bitmap)bmp.Clone();
			}
			Task[] array = new Task[num3];
			for (int j = 0; j < array.Length; j++)
			{
				int lo = start[j + 1];
				int hi = start[j + 2];
				int j_ = j;
				array[j_] = Task.Run(delegate
				{
					BitmapPlus bitmapPlus2 = new BitmapPlus(nbmp[j_]);
					bitmapPlus2.BeginAccess();
					for (int num4 = lo; num4 < hi; num4++)
					{
						byte[] pix = bitmapPlus2.GetPixel_fast_bgr_mixed(num4);
						vec[num4] = Avx_Math.Ary_to_vec(ref pix).Item1;
					}
					bitmapPlus2.EndAccess();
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
			byte[][][] ret;
			ret = new byte[3][][]
			{
				new byte[height][],
				new byte[height][],
				new byte[height][]
			};
			PTask.Tsk_end_ary(ref array);
			if (pc_sel.is_normalize)
			{
				vec = Normalize_pix(vec);
			}
			int[][] _col = new int[height][];
			Vector256<long>[][] o256 = new Vector256<long>[height][];
			PTask.Tsk_init_ary(out num2, out start, max_cpu_para.MaxDegreeOfParallelism, height, 1);
			int[][] a_col = new int[num2][];
			if (pc_sel.Max_col == 16)
			{
				Parallel.For(0, num2, max_cpu_para, delegate(int i)
				{
					int num19 = start[i + 1];
					List<int> list2 = new List<int>();
					for (int j = start[i]; j < num19; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o256);
						_col[j] = Pal_sr98_one_ary_16(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (list2.IndexOf(readOnlySpan[k]) == -1)
							{
								list2.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = list2.ToArray();
				});
			}
			else
			{
				Parallel.For(0, num2, max_cpu_para, delegate(int i)
				{
					int num20 = start[i + 1];
					List<int> list3 = new List<int>();
					for (int j = start[i]; j < num20; j++)
					{
						Col_ary_y_stp(vec, width, j, ret, o256);
						_col[j] = Pal_sr98_one_ary_8(j, width, vec[j]);
						ReadOnlySpan<int> readOnlySpan = new ReadOnlySpan<int>(_col[j]);
						for (int k = 0; k < readOnlySpan.Length; k++)
						{
							if (list3.IndexOf(readOnlySpan[k]) == -1)
							{
								list3.Add(readOnlySpan[k]);
							}
						}
					}
					a_col[i] = list3.ToArray();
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
		/// Scales the picture to the target screen with nearest-neighbour sampling. This disposes
		/// `bmp`, so callers pass a clone they own.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Bitmap Resize_bmp(Bitmap bmp, PC_Setting pc_sel, bool div)
		{
			double num = bmp.Width;
			double num2 = bmp.Height;
			int num3 = pc_sel.Height * pc_sel.y_zoom;
			int num4 = pc_sel.Width * pc_sel.x_zoom;
			// With both flags set, the image first fits the height and then shrinks if it is too
			// wide. For example, 800x600 into a 640x400 target becomes 533x400, which already
			// fits.
			if (pc_sel.is_adjust_y && pc_sel.is_adjust_x)
			{
				double num5 = (double)num3 / num2;
				num2 = num3;
				num *= num5;
				int num6 = num4;
				if (num > (double)num6)
				{
					double num7 = (double)num6 / num;
					num = num6;
					num2 *= num7;
				}
			}
			else if (pc_sel.is_adjust_y)
			{
				double num8 = (double)num3 / num2;
				num2 = num3;
				num *= num8;
			}
			else if (pc_sel.is_adjust_x)
			{
				double num9 = (double)num4 / num;
				num2 *= num9;
				num = num4;
			}
			int num10 = (int)(num2 / (double)pc_sel.Height_mul);
			int num11 = (int)(num / (double)pc_sel.Width_mul);
			if (pc_sel.is_attr)
			{
				// Attribute mode rounds the height down to a multiple of 4 and the width down to
				// an even number.
				if (num10 % 4 != 0)
				{
					num10 -= num10 % 4;
				}
				if (num11 % 2 == 1)
				{
					num11--;
				}
			}
			// The size is never less than 4 by 2, even for tiny sources.
			if (num10 < 4)
			{
				num10 = 4;
			}
			if (num11 < 2)
			{
				num11 = 2;
			}
			if (div)
			{
				// Halving rounds up, so 7 becomes 4.
				num11 = (num11 >> 1) + num11 % 2;
				num10 = (num10 >> 1) + num10 % 2;
			}
			Bitmap bitmap = new Bitmap(num11, num10);
			Graphics graphics = Graphics.FromImage(bitmap);
			Bitmap bitmap2 = bmp;
			graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			graphics.DrawImage(bitmap2, 0, 0, num11, num10);
			bitmap2.Dispose();
			graphics.Dispose();
			// With both flags set, the scaled image is centred on a full-size canvas of the
			// target, leaving margins on the short side.
			if (pc_sel.is_adjust_x && pc_sel.is_adjust_y)
			{
				int num12 = num4 / pc_sel.Width_mul;
				int num13 = num3 / pc_sel.Height_mul;
				if (div)
				{
					num12 = (num12 >> 1) + num12 % 2;
					num13 = (num13 >> 1) + num13 % 2;
				}
				Bitmap bitmap3 = new Bitmap(num12, num13);
				int width = num11;
				int height = num10;
				// Centring offset is half of the free space. The subtraction binds before the
				// shift.
				int num14 = bitmap3.Width - width >> 1;
				int num15 = bitmap3.Height - height >> 1;
				Graphics graphics2 = Graphics.FromImage(bitmap3);
				graphics2.InterpolationMode = InterpolationMode.NearestNeighbor;
				graphics2.DrawImage(bitmap, num14, num15, width, height);
				bitmap.Dispose();
				graphics2.Dispose();
				return bitmap3;
			}
			return bitmap;
		}

		/// <summary>
		/// Loads a file into 32bpp ARGB and resizes it. It returns null if loading fails. The write
		/// lock guards only the file load and is released on both paths. `hyb` is a half-size copy
		/// and stays null unless hybrid mode is on.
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
			Bitmap bitmap = (Bitmap)image;
			// Redrawing into Format32bppArgb gives the later pixel readers one fixed layout
			// whatever the file format.
			Bitmap bitmap2 = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
			Graphics graphics = Graphics.FromImage(bitmap2);
			graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
			bitmap.Dispose();
			if (pc_sel == null)
			{
				// With no settings, the result is an unscaled clone so that the drawing surface
				// can be disposed.
				Bitmap result = (Bitmap)bitmap2.Clone();
				graphics.Dispose();
				bitmap2.Dispose();
				return result;
			}
			Bitmap result2 = Resize_bmp((Bitmap)bitmap2.Clone(), pc_sel, div: false);
			if (pc_sel.is_hybrid)
			{
				hyb = Resize_bmp((Bitmap)bitmap2.Clone(), pc_sel, div: true);
			}
			graphics.Dispose();
			bitmap2.Dispose();
			return result2;
		}

		/// <summary>
		/// Each pixel of a row as its colour at 16 levels a channel; p0 is B, p1 G and p2 R.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int[] Pal_sr98_one_ary_16(int row, int width, byte[] p0, byte[] p1, byte[] p2)
		{
			return Pal_sr98_one_ary(width, p0, p1, p2, is_16: true);
		}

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
			return Pal_sr98_one_ary(width, pix.AsSpan(0, width), pix.AsSpan(width, width), pix.AsSpan(width * 2, width), is_16);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int[] Pal_sr98_one_ary(int width, ReadOnlySpan<byte> p0, ReadOnlySpan<byte> p1, ReadOnlySpan<byte> p2, bool is_16)
		{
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
			byte[] lut = Stretch_lut(pix.SelectMany((byte[][] p) => p), 1);
			if (lut != null)
			{
				Parallel.ForEach(pix.SelectMany((byte[][] p) => p), max_cpu_para, (byte[] row) => Lut_apply(row, lut));
			}
			return pix;
		}

		public static Vector128<byte>[][] Normalize_pix(Vector128<byte>[][] vec)
		{
			byte[][] rows = vec.Select((Vector128<byte>[] v) => Vec_row(v)).ToArray();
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
				while (len > row.Length - pad + 1 && row[len - 1] == 0)
				{
					len--;
				}
				int[] wide = Array.ConvertAll(row.AsSpan(0, len).ToArray(), (byte b) => (int)b);
				var (v, amari) = Sse2_Math.Ary_to_vec(ref wide);
				min = Math.Min(min, Func.Min_one(v, amari));
				max = Math.Max(max, Func.Max_one(v, amari));
			}
			if (max <= min || (min == 0 && max == 255))
			{
				return null;
			}
			byte[] lut = new byte[256];
			for (int i = min; i < 256; i++)
			{
				lut[i] = (byte)Math.Min(255, ((i - min) * 255 + (max - min) / 2) / (max - min));
			}
			return lut;
		}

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
			frm.FormClosed += delegate { bmp.Dispose(); };
			frm.Show();
		}
	}
}
