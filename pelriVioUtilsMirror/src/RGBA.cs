/*
 * Holds a colour as four settable byte channels; the full constructor leaves Alpha at 0 unless one
 * is given.
 */
namespace pelriVio.UtilsMirror
{
    public class RGBA
    {
        public RGBA() { }

        public RGBA(byte red, byte green, byte blue, byte alpha = 0)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public byte Alpha { get; set; }
    }
}
