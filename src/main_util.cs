/*
 * Collects shared helpers: numeric helpers (gcd and lcm, rounding up to SIMD blocks, array
 * conversion and filling), line-based text files with an optional byte-reversing transform, a
 * splitter that cuts rows into chunks for tasks, and direct pixel access to a locked bitmap.
 * File_write reads the file back through File_Read and rewrites it only when the lines differ.
 * Both use the same byte reversal, so a file written with decrypt set reads back correctly with
 * Decrypt set. BitmapPlus needs BeginAccess or BeginAccess_gray before any pixel call and
 * EndAccess afterwards, because every read and write goes through the BitmapData that LockBits
 * returns.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace N_88Grph
{
    internal class Util
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Lcm(double a, double b){return a / Gcd(a, b) * b;}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Gcd(double m, double n) {
            if (n == 0){return m;}
            return Gcd(n, m % n);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Align_set(int SIMD_Size, int length, int Size_of, out int count, out int amari)
        {
            count = length / SIMD_Size;
            amari = length - SIMD_Size * count;
            // Math.Sign adds one block only when there are leftover elements.
            count = count + Math.Sign(amari);
            return count * SIMD_Size * Size_of;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe public static void CopyTo(IntPtr src, IntPtr dest, int byte_length)
        {
            using ( var src_s = new UnmanagedMemoryStream((byte*)src, byte_length) )
                using (var dest_s = new UnmanagedMemoryStream((byte*)dest, byte_length, byte_length, FileAccess.Write))
                {
                    src_s.CopyTo(dest_s);
                }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Align_ck(ref IntPtr ary, int Align_byte = 16)
        {
            return (int)((long)ary % Align_byte);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] Convert_int(double[] ary){ return Array.ConvertAll(ary, (x) => (int)x);}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] Convert_int(float[] ary){ return Array.ConvertAll(ary, (x) => (int)x);}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float[] Convert_float(int[] ary){return Array.ConvertAll(ary, (x) => (float)x);}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double[] Convert_double(int[] ary){return Array.ConvertAll(ary, (x) => (double)x);}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] Str_to_int(string[] str)
        {
            try { return Array.ConvertAll(str, (x) => int.Parse(x)); } 
            catch (Exception) { return Array.Empty<int>(); }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float[] Str_to_float(string[] str)
        {
            try { return Array.ConvertAll(str, (x) => float.Parse(x)); }
            catch (Exception) { return Array.Empty<float>(); }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (int[] value, int[] index) Little_sort(ReadOnlySpan<int> ary, bool is_ascending)
        {
            List<int> tmp_Aary1 = ary.ToArray().ToList();
            // The original indices live in a second list that is removed from in step with the
            // values.
            List<int> tmp_Aary2 = Renban(0, ary.Length).ToList();
            Span<int> tmp_ret1 = stackalloc int[ary.Length];
            Span<int> tmp_ret2 = stackalloc int[ary.Length];
            if (is_ascending)
            {
                for (int i = 0; i < tmp_ret1.Length; i++)
                {
                    tmp_ret1[i] = tmp_Aary1.Min();
                    int tmp_x = tmp_Aary1.IndexOf(tmp_ret1[i]);
                    tmp_ret2[i] = tmp_Aary2[tmp_x];
                    tmp_Aary1.RemoveAt(tmp_x);
                    tmp_Aary2.RemoveAt(tmp_x);
                }
            }
            else
            {
                for (int i = 0; i < tmp_ret1.Length; i++)
                {
                    tmp_ret1[i] = tmp_Aary1.Max();
                    int tmp_x = tmp_Aary1.IndexOf(tmp_ret1[i]);
                    tmp_ret2[i] = tmp_Aary2[tmp_x];
                    tmp_Aary1.RemoveAt(tmp_x);
                    tmp_Aary2.RemoveAt(tmp_x);
                }
            }
            return (tmp_ret1.ToArray(), tmp_ret2.ToArray());
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] Renban(int start, int count){return Enumerable.Range(start, count).ToArray();}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] Init_ary(int init, int length){return Enumerable.Repeat(init, length).ToArray();}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float[] Init_ary(float init, int length){return Enumerable.Repeat(init, length).ToArray();}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double[] Init_ary(double init, int length){return Enumerable.Repeat(init, length).ToArray();}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short[] Init_ary(short init, int length) { return Enumerable.Repeat(init, length).ToArray(); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Init_ary(byte init, int length){return Enumerable.Repeat(init, length).ToArray();}

        public static void EncryptFile(string org_path, string trans_path)
        {
            byte[] tmp_data = Array.Empty<byte>();
            using (FileStream f = new FileStream(org_path, FileMode.Open))
            {
                tmp_data = new byte[f.Length];
                _ = f.Read(tmp_data, 0, (int)f.Length);
            }
            byte[] dest_data = new byte[tmp_data.Length];
            for (int i = 0; i < tmp_data.Length; i++)
            {
                // For 3 bytes, dest[0] = src[2], dest[1] = src[1] and dest[2] = src[0].
                dest_data[i] = tmp_data[(tmp_data.Length - i) - 1];
            }
            using (FileStream f2 = new FileStream(trans_path, FileMode.Create))
            {
                f2.Write(dest_data, 0, dest_data.Length);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] DecryptFile(string org_path)
        {
            if (!File.Exists(org_path)) { return Array.Empty<byte>(); }
            byte[] tmp_data = Array.Empty<byte>();
            using (FileStream f = new FileStream(org_path, FileMode.Open))
            {
                tmp_data = new byte[f.Length];
                _ = f.Read(tmp_data, 0, (int)f.Length);
            }
            byte[] dest_data = new byte[tmp_data.Length];
            for (int i = 0; i < tmp_data.Length; i++){dest_data[i] = tmp_data[(tmp_data.Length - i) - 1];}
            return dest_data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string[] File_Read(string  filen, bool  Decrypt)
        {
            string tmp_in = "";
            byte[] rd_tmp = Array.Empty<byte>();
            List<string> datax = new List<string>();
            try
            {
                if (Decrypt) { rd_tmp = DecryptFile(filen); }
                else
                {
                    using (FileStream binReader2 = new FileStream(filen, FileMode.Open))
                    {
                        rd_tmp = new byte[binReader2.Length];
                        _ = binReader2.Read(rd_tmp, 0, (int)binReader2.Length);
                    }
                }
                if (rd_tmp == null) {return Array.Empty<string>(); }
                using (MemoryStream ms = new MemoryStream(rd_tmp))
                    using (StreamReader rd = new StreamReader(ms, Encoding.UTF8))
                    {
                        // ReadLine strips \r\n, \n or \r, and a trailing line ending adds no extra
                        // empty entry.
                        while ((tmp_in = rd.ReadLine()) != null){datax.Add(tmp_in);}
                    }
            }
            catch (Exception){datax.Clear();}
            if (datax.Count == 0) { return Array.Empty<string>(); }
            return  datax.ToArray();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool File_write(string filen, string[] str, bool  decrypt)
        {
            bool flag = true;
            if (File.Exists(filen))
            {
                flag = false;
                string[] tmp_txt = File_Read(filen, decrypt);
                // A different line count already means the content changed, so the line-by-line
                // compare is skipped.
                if (tmp_txt.Length != str.Length) { flag = true; }
                else { for (int i = 0; i < tmp_txt.Length; i++){if (tmp_txt[i] != str[i]) {flag = true; break;}} }
            }
            if (!flag) { return true; }
            try
            {
                using (StreamWriter wr = new StreamWriter(filen, false, System.Text.Encoding.UTF8))
                    for (int i = 0; i < str.Length; i++){wr.WriteLine(str[i]);}
                if (decrypt) { EncryptFile(filen, filen); }
            }
            catch (Exception) {return false; }
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (string path, string name, string exftype)  FileName_data(string str)
        {
            return (Path.GetDirectoryName(str), Path.GetFileNameWithoutExtension(str), Path.GetExtension(str));
        }
        public static bool Create_folder(string path)
        {
            try { Directory.CreateDirectory(path); }
            catch (Exception) { }
            return Directory.Exists(path);
        }
    }
    
    public static class PTask
    {
        /// <summary>
        /// Splits length rows into at most para chunks of whole steps. start has count + 1 entries,
        /// from 0 to length, and chunk i is rows start[i] up to start[i + 1].
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Tsk_init_ary(out int count, out int[] start, int para, int length, int step)
        {
            // Number of step-sized pieces, rounded up; length 10 with step 3 gives 4.
            int steps = (length + step - 1) / step;
            // Math.Max keeps at least one chunk, so length 0 gives count 1 and start [0, 0].
            count = Math.Max(1, Math.Min(para, steps));
            start = new int[count + 1];
            // Boundaries are whole multiples of step, spread evenly over the chunks and capped at
            // length. Length 10, step 3, para 3 gives steps * i / count = 1, 2, 4 steps, so start
            // is [0, 3, 6, 10], with the last capped from 12 to 10.
            for (int i = 1; i <= count; i++) { start[i] = Math.Min(length, (int)((long)steps * i / count) * step); }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Tsk_end_ary( ref Task[] tsk)
        {
            for (int i = 0; i < tsk.Length; i++)
            {
                if (!tsk[i].IsCompleted) { i--; System.Threading.Thread.Sleep(0);}
                else {tsk[i].Dispose();}
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Tsk_end_ary(ref Span<Task> tsk)
        {
            for (int i = 0; i < tsk.Length; i++)
            {
                if (!tsk[i].IsCompleted) {i--; System.Threading.Thread.Sleep(0); }
                else { tsk[i].Dispose();}
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static void Tsk_end(ref Task a1)
        {
            while(true)
            {
                if (a1.IsCompleted) {a1.Dispose();break;}
                System.Threading.Thread.Sleep(0);
            }
        }
    }

    public partial class BitmapPlus
    {
        /// <summary>
        /// The wrapped bitmap; it is not disposed here.
        /// </summary>
        private readonly Bitmap _bmp;
        /// <summary>
        /// Holds the locked bits between BeginAccess and EndAccess, and is null otherwise; every
        /// pixel method reads Scan0 and Stride from it.
        /// </summary>
        private BitmapData _img;

        public BitmapPlus(Bitmap original){_bmp = original;}

        /// <summary>
        /// Locks the whole bitmap as 32bpp ARGB for read and write, so each pixel is 4 bytes in
        /// memory order B, G, R, A at byte offset x * 4 + Stride * y.
        /// </summary>
        public void BeginAccess() { _img = _bmp.LockBits(new(0, 0, _bmp.Width, _bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb); }
        /// <summary>
        /// Locks as 8bpp indexed, one byte per pixel, which matches GetPixel_gray's addressing.
        /// </summary>
        public void BeginAccess_gray() { _img = _bmp.LockBits(new(0, 0, _bmp.Width, _bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed); }
        /// <summary>
        /// Unlocking writes changes back into the bitmap; the null check makes a second call do
        /// nothing.
        /// </summary>
        public void EndAccess()
        {
            if (_img != null)
            {
                _bmp.UnlockBits(_img);
                _img = null;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Color GetPixel(int x, int y)
        {
            // Reads 4 bytes as one little-endian int, so the bytes B, G, R, A become the ARGB
            // value that Color.FromArgb expects.
            return Color.FromArgb(System.Runtime.InteropServices.Marshal.ReadInt32(_img.Scan0, (x << 2) + _img.Stride * y));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public (byte[] b, byte[] g, byte[] r, byte[] a) GetPixel_fast_bgra(int y)
        {
            return Pixel_read_bgra(y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public (byte[] b, byte[] g, byte[] r) GetPixel_fast_bgr(int y)
        {
            return Pixel_read_bgr(y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] GetPixel_fast_bgr_mixed(int y)
        {
            // Returns row y as one planar array: all blue bytes, then all green, then all red, 3 *
            // Width bytes in total. The blue array is resized to hold the other two.
            var rdata = Pixel_read_bgr(y);
            byte[] buf = rdata.b, tmpg = rdata.g, tmpr = rdata.r;
            int len = buf.Length + tmpg.Length;
            Array.Resize(ref buf, len + tmpr.Length);
            // Green goes at offset Width (tmpg.Length equals the blue length) and red at 2 *
            // Width.
            Buffer.BlockCopy(tmpg, 0, buf, tmpg.Length, tmpg.Length);
            Buffer.BlockCopy(tmpr, 0, buf, len, tmpr.Length);
            return buf;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static byte[] Ary_marge(byte[] array1, byte[] array2, byte[] array3) {
            byte[] tmp = new byte[array1.Length + array2.Length + array3.Length];
            Buffer.BlockCopy(array1, 0, tmp, 0, array1.Length);
            Buffer.BlockCopy(array2, 0, tmp, array1.Length, array2.Length);
            Buffer.BlockCopy(array3, 0, tmp, array1.Length + array2.Length, array3.Length);
            return tmp;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public (byte[] b, byte[] g, byte[] r) GetPixel_fast_bgr(int y, int height)
        {
            // Reads height rows from y, one planar array per channel with Width bytes per row.
            return (Pixel_read(y, 0, height), Pixel_read(y, 1, height), Pixel_read(y, 2, height));
        }
        /// <summary>
        /// One channel (0 B, 1 G, 2 R, 3 A) of `height` rows from row y, row after row, Width bytes
        /// each. Rows past the bottom of the bitmap are left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe byte[] Pixel_read(int y, int channel, int height)
        {
            int w = _img.Width, i = 0;
            height = Math.Min(height, _img.Height - y);
            byte[] ret = new byte[w * height];
            for (int j = 0; j < height; j++)
            {
                // Pixels are 4 bytes stored B, G, R, A, so the channel is every fourth byte.
                byte* p = (byte*)_img.Scan0 + (long)_img.Stride * (y + j) + channel;
                // i keeps counting across rows, so row j starts at ret[j * w].
                for (int x = 0; x < w; x++, p += 4) { ret[i++] = *p; }
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        (byte[] b, byte[] g, byte[] r) Pixel_read_bgr(int y) => (Pixel_read(y, 0, 1), Pixel_read(y, 1, 1), Pixel_read(y, 2, 1));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        (byte[] b, byte[] g, byte[] r, byte[] a) Pixel_read_bgra(int y) => (Pixel_read(y, 0, 1), Pixel_read(y, 1, 1), Pixel_read(y, 2, 1), Pixel_read(y, 3, 1));
        /// <summary>
        /// Reads the byte at Stride * y + x after BeginAccess_gray and returns an opaque Color with
        /// that byte as R, G and B. The byte is used directly as the gray level, not looked up in
        /// the palette.
        /// </summary>
        public Color GetPixel_gray(int x, int y)
        {
            IntPtr pixelptr = _img.Scan0;
            int idx = y * _img.Stride + x;
            byte a = Marshal.ReadByte(pixelptr, idx);
            return Color.FromArgb(a, a, a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPixel(int x, int y, Color col)
        {
            // Writes col.ToArgb() at x * 4 + Stride * y, the inverse of GetPixel.
            System.Runtime.InteropServices.Marshal.WriteInt32(_img.Scan0, (x << 2) + _img.Stride * y, col.ToArgb());
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe public void SetPixel_fast_64_2dot(int len, int pos, long* i64)
        {
            IntPtr ptr = _img.Scan0;
            int tmp_len = len >> 1, i = 0;
            while (i < tmp_len) { Marshal.WriteInt64(ptr, pos, i64[i]); i++; pos += 8; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe public void SetPixel_fast_stream(int y, ReadOnlySpan<int> col)
        {
            // Writes the whole span as row y from column 0. Pairs go through the 64-bit copy, then
            // the last pixel is written on its own, so an odd-length span still gets its final
            // value; for even lengths this rewrites the same value. An empty span makes
            // col[col.Length - 1] throw.
            int tmp_pos = _img.Stride * y;
            // fixed pins the span so its ints can be read as longs; each long carries two pixels
            // in their memory order.
            fixed (int* _c = &col.GetPinnableReference()) SetPixel_fast_64_2dot(col.Length, tmp_pos, (long*)_c);
            int pos_r = tmp_pos + (col.Length << 2) - 4; Marshal.WriteInt32(_img.Scan0, pos_r, col[col.Length - 1]);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPixel_fast_block(int x, int y, int hei, int wid, int col)
        {
            IntPtr ptr = _img.Scan0;
            int ytmp = 0, tmp_pos = (x << 2) + _img.Stride * y;
            while (ytmp < hei) {
                int xtmp = 0, tmp_pos2 = tmp_pos;
                while (xtmp < wid)
                {
                    Marshal.WriteInt32(ptr, tmp_pos2, col);
                    xtmp++; tmp_pos2 += 4;
                }
                ytmp++; tmp_pos += _img.Stride;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPixel_fast_block(int y, int ymul, ReadOnlySpan<int> col)
        {
            IntPtr ptr = _img.Scan0;
            int ytmp = 0, pos = _img.Stride * y;
            while (ytmp < ymul) {
                int icnt = 0;
                while (icnt < _img.Width) { Marshal.WriteInt32(ptr, pos, col[icnt]); icnt++;pos += 4; }
                ytmp++;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPixel_fast_block(int y, int ymul, int xmul, ReadOnlySpan<int> col)
        {
            IntPtr ptr = _img.Scan0;
            int warr = _img.Width / xmul, ytmp = 0, pos = _img.Stride * y;
            while(ytmp < ymul)
            {
                int jcnt = 0;
                // pos is recomputed from Stride at the start of each row.
                pos = _img.Stride * (y + ytmp);
                while (jcnt < warr){
                    int icnt = 0;
                    while (icnt < xmul) { Marshal.WriteInt32(ptr, pos, col[jcnt]); icnt++; pos += 4; }
                    jcnt++;
                }
                ytmp++;
            }
        }
    }

   
}
