// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    // A room or space; its name and number are its ROOM_NAME and ROOM_NUMBER parameters.
    public abstract class SpatialElement : Element
    {
        protected SpatialElement(Document document, BuiltInCategory category, string name, string number) : base(document)
        {
            Category = document.Settings.Categories.get_Item(category);
            AddParameter(new InternalDefinition(BuiltInParameter.ROOM_NAME, "Name", ParameterType.Text), false, name ?? "");
            AddParameter(new InternalDefinition(BuiltInParameter.ROOM_NUMBER, "Number", ParameterType.Text), false, number ?? "");
        }

        public override string Name
        {
            get => get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
            set => get_Parameter(BuiltInParameter.ROOM_NAME).Set(value);
        }

        public string Number
        {
            get => get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString();
            set => get_Parameter(BuiltInParameter.ROOM_NUMBER).Set(value);
        }
    }

    // The point of a family from which rooms and spaces are found.
    public class SpatialElementCalculationPoint : Element
    {
        internal SpatialElementCalculationPoint(Document familyDocument, XYZ position) : base(familyDocument)
        {
            Location = new LocationPoint(position) { Owner = this };
        }

        public XYZ Position
        {
            get => ((LocationPoint)Location).Point;
            set => ((LocationPoint)Location).Point = value;
        }
    }
}
