// Stand-in for System.Runtime.InteropServices.NativeMemory.AlignedAlloc/AlignedFree, which .NET Framework 4.8 does not have; see README.md (stubs).
// The block comes from Marshal.AllocHGlobal, over-allocated, with the original pointer kept just before the aligned address.
namespace System.Runtime.InteropServices
{
    public static unsafe class NativeMemory
    {
        /// <summary>byteCount bytes (uninitialised) at an address that is a multiple of alignment, which must be a power of two.</summary>
        public static void* AlignedAlloc(nuint byteCount, nuint alignment)
        {
            if (alignment == 0 || (alignment & (alignment - 1)) != 0)
                throw new ArgumentException("The alignment must be a power of two.", nameof(alignment));
            var extra = alignment - 1 + (nuint)sizeof(void*);
            if (byteCount > ~(nuint)0 - extra) throw new OutOfMemoryException();
            var raw = (nuint)(void*)Marshal.AllocHGlobal((IntPtr)(void*)(byteCount + extra));
            var aligned = (raw + (nuint)sizeof(void*) + alignment - 1) & ~(alignment - 1);
            ((void**)aligned)[-1] = (void*)raw;
            return (void*)aligned;
        }

        /// <summary>Frees a block from AlignedAlloc; null does nothing.</summary>
        public static void AlignedFree(void* ptr)
        {
            if (ptr != null) Marshal.FreeHGlobal((IntPtr)((void**)ptr)[-1]);
        }
    }
}
