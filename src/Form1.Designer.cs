namespace N_88Grph
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.But_exec = new System.Windows.Forms.Button();
            this.Cb_color_ck = new System.Windows.Forms.CheckBox();
            this.Cmb_PC_sel = new System.Windows.Forms.ComboBox();
            this.Tb_width = new System.Windows.Forms.TextBox();
            this.Tb_height = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.Cmb_max_col = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.Gb_p80mk2 = new System.Windows.Forms.GroupBox();
            this.Cb_hyb0 = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.Cb_hyb3 = new System.Windows.Forms.CheckBox();
            this.Cb_hyb2 = new System.Windows.Forms.CheckBox();
            this.Cb_hyb1 = new System.Windows.Forms.CheckBox();
            this.Rb_pc60_col = new System.Windows.Forms.RadioButton();
            this.Cmb_P80mk2_c = new System.Windows.Forms.ComboBox();
            this.Rb_p80mk2_s3 = new System.Windows.Forms.RadioButton();
            this.Rb_p80mk2_s2 = new System.Windows.Forms.RadioButton();
            this.Cb_attr = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.Cb_normalize = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.Tb_saido = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.Tb_cyu = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.Tb_gamma = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.Rb_gosa = new System.Windows.Forms.RadioButton();
            this.Rb_tiling = new System.Windows.Forms.RadioButton();
            this.Cb_Avx2 = new System.Windows.Forms.CheckBox();
            this.cb_dizer = new System.Windows.Forms.CheckBox();
            this.Cmb_fake_lev = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.Cmb_fake_mode = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.Cmb_fake = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.Cb_adjust_y = new System.Windows.Forms.CheckBox();
            this.Cb_adjust_x = new System.Windows.Forms.CheckBox();
            this.Num_mul_x = new System.Windows.Forms.NumericUpDown();
            this.Num_mul_y = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.Cmb_mode = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.Nud_multi = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.But_exec_fold = new System.Windows.Forms.Button();
            this.But_stop = new System.Windows.Forms.Button();
            this.Lab_count = new System.Windows.Forms.Label();
            this.Nud_mulx = new System.Windows.Forms.NumericUpDown();
            this.Nud_muly = new System.Windows.Forms.NumericUpDown();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.but_bench = new System.Windows.Forms.Button();
            this.But_test1 = new System.Windows.Forms.Button();
            this.Gb_p80mk2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Num_mul_x)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Num_mul_y)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_multi)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_mulx)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_muly)).BeginInit();
            this.SuspendLayout();
            // 
            // But_exec
            // 
            this.But_exec.Location = new System.Drawing.Point(254, 519);
            this.But_exec.Name = "But_exec";
            this.But_exec.Size = new System.Drawing.Size(100, 31);
            this.But_exec.TabIndex = 0;
            this.But_exec.Text = "1個変換";
            this.But_exec.UseVisualStyleBackColor = true;
            this.But_exec.Click += new System.EventHandler(this.But_exec_Click);
            // 
            // Cb_color_ck
            // 
            this.Cb_color_ck.AutoSize = true;
            this.Cb_color_ck.Location = new System.Drawing.Point(10, 202);
            this.Cb_color_ck.Name = "Cb_color_ck";
            this.Cb_color_ck.Size = new System.Drawing.Size(83, 19);
            this.Cb_color_ck.TabIndex = 4;
            this.Cb_color_ck.Text = "画像チェック";
            this.Cb_color_ck.UseVisualStyleBackColor = true;
            // 
            // Cmb_PC_sel
            // 
            this.Cmb_PC_sel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_PC_sel.FormattingEnabled = true;
            this.Cmb_PC_sel.Location = new System.Drawing.Point(76, 19);
            this.Cmb_PC_sel.Name = "Cmb_PC_sel";
            this.Cmb_PC_sel.Size = new System.Drawing.Size(100, 23);
            this.Cmb_PC_sel.TabIndex = 5;
            this.Cmb_PC_sel.SelectedIndexChanged += new System.EventHandler(this.Cmb_PC_sel_SelectedIndexChanged);
            // 
            // Tb_width
            // 
            this.Tb_width.Location = new System.Drawing.Point(67, 52);
            this.Tb_width.Name = "Tb_width";
            this.Tb_width.Size = new System.Drawing.Size(55, 23);
            this.Tb_width.TabIndex = 6;
            // 
            // Tb_height
            // 
            this.Tb_height.Location = new System.Drawing.Point(67, 81);
            this.Tb_height.Name = "Tb_height";
            this.Tb_height.Size = new System.Drawing.Size(55, 23);
            this.Tb_height.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 15);
            this.label1.TabIndex = 10;
            this.label1.Text = "Width :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 15);
            this.label2.TabIndex = 11;
            this.label2.Text = "Height :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 223);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 15);
            this.label4.TabIndex = 13;
            this.label4.Text = "Max color :";
            // 
            // Cmb_max_col
            // 
            this.Cmb_max_col.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_max_col.FormattingEnabled = true;
            this.Cmb_max_col.Location = new System.Drawing.Point(93, 218);
            this.Cmb_max_col.Name = "Cmb_max_col";
            this.Cmb_max_col.Size = new System.Drawing.Size(83, 23);
            this.Cmb_max_col.TabIndex = 14;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 74);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(123, 15);
            this.label6.TabIndex = 17;
            this.label6.Text = "PC 80Mk2-Add Color :";
            // 
            // Gb_p80mk2
            // 
            this.Gb_p80mk2.Controls.Add(this.Cb_hyb0);
            this.Gb_p80mk2.Controls.Add(this.label5);
            this.Gb_p80mk2.Controls.Add(this.Cb_hyb3);
            this.Gb_p80mk2.Controls.Add(this.Cb_hyb2);
            this.Gb_p80mk2.Controls.Add(this.Cb_hyb1);
            this.Gb_p80mk2.Controls.Add(this.Rb_pc60_col);
            this.Gb_p80mk2.Controls.Add(this.Cmb_P80mk2_c);
            this.Gb_p80mk2.Controls.Add(this.Rb_p80mk2_s3);
            this.Gb_p80mk2.Controls.Add(this.Rb_p80mk2_s2);
            this.Gb_p80mk2.Controls.Add(this.label6);
            this.Gb_p80mk2.Location = new System.Drawing.Point(5, 255);
            this.Gb_p80mk2.Name = "Gb_p80mk2";
            this.Gb_p80mk2.Size = new System.Drawing.Size(180, 229);
            this.Gb_p80mk2.TabIndex = 19;
            this.Gb_p80mk2.TabStop = false;
            this.Gb_p80mk2.Text = "4 Colors Setting";
            // 
            // Cb_hyb0
            // 
            this.Cb_hyb0.AutoSize = true;
            this.Cb_hyb0.Location = new System.Drawing.Point(12, 143);
            this.Cb_hyb0.Name = "Cb_hyb0";
            this.Cb_hyb0.Size = new System.Drawing.Size(63, 19);
            this.Cb_hyb0.TabIndex = 57;
            this.Cb_hyb0.Text = "Color 1";
            this.Cb_hyb0.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(5, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 15);
            this.label5.TabIndex = 50;
            this.label5.Text = "Hybrid Setting :";
            // 
            // Cb_hyb3
            // 
            this.Cb_hyb3.AutoSize = true;
            this.Cb_hyb3.Location = new System.Drawing.Point(102, 165);
            this.Cb_hyb3.Name = "Cb_hyb3";
            this.Cb_hyb3.Size = new System.Drawing.Size(63, 19);
            this.Cb_hyb3.TabIndex = 52;
            this.Cb_hyb3.Text = "Color 4";
            this.Cb_hyb3.UseVisualStyleBackColor = true;
            // 
            // Cb_hyb2
            // 
            this.Cb_hyb2.AutoSize = true;
            this.Cb_hyb2.Location = new System.Drawing.Point(102, 143);
            this.Cb_hyb2.Name = "Cb_hyb2";
            this.Cb_hyb2.Size = new System.Drawing.Size(63, 19);
            this.Cb_hyb2.TabIndex = 51;
            this.Cb_hyb2.Text = "Color 3";
            this.Cb_hyb2.UseVisualStyleBackColor = true;
            // 
            // Cb_hyb1
            // 
            this.Cb_hyb1.AutoSize = true;
            this.Cb_hyb1.Location = new System.Drawing.Point(12, 165);
            this.Cb_hyb1.Name = "Cb_hyb1";
            this.Cb_hyb1.Size = new System.Drawing.Size(63, 19);
            this.Cb_hyb1.TabIndex = 50;
            this.Cb_hyb1.Text = "Color 2";
            this.Cb_hyb1.UseVisualStyleBackColor = true;
            // 
            // Rb_pc60_col
            // 
            this.Rb_pc60_col.AutoSize = true;
            this.Rb_pc60_col.Location = new System.Drawing.Point(17, 198);
            this.Rb_pc60_col.Name = "Rb_pc60_col";
            this.Rb_pc60_col.Size = new System.Drawing.Size(139, 19);
            this.Rb_pc60_col.TabIndex = 19;
            this.Rb_pc60_col.Text = "PC-6001 Color (GYBR)";
            this.Rb_pc60_col.UseVisualStyleBackColor = true;
            // 
            // Cmb_P80mk2_c
            // 
            this.Cmb_P80mk2_c.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_P80mk2_c.FormattingEnabled = true;
            this.Cmb_P80mk2_c.Location = new System.Drawing.Point(89, 92);
            this.Cmb_P80mk2_c.Name = "Cmb_P80mk2_c";
            this.Cmb_P80mk2_c.Size = new System.Drawing.Size(83, 23);
            this.Cmb_P80mk2_c.TabIndex = 18;
            this.Cmb_P80mk2_c.SelectedIndexChanged += new System.EventHandler(this.Cmb_P80mk2_c_SelectedIndexChanged);
            // 
            // Rb_p80mk2_s3
            // 
            this.Rb_p80mk2_s3.AutoSize = true;
            this.Rb_p80mk2_s3.Location = new System.Drawing.Point(17, 48);
            this.Rb_p80mk2_s3.Name = "Rb_p80mk2_s3";
            this.Rb_p80mk2_s3.Size = new System.Drawing.Size(158, 19);
            this.Rb_p80mk2_s3.TabIndex = 1;
            this.Rb_p80mk2_s3.Text = "PC 80Mk2-Scr 3 (Blu_MC)";
            this.Rb_p80mk2_s3.UseVisualStyleBackColor = true;
            this.Rb_p80mk2_s3.CheckedChanged += new System.EventHandler(this.Rb_p80mk2_s3_CheckedChanged);
            // 
            // Rb_p80mk2_s2
            // 
            this.Rb_p80mk2_s2.AutoSize = true;
            this.Rb_p80mk2_s2.Location = new System.Drawing.Point(17, 23);
            this.Rb_p80mk2_s2.Name = "Rb_p80mk2_s2";
            this.Rb_p80mk2_s2.Size = new System.Drawing.Size(154, 19);
            this.Rb_p80mk2_s2.TabIndex = 0;
            this.Rb_p80mk2_s2.Text = "PC 80Mk2-Scr 2 (Bla_RG)";
            this.Rb_p80mk2_s2.UseVisualStyleBackColor = true;
            this.Rb_p80mk2_s2.CheckedChanged += new System.EventHandler(this.Rb_p80mk2_s2_CheckedChanged);
            // 
            // Cb_attr
            // 
            this.Cb_attr.AutoSize = true;
            this.Cb_attr.Location = new System.Drawing.Point(17, 193);
            this.Cb_attr.Name = "Cb_attr";
            this.Cb_attr.Size = new System.Drawing.Size(106, 19);
            this.Cb_attr.TabIndex = 20;
            this.Cb_attr.Text = "Attribute mode";
            this.Cb_attr.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 22);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(44, 15);
            this.label9.TabIndex = 27;
            this.label9.Text = "Select :";
            // 
            // Cb_normalize
            // 
            this.Cb_normalize.AutoSize = true;
            this.Cb_normalize.Location = new System.Drawing.Point(10, 152);
            this.Cb_normalize.Name = "Cb_normalize";
            this.Cb_normalize.Size = new System.Drawing.Size(74, 19);
            this.Cb_normalize.TabIndex = 28;
            this.Cb_normalize.Text = "光度拡張";
            this.Cb_normalize.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 15);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(101, 15);
            this.label10.TabIndex = 30;
            this.label10.Text = "saturation (彩度) :";
            // 
            // Tb_saido
            // 
            this.Tb_saido.Location = new System.Drawing.Point(72, 36);
            this.Tb_saido.Name = "Tb_saido";
            this.Tb_saido.Size = new System.Drawing.Size(79, 23);
            this.Tb_saido.TabIndex = 29;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.Tb_cyu);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.Tb_gamma);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.Cb_Avx2);
            this.groupBox1.Controls.Add(this.cb_dizer);
            this.groupBox1.Controls.Add(this.Cmb_fake_lev);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.Cmb_fake_mode);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.Cmb_fake);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.Tb_saido);
            this.groupBox1.Controls.Add(this.Cb_normalize);
            this.groupBox1.Controls.Add(this.Cb_color_ck);
            this.groupBox1.Location = new System.Drawing.Point(191, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(163, 405);
            this.groupBox1.TabIndex = 31;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Edit";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 106);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(99, 15);
            this.label8.TabIndex = 55;
            this.label8.Text = "中間色(0.0～1.0) :";
            // 
            // Tb_cyu
            // 
            this.Tb_cyu.Location = new System.Drawing.Point(72, 123);
            this.Tb_cyu.Name = "Tb_cyu";
            this.Tb_cyu.Size = new System.Drawing.Size(79, 23);
            this.Tb_cyu.TabIndex = 54;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 59);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(65, 15);
            this.label7.TabIndex = 53;
            this.label7.Text = "ガンマ設定 :";
            // 
            // Tb_gamma
            // 
            this.Tb_gamma.Location = new System.Drawing.Point(72, 76);
            this.Tb_gamma.Name = "Tb_gamma";
            this.Tb_gamma.Size = new System.Drawing.Size(79, 23);
            this.Tb_gamma.TabIndex = 52;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.Rb_gosa);
            this.groupBox3.Controls.Add(this.Rb_tiling);
            this.groupBox3.Location = new System.Drawing.Point(11, 318);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(150, 74);
            this.groupBox3.TabIndex = 51;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "誤差拡散レベル";
            // 
            // Rb_gosa
            // 
            this.Rb_gosa.AutoSize = true;
            this.Rb_gosa.Location = new System.Drawing.Point(5, 47);
            this.Rb_gosa.Name = "Rb_gosa";
            this.Rb_gosa.Size = new System.Drawing.Size(73, 19);
            this.Rb_gosa.TabIndex = 2;
            this.Rb_gosa.Text = "誤差拡散";
            this.Rb_gosa.UseVisualStyleBackColor = true;
            // 
            // Rb_tiling
            // 
            this.Rb_tiling.AutoSize = true;
            this.Rb_tiling.Location = new System.Drawing.Point(5, 22);
            this.Rb_tiling.Name = "Rb_tiling";
            this.Rb_tiling.Size = new System.Drawing.Size(105, 19);
            this.Rb_tiling.TabIndex = 1;
            this.Rb_tiling.Text = "タイリングペイント";
            this.Rb_tiling.UseVisualStyleBackColor = true;
            // 
            // Cb_Avx2
            // 
            this.Cb_Avx2.AutoSize = true;
            this.Cb_Avx2.Location = new System.Drawing.Point(10, 177);
            this.Cb_Avx2.Name = "Cb_Avx2";
            this.Cb_Avx2.Size = new System.Drawing.Size(80, 19);
            this.Cb_Avx2.TabIndex = 50;
            this.Cb_Avx2.Text = "Avx2 used";
            this.Cb_Avx2.UseVisualStyleBackColor = true;
            // 
            // cb_dizer
            // 
            this.cb_dizer.AutoSize = true;
            this.cb_dizer.Location = new System.Drawing.Point(90, 152);
            this.cb_dizer.Name = "cb_dizer";
            this.cb_dizer.Size = new System.Drawing.Size(52, 19);
            this.cb_dizer.TabIndex = 39;
            this.cb_dizer.Text = "ディザ";
            this.cb_dizer.UseVisualStyleBackColor = true;
            // 
            // Cmb_fake_lev
            // 
            this.Cmb_fake_lev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_fake_lev.FormattingEnabled = true;
            this.Cmb_fake_lev.Location = new System.Drawing.Point(76, 285);
            this.Cmb_fake_lev.Name = "Cmb_fake_lev";
            this.Cmb_fake_lev.Size = new System.Drawing.Size(79, 23);
            this.Cmb_fake_lev.TabIndex = 38;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(11, 289);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(63, 15);
            this.label17.TabIndex = 37;
            this.label17.Text = "Fake level :";
            // 
            // Cmb_fake_mode
            // 
            this.Cmb_fake_mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_fake_mode.FormattingEnabled = true;
            this.Cmb_fake_mode.Location = new System.Drawing.Point(76, 256);
            this.Cmb_fake_mode.Name = "Cmb_fake_mode";
            this.Cmb_fake_mode.Size = new System.Drawing.Size(79, 23);
            this.Cmb_fake_mode.TabIndex = 36;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(5, 260);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(69, 15);
            this.label16.TabIndex = 35;
            this.label16.Text = "Fake mode :";
            // 
            // Cmb_fake
            // 
            this.Cmb_fake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_fake.FormattingEnabled = true;
            this.Cmb_fake.Location = new System.Drawing.Point(76, 227);
            this.Cmb_fake.Name = "Cmb_fake";
            this.Cmb_fake.Size = new System.Drawing.Size(79, 23);
            this.Cmb_fake.TabIndex = 34;
            this.Cmb_fake.SelectedIndexChanged += new System.EventHandler(this.Cmb_fake_SelectedIndexChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(5, 231);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(69, 15);
            this.label15.TabIndex = 33;
            this.label15.Text = "Fake frame :";
            // 
            // Cb_adjust_y
            // 
            this.Cb_adjust_y.AutoSize = true;
            this.Cb_adjust_y.Location = new System.Drawing.Point(107, 139);
            this.Cb_adjust_y.Name = "Cb_adjust_y";
            this.Cb_adjust_y.Size = new System.Drawing.Size(70, 19);
            this.Cb_adjust_y.TabIndex = 32;
            this.Cb_adjust_y.Text = "Adjust Y";
            this.Cb_adjust_y.UseVisualStyleBackColor = true;
            // 
            // Cb_adjust_x
            // 
            this.Cb_adjust_x.AutoSize = true;
            this.Cb_adjust_x.Location = new System.Drawing.Point(17, 139);
            this.Cb_adjust_x.Name = "Cb_adjust_x";
            this.Cb_adjust_x.Size = new System.Drawing.Size(70, 19);
            this.Cb_adjust_x.TabIndex = 33;
            this.Cb_adjust_x.Text = "Adjust X";
            this.Cb_adjust_x.UseVisualStyleBackColor = true;
            // 
            // Num_mul_x
            // 
            this.Num_mul_x.Location = new System.Drawing.Point(55, 110);
            this.Num_mul_x.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.Num_mul_x.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Num_mul_x.Name = "Num_mul_x";
            this.Num_mul_x.Size = new System.Drawing.Size(37, 23);
            this.Num_mul_x.TabIndex = 34;
            this.Num_mul_x.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // Num_mul_y
            // 
            this.Num_mul_y.Location = new System.Drawing.Point(140, 110);
            this.Num_mul_y.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.Num_mul_y.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Num_mul_y.Name = "Num_mul_y";
            this.Num_mul_y.Size = new System.Drawing.Size(37, 23);
            this.Num_mul_y.TabIndex = 35;
            this.Num_mul_y.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(44, 15);
            this.label3.TabIndex = 36;
            this.label3.Text = "X比率 :";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(96, 112);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(44, 15);
            this.label11.TabIndex = 37;
            this.label11.Text = "Y比率 :";
            // 
            // Cmb_mode
            // 
            this.Cmb_mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cmb_mode.FormattingEnabled = true;
            this.Cmb_mode.Location = new System.Drawing.Point(76, 165);
            this.Cmb_mode.Name = "Cmb_mode";
            this.Cmb_mode.Size = new System.Drawing.Size(100, 23);
            this.Cmb_mode.TabIndex = 38;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 168);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(44, 15);
            this.label12.TabIndex = 39;
            this.label12.Text = "Mode :";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(11, 19);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(61, 15);
            this.label13.TabIndex = 41;
            this.label13.Text = "複数処理 :";
            // 
            // Nud_multi
            // 
            this.Nud_multi.Location = new System.Drawing.Point(73, 19);
            this.Nud_multi.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.Nud_multi.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Nud_multi.Name = "Nud_multi";
            this.Nud_multi.Size = new System.Drawing.Size(37, 23);
            this.Nud_multi.TabIndex = 40;
            this.Nud_multi.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.But_exec_fold);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.Nud_multi);
            this.groupBox2.Location = new System.Drawing.Point(191, 423);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(163, 90);
            this.groupBox2.TabIndex = 42;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "フォルダ処理";
            // 
            // But_exec_fold
            // 
            this.But_exec_fold.Location = new System.Drawing.Point(52, 48);
            this.But_exec_fold.Name = "But_exec_fold";
            this.But_exec_fold.Size = new System.Drawing.Size(100, 31);
            this.But_exec_fold.TabIndex = 42;
            this.But_exec_fold.Text = "フォルダ変換";
            this.But_exec_fold.UseVisualStyleBackColor = true;
            this.But_exec_fold.Click += new System.EventHandler(this.But_exec_fold_Click);
            // 
            // But_stop
            // 
            this.But_stop.Location = new System.Drawing.Point(135, 518);
            this.But_stop.Name = "But_stop";
            this.But_stop.Size = new System.Drawing.Size(100, 31);
            this.But_stop.TabIndex = 43;
            this.But_stop.Text = "変換中止";
            this.But_stop.UseVisualStyleBackColor = true;
            this.But_stop.Click += new System.EventHandler(this.But_stop_Click);
            // 
            // Lab_count
            // 
            this.Lab_count.Location = new System.Drawing.Point(11, 560);
            this.Lab_count.Name = "Lab_count";
            this.Lab_count.Size = new System.Drawing.Size(150, 15);
            this.Lab_count.TabIndex = 44;
            this.Lab_count.Text = "00000 / 00000";
            // 
            // Nud_mulx
            // 
            this.Nud_mulx.Location = new System.Drawing.Point(140, 52);
            this.Nud_mulx.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.Nud_mulx.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Nud_mulx.Name = "Nud_mulx";
            this.Nud_mulx.Size = new System.Drawing.Size(37, 23);
            this.Nud_mulx.TabIndex = 45;
            this.Nud_mulx.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // Nud_muly
            // 
            this.Nud_muly.Location = new System.Drawing.Point(140, 81);
            this.Nud_muly.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.Nud_muly.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Nud_muly.Name = "Nud_muly";
            this.Nud_muly.Size = new System.Drawing.Size(37, 23);
            this.Nud_muly.TabIndex = 46;
            this.Nud_muly.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(124, 57);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(13, 15);
            this.label18.TabIndex = 47;
            this.label18.Text = "x";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(124, 86);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(13, 15);
            this.label19.TabIndex = 48;
            this.label19.Text = "x";
            // 
            // but_bench
            // 
            this.but_bench.Location = new System.Drawing.Point(12, 490);
            this.but_bench.Name = "but_bench";
            this.but_bench.Size = new System.Drawing.Size(56, 23);
            this.but_bench.TabIndex = 49;
            this.but_bench.Text = "Bench";
            this.but_bench.UseVisualStyleBackColor = true;
            this.but_bench.Click += new System.EventHandler(this.But_bench_Click);
            // 
            // But_test1
            // 
            this.But_test1.Location = new System.Drawing.Point(12, 522);
            this.But_test1.Name = "But_test1";
            this.But_test1.Size = new System.Drawing.Size(56, 23);
            this.But_test1.TabIndex = 50;
            this.But_test1.Text = "test1";
            this.But_test1.UseVisualStyleBackColor = true;
            this.But_test1.Click += new System.EventHandler(this.But_test1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 584);
            this.Controls.Add(this.But_test1);
            this.Controls.Add(this.but_bench);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.Nud_muly);
            this.Controls.Add(this.Nud_mulx);
            this.Controls.Add(this.Lab_count);
            this.Controls.Add(this.But_stop);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.Cmb_mode);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.Num_mul_y);
            this.Controls.Add(this.Num_mul_x);
            this.Controls.Add(this.Cb_adjust_x);
            this.Controls.Add(this.Cb_adjust_y);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.Cb_attr);
            this.Controls.Add(this.Gb_p80mk2);
            this.Controls.Add(this.Cmb_max_col);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Tb_height);
            this.Controls.Add(this.Tb_width);
            this.Controls.Add(this.Cmb_PC_sel);
            this.Controls.Add(this.But_exec);
            this.Name = "Form1";
            this.Text = "Form1";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Gb_p80mk2.ResumeLayout(false);
            this.Gb_p80mk2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Num_mul_x)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Num_mul_y)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_multi)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_mulx)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Nud_muly)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button But_exec;
        private System.Windows.Forms.CheckBox Cb_color_ck;
        private System.Windows.Forms.ComboBox Cmb_PC_sel;
        private System.Windows.Forms.TextBox Tb_width;
        private System.Windows.Forms.TextBox Tb_height;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox Cmb_max_col;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox Gb_p80mk2;
        private System.Windows.Forms.CheckBox Cb_hyb0;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox Cb_hyb3;
        private System.Windows.Forms.CheckBox Cb_hyb2;
        private System.Windows.Forms.CheckBox Cb_hyb1;
        private System.Windows.Forms.RadioButton Rb_pc60_col;
        private System.Windows.Forms.ComboBox Cmb_P80mk2_c;
        private System.Windows.Forms.RadioButton Rb_p80mk2_s3;
        private System.Windows.Forms.RadioButton Rb_p80mk2_s2;
        private System.Windows.Forms.CheckBox Cb_attr;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox Cb_normalize;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox Tb_saido;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox Tb_cyu;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox Tb_gamma;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton Rb_gosa;
        private System.Windows.Forms.RadioButton Rb_tiling;
        private System.Windows.Forms.CheckBox Cb_Avx2;
        private System.Windows.Forms.CheckBox cb_dizer;
        private System.Windows.Forms.ComboBox Cmb_fake_lev;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ComboBox Cmb_fake_mode;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ComboBox Cmb_fake;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox Cb_adjust_y;
        private System.Windows.Forms.CheckBox Cb_adjust_x;
        private System.Windows.Forms.NumericUpDown Num_mul_x;
        private System.Windows.Forms.NumericUpDown Num_mul_y;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox Cmb_mode;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.NumericUpDown Nud_multi;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button But_exec_fold;
        private System.Windows.Forms.Button But_stop;
        private System.Windows.Forms.Label Lab_count;
        private System.Windows.Forms.NumericUpDown Nud_mulx;
        private System.Windows.Forms.NumericUpDown Nud_muly;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button but_bench;
        private System.Windows.Forms.Button But_test1;
    }
}
