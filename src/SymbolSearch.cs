using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.SystemResources
{
    /// <summary>
    /// Finds where RAPID symbols are defined.
    /// </summary>
    public class SymbolSearch
    {
        /// <summary>
        /// Gets the name of the module of the task in which RECORD typeName is defined, or null.
        /// </summary>
        public static string FindDataTypeDefinition(string taskName, string typeName,
            Controllers.RapidDomain.SymbolSearchMethod method)
        {
            SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
            searchProperties.Method = Dcl.Rapid.SymbolSearchMethod.Simple;
            searchProperties.Recursive = true;
            searchProperties.Types = SymbolType.DECL_RECORD;
            Rapid rapid = new Rapid();
            RobSymbolDynamic[] records = rapid.SearchSymbolsAndGetProperties(searchProperties,
                String.Empty, typeName, DclBase.ControllerUrl + "/RAPID/" + taskName);
            rapid.Dispose();
            if (records.Length == 0)
            {
                return null;
            }
            string[] path = records[0].Url.Split('/');
            return path[path.Length - 2];
        }
    }
}
