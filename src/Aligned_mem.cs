/*
 * Allocates, checks and frees native memory aligned to a chosen byte boundary for SIMD work. The
 * constructors either hand back a caller pointer that is already aligned or allocate a fresh
 * aligned block with NativeMemory.AlignedAlloc, optionally copying the original bytes into it with
 * Util.CopyTo. Only a freshly allocated block is kept in ary_bf and released by Dispose, so a
 * reused pointer stays the caller's to manage. Static helpers do the same without an instance and
 * return a flag telling the caller whether it must free the result with Align_Ary_Dispose.
 */
using System.Reflection.Metadata;
using System.Runtime.InteropServices;

using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using Control = System.Windows.Forms.Control;
using Avx2 = System.Runtime.Intrinsics.X86.Avx2;
using Avx = System.Runtime.Intrinsics.X86.Avx;
using Sse42 = System.Runtime.Intrinsics.X86.Sse42;
using Sse41 = System.Runtime.Intrinsics.X86.Sse41;
using Ssse3 = System.Runtime.Intrinsics.X86.Ssse3;
using Sse3 = System.Runtime.Intrinsics.X86.Sse3;
using Sse2 = System.Runtime.Intrinsics.X86.Sse2;
using Sse = System.Runtime.Intrinsics.X86.Sse;
using System.Runtime.CompilerServices;
using System;
using System.Transactions;

