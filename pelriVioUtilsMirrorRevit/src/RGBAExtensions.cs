using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General;

namespace pelriVio.UtilsMirror.Revit {
  public static class RGBAExtensions
  {
    /// <summary>
    /// Alpha is dropped because Color holds only red, green and blue.
    /// </summary>
    public static Color ToColor(this RGBA c) {
      return new Color(c.Red, c.Green, c.Blue);
    }

    /// <summary>
    /// Each channel, including alpha, is cast to uint for the constructor.
    /// </summary>
    public static ColorWithTransparency ToColorWithTransparency(this RGBA c) {
      return new ColorWithTransparency((uint)c.Red, (uint)c.Green, (uint)c.Blue, (uint)c.Alpha);
    }
  }
}
