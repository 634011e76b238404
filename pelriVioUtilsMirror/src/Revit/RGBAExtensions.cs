/*
 * Converts an RGBA value into Revit color types, either dropping alpha or keeping it.
 */
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Extension methods for RGBA
    /// </summary>
    public static class RGBAExtensions
    {
        /// <summary>
        /// Ignoring Alpha
        /// </summary>
        public static Autodesk.Revit.DB.Color ToColor(this RGBA c)
             => new Autodesk.Revit.DB.Color(c.Red, c.Green, c.Blue);

        /// <summary>
        /// Alpha is handed over unchanged as the transparency argument.
        /// </summary>
        public static Autodesk.Revit.DB.ColorWithTransparency ToColorWithTransparency(this RGBA c)
            => new Autodesk.Revit.DB.ColorWithTransparency(c.Red, c.Green, c.Blue, c.Alpha);
    }
}
