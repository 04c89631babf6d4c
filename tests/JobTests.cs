/*
 * These tests drive Form1 the way its window does: they set controls through the Field helper,
 * read the settings with Read_setting, and run Conv_file for one picture or Conv_folder for a
 * folder. They then check the written pictures pixel by pixel with Read. Open picks the machine
 * first, and the tests depend on that choice filling in the size, colour count and other controls.
 * A folder run's task is kept in fold_task, and Wait keeps pumping window messages until that task
 * ends.
 */
using N_88Grph;
using static N_88Grph.Form1.PC_Setting.PC_sel;
using static N_88Grph.Tests.TestKit;

namespace N_88Grph.Tests;

/// <summary>The program's jobs, each run through Form1 as the window runs it.</summary>
public class JobTests
{
	/// <summary>
	/// Eight-colour RGB table where bit 0 of the index adds blue, bit 1 red and bit 2 green, so
	/// index 6 is 0xFFFF00; color_4_dat picks PC80Mk2's four colours from it by index.
	/// </summary>
	static readonly int[] digital = { 0x000000, 0x0000FF, 0xFF0000, 0xFF00FF, 0x00FF00, 0x00FFFF, 0xFFFF00, 0xFFFFFF };

	/// <summary>
	/// Casts the enum straight to a list index, so the enum's order must match the order of the
	/// machine list's items; the caller owns and disposes the form.
	/// </summary>
	static Form1 Open(Form1.PC_Setting.PC_sel machine)
	{
		var form = new Form1();
		Field<ComboBox>(form, "Cmb_PC_sel").SelectedIndex = (int)machine;
		return form;
	}

	[Fact]
	public void Window_starts_with_every_list_filled()
	{
		using var form = new Form1();
		foreach (var name in new[] { "Cmb_PC_sel", "Cmb_max_col", "Cmb_P80mk2_c", "Cmb_mode" })
		{
			var cmb = Field<ComboBox>(form, name);
			Assert.True(cmb.Items.Count > 1, name);
			Assert.True(cmb.SelectedIndex >= 0, name);
		}
		// The machine list holds 13 entries.
		Assert.Equal(13, Field<ComboBox>(form, "Cmb_PC_sel").Items.Count);
		// With the default texts the settings parse, unlike the empty Tb_saido case below, where
		// Read_setting gives null.
		Assert.NotNull(form.Read_setting());
	}

	[Fact]
	public void Choosing_a_machine_shows_its_values()
	{
		using var form = Open(PC6001);
		Assert.Equal("128", Field<TextBox>(form, "Tb_width").Text);
		Assert.Equal("192", Field<TextBox>(form, "Tb_height").Text);
		Assert.Equal(2, Field<NumericUpDown>(form, "Nud_mulx").Value);
		Assert.Equal(2, Field<NumericUpDown>(form, "Num_mul_x").Value);
		Assert.Equal("4", Field<ComboBox>(form, "Cmb_max_col").SelectedItem);
		Assert.True(Field<GroupBox>(form, "Gb_p80mk2").Enabled);
		Assert.False(Field<CheckBox>(form, "Cb_attr").Enabled);

		// Switching machines on the same form refreshes the dependent controls: PC8001 disables
		// the mk2 group and enables and checks the attribute box.
		Field<ComboBox>(form, "Cmb_PC_sel").SelectedIndex = (int)PC8001;
		Assert.Equal("160", Field<TextBox>(form, "Tb_width").Text);
		Assert.False(Field<GroupBox>(form, "Gb_p80mk2").Enabled);
		Assert.True(Field<CheckBox>(form, "Cb_attr").Enabled);
		Assert.True(Field<CheckBox>(form, "Cb_attr").Checked);
	}

	/// <summary>
	/// Each row gives a machine and the output width and height expected for it.
	/// </summary>
	public static IEnumerable<object[]> Kinds() => new[]
	{
		new object[] { PC88SR, 640, 400 },       // analog colour, 8 of 512
		new object[] { PC98VM, 640, 400 },       // analog colour, 16 of 4096
		new object[] { PC8801, 640, 400 },       // digital eight colours
		new object[] { PC80Mk2, 320, 200 },      // four colours
		new object[] { PC8001, 160, 100 },       // attribute mode
		new object[] { PC88SR_gray, 640, 400 },  // grey
	};

	// Red, green, blue and white bands over the top half of the photo.
	static readonly int[] band = { 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFFFF };

	/// <summary>
	/// Returns the palette entry with the smallest squared RGB distance, with k 0 to 2 taking the
	/// blue, green and red bytes; for example, Near(digital, 0x7F0000) is black (127² = 16129)
	/// rather than red (128² = 16384).
	/// </summary>
	static int Near(int[] pal, int c) => pal.OrderBy(p => Enumerable.Range(0, 3).Sum(k => Math.Pow((p >> 8 * k & 255) - (c >> 8 * k & 255), 2))).First();

	[Theory]
	[MemberData(nameof(Kinds))]
	public void One_file_gives_the_machine_size_in_its_palette(Form1.PC_Setting.PC_sel machine, int w, int h)
	{
		string dir = TempDir(), src = Path.Combine(dir, "photo.png");
		using (var bmp = Photo(400, 250))
		{
			using (var g = Graphics.FromImage(bmp))
				for (int i = 0; i < 4; i++)
					g.FillRectangle(new SolidBrush(Color.FromArgb(255, Color.FromArgb(band[i]))), i * 100, 0, 100, 125);
			bmp.Save(src);
		}
		using var form = Open(machine);
		var pc = form.Read_setting();
		string out_name = form.Conv_file(src, pc, false);

		// The output goes into a subfolder named after the machine and keeps the source file name.
		Assert.Equal(Path.Combine(dir, machine.ToString(), "photo.png"), out_name);
		var (ow, oh, px) = Read(out_name);
		var cols = new HashSet<int>(px);
		Assert.Equal((w, h), (ow, oh));
		Assert.True(cols.Count <= pc.Max_col, $"{cols.Count} colours");
		Assert.True(cols.Count > 1);
		int[] four = pc.color_4_dat.Select(i => digital[i]).ToArray();
		// Eight levels per channel give 512 allowed colours and sixteen give 4096; grey allows v *
		// 0x010101, so 0x80 gives 0x808080.
		int[] allowed = machine switch
		{
			PC88SR => Levels(new[] { 0, 63, 95, 127, 159, 191, 223, 255 }),
			PC98VM => Levels(new[] { 0, 31, 47, 63, 79, 95, 111, 127, 143, 159, 175, 191, 207, 223, 239, 255 }),
			PC80Mk2 => four,
			PC88SR_gray => Enumerable.Range(0, 256).Select(v => v * 0x010101).ToArray(),
			_ => digital,
		};
		// Passes only if every colour in the output is among the allowed ones.
		Assert.Subset(new HashSet<int>(allowed), cols);

		// The middle of each band shows its own colour most (for four colours, the nearest of the
		// four); grey bands go by brightness.
		int[] most = Enumerable.Range(0, 4).Select(i => Read(out_name, 4 * i + 1, 2, 4 * i + 3, 6).px.GroupBy(c => c).OrderByDescending(c => c.Count()).First().Key).ToArray();
		if (machine == PC88SR_gray)
		{
			// Sorting band indices by their grey value must give blue, red, green, white, that is
			// 2, 0, 1, 3.
			Assert.Equal(new[] { 2, 0, 1, 3 }, Enumerable.Range(0, 4).OrderBy(i => most[i]));
			Assert.Equal(4, most.Distinct().Count());
			return;
		}
		// Four-colour output can't show pure bands, so both the band and the result are mapped to
		// the nearest of the four.
		int[] refs = machine == PC80Mk2 ? four : band;
		for (int i = 0; i < 4; i++)
			Assert.True(Near(refs, band[i]) == Near(refs, most[i]), $"band {i}: {most[i]:X6}");
	}

	/// <summary>
	/// Channel sum over 3 gives each pixel's brightness from 0 to 255, averaged over the picture.
	/// </summary>
	static double Mean(string path) => Read(path).px.Average(c => (c >> 16 & 255) + (c >> 8 & 255) + (c & 255)) / 3;

	/// <summary>
	/// An empty list yields a single -1, so the nested loops still run once with nothing selected.
	/// </summary>
	static IEnumerable<int> Choices(ComboBox cmb) => cmb.Items.Count == 0 ? new[] { -1 } : Enumerable.Range(0, cmb.Items.Count);

