/*
 * Static checks that return null when the input is acceptable, or otherwise an error message
 * ending with the offending path.
 */
using ZalneDex;
using System.IO;

namespace Lorvedor.Settings
{
    public static class Validation
    {
        public static string filenameValidation(string filename)
        {
            // Null means no error, so every filename passes.
            return null;
        }

        public static string fileExistsValidation(string filename)
        {
            if (File.Exists(filename)) return null;
            return "File does not exist:" + Utils.nl + filename;
        }

        public static string pathExists(string path)
        {
            if (Directory.Exists(path)) return null;
            return "Directory doesn't exist" + Utils.nl + path;
        }
    }
}
