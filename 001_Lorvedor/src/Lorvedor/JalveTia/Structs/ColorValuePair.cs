/*
 * Pairs a numeric value with an RGB color held as three bytes.
 */
namespace Lorvedor.JalveTia.Structs
{
    public struct ColorValuePair
    {
        public double value;
        public byte r;
        public byte g;
        public byte b;
    }
}
