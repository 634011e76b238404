// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    // The stand-in's own family file: XML holding the owner family, family parameters and types,
    // and the family's elements (connectors, forms, model curves, texts, ...) with their
    // parameters. SaveAs writes it, LoadFamily and EditFamily read it.
    internal static class FamilyFile
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        internal static XElement Write(Document familyDocument)
        {
            Family owner = familyDocument.OwnerFamily;
            var root = new XElement("RevitFamily",
                new XAttribute("category", owner.FamilyCategory?.Id.IntegerValue ?? (int)BuiltInCategory.OST_GenericModel),
                WriteParameters(owner));
            FamilyManager manager = familyDocument.FamilyManager;
            foreach (FamilyParameter parameter in manager.GetParameters())
                root.Add(new XElement("FamilyParameter",
                    new XAttribute("name", parameter.Definition.Name),
                    new XAttribute("type", parameter.Definition.ParameterType),
                    new XAttribute("group", parameter.Definition.ParameterGroup),
                    new XAttribute("instance", parameter.IsInstance),
                    new XAttribute("guid", parameter.GUID)));
            foreach (FamilyType type in manager.Types)
                root.Add(new XElement("FamilyType", new XAttribute("name", type.Name),
                    type.values.Select(v => new XElement("Value", new XAttribute("parameter", v.Key.Definition.Name), ValueText(v.Value)))));
            foreach (Element element in familyDocument.Elements.OrderBy(e => e.Id.IntegerValue))
            {
                XElement written = WriteElement(element);
                if (written != null)
                {
                    written.Add(WriteParameters(element));
                    root.Add(written);
                }
            }
            return root;
        }

        private static XElement WriteElement(Element element)
        {
            switch (element)
            {
                case ConnectorElement connector:
                    return new XElement("Connector",
                        new XAttribute("domain", connector.Domain), new XAttribute("shape", connector.Shape),
                        new XAttribute("radius", Text(connector.Radius)), new XAttribute("width", Text(connector.Width)), new XAttribute("height", Text(connector.Height)),
                        TransformElement(connector.CoordinateSystem));
                case GenericForm form:
                    return new XElement("Form", new XAttribute("solid", form.IsSolid),
                        form.geometry.OfType<Solid>().SelectMany(s => s.FaceList).Select(f => new XElement("Face", f.boundary.Select(p => new XElement("P", Text(p))))));
                case CurveElement curve:
                    return new XElement("ModelCurve", CurveElementOf(curve.GeometryCurve), PlaneElement(curve.SketchPlane.GetPlane()));
                case TextElement text:
                    return new XElement("Text", new XAttribute("text", text.Text));
                case SpatialElementCalculationPoint point:
                    return new XElement("CalculationPoint", new XAttribute("position", Text(point.Position)));
                case ReferencePlane plane:
                    return new XElement("ReferencePlane", new XAttribute("bubbleEnd", Text(plane.BubbleEnd)), new XAttribute("freeEnd", Text(plane.FreeEnd)),
                        new XAttribute("cut", Text(plane.Normal.CrossProduct(plane.Direction))));
                // Elements of any other kind are left out of the file, along with their
                // parameters. A family saved by Revit keeps all of its elements.
                default:
                    return null;
            }
        }

        private static IEnumerable<XElement> WriteParameters(Element element)
        {
            foreach (Parameter parameter in element.ownParameters)
            {
                var written = new XElement("Parameter",
                    new XAttribute("name", parameter.Definition.Name),
                    new XAttribute("type", parameter.Definition.ParameterType),
                    new XAttribute("builtIn", (int)((parameter.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID)),
                    new XAttribute("guid", parameter.IsShared ? parameter.GUID : Guid.Empty),
                    new XAttribute("readOnly", parameter.IsReadOnly));
                FamilyParameter associated = element.Document.FamilyManager?.GetParameters().FirstOrDefault(f => f.AssociatedParameters.Contains(parameter));
                if (associated != null)
                    written.Add(new XAttribute("familyParameter", associated.Definition.Name));
                if (parameter.HasValue)
                    written.Add(ValueText(parameter.Value));
                yield return written;
            }
        }

        // Reads the content into an empty family document.
        internal static void Read(XElement root, Document familyDocument)
        {
            familyDocument.Loading = true;
            try
            {
                Family owner = familyDocument.OwnerFamily;
                owner.FamilyCategory = familyDocument.Settings.Categories.Find(new ElementId((int)root.Attribute("category")));
                owner.Category = owner.FamilyCategory;
                FamilyManager manager = familyDocument.FamilyManager;
                var byName = new Dictionary<string, FamilyParameter>();
                foreach (XElement parameter in root.Elements("FamilyParameter"))
                {
                    string name = (string)parameter.Attribute("name");
                    var type = (ParameterType)Enum.Parse(typeof(ParameterType), (string)parameter.Attribute("type"));
                    var group = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), (string)parameter.Attribute("group"));
                    bool instance = (bool)parameter.Attribute("instance");
                    var guid = new Guid((string)parameter.Attribute("guid"));
                    // Built-in ones are there from the document's start.
                    FamilyParameter added = manager.get_Parameter(name) ?? (guid == Guid.Empty
                        ? manager.AddParameter(name, group, type, instance)
                        : manager.AddParameter(new ExternalDefinition(name, type, guid, null, true, "", true), group, instance));
                    byName[name] = added;
                }
                foreach (XElement type in root.Elements("FamilyType"))
                {
                    FamilyType added = manager.NewType((string)type.Attribute("name"));
                    foreach (XElement value in type.Elements("Value"))
                    {
                        FamilyParameter parameter;
                        if (byName.TryGetValue((string)value.Attribute("parameter"), out parameter))
                            added.values[parameter] = ParseValue(value);
                    }
                }
                ReadParameters(root, owner);
                foreach (XElement element in root.Elements())
                {
                    Element read = ReadElement(element, familyDocument);
                    if (read != null)
                        ReadParameters(element, read);
                }
            }
            finally
            {
                familyDocument.Loading = false;
            }
        }

        private static Element ReadElement(XElement element, Document document)
        {
            switch (element.Name.LocalName)
            {
                case "Connector":
                    return new ConnectorElement(document,
                        (Domain)Enum.Parse(typeof(Domain), (string)element.Attribute("domain")),
                        (ConnectorProfileType)Enum.Parse(typeof(ConnectorProfileType), (string)element.Attribute("shape")),
                        ReadTransform(element.Element("Transform")),
                        Number(element, "radius"), Number(element, "width"), Number(element, "height"));
                case "Form":
                    var solid = new Solid(element.Elements("Face").Select(f => (Face)new PlanarFace(f.Elements("P").Select(p => Point(p.Value)).ToList(), null)));
                    return FreeFormElement.Read(document, solid, (bool)element.Attribute("solid"));
                case "ModelCurve":
                    return ModelCurve.Create(document, ReadCurve(element.Element("Curve")), SketchPlane.Create(document, ReadPlane(element.Element("Plane"))));
                case "Text":
                    return new TextElement(document, (string)element.Attribute("text"));
                case "CalculationPoint":
                    return new SpatialElementCalculationPoint(document, Point((string)element.Attribute("position")));
                case "ReferencePlane":
                    return new ReferencePlane(document, Point((string)element.Attribute("bubbleEnd")), Point((string)element.Attribute("freeEnd")), Point((string)element.Attribute("cut")), null);
                default:
                    return null;
            }
        }

        private static void ReadParameters(XElement element, Element target)
        {
            foreach (XElement parameter in element.Elements("Parameter"))
            {
                string name = (string)parameter.Attribute("name");
                var type = (ParameterType)Enum.Parse(typeof(ParameterType), (string)parameter.Attribute("type"));
                var builtIn = (BuiltInParameter)(int)parameter.Attribute("builtIn");
                var guid = new Guid((string)parameter.Attribute("guid"));
                Definition definition = guid != Guid.Empty
                    ? new ExternalDefinition(name, type, guid, null, true, "", true)
                    : (Definition)new InternalDefinition(builtIn, name, type);
                Parameter existing = builtIn != BuiltInParameter.INVALID ? target.get_Parameter(builtIn) : null;
                object value = parameter.IsEmpty ? null : ParseValue(parameter);
                if (existing != null)
                    existing.InitValue(value);
                else
                    existing = target.AddParameter(definition, (bool)parameter.Attribute("readOnly"), value);
                string associated = (string)parameter.Attribute("familyParameter");
                if (associated != null)
                    target.Document.FamilyManager.get_Parameter(associated)?.AssociatedParameters.Add(existing);
            }
        }

        private static XElement ValueText(object value)
        {
            switch (value)
            {
                case double d: return new XElement("Double", Text(d));
                case int i: return new XElement("Integer", i);
                case ElementId id: return new XElement("ElementId", id.IntegerValue);
                default: return new XElement("String", value as string ?? "");
            }
        }

        private static object ParseValue(XElement holder)
        {
            XElement value = holder.Elements().FirstOrDefault(e => e.Name != "Parameter");
            if (value == null)
                return null;
            switch (value.Name.LocalName)
            {
                case "Double": return double.Parse(value.Value, Invariant);
                case "Integer": return int.Parse(value.Value, Invariant);
                case "ElementId": return new ElementId(int.Parse(value.Value, Invariant));
                default: return value.Value;
            }
        }

        private static XElement TransformElement(Transform t)
        {
            return new XElement("Transform", new XAttribute("origin", Text(t.Origin)), new XAttribute("x", Text(t.BasisX)), new XAttribute("y", Text(t.BasisY)), new XAttribute("z", Text(t.BasisZ)));
        }

        private static Transform ReadTransform(XElement element)
        {
            Transform t = Transform.Identity;
            t.Origin = Point((string)element.Attribute("origin"));
            t.BasisX = Point((string)element.Attribute("x"));
            t.BasisY = Point((string)element.Attribute("y"));
            t.BasisZ = Point((string)element.Attribute("z"));
            return t;
        }

        private static XElement CurveElementOf(Curve curve)
        {
            if (curve is Arc arc)
                return new XElement("Curve", new XAttribute("kind", "Arc"), new XAttribute("center", Text(arc.Center)), new XAttribute("radius", Text(arc.Radius)),
                    new XAttribute("x", Text(arc.XDirection)), new XAttribute("y", Text(arc.YDirection)),
                    new XAttribute("start", Text(arc.GetEndParameter(0))), new XAttribute("end", Text(arc.GetEndParameter(1))));
            // Any curve that is not an arc, such as an ellipse or a spline, is written as a
            // straight line between its end points. It therefore reloads as a line, which does not
            // happen with a family file saved by Revit.
            return new XElement("Curve", new XAttribute("kind", "Line"), new XAttribute("start", Text(curve.GetEndPoint(0))), new XAttribute("end", Text(curve.GetEndPoint(1))));
        }

        private static Curve ReadCurve(XElement element)
        {
            if ((string)element.Attribute("kind") == "Arc")
                return Arc.Create(Point((string)element.Attribute("center")), Number(element, "radius"), Number(element, "start"), Number(element, "end"),
                    Point((string)element.Attribute("x")), Point((string)element.Attribute("y")));
            return Line.CreateBound(Point((string)element.Attribute("start")), Point((string)element.Attribute("end")));
        }

        private static XElement PlaneElement(Plane plane)
        {
            return new XElement("Plane", new XAttribute("origin", Text(plane.Origin)), new XAttribute("x", Text(plane.XVec)), new XAttribute("y", Text(plane.YVec)));
        }

        private static Plane ReadPlane(XElement element)
        {
            return Plane.CreateByOriginAndBasis(Point((string)element.Attribute("origin")), Point((string)element.Attribute("x")), Point((string)element.Attribute("y")));
        }

        private static string Text(double value) => value.ToString("R", Invariant);

        private static string Text(XYZ point) => Text(point.X) + " " + Text(point.Y) + " " + Text(point.Z);

        private static double Number(XElement element, string attribute) => double.Parse((string)element.Attribute(attribute), Invariant);

        private static XYZ Point(string text)
        {
            string[] parts = text.Split(' ');
            return new XYZ(double.Parse(parts[0], Invariant), double.Parse(parts[1], Invariant), double.Parse(parts[2], Invariant));
        }
    }
}
