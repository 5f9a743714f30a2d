using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Sets the local clock of the equipment (S2F31). Needs the system-time privilege.
    /// </summary>
    public class ClockSetting
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// Sets the local date and time; throws when the OS refuses (invalid time or no privilege).
        /// </summary>
        public static void SetDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            SYSTEMTIME time = new SYSTEMTIME();
            time.wYear = (ushort)year;
            time.wMonth = (ushort)month;
            time.wDay = (ushort)day;
            time.wHour = (ushort)hour;
            time.wMinute = (ushort)minute;
            time.wSecond = (ushort)second;
            time.wMilliseconds = (ushort)millisecond;
            if (!SetLocalTime(ref time))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