namespace N_88Grph
{
    internal class Aligned_mem : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so that repeated Dispose calls do not free ary_bf a second time.
        /// </summary>
        bool disposed;
        /// <summary>
        /// Holds only a block this instance allocated; it stays IntPtr.Zero when the caller's
        /// pointer was already aligned, so Dispose then frees nothing.
        /// </summary>
        IntPtr ary_bf = IntPtr.Zero;
        #region //constructor
        /// <summary>
        ///  byte_length：byte word_length * sizeof(type word)
        /// align_byte->align size：８,16,～？
        /// </summary>
        /// <param name="ary">確保したアライン配列</param>
        /// <param name="align_byte">たぶん　８、１６<->(align_byte) &align_byte-1)==0が条件></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Aligned_mem(nuint byte_length, out nint ary, nuint align_byte = 16)
        {
            // AlignedAlloc needs align_byte to be a power of two; the same pointer goes to the
            // caller and into ary_bf, so the caller must not free it while this instance will
            // dispose it.
            ary = this.ary_bf = Align_Ary(byte_length, align_byte);
        }
        /// <summary>
        /// ary_orgがalign_byteの倍数ならそのまま返し、そうでなければbyte_lengthのアライン配列を新しく確保する
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Aligned_mem(IntPtr ary_org, nuint byte_length, out nint ary_new, int align_byte = 16)
        {
            // On the aligned path ary_bf is left at zero, so disposing this instance never frees
            // the caller's original memory.
            if (Align_ck(ary_org, align_byte)) { ary_new = ary_org; return; }
            else ary_new = ary_bf = Align_Ary(byte_length, (nuint)align_byte);
        }
        /// <summary>
        /// ary_orgがalign_byteの倍数ならそのまま返し、そうでなければbyte_lengthのアライン配列を新しく確保してary_orgの内容をコピーする
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Aligned_mem(IntPtr ary_org, nuint byte_length, out nint ary_new, bool always_copy_To_aryorg, int align_byte = 16)
        {
            // The byte_length bytes are copied only when a new block is allocated; an already
            // aligned original is returned as is, with no copy.
            if (Align_ck(ary_org, align_byte)) { ary_new = ary_org; return; }
            else { ary_new = ary_bf = Align_Ary(byte_length, (nuint)align_byte); Util.CopyTo(ary_org, ary_new, (int)byte_length); };
        }
        /// <summary>
        /// align_check: byte配列のアドレスがalign_byteの倍数ならば、trueを返す        
        /// </summary>
        /// <param name="Align_byte">たぶん　８、１６<->(align_byte) &align_byte-1)==0が条件></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Align_ck(IntPtr ary, int Align_byte = 16) { if (ary.ToInt64() % Align_byte == 0) return true; return false; }
        /// <summary>
        /// Get count and amari：戻り値=count * SIMD_Size * Size_of（countは切り上げ）
        /// </summary>
        /// <param name="SIMD_Size">計算に従事するベクトル本数</param>
        /// <param name="length">行または列のカウント数</param>
        /// <param name="Size_of"> sizeof(type word )</param>
        /// <param name="count">mm_setr_epi32等のByte長さを超えるパターンカウンタ</param>
        /// <param name="amari">配列末端の計算不能ベクトルカウンター</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Align_calc(int SIMD_Size, int length, int Size_of, out int count, out int amari)
        {
            // Rounds length up to whole vectors: with SIMD_Size 8, length 20 and Size_of 4, count
            // starts at 2, amari is 4, Math.Sign(4) adds 1 so count is 3, and the result is 3*8*4
            // = 96 bytes; with length 16, amari is 0 and the result is 64.
            count = length / SIMD_Size;//パターンカウンタ
            amari = length - SIMD_Size * count;
            count += Math.Sign(amari);
            return count * SIMD_Size * Size_of;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe IntPtr Align_Ary(nuint byte_length, nuint align_byte = 16)
        {
            // The returned memory is uninitialized and must be released with Align_Ary_Dispose,
            // which calls AlignedFree to match AlignedAlloc.
            return (IntPtr)NativeMemory.AlignedAlloc(byte_length, align_byte);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (bool, IntPtr) Align_Ary(IntPtr ary_org, nuint byte_length, int align_byte = 16)
        {
            // false means ary_org came back unchanged and must not be freed here; true means a
            // new, uncopied block that the caller must free with Align_Ary_Dispose.
            if (Align_ck(ary_org, align_byte)) { return (false, ary_org); };
            return (true, Align_Ary(byte_length, (nuint)align_byte));

        }
        /// <summary>
        ///  Align_Ary:aligned_ary return original ary when return bool false, otherwise a new aligned copy
        /// </summary>
        /// <param name="ary_org">The original arry.</param>
        /// <param name="byte_length">byte_length.</param>
        /// <param name="align_byte">align_byte.</param>
        /// <returns>A tuple with a boolean first and an IntPtr second.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (bool, IntPtr) Align_Ary_WithCopy(IntPtr ary_org, nuint byte_length, int align_byte = 16)
        {
            // Same flag rule as Align_Ary, but the new block also receives the first byte_length
            // bytes of ary_org.
            if (Align_ck(ary_org, align_byte)) { return (false, ary_org); }
            var ary = Align_Ary(byte_length, (nuint)align_byte);
            Util.CopyTo(ary_org, ary, (int)byte_length);
            return (true, ary);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Align_Ary_Dispose(IntPtr bf)
        {
            NativeMemory.AlignedFree(bf.ToPointer());
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is freed, yet disposed is still set to true below.
            if (!this.disposed)
                if (disposing)
                {
                    if (!ary_bf.Equals(IntPtr.Zero)) { Align_Ary_Dispose(ary_bf); ary_bf = IntPtr.Zero; }
                }
            disposed = true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region //old band

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Align_Ary_old(int byte_length, out IntPtr bf, out GCHandle gch, int Align_byte = 16)//指定した配列の、指定したアラインメントサイズに合わせて、GC管理かのIntPtr配列を確保。byte_length= sizeof(type)*word_length
        {
            // The Align_byte extra bytes guarantee that some offset below Align_byte lands on an
            // aligned address, and pinning keeps that address fixed while gch is held.
            byte[] bary = new byte[byte_length + Align_byte];
            gch = GCHandle.Alloc(bary, GCHandleType.Pinned);
            // Tries each offset in turn: with Align_byte 16 and an element address ending in 8,
            // offset k = 8 gives an address divisible by 16.
            for (int k = 0; k < Align_byte; k++)
            {
                bf = Marshal.UnsafeAddrOfPinnedArrayElement<byte>(bary, k);
                if (bf.ToInt64() % Align_byte == 0) return;
            }
            // If no offset matched, the handle is freed so the array is not left pinned, and bf
            // reports failure as IntPtr.Zero.
            bf = IntPtr.Zero; gch.Free(); return;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Align_Ary_old(int byte_length, out IntPtr bf)//GC管理無しのIntPtr配列を確保(アラインメントサイズ自然）,byte_length=Size_of * length (SizeOf(Type) * length)
        {
            // This overload has no align argument and only gets the platform's default CoTaskMem
            // alignment; release it with Align_Ary_Dispose_old(ref IntPtr).
            bf = Marshal.AllocCoTaskMem(byte_length);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Align_Ary_Dispose_old(ref GCHandle gch)
        {
            // Freeing the handle unpins the array, so any bf obtained from the pinned overload can
            // no longer be used afterwards.
            gch.Free();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Align_Ary_Dispose_old(ref IntPtr bf)
        {
            Marshal.FreeCoTaskMem(bf);
        }

        #endregion
    }
}
