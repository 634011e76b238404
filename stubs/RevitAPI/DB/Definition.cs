// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    public abstract class Definition
    {
        protected Definition(string name, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
        {
            Name = name;
            ParameterType = parameterType;
            ParameterGroup = parameterGroup;
        }

        public string Name { get; internal set; }

        public ParameterType ParameterType { get; internal set; }

        public BuiltInParameterGroup ParameterGroup { get; internal set; }

    }

    // A definition inside a document: a built-in parameter, or a project/family parameter held by a
    // ParameterElement (Id is then that element's id).
    public class InternalDefinition : Definition
    {
        // host side: the definition of a built-in parameter, to put it on elements
        public InternalDefinition(BuiltInParameter builtInParameter, string name, ParameterType parameterType)
            : base(name, parameterType, BuiltInParameterGroup.INVALID)
        {
            BuiltInParameter = builtInParameter;
            Id = new ElementId(builtInParameter);
        }

        internal InternalDefinition(ElementId id, string name, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
            : base(name, parameterType, parameterGroup)
        {
            BuiltInParameter = BuiltInParameter.INVALID;
            Id = id;
        }

        public BuiltInParameter BuiltInParameter { get; }

        public ElementId Id { get; internal set; }

        public bool VariesAcrossGroups { get; internal set; }

        public void SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups)
        {
            bool old = VariesAcrossGroups;
            document.RecordChange(() => VariesAcrossGroups = old);
            VariesAcrossGroups = allowVaryBetweenGroups;
        }
    }

    // A definition of the shared parameter file.
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType parameterType, Guid guid, DefinitionGroup ownerGroup, bool visible, string description, bool userModifiable)
            : base(name, parameterType, BuiltInParameterGroup.INVALID)
        {
            GUID = guid;
            OwnerGroup = ownerGroup;
            Visible = visible;
            Description = description ?? "";
            UserModifiable = userModifiable;
        }

        public Guid GUID { get; }

        /// <summary>
        /// OwnerGroup, Visible and UserModifiable are internal in this stub, so add-ins cannot read
        /// them, unlike Revit, where ExternalDefinition exposes them as public properties.
        /// </summary>
        internal DefinitionGroup OwnerGroup { get; }

        internal bool Visible { get; }

        public string Description { get; }

        internal bool UserModifiable { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }

        public ParameterType Type { get; set; }

        public Guid GUID { get; set; } = Guid.Empty;

        public bool Visible { get; set; } = true;

        public string Description { get; set; } = "";

        public bool UserModifiable { get; set; } = true;
    }
}
