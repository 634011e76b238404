using System;
using System.Linq;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    /// <summary>
    /// One-letter codes that form the first field of a serialized shared definition.
    /// </summary>
    internal class ParameterDefinitionTypeHelper
    {
        internal static ParameterDefinitionType FromString(string s)
        {
            switch (s)
            {
                case "B":
                    return ParameterDefinitionType.BuiltInParameter;
                case "R":
                    return ParameterDefinitionType.SharedParameterReadOnly;
                case "W":
                    return ParameterDefinitionType.SharedParameterWrite;
                // Any unknown code, including "C", falls back to SharedParameterCreate.
                default:
                    return ParameterDefinitionType.SharedParameterCreate;
            }
        }

        internal static string ToString(ParameterDefinitionType p)
        {
            switch (p)
            {
                case Revit.DataStorage.SharedParameters.SharedParamsMapper.ParameterDefinitionType.BuiltInParameter:
                    return "B";
                case Revit.DataStorage.SharedParameters.SharedParamsMapper.ParameterDefinitionType.SharedParameterReadOnly:
                    return "R";
                case Revit.DataStorage.SharedParameters.SharedParamsMapper.ParameterDefinitionType.SharedParameterWrite:
                    return "W";
                default:
                    return "C";
            }
        }
    }

    /// <summary>
    /// A ParameterDefinition is a string representation of a shared parameter ("shared") or a builtin parameter. 
    /// It may be created from a BuiltInParameter or a ParamEntity or Id, Name, Group, Parametertype. 
    /// GetParameter is a convenience method to find parameters of elements or forms.
    /// </summary>
    public class ParameterDefinition
    {
        private ParameterDefinition()
        { }

        /// <summary>
        /// Create definition of a BuiltInParameter
        /// </summary>
        /// <param name="builtinParameter"></param>
        public ParameterDefinition(BuiltInParameter builtinParameter)
        {
            IParameterLocator l;
            // Only built-in parameters registered in ParameterLocatorService can be used here.
            // Others throw.
            if (!ParameterLocatorService.TryGetLocator(builtinParameter, out l))
                throw new Exception(string.Format("no locator found for builtin parameter {0}", builtinParameter));
            Name = l.Name;
            Group = l.Group ?? string.Empty;
            Id = l.Id;
            Type = ParameterDefinitionType.BuiltInParameter;
        }

        /// <summary>
        /// Create definition of a shared parameter on writing
        /// </summary>
        /// <param name="entity"></param>
        public ParameterDefinition(ParamEntity entity)
        {
            Name = entity.Name;
            Group = entity.GroupName;
            Id = entity.Guid.ToString();
            Type = ParameterDefinitionType.SharedParameterCreate;
        }

        /// <summary>
        /// Create definition of specific attributes of a parameter. 
        /// </summary>
        /// <param name="group"></param>
        /// <param name="name"></param>
        /// <param name="id"></param>
        public ParameterDefinition(string group, string name, string id, ParameterDefinitionType type)
        {
            Name = name;
            Group = group;
            Id = id;
            Type = type;
        }

        /// <summary>
        /// Create definition of specific attributes of a parameter. 
        /// </summary>
        /// <param name="group"></param>
        /// <param name="name"></param>
        /// <param name="parameterType"></param>
        public ParameterDefinition(string group, string name, ParameterType parameterType, ParameterDefinitionType type)
        {
            Name = name;
            Group = group;
            // The Id is derived by GuidGenerator from group, name and parameter type instead of
            // being passed in.
            Id = GuidGenerator.getGuid(group, name, parameterType).ToString();
            Type = type;
        }

        /// <summary>
        /// true, iff a shared parameter.
        /// </summary>
        public bool IsShared { get { return Type != ParameterDefinitionType.BuiltInParameter; } }

        /// <summary>
        /// Guid as string. Maybe empty when there is no Guid available. 
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// Group name of the parameter. 
        /// </summary>
        public string Group { get; }
        /// <summary>
        /// Parameter name. 
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Type of Mapping (Builtin, SharedRead, SharedWrite, SharedWrite with creation if not exists).
        /// </summary>
        public ParameterDefinitionType Type { get; set; }


        /// <summary>
        /// The shared form is "Type:Name:Group:Id". The built-in form is the Id alone, e.g.
        /// "B:1001". Name and Group must not contain ':', or TryParse will not find exactly four
        /// parts.
        /// </summary>
        public override string ToString()
        {
            if (IsShared)
                return ParameterDefinitionTypeHelper.ToString(Type) + ":" + Name + ":" + Group + ":" + Id;
            else
                return Id;
        }

        public static bool TryParse(string input, out ParameterDefinition definition)
        {
            var parts = input?.Split(':');
            // The field order is type, name, group, id. The constructor takes group before name,
            // hence parts[2] before parts[1].
            if (parts?.Length == 4)
            {
                ParameterDefinitionType type = ParameterDefinitionTypeHelper.FromString(parts[0]);
                definition = new ParameterDefinition(parts[2], parts[1], parts[3], type);
                return true;
            }
            else
            {
                IParameterLocator locator;
                // Any other input is treated as an encoded built-in id. Unknown ids return false
                // with a null definition.
                if (ParameterLocatorService.TryGetLocator(input, out locator))
                {
                    definition = new ParameterDefinition(locator.Group, locator.Name, locator.Id, ParameterDefinitionType.BuiltInParameter);
                    return true;
                }
            }
            definition = null;
            return false;
        }

        /// <summary>
        /// A shallow copy is enough because the members are strings and an enum. Changing Type on
        /// the clone leaves the original unchanged.
        /// </summary>
        public ParameterDefinition Clone()
        {
            return MemberwiseClone() as ParameterDefinition;
        }
    }
}
