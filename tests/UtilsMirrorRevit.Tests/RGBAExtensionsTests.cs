/*
 * Checks that RGBA converts to a Revit Color, dropping alpha, and to a ColorWithTransparency,
 * where alpha is kept unchanged as the transparency.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace UtilsMirrorRevit.Tests
{
    public class RGBAExtensionsTests
    {
        [Fact]
        public void ToColor_DropsAlpha_ToColorWithTransparency_KeepsIt()
        {
            // Alpha 128 is mid-range, so a flipped scale would show up as 127.
            var rgba = new RGBA(10, 20, 250, 128);
            Color color = rgba.ToColor();
            Assert.Equal(new byte[] { 10, 20, 250 }, new[] { color.Red, color.Green, color.Blue });
            ColorWithTransparency withAlpha = rgba.ToColorWithTransparency();
            Assert.Equal(new uint[] { 10, 20, 250, 128 }, new[] { withAlpha.Red, withAlpha.Green, withAlpha.Blue, withAlpha.Transparency });
        }
    }
}
