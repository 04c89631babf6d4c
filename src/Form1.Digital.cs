using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Immutable;

using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using System.Diagnostics.CodeAnalysis;

using static System.Buffers.Binary.BinaryPrimitives;

using System.Numerics;

namespace N_88Grph;

public unsafe partial class Form1 : System.Windows.Forms.Form
{
	private static int Pal_ck_only(int[] col, ReadOnlySpan<int> ck_s1, PC_Setting pc_sel, ReadOnlySpan<int> min_pal, bool hi_over)
	{
		// Eight-colour mode uses only the eight-entry order. Sixteen colours, or hi_over, switches
		// to the longer order table.
		if (pc_sel.Max_col != 16 && !hi_over)
		{
			ReadOnlySpan<int> order8 = stackalloc int[] { 0, 7, 3, 5, 6, 1, 2, 4 };
			for (int i = 1; i < col.Length; i++)
			{
				// Looks for a later copy of the previous colour. The index of that copy picks the
				// slot from the order table, so col must not be longer than that table.
				int idx = Array.IndexOf(col, col[i - 1], i);
				if (idx != -1 && ck_s1[order8[idx]] != int.MaxValue)
				{
					return order8[idx];
				}
			}
			return int.MaxValue;
		}
		ReadOnlySpan<int> order16 = stackalloc int[] { 0, 7, 14, 3, 5, 6, 10, 12, 13, 1, 2, 4, 8, 9, 11, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 };
		for (int i = 1; i < col.Length; i++)
		{
			int idx = Array.IndexOf(col, col[i - 1], i);
			if (idx != -1 && ck_s1[order16[idx]] != int.MaxValue)
			{
				return order16[idx];
			}
		}
		return int.MaxValue;
	}

	/// <summary>
	/// Keeps only keys in [min, max], both ends included. They are sorted by count, highest first,
	/// and ties go by key, lowest first, so the output order is stable for equal counts.
	/// </summary>
	private static (List<int>, List<uint>) Sort_dic(IDictionary<int, uint> cou2, int min, int max)
	{
		List<int> keys = new();
		List<uint> counts = new();
		Dictionary<int, uint> range = new();
		foreach (var kv in cou2)
		{
			if (kv.Key <= max && kv.Key >= min)
			{
				range.Add(kv.Key, kv.Value);
			}
		}
		foreach (var kv in range.OrderByDescending(a => a.Value).ThenBy(a => a.Key))
		{
			counts.Add(kv.Value);
			keys.Add(kv.Key);
		}
		return (keys, counts);
	}

	/// <summary>
	/// Returns true when marge3 holds no entry at _z (-32768), or when a swap was applied. Returns
	/// false when either candidate colour is in col3_stpl, or when the pair goes over limit.
	/// </summary>
	private static bool P88_marge3(ReadOnlySpan<short> marge3, Span<short> marge, int _z, int _a, bool n1, bool n2, ReadOnlySpan<short> cyu_e, ReadOnlySpan<short> cyu_e2, ref Span<short> grph, ReadOnlySpan<short> d, ReadOnlySpan<int> col3_stpl, int limit)
	{
		short m3 = marge3[_z];
		if (m3 == -32768)
		{
			return true;
		}
		short c1 = cyu_e[m3];
		if (col3_stpl.IndexOf(c1) == -1 && c1 <= limit)
		{
			short c2 = cyu_e2[m3];
			if (col3_stpl.IndexOf(c2) != -1)
			{
				return false;
			}
			int[] cng = Cng_col(c1, c2, c1, cyu_e2[m3]);
			if (cng[1] <= limit)
			{
				int g1 = d.IndexOf((short)cng[0]);
				// n1 and n2 lock positions _z and _a, and locked positions are never written. A
				// colour found in d goes to grph, and any other colour goes to marge.
				if (!n1)
				{
					if (g1 != -1)
					{
						grph[_z] = (short)cng[0];
					}
					else
					{
						marge[_z] = (short)cng[0];
					}
				}
				int g2 = d.IndexOf((short)cng[1]);
				if (!n2)
				{
					if (g2 != -1)
					{
						grph[_a] = (short)cng[1];
					}
					else
					{
						marge[_a] = (short)cng[1];
					}
				}
				return true;
			}
		}
		return false;
	}

	private static void P88_marge2(Span<short> marge2, int _z, bool n1, ref Span<short> grph)
	{
		short m2 = marge2[_z];
		// -32768 marks an empty slot. The non-short-circuit '|' changes nothing here because both
		// operands are plain reads.
		if (m2 == -32768 | n1)
		{
			return;
		}
		grph[_z] = m2;
	}

	/// <summary>
	/// Returns false when grph[_z] is not in d. Otherwise three positions are rewritten from the
	/// _d/_d2 pair at that index.
	/// </summary>
	private static bool P88_marge4(Span<short> marge, ReadOnlySpan<short> grph, Span<int> col_cou, int _z, int _a, int _a2, bool n1, bool n2, bool n3, ReadOnlySpan<short> d, ReadOnlySpan<short> _d, ReadOnlySpan<short> _d2)
	{
		short gr = grph[_z];
		int idx = d.IndexOf(gr);
		if (idx == -1)
		{
			return false;
		}
		int[] cng = Cng_col3(_d2[idx], _d[idx], _d2[idx], _d2[idx], _d[idx], _d2[idx]);
		if (!n1)
		{
			marge[_z] = (short)cng[0];
		}
		if (!n2)
		{
			marge[_a] = (short)cng[1];
		}
		if (!n3)
		{
			marge[_a2] = (short)cng[2];
		}
		// Only colours 8 to 14 are counted. An empty col_cou turns counting off.
		if (col_cou.Length > 0 && gr > 7 && gr < 15)
		{
			col_cou[gr]++;
		}
		return true;
	}

