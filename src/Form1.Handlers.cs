/*
 * Converts pictures into the colour and pixel layout of an old personal computer and saves the
 * results as PNG, either one file with a preview or a whole folder in the background. Read_setting
 * copies the form's controls into a new PC_Setting, and also sets Cyu's shared fields. Conv_file
 * then runs Load_bmp, Adjust_bmp and Conv_bmp in that order and saves the result. Conv_bmp picks
 * one converter by machine kind and draws its rows at the machine's zoom. A folder job runs
 * Conv_file on several threads at once; those threads share the RWLS lock, the is_stop flag and
 * one PC_Setting, and they report progress through Lab_count_set.
 */
namespace N_88Grph {
    public partial class Form1 : Form {
        // The digital colours in index order (B = 1, R = 2, G = 4).
        static readonly string[] col_name = { "黒", "青", "赤", "マゼンタ", "緑", "シアン", "黄", "白" };
        // Cmb_mode: the r/g/b gains of Col_ary_y.
        static readonly float[][] mode_mul = { new[] { 1f, 1f, 1f }, new[] { 1.2f, 1f, 1f }, new[] { 1f, 1.2f, 1f }, new[] { 1f, 1f, 1.2f } };
        // Load_bmp's lock, shared by the files that a folder job converts at once.
        ReaderWriterLockSlim RWLS = new ReaderWriterLockSlim();
        /// <summary>
        /// Written on the UI thread by the stop button and by closing the form, and read by every
        /// worker of a folder job; volatile makes each worker see the latest value when it checks
        /// before starting a file.
        /// </summary>
        volatile bool is_stop;
        /// <summary>
        /// Starts completed so the first folder click can proceed, and it blocks a second job until
        /// the current one ends.
        /// </summary>
        internal Task fold_task = Task.CompletedTask;

        public Form1() {
            InitializeComponent();
            // Handlers cast SelectedIndex straight back to PC_sel, so the list position must equal
            // the enum value.
            Cmb_PC_sel.Items.AddRange(Enum.GetNames(typeof(PC_Setting.PC_sel)));
            Cmb_max_col.Items.AddRange(new object[] { "2", "4", "8", "16" });
            Cmb_P80mk2_c.Items.AddRange(col_name);
            Cmb_mode.Items.AddRange(new object[] { "RGB 1:1:1", "R x1.2", "G x1.2", "B x1.2" });
            Tb_saido.Text = "1.0";
            Tb_gamma.Text = "1.0";
            Tb_cyu.Text = "0.0";
            Cb_adjust_x.Checked = Cb_adjust_y.Checked = Cb_color_ck.Checked = true;
            Cb_normalize.Checked = true;
            cb_dizer.Checked = true;
            Rb_gosa.Checked = true;
            // Index 7 is 白 in col_name, the default extra colour of the four-colour set.
            Cmb_P80mk2_c.SelectedIndex = 7;
            Rb_p80mk2_s2.Checked = true;
            Cmb_mode.SelectedIndex = 0;
            // Selecting the machine last, from no selection, raises SelectedIndexChanged so the
            // size, zoom and colour controls can take that machine's defaults.
            Cmb_PC_sel.SelectedIndex = 0;
        }

        /// <summary>
        /// Takes a fresh PC_Setting's defaults for the chosen machine. The four-colour group is
        /// enabled only when Max_col is 4, and the attribute box only for PC8001.
        /// </summary>
        private void Cmb_PC_sel_SelectedIndexChanged(object? sender, EventArgs e) {
            var pc = new PC_Setting();
            pc.Init((PC_Setting.PC_sel)Cmb_PC_sel.SelectedIndex);
            Tb_width.Text = pc.Width.ToString();
            Tb_height.Text = pc.Height.ToString();
            Nud_mulx.Value = pc.Width_mul;
            Nud_muly.Value = pc.Height_mul;
            Num_mul_x.Value = pc.x_zoom;
            Num_mul_y.Value = pc.y_zoom;
            Cmb_max_col.SelectedItem = pc.Max_col.ToString();
            Gb_p80mk2.Enabled = pc.Max_col == 4;
            Cb_attr.Enabled = pc.macine == PC_Setting.PC_sel.PC8001;
            Cb_attr.Checked = pc.is_attr;
        }

