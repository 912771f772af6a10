/*
 * Imports the Win32 millisecond tick counter and the C runtime rand through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace SimpleRT
{
	internal static class W32
	{
		[DllImport("kernel32.dll")]
		public static extern uint GetTickCount();

		[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int rand();
	}
}
