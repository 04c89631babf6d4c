/*
 * Wraps the Windows multimedia timer API in winmm.dll: it raises the system timer resolution and
 * starts and stops one-shot or periodic callbacks. MmTime, TimeCaps and TimerFlag mirror the
 * native structures and flags. Callers start with Init_Timer, pair each Ex_timer_start with
 * Ex_timer_end using the returned ID and the same delegate slot, and finish with End_Timer.
 */
using System;
using System.Runtime.InteropServices;

namespace N_88Grph
{   
    /// <summary>
    /// winmm calls this on its own thread, and instance receives the dwUser value passed to
    /// timeSetEvent.
    /// </summary>
    public delegate void DgMmTimerCallback(int timerID, int msg, IntPtr instance, IntPtr param1, IntPtr param2);

    /// <summary>
    /// Explicit layout overlays the members from offset 4 as a union; wType tells which of them the
    /// API filled.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MmTime
    {
        [FieldOffset(0)]
        public uint wType;

        [FieldOffset(4)]
        public uint ms;

        [FieldOffset(4)]
        public uint sample;

        [FieldOffset(4)]
        public uint cb;

        [FieldOffset(4)]
        public uint ticks;

        [FieldOffset(4)]
        public byte hour;

        [FieldOffset(5)]
        public byte min;

        [FieldOffset(6)]
        public byte sec;

        [FieldOffset(7)]
        public byte frame;

        [FieldOffset(8)]
        public byte fps;

        [FieldOffset(9)]
        public byte dummy;

        [FieldOffset(10)]
        public byte pad0;

        [FieldOffset(11)]
        public byte pad1;

        [FieldOffset(4)]
        public uint songptrpos;
    }

    public struct TimeCaps
    {
        public int periodMin;
        public int periodMax;
    }

    /// <summary>
    /// The values 0 and 1 are passed as fuEvent to choose one-shot or periodic.
    /// </summary>
    public enum TimerFlag
    {
        OneShot,
        Periodic
    }

    public class MmTimer
    {
        [DllImport("winmm.dll", EntryPoint = "timeGetSystemTime")]
        private static extern int timeGetSystemTime(out MmTime pmmt, int cbmmt);

        [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
        private static extern uint timeGetTime();

        [DllImport("winmm.dll", EntryPoint = "timeSetEvent")]
        private static extern int timeSetEvent(int uDelay, int uResolution, DgMmTimerCallback fptc, IntPtr dwUser, TimerFlag fuEvent);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent")]
        private static extern int timeKillEvent(int uTimerID);

        [DllImport("winmm.dll", EntryPoint = "timeGetDevCaps")]
        private static extern int timeGetDevCaps(out TimeCaps ptc, int cbtc);

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern int timeBeginPeriod(int uPeriod);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern int timeEndPeriod(int uPeriod);

        /// <summary>
        /// Raises the system timer resolution to 1 ms; End_Timer restores it. Calls to
        /// timeBeginPeriod and timeEndPeriod must pass matching values.
        /// </summary>
        public static void Init_Timer()
        {
            _ = timeBeginPeriod(1);
        }
        public static void End_Timer()
        {
            // Requests and releases a 10 ms period, then releases the 1 ms period taken by
            // Init_Timer.
            _ = timeBeginPeriod(10);
            _ = timeEndPeriod(10);
            _ = timeEndPeriod(1);
        }
        public static int Ex_timer_start(TimerFlag tfg, ref DgMmTimerCallback buf, DgMmTimerCallback dgtc, int time, int track)
        {
            // buf keeps the delegate referenced while winmm holds a pointer to it; if the delegate
            // were collected, the timer would call freed code.
            buf = new DgMmTimerCallback(dgtc);
            // time serves as both delay and resolution in milliseconds, and track comes back to
            // the callback as instance; the returned ID is 0 if the event could not be created.
            return timeSetEvent(time, time, buf, (IntPtr)track, tfg);
        }

        public static void Ex_timer_end(ref DgMmTimerCallback buf, int timerID)
        {
            // An ID of 0 is skipped; clearing buf then lets the delegate be collected.
            if (timerID != 0) { _ = timeKillEvent(timerID); }
            buf = null;
        }
    }
}
