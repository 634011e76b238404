// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application()
        {
        }

        public XYZ NewXYZ(double x, double y, double z) => new XYZ(x, y, z);

        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);

        public CurveArray NewCurveArray() => new CurveArray();

        public CurveArrArray NewCurveArrArray() => new CurveArrArray();

        public Options NewGeometryOptions() => new Options();
    }

    // Creates elements in a project (or family) document.
    public class ItemFactoryBase
    {
        internal ItemFactoryBase(Autodesk.Revit.DB.Document document)
        {
            Document = document;
        }

        internal Autodesk.Revit.DB.Document Document { get; }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            if (geometryCurve == null || sketchPlane == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("geometryCurve");
            return ModelCurve.Create(Document, geometryCurve, sketchPlane);
        }

        public ModelCurveArray NewModelCurveArray(CurveArray geometryCurveArray, SketchPlane sketchPlane)
        {
            var array = new ModelCurveArray();
            foreach (Curve curve in geometryCurveArray)
                array.Append(NewModelCurve(curve, sketchPlane));
            return array;
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document document) : base(document)
        {
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            return NewFamilyInstance(location, symbol, null, null, structuralType);
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            return NewFamilyInstance(location, symbol, null, level, structuralType);
        }

        // host side: an instance placed on the host element (a wall, ...)
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType)
        {
            return NewFamilyInstance(location, symbol, host, null, structuralType);
        }

        private FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            if (location == null || symbol == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(location == null ? "location" : "symbol");
            if (symbol.Document != Document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not in this document.");
            if (!symbol.IsActive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            return new FamilyInstance(symbol, location, level, host, structuralType);
        }
    }

    // Creates elements in a family document.
    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document)
        {
        }

        // Extrudes the profile from the sketch plane along its normal by extrusionEnd.
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            if (profile == null || profile.IsEmpty || sketchPlane == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile or the sketch plane is missing.");
            var loops = new List<CurveLoop>();
            foreach (CurveArray array in profile)
            {
                var curves = new List<Curve>();
                foreach (Curve curve in array)
                    curves.Add(curve);
                loops.Add(CurveLoop.Create(OrderedLoop(curves)));
            }
            XYZ normal = sketchPlane.GetPlane().Normal;
            Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(loops, end >= 0.0 ? normal : normal.Negate(), Math.Abs(end));
            return new Extrusion(Document, solid, isSolid, sketchPlane, end);
        }

        // Profiles may list their curves in any order and direction; they are chained end to start.
        private static IList<Curve> OrderedLoop(List<Curve> curves)
        {
            var ordered = new List<Curve>();
            var rest = new List<Curve>(curves);
            Curve current = rest[0];
            rest.RemoveAt(0);
            ordered.Add(current);
            while (rest.Count > 0)
            {
                XYZ end = current.GetEndPoint(1);
                Curve next = rest.FirstOrDefault(c => c.GetEndPoint(0).IsAlmostEqualTo(end, 1.0e-6));
                if (next == null)
                {
                    next = rest.FirstOrDefault(c => c.GetEndPoint(1).IsAlmostEqualTo(end, 1.0e-6));
                    if (next == null)
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is not closed.");
                    rest.Remove(next);
                    next = next.CreateReversed();
                }
                else
                {
                    rest.Remove(next);
                }
                ordered.Add(next);
                current = next;
            }
            return ordered;
        }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
        {
            return new ReferencePlane(Document, bubbleEnd, freeEnd, cutVec, pView);
        }
    }
}
