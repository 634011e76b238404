/*
 * Draws closed polylines as model lines on a sketch plane worked out from the points themselves. A
 * normal comes from the first non-collinear triple of a loop and becomes a Plane and then a
 * SketchPlane. Each consecutive pair of points, plus the closing pair, becomes a ModelLine. The
 * ids of the sketch plane and every line are gathered into one list for the caller, with the plane
 * id ahead of its lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class PolygonCreator
    {
        /// <summary>
        /// Length tolerance for degenerate normals and zero-length segments.
        /// </summary>
        private const double eps_ = 1.0e-9;

        public static SketchPlane CreateSketchPlane(Document doc, XYZ p, XYZ n)
        {
            Plane plane = PlaneUtils.CreatePlaneByNormalAndOrigin(n, p);

            if (plane != null)
            {
                return SketchPlane.Create(doc, plane);
            }

            return null;
        }

        public static SketchPlane CreateSketchPlane(Document doc, List<XYZ> loop)
        {
            if (loop.Count < 2) return null;

            XYZ p = loop[0];
            XYZ n = XYZ.Zero;

            // Scans consecutive triples until their cross product is non-negligible; e.g.
            // (0,0,0),(1,0,0),(1,1,0) gives (-1,0,0)×(0,-1,0) = (0,0,1).
            for (int i = 0; i < loop.Count - 2; i++)
            {
                XYZ p0 = loop[i];
                XYZ p1 = loop[i + 1];
                XYZ p2 = loop[i + 2];
                n = (p0 - p1).CrossProduct(p1 - p2);

                if (n.GetLength() >= eps_)
                {
                    break;
                }
                // With three or more points, reaching the last triple without a usable normal
                // means the loop lies on a line, which spans no plane.
                if (i == loop.Count - 3)
                {
                    // all points are collinear
                    return null;
                }
            }

            // A two-point loop gets here because the scan above never runs: any plane through the
            // segment is chosen, e.g. (0,0,0)-(1,0,0) crossed with BasisZ gives normal (0,-1,0),
            // while a vertical segment uses BasisY instead.
            if (n.GetLength() < eps_)
            {
                XYZ dn = (loop[1] - p);
                XYZ e = (Math.Abs(dn.X) + Math.Abs(dn.Y) > eps_ ?
                  XYZ.BasisZ : XYZ.BasisY);
                n = dn.CrossProduct(e).Normalize();
            }
            return CreateSketchPlane(doc, p, n.Normalize());
        }

        private static ModelLine CreateModelLine(Document doc,
          SketchPlane sketchPlane, XYZ p, XYZ q)
        {
            // Coincident consecutive points are skipped rather than passed to Line.CreateBound.
            if (p.DistanceTo(q) < eps_)
                return null;

            Line line = Line.CreateBound(p, q);

            // Family documents need FamilyCreate; project documents use Create.
            return (doc.IsFamilyDocument
              ? doc.FamilyCreate.NewModelCurve(line, sketchPlane)
              : doc.Create.NewModelCurve(line, sketchPlane)
            ) as ModelLine;
        }

        private static void DrawPlanarPolygon(Document doc,
          SketchPlane sketchPlane, List<XYZ> loop, ref List<ElementId> rval)
        {
            if (sketchPlane == null)
            {
                sketchPlane = CreateSketchPlane(doc, loop);
                if (sketchPlane != null)
                    rval.Add(sketchPlane.Id);
            }

            if (sketchPlane == null)
                return;

            XYZ firstPoint = null;
            XYZ prev = XYZ.Zero;

            foreach (XYZ p in loop)
            {
                if (firstPoint == null)
                    firstPoint = p;
                else
                {
                    ModelLine line = CreateModelLine(doc, sketchPlane, prev, p);
                    if (line != null)
                        rval.Add(line.Id);
                }
                prev = p;
            }

            // Closing segment from the last point back to the first.
            ModelLine l2 = CreateModelLine(doc, sketchPlane, prev, firstPoint);
            if (l2 != null)
                rval.Add(l2.Id);

            return;
        }

        public static List<ElementId> DrawPlanarPolygon(Document doc, List<XYZ> loop)
        {
            List<ElementId> rval = new List<ElementId>(1 + loop.Count);
            DrawPlanarPolygon(doc, null, loop, ref rval);
            return rval;
        }

        public static List<ElementId> DrawPlanarPolygons(Document doc, List<List<XYZ>> loops)
        {
            if (loops == null || loops.Count == 0) return null;

            // Every loop is drawn on the plane of the first loop; if that loop is degenerate,
            // nothing is drawn and null is returned.
            SketchPlane sketchPlane = CreateSketchPlane(doc, loops[0]);
            if (sketchPlane == null) return null;

            List<ElementId> rval = new
              List<ElementId>(1 + loops.Sum(loop => loops.Count));
            rval.Add(sketchPlane.Id);

            foreach (List<XYZ> loop in loops)
                DrawPlanarPolygon(doc, sketchPlane, loop, ref rval);

            return rval;
        }
    }
}
