/*
 * Declares the Cdecl native entry SetFilePath in vfng.dll, which takes a char array.
 */
using System.Runtime.InteropServices;


public class CallCppDll
{
    [DllImport("vfng.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetFilePath(char[] filePathGuid);
}
