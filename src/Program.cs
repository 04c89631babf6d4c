/*
 * Starts the Windows Forms application and holds a micro-benchmark of two ways to read doubles
 * from stack memory through Marshal.PtrToStructure. Debug times both ways and shows their averaged
 * Stopwatch ticks.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace N_88Grph {
    static partial class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [STAThread]
        static void Main() {
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
			// Blocks on the message loop until the form closes.
			Application.Run(new Form1());
		}

		internal static void Debug(int loop) {
			var size = 1000;
			long fast = 0;
			long slow = 0;

			MessageBox.Show("start");
			for(int i = 0; i < loop; i++) {
				fast += Test1_fast(size);
				slow += Test2_slow(size);
			}
			// Integer average per run; for example, 2500 ticks over 2 loops gives 1250.
			fast /= loop;
			slow /= loop;
			MessageBox.Show($"test1: {fast}" + $"\r\ntest2: {slow}");
		}
		/// <summary>
		/// Reads a single double per timed step. The Stopwatch keeps accumulating across Start and
		/// Stop, so the returned ticks cover every step.
		/// </summary>
		static unsafe long Test1_fast(int loop) {
			byte* stack = stackalloc byte[8000];
			double* ptr_base = (double*)stack;

			var s = new Stopwatch();

			for(int i = 0; i < loop; i++) {
				s.Start();
				Pointer_to_double((IntPtr)ptr_base);
				s.Stop();
			}
			return s.ElapsedTicks;
		}
		/// <summary>
		/// Each timed step reads all 1000 doubles of the buffer, which is 1000 times the reads of
		/// Test1_fast.
		/// </summary>
		static unsafe long Test2_slow(int loop) {
			double* stack = stackalloc double[1000];

			var s = new Stopwatch();

			for(int i = 0; i < loop; i++) {
				s.Start();
				Pointer_to_double(stack, 1000);
				s.Stop();
			}
			return s.ElapsedTicks;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static double Pointer_to_double(IntPtr ptr)
			=> (double)Marshal.PtrToStructure(ptr, typeof(double));

		/// <summary>
		/// The slow way of reading the same buffer: every double is marshalled on its own.
		/// </summary>
		static unsafe double Pointer_to_double(double* ptr, int count) {
			double sum = 0;
			for(int i = 0; i < count; i++) {
				sum += Pointer_to_double((IntPtr)(ptr + i));
			}
			return sum;
		}
	}
}