	/// <summary>
	/// xcg folds indices 15 to 21 back onto 14 and 8 to 13, so those indices compare as their base
	/// colour. It is indexed by col_srt values and by grph values, so both must stay within 0 to
	/// 21.
	/// </summary>
	private static void PC88_xcg_marge(Span<short> marge, ref Span<short> grph, int _z, ReadOnlySpan<short> col_srt)
	{
		ReadOnlySpan<short> xcg = stackalloc short[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 14, 8, 9, 10, 11, 12, 13 };
		short gr = grph[_z];
		short mg = marge[_z];
		for (int i = 0; i < col_srt.Length; i++)
		{
			short cl = xcg[col_srt[i]];
			if (mg == cl)
			{
				marge[_z] = cl;
				break;
			}
		}
		for (int i = 0; i < col_srt.Length; i++)
		{
			short cl = xcg[col_srt[i]];
			if (gr != -32768 && xcg[gr] == cl)
			{
				// When a match is found, the colour is stored negated in grph. P88_marge_o2 treats
				// a negative value above -32768 as this mark and restores it with -gr.
				grph[_z] = (short)(-cl);
				return;
			}
		}
	}

	private static bool P88_marge(Span<short> marge, Span<int> col_cou, int _z, int _a, bool n1, bool n2, ReadOnlySpan<short> c, ReadOnlySpan<short> _c, ReadOnlySpan<short> _c2)
	{
		short m1 = marge[_z];
		short m2 = marge[_a];
		int i1 = c.IndexOf(m1);
		if (i1 == -1)
		{
			return false;
		}
		// When the second colour is not in c, the first one's index is used for both, so the pair
		// still resolves.
		int i2 = c.IndexOf(m2);
		if (i2 == -1)
		{
			i2 = i1;
		}
		int[] cng = Cng_col(_c[i1], _c2[i2], _c[i1], _c2[i1]);
		// Colours 8 to 14 are counted before the locks are checked. They are counted even when
		// neither position can be written.
		if (m1 > 7 && m1 < 15)
		{
			col_cou[m1]++;
		}
		if (!n1)
		{
			marge[_z] = (short)cng[0];
		}
		if (!n2)
		{
			marge[_a] = (short)cng[1];
		}
		return true;
	}

	private static bool P88_marge_o2(ReadOnlySpan<short> grph, Span<short> marge, int _z, int _a, bool n1, bool n2, ReadOnlySpan<short> c, ReadOnlySpan<short> _c, ReadOnlySpan<short> _c2, ReadOnlySpan<short> srt_ind, bool stp_swi)
	{
		short m1 = marge[_z];
		short m2 = marge[_a];
		short gr = grph[_z];
		if (srt_ind.IndexOf(m1) != -1)
		{
			if (!n1)
			{
				marge[_z] = m1;
			}
			// With stp_swi set, an unmatched second colour aborts with false instead of being
			// cleared to 0.
			int s2 = srt_ind.IndexOf(m2);
			if (!n2 && s2 != -1)
			{
				marge[_a] = m2;
			}
			else if (!n2)
			{
				if (stp_swi)
				{
					return false;
				}
				marge[_a] = 0;
			}
			return true;
		}
		if (gr < 0 && gr > -32768)
		{
			if (!n1)
			{
				marge[_z] = (short)(-gr);
			}
			if (!n2)
			{
				marge[_a] = 0;
			}
			return true;
		}
		int i1 = c.IndexOf(m1);
		if (i1 == -1)
		{
			return false;
		}
		int i2 = c.IndexOf(m2);
		if (i2 == -1)
		{
			i2 = i1;
		}
		int[] cng = Cng_col(_c[i1], _c2[i2], _c[i1], _c2[i1]);
		if (!n1)
		{
			marge[_z] = (short)cng[0];
		}
		if (!n2)
		{
			marge[_a] = (short)cng[1];
		}
		return true;
	}

	/// <summary>
	/// The two colours a mix is drawn with at _z and _a. z, a is the pair wanted there (P88_marge
	/// passes the cross pair: _z's first colour and the second colour of _a's own mix, so each dot
	/// keeps its own mix's share); z_own, a_own is the mix's own pair. When the wanted pair would be
	/// one flat colour and the own pair is not, the own pair is drawn, so the mix does not vanish.
	/// </summary>
	private static int[] Cng_col(int z, int a, int z_own, int a_own)
	{
		if (z == a && z_own != a_own)
		{
			return new int[] { z_own, a_own };
		}
		return new int[] { z, a };
	}

	/// <summary>
	/// Cng_col for three dots: _z, _a and _a2.
	/// </summary>
	private static int[] Cng_col3(int z, int a, int a2, int z_own, int a_own, int a2_own)
	{
		if (z == a && a == a2 && (z_own != a_own || a_own != a2_own))
		{
			return new int[] { z_own, a_own, a2_own };
		}
		return new int[] { z, a, a2 };
	}