	[Theory]
	[InlineData(PC8801)]
	[InlineData(PC98VM)]
	public void Tiling_paint_keeps_the_picture_s_strength_whatever_the_fake_frame(Form1.PC_Setting.PC_sel machine)
	{
		string src = SavePhoto(TempDir(), "photo.png", 400, 250);
		double want = Mean(src);
		using var form = Open(machine);
		Field<RadioButton>(form, "Rb_tiling").Checked = true;
		var fake = new[] { "Cmb_fake", "Cmb_fake_mode", "Cmb_fake_lev" }.Select(n => Field<ComboBox>(form, n)).ToArray();
		// Tries every combination of the three fake-frame lists.
		foreach (int f in Choices(fake[0])) foreach (int m in Choices(fake[1])) foreach (int l in Choices(fake[2]))
		{
			(fake[0].SelectedIndex, fake[1].SelectedIndex, fake[2].SelectedIndex) = (f, m, l);
			double got = Mean(form.Conv_file(src, form.Read_setting(), false));
			// Within a fifth of the source mean: a source mean of 120 allows results strictly
			// between 96 and 144.
			Assert.True(Math.Abs(got - want) < want / 5, $"fake {f} {m} {l}: mean {got:F0}, source {want:F0}");
		}
	}

	/// <summary>
	/// Every r, g, b triple of the given levels, so 8 levels make 512 entries.
	/// </summary>
	static int[] Levels(int[] lev) => (from r in lev from g in lev from b in lev select (r << 16) | (g << 8) | b).ToArray();

	[Fact]
	public void A_bad_setting_value_stops_the_conversion()
	{
		using var form = Open(PC8801);
		var said = AutoCloseMessages(form);
		Field<TextBox>(form, "Tb_saido").Text = "";
		Assert.Null(form.Read_setting());
		Field<TextBox>(form, "Tb_saido").Text = "1.0";
		Field<TextBox>(form, "Tb_cyu").Text = "abc";
		Call(form, "But_exec_Click", form, EventArgs.Empty);
		// One message for each bad value: the empty Tb_saido and the Tb_cyu that isn't a number.
		Assert.Equal(2, said.Count);
	}

	static void Wait(Form1 form)
	{
		while (!form.fold_task.IsCompleted)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		// Task.Wait rethrows a fault of the folder run here, failing the test.
		form.fold_task.Wait();
	}

	[Fact]
	public void Folder_converts_every_picture_and_counts_one_that_does_not_load()
	{
		string dir = TempDir();
		SavePhoto(dir, "a.png", 200, 150, 1);
		SavePhoto(dir, "b.png", 150, 200, 2);
		File.WriteAllText(Path.Combine(dir, "note.txt"), "not a picture");
		using var form = Open(PC8801);
		form.fold_task = form.Conv_folder(dir, form.Read_setting(), 2);
		Wait(form);

		// The text file is counted as handled but writes no output.
		Assert.Equal("3 / 3", Field<Label>(form, "Lab_count").Text);
		var outs = Directory.GetFiles(Path.Combine(dir, "PC8801")).Select(Path.GetFileName).OrderBy(x => x);
		Assert.Equal(new[] { "a.png", "b.png" }, outs);
	}

	[Fact]
	public void Stop_ends_the_folder_run_after_the_files_in_hand()
	{
		string dir = TempDir();
		for (int i = 0; i < 6; i++)
			SavePhoto(dir, $"p{i}.png", 320, 200, i);
		using var form = Open(PC98VM);
		form.fold_task = form.Conv_folder(dir, form.Read_setting(), 1);
		// A second click while it runs leaves the settings of the files to come as they are.
		Field<TextBox>(form, "Tb_cyu").Text = "0.5";
		Call(form, "But_exec_fold_Click", form, EventArgs.Empty);
		// The second click must not set Cyu.is_cyukan while the first run is going.
		Assert.False(Cyu.is_cyukan);
		Call(form, "But_stop_Click", form, EventArgs.Empty);
		Wait(form);

		string out_dir = Path.Combine(dir, "PC98VM");
		int made = Directory.Exists(out_dir) ? Directory.GetFiles(out_dir).Length : 0;
		// At most the file already being converted may finish after the stop.
		Assert.True(made <= 1, $"{made} files converted after stop");
		Assert.NotEqual("6 / 6", Field<Label>(form, "Lab_count").Text);
	}

	[Fact]
	public void Test1_diffusion_gives_a_picture_of_the_source_size()
	{
		using var src = Photo(123, 77);
		byte[][][] ary = Cyu.Col_ary_y(src);
		using Bitmap b = Cyu.Prev_bmp(Cyu.Kakusan_proc(ary, 8, 255, 1.0, 0.0, 0.0));
		// The diffused result keeps the source's 123 by 77 size.
		Assert.Equal((123, 77), (b.Width, b.Height));
		// Eight steps keep the picture: the diffused red follows the source's left-to-right ramp.
		Assert.True(b.GetPixel(110, 5).R > b.GetPixel(10, 5).R);
	}
}
