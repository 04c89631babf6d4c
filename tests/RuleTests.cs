/*
 * Tests that pin down the rules the conversion jobs rest on: resizing, error diffusion, vector
 * packing, the reversed settings file, block pixel writes, colour levels, palette clashes,
 * attribute runs and colour mixes. Private static members of Form1 are reached in two ways: bound
 * once as typed delegates through Fn, or invoked by name through TestKit.Call. Each check builds
 * its own setting with Pc and then changes its flags before the call, so the expected values below
 * depend on the machine that was passed to Init.
 */
using System.Reflection;
using System.Runtime.Intrinsics;
using N_88Grph;
using static N_88Grph.Form1.PC_Setting.PC_sel;
using static N_88Grph.Tests.TestKit;

namespace N_88Grph.Tests;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
	/// <summary>
	/// Init runs here for the chosen machine, before any test changes a flag on the returned
	/// setting.
	/// </summary>
	static Form1.PC_Setting Pc(Form1.PC_Setting.PC_sel machine)
	{
		var pc = new Form1.PC_Setting();
		pc.Init(machine);
		return pc;
	}

	/// <summary>
	/// GetMethod looks up the name alone, so it throws AmbiguousMatchException if the name is
	/// overloaded. CreateDelegate fails unless T matches the method's signature exactly.
	/// </summary>
	static T Fn<T>(string name) where T : Delegate =>
		(T)Delegate.CreateDelegate(typeof(T), typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static));

	/// <summary>
	/// Only the size of the input matters, so a blank bitmap is passed in. The returned bitmap is
	/// disposed once its size has been read.
	/// </summary>
	static (int, int) Resize(int w, int h, Form1.PC_Setting pc, bool div = false)
	{
		using var b = (Bitmap)Call(typeof(Form1), "Resize_bmp", new Bitmap(w, h), pc, div);
		return (b.Width, b.Height);
	}

	[Fact]
	public void Resize_follows_the_adjust_flags_and_the_attribute_rounding()
	{
		var pc = Pc(PC9801);
		Assert.Equal((800, 600), Resize(800, 600, pc));            // no flag: the picture's own size
		pc.is_adjust_y = true;
		// 600 lines scale to 400, so the width becomes 800 * 400 / 600 = 533.33, which is
		// truncated to 533.
		Assert.Equal((533, 400), Resize(800, 600, pc));            // fit the height
		pc.is_adjust_y = false; pc.is_adjust_x = true;
		// 800 columns scale to 640, so the height becomes 600 * 640 / 800 = 480.
		Assert.Equal((640, 480), Resize(800, 600, pc));            // fit the width
		pc.is_adjust_y = true;
		Assert.Equal((640, 400), Resize(800, 600, pc));            // both: centred on the screen

		var attr = Pc(PC8001);
		attr.is_adjust_y = true;
		// 333 * 100 / 250 = 133.2, truncated to 133, then made even as 132.
		Assert.Equal((132, 100), Resize(333, 250, attr));          // width rounded down to even
		attr.is_adjust_y = false; attr.is_adjust_x = true;
		// 230 * 160 / 300 = 122.67, truncated to 122, then cut to a multiple of 4 as 120.
		Assert.Equal((160, 120), Resize(300, 230, attr));          // height rounded down to a multiple of 4

		var hyb = Pc(PC80Mk2_Hybrid);
		hyb.is_adjust_x = hyb.is_adjust_y = true;
		Assert.Equal((160, 100), Resize(640, 480, hyb, div: true)); // the half-size copy
		// attr still has only is_adjust_x set, so 4 * 160 / 1000 = 0.64 truncates to 0, which is
		// then raised to 4.
		Assert.Equal((160, 4), Resize(1000, 4, attr));             // never less than 4 lines
	}

	[Fact]
	public void Kakusan_proc_diffuses_a_flat_plane_to_its_average()
	{
		byte[][] flat = Enumerable.Range(0, 40).Select(_ => Enumerable.Repeat((byte)128, 64).ToArray()).ToArray();
		byte[][][] r = Cyu.Kakusan_proc(new[] { flat, flat, flat }, 1, 255, 1, 0, 0);
		double mean = r[0].SelectMany(x => x).Average(x => (double)x);
		// The mean must stay within 20 of the flat input value of 128.
		Assert.InRange(mean, 108, 148);
		// At most two distinct output values may appear.
		Assert.True(r[0].SelectMany(x => x).Distinct().Count() <= 2);
	}

	[Fact]
	public void Kakusan1_yuv2_quantises_every_pixel_of_a_row()
	{
		byte[] row = Cyu.Kakusan1_yuv2(Enumerable.Repeat((byte)200, 9).ToArray(), 128, 0);
		Assert.All(row, v => Assert.NotEqual(0, v));                 // 200 is over the limit, with or without error
		// Trace: 200 - 128 = 72 and half of it (36) is carried on; 236 - 128 = 108 carries 54; 254
		// - 128 = 126.
		Assert.Equal(new byte[] { 72, 108, 126 }, row.Take(3));        // half of each error goes to the next pixel
	}

	[Fact]
	public void Vector_conversions_keep_every_value_and_take_a_picture_sized_array()
	{
		var s = Avx_Math.To_short(Vector256.Create(-1, 300, 2, 40000, 4, -5, 6, 7));
		// 40000 saturates to 32767, and the upper eight short lanes are zero.
		Assert.Equal(new short[] { -1, 300, 2, 32767, 4, -5, 6, 7, 0, 0, 0, 0, 0, 0, 0, 0 }, Enumerable.Range(0, 16).Select(i => s[i]));

		// 32 MB, far more than a thread's stack.
		byte[] bytes = new byte[1 << 25];
		// A marker in the last byte proves the final vector receives the tail of the array. 2^25
		// bytes make 2^21 vectors of 16 bytes, or 2^20 vectors of 32 bytes.
		bytes[^1] = 9;
		Assert.Equal(9, Sse2_Math.Ary_to_vec(ref bytes).Item1[^1][15]);
		Assert.Equal(9, Avx_Math.Ary_to_vec(ref bytes).Item1[^1][31]);
		float[] floats = new float[1 << 23];
		// 2^23 floats, four to a Vector128, make 2^21 vectors.
		Assert.Equal(1 << 21, Sse2_Math.Ary_to_vec(ref floats).Item1.Length);
		var ints = new Vector128<int>[1 << 22];
		ints[^1] = Vector128.Create(5);
		// Lane 7 of the last short vector must carry a value from the last int vector.
		Assert.Equal(5, Sse2_Math.Int_to_short_ary(ints).ary[^1][7]);
	}

	[Fact]
	public void File_write_with_decrypt_reads_back_through_File_Read()
	{
		string path = Path.Combine(TempDir(), "set.txt");
		// The second line holds non-ASCII text, so the round trip also covers text encoding.
		string[] lines = { "PC8801", "中間色 0.5" };
		Assert.True(Util.File_write(path, lines, true));
		Assert.Equal(lines, Util.File_Read(path, true));
		Assert.NotEqual(lines, Util.File_Read(path, false));        // stored reversed
	}

	[Fact]
	public void SetPixel_fast_block_starts_each_repeated_line_at_the_left_edge()
	{
		using var bmp = new Bitmap(5, 3);
		var bp = new BitmapPlus(bmp);
		bp.BeginAccess();
		// The alpha byte of each colour is FF, so unchecked is needed to fit it in an int.
		bp.SetPixel_fast_block(1, 2, 2, new[] { unchecked((int)0xFFFF0000), unchecked((int)0xFF00FF00) });
		bp.EndAccess();
		foreach (int y in new[] { 1, 2 })
			Assert.Equal(new[] { 0xFF0000, 0xFF0000, 0x00FF00, 0x00FF00, 0 }, Enumerable.Range(0, 5).Select(x => bmp.GetPixel(x, y).ToArgb() & 0xFFFFFF));
		// Row 0 lies outside the block and keeps the bitmap's zeroed ARGB value.
		Assert.Equal(0, bmp.GetPixel(0, 0).ToArgb());
	}

	/// <summary>
	/// The parameter types must match Pal_sr98_one_16_org and Pal_sr98_one_8_org exactly, or
	/// CreateDelegate in Fn throws.
	/// </summary>
	delegate int Level_fn(Vector128<int> c, Form1.PC_Setting pc);

	[Fact]
	public void Analog_levels_follow_the_16_and_8_step_grids()
	{
		var l16 = Fn<Level_fn>("Pal_sr98_one_16_org");
		var l8 = Fn<Level_fn>("Pal_sr98_one_8_org");
		var pc = Pc(PC98VM);
		// c goes into lanes 0 and 2 with the others zero, and only the low byte of the result is
		// compared.
		int Lev(Level_fn f, int c) => f(Vector128.Create(c, 0, c, 0), pc) & 0xFF;
		// Inputs 0 and 20 give 0, 24 gives 31, 40 gives 47, and 255 stays at 255.
		Assert.Equal(new[] { 0, 0, 31, 47, 255 }, new[] { 0, 20, 24, 40, 255 }.Select(c => Lev(l16, c)));
		Assert.Equal(new[] { 0, 0, 63, 95, 255 }, new[] { 0, 40, 50, 80, 255 }.Select(c => Lev(l8, c)));
		// A lone lane-0 value lands in bits 16 to 23 under an alpha of FF, which is the red byte
		// of ARGB.
		Assert.Equal(unchecked((int)0xFF1F0000), l16(Vector128.Create(24, 0, 0, 0), pc));  // lane 0 is red
	}

	[Fact]
	public void Direct_path_maps_each_colour_of_a_few_colour_picture()
	{
		// Three colours, handed over in descending order as the search needs them.
		int[] a_col = { 0xFF0000, 0x00FF00, 0x0000FF };
		byte[][][] planes = new byte[3][][];
		for (int p = 0; p < 3; p++)
			planes[p] = new[] { new byte[4], new byte[4] };
		// Plane 2 holds red, plane 1 green and plane 0 blue, each indexed as [y][x].
		void Put(int y, int x, int rgb) { planes[2][y][x] = (byte)(rgb >> 16); planes[1][y][x] = (byte)(rgb >> 8); planes[0][y][x] = (byte)rgb; }
		for (int x = 0; x < 4; x++) { Put(0, x, 0x00FF00); Put(1, x, x < 3 ? 0x0000FF : 0xFF0000); }
		var pc = Pc(PC98VM);
		using var form = new Form1();
		// Col_ary_y is an instance method, so it needs a live form. It returns, for each row, the
		// indices into a_col of the colours found in that row.
		var map = (short[][])Call(form, "Col_ary_y", planes, a_col, pc);
		Assert.Equal(new short[] { 1 }, map[0]);
		// The order within a row is not fixed, so it is sorted before comparing.
		Assert.Equal(new short[] { 0, 2 }, map[1].OrderBy(x => x));

		// Eight colours: magenta and blue, red and black share plane 0 but are four colours.
		for (int x = 0; x < 4; x++) { Put(0, x, x < 2 ? 0xFF00FF : 0x0000FF); Put(1, x, x < 2 ? 0xFF0000 : 0); }
		map = (short[][])Call(form, "Col_ary_y", planes, new[] { 0xFF00FF, 0xFF0000, 0x0000FF, 0 }, Pc(PC88SR));
		Assert.Equal(new short[] { 0, 2 }, map[0].OrderBy(x => x));
		Assert.Equal(new short[] { 1, 3 }, map[1].OrderBy(x => x));
	}

	delegate int[] Pal_sr98_fn(IList<int>[] col, ReadOnlySpan<int> org, Form1.PC_Setting pc, ReadOnlySpan<int> min_pal, bool hi_over);

	[Fact]
	public void Pal_sr98_moves_a_clashing_slot_on_or_back_to_its_default()
	{
		var settle = Fn<Pal_sr98_fn>("Pal_sr98");
		var pc = Pc(PC9801);
		// These are the fallback colours for slots 0 to 7.
		int[] org = { 100, 101, 102, 103, 104, 105, 106, 107 };
		IList<int>[] Lists(params int[][] l) => l.Select(x => (IList<int>)x.ToList()).ToArray();
		// Slots 1 and 5 both pick 9: the order table sends slot 1 on to its next candidate.
		var col = Lists(new[] { 0 }, new[] { 9, 8 }, new[] { 2 }, new[] { 3 }, new[] { 4 }, new[] { 9 }, new[] { 6 }, new[] { 7 });
		// Passing default as min_pal hands the method an empty span.
		Assert.Equal(new[] { 0, 8, 2, 3, 4, 9, 6, 7 }, settle(col, org, pc, default, false));
		// With no other candidate, the slot falls back to its default colour.
		col = Lists(new[] { 0 }, new[] { 9 }, new[] { 2 }, new[] { 3 }, new[] { 4 }, new[] { 9 }, new[] { 6 }, new[] { 7 });
		Assert.Equal(new[] { 0, 101, 2, 3, 4, 9, 6, 7 }, settle(col, org, pc, default, false));
		// No clash: every slot keeps its first pick.
		col = Lists(new[] { 0 }, new[] { 1 }, new[] { 2 }, new[] { 3 }, new[] { 4 }, new[] { 5 }, new[] { 6 }, new[] { 7 });
		Assert.Equal(Enumerable.Range(0, 8), settle(col, org, pc, default, false));
	}

	/// <summary>
	/// One row of cells; each cell has a colour followed by three -1 entries.
	/// </summary>
	static int[][][] Cells(params int[] colours) => new[] { colours.Select(c => new[] { c, -1, -1, -1 }).ToArray() };

	[Fact]
	public void Attr_set_keeps_at_most_20_runs_a_row()
	{
		// The stripes alternate 1 and 2, which would make 80 runs if every change were kept.
		int[] stripes = Enumerable.Range(0, 80).Select(x => 1 + x % 2).ToArray();
		// Every cell is given the single value -32768.
		int[][][] none = { Enumerable.Range(0, 80).Select(_ => new[] { -32768 }).ToArray() };
		var (ret, ret2) = ((int[][], int[][]))Call(typeof(Form1), "Attr_set", Cells(stripes), none, false);
		Assert.Equal(80, ret[0].Length);
		int runs = 1 + Enumerable.Range(1, 79).Count(x => ret[0][x] != ret[0][x - 1]);
		Assert.InRange(runs, 2, 20);
		// With this input, every entry of the second array is int.MaxValue.
		Assert.All(ret2[0], v => Assert.Equal(int.MaxValue, v));

		// A row with no attribute at all defaults to white (7); equal neighbours merge.
		(ret, _) = ((int[][], int[][]))Call(typeof(Form1), "Attr_set", Cells(-1, -1, -1), new[] { new[] { new[] { -32768 }, new[] { -32768 }, new[] { -32768 } } }, false);
		Assert.Equal(new[] { 7, 7, 7 }, ret[0]);
		(ret, _) = ((int[][], int[][]))Call(typeof(Form1), "Attr_set", Cells(3, 3, 5, -1), new[] { new[] { new[] { -32768 }, new[] { -32768 }, new[] { -32768 }, new[] { -32768 } } }, false);
		Assert.Equal(new[] { 3, 3, 5, 5 }, ret[0]);
	}

	[Fact]
	public void Grey_level_tables_give_levels_and_between_codes()
	{
		int G(string f, int c) => (int)Call(typeof(Form1), f, c);
		// An input between two levels gives the code 100 instead of a level, and 255 gives the top
		// level.
		Assert.Equal(new[] { 0, 100, 15 }, new[] { 20, 22, 255 }.Select(c => G("Gray16_analog_set", c)));
		Assert.Equal(new[] { 0, 100, 7 }, new[] { 31, 45, 255 }.Select(c => G("Gray8_analog_set", c)));
		Assert.Equal(new[] { 0, 1, 100, 3 }, new[] { 3, 64, 20, 250 }.Select(c => G("Gray4_analog_set", c)));
		Assert.Equal(new[] { 1, 100, 99, 0 }, new[] { 235, 203, 160, 159 }.Select(c => G("Gray2_digital_set", c)));
	}

	[Fact]
	public void Color4_marge_pal_adds_the_mixes_the_four_can_imitate()
	{
		(int[], int[][]) Mix(int[] four, sbyte rule)
		{
			var pc = Pc(PC80Mk2);
			pc.color_4_dat = four;
			pc.P80mk2_pal = rule;
			// The setting is rebuilt on each call, so one mix cannot affect the next.
			return ((int[], int[][]))Call(typeof(Form1), "Color4_marge_pal", pc);
		}
		// Screen 2 with magenta added: a pair with black keeps black second.
		var (sima, sima2) = Mix(new[] { 0, 2, 4, 3 }, 2);
		Assert.Equal(new[] { 5, 6, 7 }, sima);
		Assert.Equal(new[] { new[] { 4, 0 }, new[] { 2, 4 }, new[] { 4, 3 } }, sima2);
		// Screen 3 with white: rule 3 adds green from blue and cyan, and black from blue alone.
		(sima, sima2) = Mix(new[] { 1, 3, 5, 7 }, 3);
		Assert.Equal(new[] { 2, 4, 0 }, sima);
		Assert.Equal(new[] { new[] { 1, 3 }, new[] { 1, 5 }, new[] { 1, 1 } }, sima2);
		// The PC-6001 four (rule 0) always add white and yellow from yellow.
		(sima, _) = Mix(new[] { 4, 6, 1, 2 }, 0);
		// Rule 0 yields four added colours, against three for the other two rules.
		Assert.Equal(new[] { 5, 3, 7, 6 }, sima);
	}
}