	private (int[][][], int[][][]) N80_dot(PC_Setting pc, short[][] marge, short[][] marge2, int x_siz, int y_siz, bool is_no_zero)
	{
		Cell_map m=new();
		m.pc = pc;
		m.is_no_zero = is_no_zero;
		m.y_siz = y_siz;
		m.marge = marge;
		m.x_siz = x_siz;
		m.marge2 = marge2;
		// Counts cell rows and columns, rounding up so a partial last cell still gets one.
		// Example: 201 lines with y_siz 4 gives 50 + 1 = 51 cell rows.
		int lens = m.marge.Length / m.y_siz + Math.Sign(m.marge.Length % m.y_siz);
		m._mx1 = m.marge[0].Length / m.x_siz + Math.Sign(m.marge[0].Length % m.x_siz);

		m.dot_map = new int[lens][][];
		m.dot_map2 = new int[lens][][];

		// The rows are split into cnt chunks. Worker io handles rows start[io] up to start[io+1].
		PTask.Tsk_init_ary(out int cnt, out m.start, max_cpu_para.MaxDegreeOfParallelism,m.dot_map.Length, 1);

		Parallel.For(0, cnt, max_cpu_para, m.Fill_rows);

		return (m.dot_map,m.dot_map2);
	}

	/// <summary>
	/// N80_dot's state, one object a call, so two conversions can run at once.
	/// </summary>
	private sealed class Cell_map
	{
		public PC_Setting pc;
		public bool is_no_zero;
		public int y_siz, x_siz, _mx1;
		public short[][] marge, marge2;
		public int[][][] dot_map, dot_map2;
		public int[] start;

		/// <summary>
		/// Fills the cells of cell rows start[i] up to start[i + 1] for Attr_set. dot_map: the cell's
		/// most frequent colour, zero included (-1 when no dot is set); after a 0 that may not be an
		/// attribute, the most frequent set colour; then the next three set colours by count (-1
		/// for none). dot_map2: the second map's most frequent colour under the cell's zero dots,
		/// or -32768 with -1 as the fallback.
		/// </summary>
		public void Fill_rows(int i)
		{
			Span<int> cou = stackalloc int[64];
			Span<int> cou2 = stackalloc int[64];
			for (int r = start[i]; r < start[i + 1]; r++)
			{
				int y_st = r * y_siz;
				int y_ed = Math.Min(y_st + y_siz, marge.Length);
				dot_map[r] = new int[_mx1][];
				dot_map2[r] = new int[_mx1][];
				for (int c = 0; c < _mx1; c++)
				{
					int x_st = c * x_siz;
					int x_ed = Math.Min(x_st + x_siz, marge[0].Length);
					cou.Clear();
					cou2.Clear();
					int set = 0;
					for (int y = y_st; y < y_ed; y++)
					{
						for (int x = x_st; x < x_ed; x++)
						{
							int v = marge[y][x];
							int v2 = marge2[y][x];
							if ((uint)v < 64)
							{
								cou[v]++;
							}
							if (v != 0)
							{
								set++;
							}
							else if ((uint)v2 < 64)
							{
								cou2[v2]++;
							}
						}
					}
					List<int> f = new(5);
					if (set == 0)
					{
						f.Add(-1);
					}
					else
					{
						int top = Pick(cou);
						f.Add(top);
						if (top == 0 && is_no_zero)
						{
							f.Add(Pick(cou));
						}
					}
					cou[0] = 0;
					f.Add(Pick(cou));
					f.Add(Pick(cou));
					f.Add(Pick(cou));
					dot_map[r][c] = f.ToArray();
					int m2 = Pick(cou2);
					dot_map2[r][c] = m2 == -1 ? new int[] { -32768, -1 } : new int[] { m2 };
				}
			}
		}

		/// <summary>
		/// The colour with the highest count (the lowest colour on ties), taken out of cou; -1 when
		/// no count is left.
		/// </summary>
		private static int Pick(Span<int> cou)
		{
			int k = -1;
			for (int j = 0; j < cou.Length; j++)
			{
				if (cou[j] > 0 && (k == -1 || cou[j] > cou[k]))
				{
					k = j;
				}
			}
			if (k != -1)
			{
				cou[k] = 0;
			}
			return k;
		}
	}

	/// <summary>
	/// Paints each cell's attribute over the non-zero pixels of ret. Zero pixels get the second
	/// attribute in ret2.
	/// </summary>
	private static (short[][],short[][])  Box_fill_ary(int[][] col, int[][] col2, int x_siz, int y_siz, short[][] marge, short[][] marge2)
	{
		short[][] ret = new short[marge.Length][];
		short[][] ret2 = new short[marge.Length][];

		for (int i = 0; i < marge.Length; i++)
		{
			ret[i] = new short[marge[0].Length];
			ret2[i] = new short[marge[0].Length];
		}

		PTask.Tsk_init_ary(out int cnt, out var start, max_cpu_para.MaxDegreeOfParallelism, col.Length, 1);
		Parallel.For(0, cnt, max_cpu_para, (io) =>
		{
			for (int ix = start[io + 1], r = start[io]; r < ix; r++)
			{
				int y_st = r * y_siz;
				int y_ed = y_st + y_siz;
				if (y_ed > marge.Length)
				{
					y_ed = marge.Length;
				}
				for (int i = 0; i < col[r].Length; i++)
				{
					int x_st = i * x_siz;
					int a = col[r][i];
					int a2 = col2[r][i];
					int len = x_siz;
					// The last cell column is cut down to fit. Example: width 639 with x_siz 2
					// gives 1 pixel for the final cell.
					if (x_st + x_siz > marge[0].Length)
					{
						len = marge[0].Length - x_st;
					}
					for (int y = y_st; y < y_ed; y++)
					{
						ReadOnlySpan<short> src = marge[y].AsSpan(x_st, len);
						Span<short> dst = ret[y].AsSpan(x_st, len);
						Span<short> dst2 = ret2[y].AsSpan(x_st, len);
						for (int x = 0; x < src.Length; x++)
						{
							if (src[x] != 0)
							{
								dst[x] = (short)a;
							}
							else
							{
								// int.MaxValue means no second attribute was found. It is stored
								// as the -32768 empty marker because it does not fit in a short.
								if (a2 == int.MaxValue)
								{
									a2 = -32768;
								}
								dst2[x] = (short)a2;
							}
						}
					}
				}
			}
		});

		return (ret, ret2);
	}

