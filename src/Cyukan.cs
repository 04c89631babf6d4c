/*
 * Splits a Bitmap into three byte planes, reduces each plane to a few evenly spaced levels by
 * error diffusion, and rebuilds a 32bpp Bitmap from the planes. Col_ary_y reads the rows into
 * planes [0], [1] and [2], and Prev_bmp reads them back in that order. Kakusan_proc takes its
 * thresholds from Kakusan_init and runs Kakusan1 on each plane. Kakusan1 walks the rows with two
 * error buffers that swap after each row; Kaku_mainlop1/2 step along a row and call Kaku_pass1/2
 * to quantize each sample. Bunsan2_exe and Calc_dis_squ compute squared color distances with SSE2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace N_88Grph
{
    partial class Cyu
    {
        public static bool is_cyukan = false;
        static bool is_tiling = false;

        /// <summary>
        /// 色の差しきい値、250*250=62500、195075
        /// </summary>
        public static int lim_dist = 255 * 255 * 3;
        public static short[] loc_cyu_e = null;
        public static short[] loc_cyu_e2 = null;
        
        public static Vector128<short>[][] col_cyu = null;

        /// <summary>
        /// Quantizes the three planes at once: planes 0 and 1 run on pool tasks while plane 2 runs
        /// on the calling thread. The returned array holds one result plane per input plane, in the
        /// same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[][][] Kakusan_proc(byte[][][] a_bmp, int bunkatsu, byte dot, double max_per, double _per, double _max)
        {
            byte[][][] col = new byte[3][][];

            // The tuple is taken apart by position: per gets Kakusan_init's first item (the table
            // factor) and max gets its second item, 255 * per / 2. For bunkatsu 3 this gives per =
            // 1.125 and max = 510.
            var (per, max) = Kakusan_init(bunkatsu);
            // A zero argument keeps the value derived from bunkatsu; any other value replaces it.
            if (_per != 0) { per = _per; }
            if (_max != 0) { max = _max; }
            var tsk = new Task[2];
            tsk[0] = Task.Run(() => {
                col[0] = Kakusan1(a_bmp[0], max, dot, bunkatsu, per, max_per);
            });
            tsk[1] = Task.Run(() => {
                col[1] = Kakusan1(a_bmp[1], max, dot, bunkatsu, per, max_per);
            });
            col[2] = Kakusan1(a_bmp[2],max,dot,bunkatsu,per, max_per);
            // The tasks are passed to PTask.Tsk_end_ary before col is returned, after the calling
            // thread has filled col[2].
            PTask.Tsk_end_ary(ref tsk);
            return col;
        }
        /// <summary>
        /// Returns the table factor first and 255 * per / 2 second. per is 2 for bunkatsu 1 and 2,
        /// 4 for bunkatsu 3, and bunkatsu itself otherwise. For example, bunkatsu 4 gives (1.25,
        /// 510) and bunkatsu 1 gives (1, 255); values outside 1..8 give (1, 127.5 * bunkatsu).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (double per, double max) Kakusan_init(int bunkatsu)
        {
            double per = bunkatsu;
            double max = 1;
            switch (bunkatsu)
            {
                case 1:
                    max = 1;
                    per = 2;
                    break;
                case 2:
                    max = 1.125;
                    break;
                case 3:
                    max = 1.125;
                    per = 4;
                    break;
                case 4:
                    max = 1.25;
                    break;
                case 5:
                    max = 1.375;
                    break;
                case 6:
                    max = 1.5;
                    break;
                case 7:
                    max = 1.75;
                    break;
                case 8:
                    max = 1.9375;
                    break;
                default:
                    break;
            }
            var max2 = 255d * (per / 2d);
            return (max, max2);
        }
        /// <summary>
        /// Quantizes a border sample that has no output pixel and returns only the error left over
        /// for diffusion. A value at or above max loses max, and a lower value loses the lower edge
        /// of its band.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static unsafe double Kaku_pass1(double ckf, double max, ReadOnlySpan<double> bunkatsu)
        {
            if (ckf >= max)
            {
                int num = (int)(ckf / max);
                // Worked example with max 255: ckf 300 gives num 1 and leaves 45, while ckf 600.5
                // gives num 2 and returns 0.5 / 2 + 255 = 255.25.
                if (num > 1) { ckf = ((ckf - (int)ckf) / num) + max; }
                else { ckf -= max; }
            }
            else
            {
                // The search starts at band 2, so a value below edge[1] or outside every band is
                // returned unchanged.
                for (int i = 2; i < bunkatsu.Length; i++)
                {
                    if (ckf >= bunkatsu[i - 1] && ckf < bunkatsu[i])
                    {
                        ckf -= bunkatsu[i - 1];
                        break;
                    }
                }
            }
            return ckf;
        }

        /// <summary>
        /// Quantizes one real pixel. It writes the printed level into pix and returns the leftover
        /// error. A value at or above max leaves pix as it was, which is the dot that Kakusan1 put
        /// there.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static double Kaku_pass2(double ckf, double max, ref byte pix, ReadOnlySpan<double> bunkatsu, ReadOnlySpan<byte> _pix)
        {
            if (ckf >= max)
            {
                int num = (int)(ckf / max);
                if (num > 1) { ckf = ((ckf - (int)ckf) / num) + max; }
                else { ckf -= max; }
            }
            else if (bunkatsu.Length <= 3 || ckf < bunkatsu[1])
            {
                // The whole value is carried forward as error when the pixel prints 0.
                pix = 0;
            }
            else
            {
                for (int i = 2; i < bunkatsu.Length; i++)
                {
                    int k = i - 1;
                    if (ckf >= bunkatsu[k] && ckf < bunkatsu[i])
                    {
                        ckf -= bunkatsu[k];
                        pix = _pix[i];
                        break;
                    }
                }
            }
            return ckf;
        }

        /// <summary>
        /// Diffuses one row that has a row below it. _tmp0 holds the error owed to this row and
        /// _tmp1 gathers error for the next row, and both are shifted one place: buffer index i is
        /// column i - 1, with index 0 and index w + 1 as pad columns. Each pixel sends half of its
        /// error to the right and a quarter each to below-left and below.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static unsafe void Kaku_mainlop1(Span<byte> ret, ReadOnlySpan<byte>_rgb,
            Span<double> _tmp0, Span<double> _tmp1, double max, Span<double> bunkatsu, ReadOnlySpan<byte> _pix)
        {
            // The left pad acts as a sample of max / 4 plus the error it received. Half of its
            // error goes to the first pixel and a quarter goes below it.
            if (Fma.IsSupported)
            {
                var ckf = Kaku_pass1(Math.FusedMultiplyAdd(max,0.25, _tmp0[0]), max, bunkatsu);
                _tmp0[1] = Math.FusedMultiplyAdd(ckf, 0.5, _tmp0[1]);
                _tmp1[0] = Math.FusedMultiplyAdd(ckf, 0.25, _tmp1[0]);
            }
            else
            {
                var ckf = Kaku_pass1(max*0.25 + _tmp0[0], max, bunkatsu);
                _tmp0[1] = ckf * 0.5 + _tmp0[1];
                _tmp1[0] = ckf * 0.25 + _tmp1[0];
            }
            double ckf2;
            // i runs from 1 to w, so k is the column and i is its buffer index. The FMA branch
            // rounds once per update, so results can differ in the last bit from the plain branch.
            for (int i = 1; i <= ret.Length; i++)
            {
                int k = i - 1;
                var ret1 = _tmp0[i] + _rgb[k];
                var ckf = Kaku_pass2(ret1, max,ref ret[k],bunkatsu,_pix);
                if (Fma.IsSupported)
                {
                    _tmp1[k] = Math.FusedMultiplyAdd(ckf, 0.25, _tmp1[k]);
                    _tmp1[i] = Math.FusedMultiplyAdd(ckf, 0.25, _tmp1[i]);
                    // k now points at the buffer slot of the right-hand neighbour.
                    k += 2;
                    _tmp0[k] = Math.FusedMultiplyAdd(ckf, 0.5, _tmp0[k]);
                }
                else
                {
                    ckf2 = ckf * 0.25;
                    _tmp1[k] += ckf2;
                    _tmp1[i] += ckf2;
                    k += 2;
                    _tmp0[k] = ckf * 0.5 + _tmp0[k];
                }
            }
            // The right pad is quantized like the left one. A quarter of its error goes to each of
            // the last two slots of the next row.
            double ckf3;
            if (Fma.IsSupported) { ckf3 = Kaku_pass1(Math.FusedMultiplyAdd(max,0.25, _tmp0[_tmp0.Length - 1]), max, bunkatsu); }
            else { ckf3 = Kaku_pass1(max*0.25+ _tmp0[_tmp0.Length - 1], max, bunkatsu); }
            if (Fma.IsSupported)
            {
                _tmp1[_tmp1.Length - 2] = Math.FusedMultiplyAdd(ckf3, 0.25, _tmp1[_tmp1.Length - 2]);
                _tmp1[_tmp1.Length - 1] = Math.FusedMultiplyAdd(ckf3, 0.25, _tmp1[_tmp1.Length - 1]);
            }
            else
            {
                ckf2 = ckf3 * 0.25;
                _tmp1[_tmp1.Length - 2] += ckf2;
                _tmp1[_tmp1.Length - 1] += ckf2;
            }
        }

        /// <summary>
        /// Handles the last row, which has no row below it, so error moves only to the right, at
        /// half weight.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static unsafe void Kaku_mainlop2(Span<byte> ret, ReadOnlySpan<byte> _rgb,
            Span<double> _tmp0, double max, Span<double> bunkatsu, ReadOnlySpan<byte> _pix)
        {
            if (Fma.IsSupported)
            {
                _tmp0[1] = Math.FusedMultiplyAdd(
                    Kaku_pass1(Math.FusedMultiplyAdd(max, 0.25, _tmp0[0]), max, bunkatsu),
                        0.5, _tmp0[1]);
            }
            else
            {
                _tmp0[1] = Kaku_pass1(max*0.25 + _tmp0[0], max, bunkatsu) * 0.5 + _tmp0[1];
            }
            for (int i = 1; i <= ret.Length; i++)
            {
                int k = i - 1;
                var ckf = Kaku_pass2(_tmp0[i] + _rgb[k], max, ref ret[k], bunkatsu, _pix);
                    k += 2;
                if (Fma.IsSupported) { _tmp0[k] = Math.FusedMultiplyAdd(ckf, 0.5, _tmp0[k]); }
                else { _tmp0[k] = ckf * 0.5 + _tmp0[k]; }
            }
        }

        /// <summary>
        /// Error diffusion of one plane to bunkatsu + 1 levels, evenly spaced from 0 to dot. The
        /// input value top = min(max, 255 * max_per) prints as dot, so a max below 255 brightens
        /// the picture; with the defaults the average follows the input. per is not used.
        /// </summary>
        public static byte[][] Kakusan1(byte[][] plane, double max, byte dot, int bunkatsu, double per, double max_per)
        {
            var top = Math.Min(max, 255d * max_per);
            // Band i runs from edge[i - 1] to edge[i] and prints _pix[i], the level of its lower
            // edge; below edge[1] prints 0. The last edge is doubled so that three levels still
            // take the band search of Kaku_pass2, which treats 3 entries or fewer as two levels.
            var edge = new double[bunkatsu + 2];
            var _pix = new byte[bunkatsu + 2];
            for (int i = 1; i <= bunkatsu; i++)
            {
                // Worked example with bunkatsu 4, top 255 and dot 255: the edges are 0, 63.75,
                // 127.5, 191.25, 255 and 255, and _pix is 0, 0, 64, 128, 191 and 255. An input of
                // 100 falls in band 2, prints 64 and leaves 36.25 as error.
                edge[i] = top * i / bunkatsu;
                _pix[i + 1] = (byte)Math.Round(dot * (double)i / bunkatsu);
            }
            edge[bunkatsu + 1] = top;
            int w = plane[0].Length;
            var ret = new byte[plane.Length][];
            // Two extra slots hold the left and right pad columns that Kaku_mainlop1/2 use.
            var _tmp0 = new double[w + 2];
            var _tmp1 = new double[w + 2];
            for (int y = 0; y < plane.Length; y++)
            {
                // Kaku_pass2 leaves a pixel at or above top untouched, so each row starts at dot.
                ret[y] = Util.Init_ary(dot, w);
                // The last row takes the variant that writes nothing into _tmp1.
                if (y < plane.Length - 1) { Kaku_mainlop1(ret[y], plane[y], _tmp0, _tmp1, top, edge, _pix); }
                else { Kaku_mainlop2(ret[y], plane[y], _tmp0, top, edge, _pix); }
                (_tmp0, _tmp1) = (_tmp1, _tmp0);
                // After the swap, _tmp1 holds the finished row's buffer. It must be zeroed, or old
                // error would be added into the row after next.
                Array.Clear(_tmp1, 0, _tmp1.Length);
            }
            return ret;
        }

        /// <summary>
        /// Diffuses a single row against one threshold, passing half of each element's error to the
        /// next element. Worked example with max 128 and input 100, 100: the first element prints 0
        /// and carries 50, and the second sees 150, so it stores the residual 22 and passes 11
        /// forward.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe byte[] Kakusan1_yuv2(byte[] _ary, double max, byte dot)
        {
            var ret = new byte[_ary.Length];
            var _tmp0 = new double[ret.Length + 2];
            var _tmp1 = new double[ret.Length + 2];

            // The switch has only a default branch, so every value of dot takes the same path.
            switch (dot)
            {
                default:
                    for (int i = 0; i < ret.Length; i++)
                    {
                        if (_tmp0[i] + _ary[i] >= max)
                        {
                            var num = (int)((_tmp0[i]+_ary[i]) / max);
                            if (num > 1)
                            {
                                var ckf = ((( _tmp0[i]+_ary[i] )- (int)(_tmp0[i] + _ary[i])) / num) + max;
                                ret[i] = (byte)ckf;
                                _tmp1[i] += ckf * 0.25;
                                _tmp1[i + 1] += ckf * 0.25;
                                _tmp0[i + 1] += ckf * 0.5;
                            }
                            else
                            {
                                var ckf = _tmp0[i]+_ary[i] - max;
                                ret[i] = (byte)ckf;
                                _tmp1[i] += ckf * 0.25;
                                _tmp1[i + 1] += ckf * 0.25;
                                _tmp0[i + 1] += ckf * 0.5;
                            }
                        }
                        else
                        {
                            ret[i] = 0;
                            var ckf = _tmp0[i]+_ary[i];
                            _tmp1[i] += ckf * 0.25;
                            _tmp1[i + 1] += ckf * 0.25;
                            _tmp0[i + 1] += ckf * 0.5;
                        }
                    }
                    break;
            }
            return ret;
        }

    /// <summary>
    /// Finds the nearest palette entry to _org. Each palette vector yields two distances, stored at
    /// dis[2 * i] and dis[2 * i + 1]. Each distance is the horizontal sum of four lanes of squared
    /// differences. The method returns the index in dis and the distance found there.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (int, int) Bunsan2_exe(ReadOnlySpan<Vector128<short>> pal, Vector128<int> _org)
        {
            var dis = new Span<int>(new int[pal.Length * 2]);

            unsafe
            {
                var ph = stackalloc Vector128<int>[2];
                var sh = Sse2_Math.To_short(_org);

                // A lane below zero gets 65536 added. For example, 200 * 200 = 40000 keeps its low
                // 16 bits, which read as -25536 when taken as signed, and adding 65536 brings it
                // back to 40000.
                var _dist = Vector128.Create(65536);
                for (int i = 0; i < pal.Length; i++)
                {
                    var v = Sse2.Subtract(pal[i], sh);
                    var w = Sse2_Math.Abs(v);
                    var u = Sse2.MultiplyLow(w, w);
                    Sse2_Math.To_int_2(u, ph, ph + 1);
                    var t1 = Sse2.CompareLessThan(*ph, Vector128<int>.Zero);
                    if (t1 != Vector128<int>.Zero)
                    {
                        dis[i * 2] = Sse2_Math.HorizontalAdd_All(Sse2.Or(Sse2.AndNot(t1, *ph),
                            Sse2.Add(Sse2.And(t1, *ph), Sse2.And(t1, _dist))));
                    }
                    else { dis[i * 2] = Sse2_Math.HorizontalAdd_All(*ph); }
                    var t2 = Sse2.CompareLessThan(ph[1], Vector128<int>.Zero);
                    if (t2 != Vector128<int>.Zero)
                    {
                        dis[i * 2 + 1] = Sse2_Math.HorizontalAdd_All(Sse2.Or(Sse2.AndNot(t2, ph[1]),
                            Sse2.Add(Sse2.And(t2, ph[1]), Sse2.And(t2, _dist))));
                    }
                    else { dis[i * 2 + 1] = Sse2_Math.HorizontalAdd_All(ph[1]); }
                }
                // Array.IndexOf returns the first minimum, so on a tie the lower index wins. An
                // empty palette makes Min throw.
                var disa = dis.ToArray();
                var min = disa.Min();
                return (Array.IndexOf(disa, min), min);
            }
        }

        /// <summary>
        /// The second color is taken in the order nr, nb, ng, with blue before green, so callers
        /// must pass it that way. For example, (10, 20, 30) against (13, 30, 24) gives 9 + 16 + 36
        /// = 61.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Calc_dis_squ(
            int @or, int og, int ob,
            int nr, int nb, int ng)
        {
            var sa = @or - nr;
            var sb = og - ng;
            var sc = ob - nb;
            return sa * sa + sb * sb + sc * sc;
        }
        /// <summary>
        /// Works like one half of Bunsan2_exe: the same 65536 correction applies to negative lanes,
        /// and the result is the sum over the lanes that Sse2_Math.To_int returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Calc_dis_squ(Vector128<int> org, Vector128<int> now)
        {
            var sh = Sse2_Math.To_short(now);
            var rh = Sse2_Math.To_short(org);
            var w = Sse2_Math.Abs(Sse2.Subtract(sh, rh));
            var tmp0 = Sse2_Math.To_int(Sse2.MultiplyLow(w, w));
            var tmp1 = Sse2.CompareLessThan(tmp0, Vector128<int>.Zero);
            return Sse2_Math.HorizontalAdd_All(Sse2.Or(Sse2.AndNot(tmp1, tmp0),
                          Sse2.Add(Sse2.And(tmp1, tmp0), Sse2.And(tmp1, Vector128.Create(65536)))));
        }
        /// <summary>
        /// Packs opaque ARGB, so r 1, g 2, b 3 gives 0xFF010203; as an int, the value is negative.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Col_conv_argb(byte r, byte g, byte b)
        { return (255 << 24) | (r << 16) | (g << 8) | b; }

        /// <summary>
        /// PTask.Tsk_init_ary divides the rows into loop ranges, and worker i fills rows start[i]
        /// up to start[i + 1] of all three planes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[][][] Col_ary_y(Bitmap bmp)
        {
            var y = bmp.Height;
            var ret = new byte[3][][];
            ret[0] = new byte[y][];
            ret[1] = new byte[y][];
            ret[2] = new byte[y][];
            PTask.Tsk_init_ary(out int loop, out int[] start, 4, y, 1);
            var nbmp = new Bitmap[loop];
            for (int i = 0; i < nbmp.Length; i++)
            {
                // Each worker locks and reads its own clone, so no two threads touch one Bitmap
                // object. Each clone is disposed by its worker, and bmp itself stays with the
                // caller.
                nbmp[i] = (Bitmap)bmp.Clone();
            }
            Parallel.For(0, loop, i =>
            {
                var end = start[i + 1];
                var bitmp = new BitmapPlus(nbmp[i]);
                bitmp.BeginAccess();
                // The tuple is stored in reverse, its first item in plane 2 and its last in plane
                // 0, which gives the plane order that Prev_bmp reads back.
                for (int row = start[i]; row < end; row++)
                {
                    (ret[2][row], ret[1][row], ret[0][row]) = bitmp.GetPixel_fast_bgr(row);
                }
                bitmp.EndAccess();
                nbmp[i].Dispose();
            });
            return ret;
        }

        /// <summary>
        /// A 32bpp picture from three planes in this class's order: [0] R, [1] G, [2] B.
        /// </summary>
        public static Bitmap Prev_bmp(byte[][][] planes)
        {
            // Width comes from the first row, so every row must be at least that long. An empty
            // plane 0 throws.
            var (y, x) = (planes[0].Length, planes[0][0].Length);
            var bmp = new Bitmap(x, y, PixelFormat.Format32bppArgb);
            var bitmp = new BitmapPlus(bmp);
            // One row buffer is refilled and written for each row, so only one row of pixels is
            // built at a time.
            var row = new int[x];
            bitmp.BeginAccess();
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++) { row[j] = Col_conv_argb(planes[0][i][j], planes[1][i][j], planes[2][i][j]); }
                bitmp.SetPixel_fast_stream(i, row);
            }
            bitmp.EndAccess();
            // The Bitmap is returned undisposed, and the caller owns it.
            return bmp;
        }
    }
}
