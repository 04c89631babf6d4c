namespace N_88Grph {
    public partial class Form1 : Form {
        private void But_test1_Click(object? sender, EventArgs e) {
            string file_name = File_set();
            // File_set yields an empty string both when no file exists and when the dialog is
            // cancelled, so one check covers both cases before any loading starts.
            if (file_name == "") {
                MessageBox.Show("ファイルがありません、もしくは中止されました");
                return;
            }
            ReaderWriterLockSlim RWLS = new ReaderWriterLockSlim();
            Bitmap b;b=Load_bmp(file_name,null,ref RWLS, out _);
            byte[][][] ary= Cyu.Col_ary_y(b);
            int kaku_n = 8;
            byte kaku_col_perc = 255;
                double kaku_limit = 1.0;
            // Settings are fixed for this test: eight steps, full colour strength (255) and a
            // limit of 1.0; the preview bitmap replaces the loaded one in b.
            b= Cyu.Prev_bmp(Cyu.Kakusan_proc(ary,kaku_n, kaku_col_perc, kaku_limit, 0.0, 0.0));
            Prev_frm(b,"test1");
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
