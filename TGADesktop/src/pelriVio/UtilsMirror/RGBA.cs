/*
 * Colour holder with four byte channels. Alpha defaults to 0 when omitted, and the empty
 * constructor leaves every channel at 0.
 */
namespace pelriVio.UtilsMirror
{
    public class RGBA
    {
        public RGBA() {

        }
        public RGBA(byte red, byte green, byte blue, byte alpha = 0){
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