	/// <summary>
	/// Builds one attribute run per cell row. Neighbouring cells with the same attribute are
	/// merged, undefined (-1) runs are absorbed, and the row is cut to at most 20 runs.
	/// </summary>
	private static (int[][], int[][]) Attr_set(int[][][] col, int[][][] col2, bool is_no_zero)
	{
		int[][] ret = new int[col.Length][];
		int[][] ret2 = new int[col.Length][];
		PTask.Tsk_init_ary(out int cnt,out var start, max_cpu_para.MaxDegreeOfParallelism, col.Length, 1);
		Parallel.For(0, cnt, max_cpu_para, (io) =>
		{
			for (int ix = start[io + 1], r = start[io]; r < ix; r++)
			{
				int[][] cells = col[r];
				int[][] cells2 = col2[r];
				List<int> attr = new List<int>();
				List<List<int>>[] subs=new List<List<int>>[] { 
					new (),	
					new (),
					new ()
				};
				List<int> run_len = new List<int>();

				int first = cells[0][0];
				int ip1 = 1;
				// When zero is not allowed as an attribute, the next entry is used, so the three
				// sub-values that follow start one slot later.
				if (first == 0 & is_no_zero)
				{
					first = cells[0][1];
					ip1 = 2;
				}
				// -1 means there is no foreground attribute. The second map is used instead, and
				// its value is offset by 100 to mark it as coming from there.
				if (first == -1)
				{
					first = cells2[0][0];
					if(first == -32768)
					{
						first = -1;
						if(cells2[0].Length > 1)
						{
							first = cells2[0][1];
						}
					}
					if(first != -1){
						first += 100;
					}
				}
				attr.Add(first);
				run_len.Add(1);
				subs[0].Add(new ()); 
				subs[1].Add(new ());
				subs[2].Add(new ());
				subs[0][0].Add(cells[0][ip1++]);
				subs[1][0].Add(cells[0][ip1++]);
				subs[2][0].Add(cells[0][ip1  ]);
				for (int x = 1; x < col[r].Length; x++)
				{
					int a = cells[x][0];
					int ip2 = 1;
					if (a == 0 && is_no_zero)
					{
						a = cells[x][1];
						ip2 = 2;
					}
					if (a==-1)
					{
						a = cells2[x][0];
						if(a==-32768)
						{
							a = -1;
							if(cells2[x].Length > 1)
							{
								a = cells2[x][1];
							}
						}
						if(a!=-1){
							a += 100;
						}
					}
					if (attr[attr.Count - 1] == a)
					{ 
						run_len[^1] = run_len[^1] + 1;
					}
					else
					{
						attr.Add(a);
						subs[0].Add(new ()); 
						subs[1].Add(new ());
						subs[2].Add(new ());
						subs[0][^1].Add(cells[x][ip2++]); 
						subs[1][^1].Add(cells[x][ip2++]);
						subs[2][^1].Add(cells[x][ip2  ]);
						run_len.Add(1);
					}
				}

				while(true){
					// A row that is entirely undefined defaults to attribute 7.
					if(attr.Count == 1 && attr[0] == -1){
						attr[0] = 7; 
						break;
					}
					int front = attr.IndexOf(-1);
					if (front == -1){ 
						break;
					}
					// A -1 run is merged into its neighbour. This is tried from the front and then
					// from the back in turn, so both ends shrink evenly.
					if (front == 0)
					{
						run_len[0] = run_len[0] + run_len[1];
						attr.RemoveAt(0);
						run_len.RemoveAt(1);
						subs[0].RemoveAt(0);
						subs[1].RemoveAt(0);
						subs[2].RemoveAt(0);
					}
					else
					{
						int id = front - 1;
						run_len[id] = run_len[id] + run_len[front];
						attr.RemoveAt(front);
						run_len.RemoveAt(front);
						subs[0].RemoveAt(front);
						subs[1].RemoveAt(front);
						subs[2].RemoveAt(front);
					}

					if (attr.Count == 1 && attr[0] == -1)
					{
						attr[0] = 7; 
						break;
					}
					int back = attr.LastIndexOf(-1);
					if (back == -1){ 
						break;
					}
					if(back == run_len.Count-1)
					{
						int id = run_len.Count-2;
						run_len[id] = run_len[id] + run_len[run_len.Count - 1];
						attr.RemoveAt(back);
						run_len.RemoveAt(back);
						subs[0].RemoveAt(back);
						subs[1].RemoveAt(back);
						subs[2].RemoveAt(back);

					}
					else
					{
						int id = back + 1;
						run_len[id] = run_len[id] + run_len[back];
						attr.RemoveAt(back);
						run_len.RemoveAt(back);
						subs[0].RemoveAt(back);
						subs[1].RemoveAt(back);
						subs[2].RemoveAt(back);
					}
				}
				bool tra_f = false;

				// Repeats until no neighbouring runs share an attribute. Each merge keeps the
				// longer run's entry and collects both runs' sub-values.
				while (true)
				{
					for (int i = run_len.Count - 2; i >= 0; i--)
					{
						int drop = i + 1;
						if (attr[i] == attr[drop])
						{
							int keep = i;
							if(run_len[i] < run_len[drop])
							{
								(drop, keep) = (keep, drop);
							}
							int id = keep;
							run_len[id] = run_len[id] + run_len[drop];
							run_len.RemoveAt(drop);
							attr.RemoveAt(drop);
							subs[0][keep].AddRange(subs[0][drop]);
							subs[1][keep].AddRange(subs[1][drop]);
							subs[2][keep].AddRange(subs[2][drop]);
							subs[0].RemoveAt(drop);
							subs[1].RemoveAt(drop);
							subs[2].RemoveAt(drop);
							tra_f = true;
						}
					}
					if (!tra_f)
					{
						break;
					}
					tra_f = false;
				}
				List<int>[] dom = new List<int>[3] { new(), new(),new() };
				for (int s = 0; s < subs.Length; s++)
				{
					var runs = subs[s];
					for (int k = 0; k < runs.Count; k++)
					{
						// The sub-values are in the range -1 to 63, shifted by one to fit 65 bins.
						// If every value appears once, the first value wins; otherwise the most
						// frequent value wins, with ties going to the lowest.
						ushort[] hist = new ushort[65];
						for (int m = 0; m < runs[k].Count; m++)
						{
								hist[runs[k][m]+1]++;
						}
						int top = hist.Max();
						if (top==1)
						{
							dom[s].Add(runs[k][0]);
						}
						else
						{
							int v = Array.IndexOf(hist, (ushort)top);
							dom[s].Add(v-1);
						}
					}
				}
				bool[] check = new bool[subs[0].Count];
				// Only used above 20 runs. A run is merged into its left neighbour when that
				// neighbour's attribute equals the run's dominant sub-value.
				for (int s = 0; s < subs.Length && attr.Count > 20; s++)
				{
					bool again = false;
					while (true)
					{
						for (int i = run_len.Count - 2; i >= 0; i--)
						{
							int drop = i + 1;
							if (dom[s][drop] > 0 && !check[drop])
							{
								if (attr[i] == dom[s][drop])
								{
									int keep = i;
									if (run_len[i] < run_len[drop])
									{
										(drop, keep) = (keep, drop);
										int id = keep;
										run_len[id] = run_len[id] + run_len[drop]; 
										run_len.RemoveAt(drop);
										attr.RemoveAt(drop);
										dom[0].RemoveAt(drop);
										dom[1].RemoveAt(drop);
										dom[2].RemoveAt(drop);
										Array.Copy(check, drop + 1, check, drop, check.Length - drop - 1);
										if (attr.Count <= 20)
										{
											goto BREAK_SMA;
										}
										again = true;
									}
									else
									{
									int id = keep;
									run_len[id] = run_len[id] + run_len[drop]; 

									run_len.RemoveAt(drop);
									attr.RemoveAt(drop);
									dom[0].RemoveAt(drop);
									dom[1].RemoveAt(drop);
									dom[2].RemoveAt(drop);
									Array.Copy(check, drop + 1, check, drop, check.Length - drop - 1);

									if (attr.Count <= 20)
									{
										goto BREAK_SMA;
									}
											again = true;
									}
								}							
							}
							else
							{
								check[drop] = true;
							}
						}
						if (!again)
						{
							break;
						}
						again = false;
					}
				}
				BREAK_SMA:

				while (true)
				{
					if (attr.Count <= 20)
					{
						break;
					}
					var shortest = run_len.IndexOf(run_len.Min());
					if (shortest==0)
					{
						run_len[0] += run_len[1];
						attr.RemoveAt(0);
						run_len.RemoveAt(1);
					}
					else
					{
						int id = shortest - 1;
						run_len[id] = run_len[id] + run_len[shortest];

						attr.RemoveAt(shortest);
						run_len.RemoveAt(shortest);
					}
					if (attr.Count <= 20)
					{
						break;
					}
					var shortest_last = run_len.LastIndexOf(run_len.Min());
					if (shortest_last == run_len.Count-1)
					{
						int id = run_len.Count - 2;
						run_len[id] = run_len[id] + run_len[shortest_last];
						attr.RemoveAt(shortest_last);
						run_len.RemoveAt(shortest_last);
					}
					else
					{
						int id = shortest_last + 1;
						run_len[id] = run_len[id] + run_len[shortest_last];
						attr.RemoveAt(shortest_last);
						run_len.RemoveAt(shortest_last);
					}
				}
				List<int> row = new();
				List<int> row2 = new();
				for (int k = 0; k < attr.Count; k++)
				{
					int a = attr[k];
					// Values of 100 and above come from the second map. They go into ret2 with the
					// offset removed, while ret gets 0.
					if (a >= 100 && a!=int.MaxValue) 
					{
						row2.AddRange(Util.Init_ary(a - 100, run_len[k]));
						a = 0; 
					}
					else
					{
						row2.AddRange(Util.Init_ary(int.MaxValue, run_len[k]));
					}
					row.AddRange(Util.Init_ary(a, run_len[k]));
				}

				ret[r] = row.ToArray();
				ret2[r] = row2.ToArray();

			}
				});
		return (ret,ret2);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static bool Hyb_pal_is_false(PC_Setting pc,int col_no_is_false)
	{
		// Returns false only when colour col_no_is_false is listed and enabled as a hybrid colour.
		// It returns true when hybrid mode is off.
		if (pc.is_hybrid)
		{
			for (int i = 0; i < pc.hyb_col.Length; i++)
			{
				if (pc.hyb_col[i] == col_no_is_false && pc.is_hyb_col[i])
				{
					return false;
				}
			}
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private (short[][], short[][])  PC80_set(PC_Setting pc,short[][] marge,short[][] marge2)
	{
		// A missing second map is treated as all empty (-32768) so the later stages always have
		// one.
		if (marge2 == null)
		{
			marge2 = new short[marge.Length][];
			for (int i = 0; i < marge2.Length; i++)
			{
				marge2[i] = Util.Init_ary((short)-32768, marge[i].Length);
			}
		}
		// Cells are 2 pixels wide and 4 lines high.
		const int cell_w = 2;
		const int cell_h = 4;

		var is_no_zero = Hyb_pal_is_false(pc, 0);

		(int[][][] dot_map, int[][][] dot_map2) = N80_dot(pc, marge,marge2,cell_w, cell_h, is_no_zero);
		(int[][] attr, int[][] attr2) = Attr_set(dot_map, dot_map2, is_no_zero);

		return Box_fill_ary(attr, attr2, cell_w, cell_h, marge, marge2);
	}

	/// <summary>
	/// Works through every unordered pair of the four palette colours. For each pair it finds a
	/// colour that the two can imitate by mixing. A result is kept only if it is not already in the
	/// palette. It returns the imitated colours together with their source pairs.
	/// </summary>
	private static (int[], int[][]) Color4_marge_pal(PC_Setting pc_sel)
	{
		sbyte pal_mode = pc_sel.P80mk2_pal;
		ReadOnlySpan<int> col4 = new(pc_sel.color_4_dat);

		List<int[]> pairs = new();
		for(int io = 1; io < col4.Length; io++)
		{
			int c = col4[io - 1];
			for(int ip = io;ip < col4.Length; ip++)
			{
				pairs.Add(new int[]{c, col4[ip]});
			}
		}

		List<int> sima = new();
		List<int[]> sima2 = new();

		const int none = -1;

		for(int l = 0; l < pairs.Count; l++)
		{
			int a = pairs[l][0];
			int a2 = none;

			switch (a)
			{
				case 0:
					switch (pairs[l][1])
					{
						case 2:
							if (col4.IndexOf(7) == -1 && col4.IndexOf(1) == -1)
							{
								a2 = 3;
							}
							break;

						case 3:
							a2 = 2;
							break;

						case 4:
							if (col4.IndexOf(6) == -1 && col4.IndexOf(7) == -1 && col4.IndexOf(1) == -1)
							{
								a2 = 5;
							}
							break;

						case 5:
							a2 = 1;
							break;
					}
					break;
				case 1:
					switch (pairs[l][1])
					{
						case 2:
							a2 = 3;
							break;

						case 3:
							if (col4.IndexOf(0) == -1)
							{
								a2 = 2;
							}
							break;

						case 4:
							a2 = 5;
							break;

						case 7:
							a2 = 5;
							break;
					}
					break;
				case 2:
					switch (pairs[l][1])
					{
						case 0:
							if (col4.IndexOf(7) == -1 && col4.IndexOf(1) == -1)
							{
								a2 = 3;
							}
							break;

						case 1:
							a2 = 3;
							break;

						case 4:
							a2 = 6;
							break;

						case 5:
							a2 = 7;
							break;

						case 7:
							a2 = 3;
							break;
					}
					break;
				case 3:
					switch (pairs[l][1])
					{
						case 0:
							a2 = 2;
							break;

						case 1:
							if (col4.IndexOf(0) == -1)
							{
								a2 = 2;
							}
							break;

						case 4:
							a2 = 7;
							break;

						case 5:
							if (col4.IndexOf(2) == -1 && col4.IndexOf(4) == -1 && col4.IndexOf(6) == -1)
							{
								a2 = 7;
							}
							break;
					}
					break;
				case 4:
					switch (pairs[l][1])
					{
						case 0:
							if (col4.IndexOf(6) == -1 && col4.IndexOf(7) == -1 && col4.IndexOf(1) == -1)
							{
								a2 = 5;
							}
							break;

						case 1:
							a2 = 5;
							break;

						case 2:
							a2 = 6;
							break;

						case 3:
							a2 = 7;
							break;

						case 6:
							if(pal_mode != 0)
							{
								a2 = 5;
							}
							break;

						case 7:
							a2 = 5;
							break;
					}
					break;

				case 5:
					switch (pairs[l][1])
					{
						case 0:
							a2 = 1;
							break;

						case 2:
							a2 = 7;
							break;

						case 3:
							if (col4.IndexOf(2) == -1 && col4.IndexOf(4) == -1 && col4.IndexOf(6) == -1)
							{
								a2 = 7;
							}
							break;
					}
					break;

				case 6:
					switch (pairs[l][1])
					{
						case 2:

							break;

						case 4:
							if (pal_mode != 0)
							{
								a2 = 5;
							}
							break;
					}
					break;

				case 7:
					switch (pairs[l][1])
					{
						case 1:
							a2 = 5;
							break;

						case 2:
							a2 = 3;
							break;
						case 4:
							a2 = 5;
							break;
					}
					break;
			}

			// When the first colour of the pair is 0, the stored pair is reversed, so zero always
			// goes second.
			if(a2 != none && col4.IndexOf(a2) == -1)
			{
				sima.Add(a2);
				if(a != 0)
				{
					sima2.Add(new int[] { a,pairs[l][1] });
				}
				else
				{
					sima2.Add(new int[] { pairs[l][1],a });
				}
			}
		}
		// P80mk2_pal adds fixed mixes: 6+6 gives 7, and 6+2 gives 6. Mode 3 instead adds 1+5 for 4
		// and 1+1 for 0 when those colours are missing.
		if (pal_mode == 2)
		{
			bool not_hyb_7 = Hyb_pal_is_false(pc_sel, 7);
			if (col4.IndexOf(6) != -1 && !not_hyb_7)
			{
				sima.Add(7);
				sima2.Add(new int[] { 6, 6 });
			}
			else if (col4.IndexOf(6) != -1)
			{
				sima.Add(7);
				sima2.Add(new int[] { 6,6 });
				sima.Add(6);
				sima2.Add(new int[] { 6, 2 });
			}
		}
		else if(pal_mode == 0)
		{
			sima.Add(7);
			sima2.Add(new int[] { 6, 6 });
			sima.Add(6);
			sima2.Add(new int[] { 6, 2 });
		}
		else if(pal_mode == 3)
		{
			if (col4.IndexOf(4) == -1)
			{
				sima.Add(4);
				sima2.Add(new int[] { 1, 5});
			}
			if (col4.IndexOf(0) == -1)
			{
				sima.Add(0);
				sima2.Add(new int[] { 1, 1 });
			}
		}

		return (sima.ToArray(),sima2.ToArray()); 
	}

	// The half levels 8-14 of Palette_default_new, the hue each is drawn with and black; the
	// digital colours; the quarter levels 15-21.
	private static readonly short[] half_lev = { 8, 9, 10, 11, 12, 13, 14 };
	private static readonly short[] half_hue = { 1, 2, 3, 4, 5, 6, 7 };
	private static readonly short[] half_blk = { 0, 0, 0, 0, 0, 0, 0 };
	private static readonly short[] dig_col = { 0, 1, 2, 3, 4, 5, 6, 7 };
	private static readonly short[] quarter_lev = { 15, 16, 17, 18, 19, 20, 21 };

	/// <summary>
	/// A digital colour (B = 1, R = 2, G = 4) as ARGB.
	/// </summary>
	private static int Dig_argb(int k)
	{
		return Col_conv_argb((byte)((k & 2) != 0 ? 255 : 0), (byte)((k & 4) != 0 ? 255 : 0), (byte)((k & 1) != 0 ? 255 : 0));
	}

	/// <summary>
	/// The picture in digital colours, one row a line. col3_stpl lists the colours that an
	/// intermediate may not be drawn with.
	/// </summary>
	private short[][] Digital_map(Bitmap bmp, PC_Setting pc, int[] col3_stpl)
	{
		// The planes are B, G, R, and so are the gains.
		var (planes, a_col, _) = Col_ary_y(bmp, new float[] { pc.b_mul, pc.g_mul, pc.r_mul }, pc);
		// Table indices by tiling paint or error diffusion. Tiling paint draws its raw half: the
		// diffused half is the picture at a half or a quarter of its strength.
		var dot = Dot_add(0, pc, planes, a_col);
		short[][] idx = dot.rgb;
		short[][] cyu = dot.cyu;
		if (pc.tiling)
		{
			idx = dot.rgb2;
			cyu = dot.cyu2;
		}
		short[][] ret = new short[idx.Length][];
		PTask.Tsk_init_ary(out int cnt, out int[] start, max_cpu_para.MaxDegreeOfParallelism, idx.Length, 1);
		Parallel.For(0, cnt, max_cpu_para, (i) =>
		{
			for (int y = start[i]; y < start[i + 1]; y++)
			{
				ret[y] = Marge_row(idx[y], cyu[y], y, col3_stpl);
			}
		});
		return ret;
	}

	/// <summary>
	/// One row of table indices as digital colours. The dots pair up along the row, and the first
	/// dot of each pair alternates with the row, so a half level becomes a checker of its hue and
	/// black. A quarter level is halved twice: its hue is left on one first dot in two.
	/// </summary>
	private static short[] Marge_row(short[] src, short[] cyu, int y, int[] col3_stpl)
	{
		int w = src.Length;
		int p = y & 1;
		short[] ret = (short[])src.Clone();
		Span<short> marge = ret;
		Span<short> marge2 = new short[w];
		Span<short> grph = new short[w];
		int[] cou = new int[15];
		// 1: the quarter levels (and the 31 levels that sixteen-colour tables add, taken as their
		// quarter level) go through the second map to grph, where PC88_xcg_marge marks each with
		// its half level.
		for (int x = 0; x < w; x++)
		{
			if (marge[x] > 21)
			{
				marge[x] -= 7;
			}
			marge2[x] = marge[x] >= 15 ? marge[x] : (short)-32768;
			grph[x] = -32768;
			P88_marge2(marge2, x, false, ref grph);
			PC88_xcg_marge(marge, ref grph, x, quarter_lev);
		}
		// 2: each pair (z, a). A digital dot keeps its colour.
		for (int x = 0; x < w; x += 2)
		{
			int z = Math.Min(x + p, w - 1);
			int a = Math.Min(x + 1 - p, w - 1);
			// An intermediate at z is drawn as its two digital colours.
			P88_marge3(cyu, marge, z, a, false, a == z || (cyu[a] == -32768 && marge[a] <= 7), Cyu.loc_cyu_e, Cyu.loc_cyu_e2, ref grph, half_lev, col3_stpl, 7);
			bool n2 = a == z || marge[a] <= 7;
			// A half level at z: its hue, and black, the second colour of a's mix, at a.
			if (!P88_marge(marge, cou, z, a, false, n2, half_lev, half_hue, half_blk))
			{
				// Otherwise z is digital and stays, or a marked quarter level that turns into its
				// half level; a, not being digital, is black.
				P88_marge_o2(grph, marge, z, a, false, n2, half_lev, half_hue, half_blk, dig_col, false);
			}
		}
		// 3: the half levels left are quarter levels on first dots. Each spot, one first dot in
		// two, takes the hue, with black on the first dots either side (a plan in grph at one of
		// them for P88_marge4); the spots move every second row.
		grph.Fill(-32768);
		for (int sp = p + 2 - 2 * ((y >> 1) & 1); sp < w; sp += 4)
		{
			int z = sp >= 2 ? sp - 2 : sp + 2;
			int a2 = sp >= 2 ? sp + 2 : sp - 2;
			if (z >= w || half_lev.AsSpan().IndexOf(marge[sp]) == -1)
			{
				continue;
			}
			grph[z] = marge[sp];
			bool n3 = a2 < 0 || a2 >= w || marge[a2] <= 7;
			P88_marge4(marge, grph, cou, z, sp, a2, marge[z] <= 7, false, n3, half_lev, half_hue, half_blk);
		}
		// 4: a quarter level left between the spots is black.
		for (int x = 0; x < w; x++)
		{
			if (marge[x] > 7)
			{
				marge[x] = 0;
			}
		}
		return ret;
	}

	/// <summary>
	/// Digital eight colours (PC8801, PC9801, PC80SR, and PC8001 without attributes): rows of ARGB
	/// of bmp's size.
	/// </summary>
	private int[][] Conv_digital(Bitmap bmp, PC_Setting pc)
	{
		return Array.ConvertAll(Digital_map(bmp, pc, Array.Empty<int>()), row => Array.ConvertAll(row, k => Dig_argb(k)));
	}

	/// <summary>
	/// PC8001 attribute mode: the digital colours through PC80_set. A set (non-zero) dot takes
	/// its cell run's attribute, a zero dot the second map's colour, black when there is none.
	/// </summary>
	private int[][] Conv_attr(Bitmap bmp, PC_Setting pc)
	{
		short[][] map = Digital_map(bmp, pc, Array.Empty<int>());
		var (fg, bg) = PC80_set(pc, map, null);
		int[][] ret = new int[map.Length][];
		for (int y = 0; y < map.Length; y++)
		{
			ret[y] = new int[map[y].Length];
			for (int x = 0; x < ret[y].Length; x++)
			{
				int k = map[y][x] != 0 ? fg[y][x] : bg[y][x];
				ret[y][x] = Dig_argb(k == -32768 ? 0 : k);
			}
		}
		return ret;
	}

	/// <summary>
	/// Four colours (PC80Mk2, PC80Mk2_Hybrid, PC6001): the digital colours drawn with the four of
	/// color_4_dat; a colour that two of them imitate (Color4_marge_pal) as a checker of the pair;
	/// any other as the nearest of the four. In hybrid mode the enabled hybrid colours of the
	/// half-size copy hyb come from the attribute layer (PC80_set), over the graphics.
	/// </summary>
	private int[][] Conv_4col(Bitmap bmp, Bitmap hyb, PC_Setting pc)
	{
		int[] col4 = pc.color_4_dat;
		var (sima, sima2) = Color4_marge_pal(pc);
		// Intermediates may only be drawn with the four.
		int[] stpl = Array.FindAll(Util.Renban(0, 8), k => Array.IndexOf(col4, k) == -1);
		short[][] map = Digital_map(bmp, pc, stpl);
		short[][] att = null, fg = null, bg = null;
		if (pc.is_hybrid && hyb != null)
		{
			// A dot is set for an enabled hybrid colour. Black, which a set dot cannot show, goes
			// to the second map when it is enabled.
			short[][] h = Digital_map(hyb, pc, Array.Empty<int>());
			bool blk = !Hyb_pal_is_false(pc, 0);
			att = new short[h.Length][];
			short[][] att2 = blk ? new short[h.Length][] : null;
			for (int y = 0; y < h.Length; y++)
			{
				att[y] = Array.ConvertAll(h[y], k => k != 0 && !Hyb_pal_is_false(pc, k) ? k : (short)0);
				if (blk)
				{
					att2[y] = Array.ConvertAll(h[y], k => k == 0 ? (short)0 : (short)-32768);
				}
			}
			(fg, bg) = PC80_set(pc, att, att2);
		}
		int[][] ret = new int[map.Length][];
		for (int y = 0; y < map.Length; y++)
		{
			ret[y] = new int[map[y].Length];
			for (int x = 0; x < ret[y].Length; x++)
			{
				int k = map[y][x];
				int i = Array.IndexOf(sima, k);
				if (Array.IndexOf(col4, k) == -1)
				{
					k = i != -1 ? sima2[i][(x + y) & 1] : Near_4col(col4, k);
				}
				if (att != null)
				{
					int hy = Math.Min(y >> 1, att.Length - 1);
					int hx = Math.Min(x >> 1, att[hy].Length - 1);
					int t = att[hy][hx] != 0 ? fg[hy][hx] : bg[hy][hx];
					if (t != -32768)
					{
						k = t;
					}
				}
				ret[y][x] = Dig_argb(k);
			}
		}
		return ret;
	}

	/// <summary>
	/// The colour of col4 nearest to digital colour k: the fewest channels apart, the first on ties.
	/// </summary>
	private static int Near_4col(int[] col4, int k)
	{
		int ret = col4[0], best = 4;
		foreach (int c in col4)
		{
			int x = (k ^ c) & 7;
			int d = (x & 1) + (x >> 1 & 1) + (x >> 2);
			if (c >= 0 && d < best)
			{
				best = d;
				ret = c;
			}
		}
		return ret;
	}
}