        // The four colours and the P80mk2_pal rule that Color4_marge_pal reads: screen 2 is black,
        // red, green, screen 3 blue, magenta, cyan, each with the added colour; the PC-6001 has
        // green, yellow, blue, red.
        private (int[] col, sbyte pal) Color_4_set() {
            // For example, with the default 白 (7), screen 2 gives {0, 2, 4, 7}: 黒, 赤, 緑, 白. The
            // PC-6001 branch ignores this choice.
            int add = Cmb_P80mk2_c.SelectedIndex;
            if (Rb_pc60_col.Checked) {
                return (new[] { 4, 6, 1, 2 }, 0);
            }
            if (Rb_p80mk2_s3.Checked) {
                return (new[] { 1, 3, 5, add }, 3);
            }
            return (new[] { 0, 2, 4, add }, 2);
        }

        /// <summary>
        /// Relabels the four hybrid boxes with the names of the current four colours. Read_setting
        /// copies the same four indices into hyb_col, so each label names the colour that its box
        /// controls.
        /// </summary>
        private void Rb_p80mk2_s2_CheckedChanged(object? sender, EventArgs e) {
            var (col, _) = Color_4_set();
            CheckBox[] hyb = { Cb_hyb0, Cb_hyb1, Cb_hyb2, Cb_hyb3 };
            for (int i = 0; i < hyb.Length; i++) {
                hyb[i].Text = col_name[col[i]];
            }
        }

        private void Rb_p80mk2_s3_CheckedChanged(object? sender, EventArgs e) => Rb_p80mk2_s2_CheckedChanged(sender, e);

        private void Cmb_P80mk2_c_SelectedIndexChanged(object? sender, EventArgs e) => Rb_p80mk2_s2_CheckedChanged(sender, e);

        // The fake frame offers no choice: tiling paint draws Dot_add's raw half (see Digital_map).
        private void Cmb_fake_SelectedIndexChanged(object? sender, EventArgs e) {
        }

        /// <summary>
        /// Reads the form into a new PC_Setting for one conversion. A text box that does not parse
        /// gives a message and null, so no conversion starts.
        /// </summary>
        internal PC_Setting Read_setting() {
            int[] size = Util.Str_to_int(new[] { Tb_width.Text, Tb_height.Text });
            float[] val = Util.Str_to_float(new[] { Tb_saido.Text, Tb_gamma.Text, Tb_cyu.Text });
            if (size.Length == 0 || val.Length == 0) {
                MessageBox.Show("設定値が数値ではありません");
                return null;
            }
            var pc = new PC_Setting();
            pc.Init((PC_Setting.PC_sel)Cmb_PC_sel.SelectedIndex);
            // The casts keep only the low bits, so a width above 32767 comes out negative.
            pc.Width = (short)size[0];
            pc.Height = (short)size[1];
            pc.Width_mul = (byte)Nud_mulx.Value;
            pc.Height_mul = (byte)Nud_muly.Value;
            pc.x_zoom = (byte)Num_mul_x.Value;
            pc.y_zoom = (byte)Num_mul_y.Value;
            pc.Max_col = byte.Parse((string)Cmb_max_col.SelectedItem);
            pc.is_adjust_x = Cb_adjust_x.Checked;
            pc.is_adjust_y = Cb_adjust_y.Checked;
            // Checking Enabled drops a tick left over from a PC8001 selection after another
            // machine is chosen.
            pc.is_attr = Cb_attr.Enabled && Cb_attr.Checked;
            (pc.color_4_dat, pc.P80mk2_pal) = Color_4_set();
            CheckBox[] hyb = { Cb_hyb0, Cb_hyb1, Cb_hyb2, Cb_hyb3 };
            for (int i = 0; i < hyb.Length; i++) {
                pc.is_hyb_col[i] = hyb[i].Checked;
                pc.hyb_col[i] = pc.color_4_dat[i];
            }
            (pc.saido, pc.gamma) = (val[0], val[1]);
            pc.is_normalize = Cb_normalize.Checked;
            pc.is_diter = cb_dizer.Checked;
            pc.tiling = Rb_tiling.Checked;
            pc.is_avx2 = Cb_Avx2.Checked;
            pc.color_ck = Cb_color_ck.Checked;
            (pc.r_mul, pc.g_mul, pc.b_mul) = (mode_mul[Cmb_mode.SelectedIndex][0], mode_mul[Cmb_mode.SelectedIndex][1], mode_mul[Cmb_mode.SelectedIndex][2]);
            // These Cyu fields are static, so they apply to every conversion at once, including a
            // folder job that is already running.
            Cyu.is_cyukan = val[2] > 0;
            // Scales the fraction by 255·255·3, the largest sum of squared differences over three
            // 0–255 channels; for example, 0.1 gives 19507 and 0.0 turns the step off.
            Cyu.lim_dist = (int)(val[2] * 255 * 255 * 3);
            return pc;
        }

