using System;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public static partial class ParamDefinitions
    {

        #region Static fields & properties
        internal static Dictionary<string, ParamEntity> paramEntitiesByName = new Dictionary<string, ParamEntity>();
        /// <summary>
        /// Keys here are lower-case names, so lookups ignoring case go through this map.
        /// </summary>
        private static Dictionary<string, ParamEntity> paramEntitiesByNameLower = new Dictionary<string, ParamEntity>();
        private static Dictionary<Guid, ParamEntity> paramEntitiesByGuid = new Dictionary<Guid, ParamEntity>();
        /// <summary>
        /// Keys and Entities are live views of paramEntitiesByName's keys and values, not copies,
        /// so later registrations show up in them without rereading.
        /// </summary>
        public static IReadOnlyCollection<string> Keys => paramEntitiesByName.Keys;
        public static IReadOnlyCollection<ParamEntity> Entities => paramEntitiesByName.Values;
        #endregion
    }
}
