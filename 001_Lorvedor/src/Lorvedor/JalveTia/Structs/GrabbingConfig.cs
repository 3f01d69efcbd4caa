/*
 * Holds a single file name for grabbing, which is null by default.
 */
namespace Lorvedor.JalveTia.Structs
{
    public struct GrabbingConfig
    {
        public string filename;
    }
}