        private void But_exec_Click(object? sender, EventArgs e) {
            PC_Setting pc = Read_setting();
            if (pc == null) {
                return;
            }
            string file_name = File_set();
            if (file_name == "") {
                MessageBox.Show("ファイルがありません、もしくは中止されました");
                return;
            }
            // Null from Conv_file means Load_bmp could not read the picture.
            if (Conv_file(file_name, pc, true) == null) {
                MessageBox.Show("画像が読み込めません");
            }
        }

        private void But_exec_fold_Click(object? sender, EventArgs e) {
            // A click while a job runs is ignored.
            if (!fold_task.IsCompleted) {
                return;
            }
            PC_Setting pc = Read_setting();
            if (pc == null) {
                return;
            }
            using (var dlg = new FolderBrowserDialog()) {
                if (dlg.ShowDialog() == DialogResult.OK) {
                    // Conv_folder returns at once, so the form stays responsive. Nud_multi sets
                    // how many files convert at the same time.
                    fold_task = Conv_folder(dlg.SelectedPath, pc, (int)Nud_multi.Value);
                }
            }
        }

        /// <summary>
        /// Converts one picture and saves it as PNG in a folder named after the machine beside it.
        /// Returns the saved path, or null when the file does not load.
        /// </summary>
        internal string Conv_file(string file_name, PC_Setting pc, bool show) {
            // RWLS is the form's one lock, so every file of a folder job goes through the same
            // one. hyb stays null when no second picture is produced.
            Bitmap bmp = Load_bmp(file_name, pc, ref RWLS, out Bitmap hyb);
            if (bmp == null) {
                return null;
            }
            // Adjust_bmp may dispose its input and return a new bitmap, and Conv_bmp disposes both
            // of its inputs, so neither bmp nor hyb is used after this line.
            Bitmap ret = Conv_bmp(Adjust_bmp(bmp, pc), hyb == null ? null : Adjust_bmp(hyb, pc), pc);
            var (path, name, _) = Util.FileName_data(file_name);
            // For example, C:\pics\cat.jpg is saved as C:\pics\PC8001\cat.png. Files that differ
            // only by extension share an output name, so the later save replaces the earlier one.
            string dir = Path.Combine(path, pc.macine.ToString());
            Util.Create_folder(dir);
            string out_name = Path.Combine(dir, name + ".png");
            ret.Save(out_name, System.Drawing.Imaging.ImageFormat.Png);
            // The preview keeps the bitmap; without a preview it is disposed once saved.
            if (show) {
                Prev_frm(ret, name);
            } else {
                ret.Dispose();
            }
            return out_name;
        }

