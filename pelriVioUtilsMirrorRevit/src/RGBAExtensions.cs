/*
 * Converts an RGBA either to a Revit Color, dropping Alpha, or to a ColorWithTransparency, passing
 * Alpha as the fourth argument.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General;

namespace pelriVio.UtilsMirror.Revit {
  public static class RGBAExtensions
  {
    public static Color ToColor(this RGBA c) {
      return new Color(c.Red, c.Green, c.Blue);
    }

    public static ColorWithTransparency ToColorWithTransparency(this RGBA c) {
      return new ColorWithTransparency(c.Red, c.Green, c.Blue, c.Alpha);
    }
  }
}
