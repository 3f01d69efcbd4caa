using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ZalneDex
{
  public static class Os
  {
    /// <summary>
    /// The full path of the assembly's file, e.g. "C:\Program Files\CyveTro\CyveTro.exe".
    /// </summary>
    public static string getFolderAndFilename(Assembly assembly)
    {
      return Path.GetFullPath(assembly.Location);
    }

    /// <summary>
    /// Opens files with the extension (given without the dot) in the program at path, for the
    /// current user only (HKCU\Software\Classes, no admin rights needed). name is the program's
    /// file name; it names the file type.
    /// </summary>
    public static void setAssociationUser(string extension, string path, string name)
    {
      extension = extension.TrimStart('.');
      string progId = Path.GetFileNameWithoutExtension(name) + "." + extension;
      using (RegistryKey classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
      {
        using (RegistryKey ext = classes.CreateSubKey("." + extension))
          ext.SetValue("", progId);
        using (RegistryKey type = classes.CreateSubKey(progId))
        {
          type.SetValue("", extension + " file (" + name + ")");
          using (RegistryKey icon = type.CreateSubKey("DefaultIcon"))
            icon.SetValue("", "\"" + path + "\",0");
          using (RegistryKey command = type.CreateSubKey(@"shell\open\command"))
            command.SetValue("", "\"" + path + "\" \"%1\"");
        }
      }
      // tell the Explorer that associations changed
      SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
    }

    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const int SHCNF_IDLIST = 0;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
  }
}