        /// <summary>
        /// Converts every file of a folder, `multi` at once. A file that does not load is skipped
        /// and counted as done; 変換中止 lets the files in hand finish and starts no more.
        /// </summary>
        internal Task Conv_folder(string dir, PC_Setting pc, int multi) {
            // Takes every file in the folder, not only pictures. Files that do not load return
            // null and still add to the count.
            string[] files = Directory.GetFiles(dir);
            int done = 0;
            // Cleared before the job starts, so a stop from an earlier job does not cancel this
            // one.
            is_stop = false;
            Lab_count_set($"0 / {files.Length}");
            // Parallel.ForEach blocks until all its files end, so Task.Run keeps it off the UI
            // thread. state.Stop starts no new files, and files already started still finish.
            return Task.Run(() => Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = multi }, (file_name, state) => {
                if (is_stop) {
                    state.Stop();
                    return;
                }
                Conv_file(file_name, pc, false);
                // Interlocked gives each finished file its own count while several finish at the
                // same time.
                Lab_count_set($"{Interlocked.Increment(ref done)} / {files.Length}");
            }));
        }

        private void Lab_count_set(string naiyo) {
            // Workers call this from their own threads. Invoke passes the text to the UI thread
            // and waits until the label is set.
            if (Lab_count.InvokeRequired) {
                Lab_count.Invoke(new labelnaiyo(Lab_count_set), naiyo);
                return;
            }
            Lab_count.Text = naiyo;
        }

        private void But_stop_Click(object? sender, EventArgs e) => is_stop = true;

        /// <summary>
        /// Closing the form stops the folder job from starting more files.
        /// </summary>
        private void Form1_FormClosed(object? sender, FormClosedEventArgs e) => is_stop = true;

        private void But_bench_Click(object? sender, EventArgs e) => Program.Debug(3);

        /// <summary>
        /// Saturation (彩度) and gamma, applied to the scaled picture before it is converted.
        /// </summary>
        private static Bitmap Adjust_bmp(Bitmap bmp, PC_Setting pc) {
            // Returns the input itself when there is nothing to change, so the caller must handle
            // either the same bitmap or a new one.
            if (pc.saido == 1 && pc.gamma == 1) {
                return bmp;
            }
            // The usual saturation matrix with luminance weights: s = 1 gives the identity, s = 0
            // makes every channel 0.299R + 0.587G + 0.114B (grey), and s = 2 pushes each colour
            // away from that grey.
            float s = pc.saido, r = 0.299f * (1 - s), g = 0.587f * (1 - s), b = 0.114f * (1 - s);
            var matrix = new System.Drawing.Imaging.ColorMatrix(new[] {
                new[] { r + s, r, r, 0, 0 },
                new[] { g, g + s, g, 0, 0 },
                new[] { b, b, b + s, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { 0f, 0, 0, 0, 1 } });
            var ret = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var attr = new System.Drawing.Imaging.ImageAttributes())
            using (var graphics = Graphics.FromImage(ret)) {
                attr.SetColorMatrix(matrix);
                attr.SetGamma(pc.gamma);
                graphics.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attr);
            }
            // The input is disposed here, so callers keep only the returned bitmap.
            bmp.Dispose();
            return ret;
        }

        /// <summary>
        /// Converts by the machine's kind and draws the rows at the machine's x_zoom and y_zoom.
        /// </summary>
        internal Bitmap Conv_bmp(Bitmap bmp, Bitmap hyb, PC_Setting pc) {
            // Checked in this order: mono, then attributes, then four colours, then analog, then
            // digital. A machine with several of these flags takes the first one that matches.
            int[][] rows = pc.is_mono ? Conv_gray(bmp, pc)
                : pc.is_attr ? Conv_attr(bmp, pc)
                : pc.Max_col == 4 ? Conv_4col(bmp, hyb, pc)
                : pc.is_analog ? Conv_analog(bmp, pc)
                : Conv_digital(bmp, pc);
            bmp.Dispose();
            hyb?.Dispose();
            // The size comes from the first row, so each row must be present and have the same
            // length; for example, 200 rows of 640 at y_zoom 2 give 640×400.
            var ret = new Bitmap(rows[0].Length * pc.x_zoom, rows.Length * pc.y_zoom, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var bp = new BitmapPlus(ret);
            bp.BeginAccess();
            for (int y = 0; y < rows.Length; y++) {
                // With no zoom a row is written as it stands. Otherwise the row is written to the
                // y_zoom lines starting at y·y_zoom, and the x_zoom overload also widens each
                // pixel; x_zoom above 1 with y_zoom 1 takes that overload too.
                if (pc.x_zoom == 1 && pc.y_zoom == 1) {
                    bp.SetPixel_fast_stream(y, rows[y]);
                } else if (pc.x_zoom == 1) {
                    bp.SetPixel_fast_block(y * pc.y_zoom, pc.y_zoom, rows[y]);
                } else {
                    bp.SetPixel_fast_block(y * pc.y_zoom, pc.y_zoom, pc.x_zoom, rows[y]);
                }
            }
            bp.EndAccess();
            return ret;
        }

        private void But_test1_Click(object? sender, EventArgs e) {
            string file_name = File_set();
            if (file_name == "") {
                MessageBox.Show("ファイルがありません、もしくは中止されました");
                return;
            }
            ReaderWriterLockSlim RWLS = new ReaderWriterLockSlim();
            // Loads with no settings and a lock of its own, and ignores the second bitmap.
            Bitmap b=Load_bmp(file_name,null,ref RWLS, out _);
            byte[][][] ary= Cyu.Col_ary_y(b);
            b.Dispose();
            int kaku_n = 8;
            byte kaku_col_perc = 255;
                double kaku_limit = 1.0;
            // Settings are fixed for this test: eight steps, full colour strength (255) and a
            // limit of 1.0; the preview bitmap replaces the loaded one, disposed above, in b.
            b= Cyu.Prev_bmp(Cyu.Kakusan_proc(ary,kaku_n, kaku_col_perc, kaku_limit, 0.0, 0.0));
            Prev_frm(b,"test1");
        }

        protected override void Dispose(bool disposing) {
            // Disposes the designer's components along with the form.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
