/*
 * Calls Win32 WritePrivateProfileString with Unicode strings to set one key in an INI section; a
 * zero return means the write failed.
 */
using System.Runtime.InteropServices;

namespace GARLEZO.Basic.Services.Win32API
{
    public static class IniApi
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int WritePrivateProfileString(string section, string key,string value,string filePath);
    }
}
