/*
 * Holds the shared generator instances in two lists. The structure-based list holds generators
 * that need only the column schema. The data-based list holds CaseBlockGenerator and
 * TableDataScriptGenerator, which read the result rows. Instance creates one manager lazily, and
 * the getters hand out the lists themselves. Settings changed on a generator therefore stay on
 * that object for every caller using the same manager.
 */
using System.Collections.Generic;

namespace SqlScriptCreator.Generators
{
    public class ScriptGeneratorManager
    {

        private static ScriptGeneratorManager _instance;

        private List<IScriptGenerator> _tableStructureBasedScripts;
        private List<IScriptGenerator> _tableDataBasedScripts;

        /// <summary>
        /// The constructor is public, so separate managers with their own generator objects can
        /// exist beside Instance. The order of the Add calls sets each list's order.
        /// </summary>
        public ScriptGeneratorManager()
        {
            _tableStructureBasedScripts = new List<IScriptGenerator>();
            _tableStructureBasedScripts.Add(new CursorGenerator());
            _tableStructureBasedScripts.Add(new InsertTableVariableGenerator());
            _tableStructureBasedScripts.Add(new InsertTempTableGenerator());
            _tableStructureBasedScripts.Add(new SelectRowIntoVariablesGenerator());
            _tableStructureBasedScripts.Add(new TableFunctionGenerator());
            _tableDataBasedScripts = new List<IScriptGenerator>();
            _tableDataBasedScripts.Add(new CaseBlockGenerator());
            _tableDataBasedScripts.Add(new TableDataScriptGenerator());
        }

        /// <summary>
        /// Created on first access and reused on every later call.
        /// </summary>
        public static ScriptGeneratorManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScriptGeneratorManager();
                }
                return _instance;
            }
        }
        public List<IScriptGenerator> TableStructureBasedScripts
        {
            get { return _tableStructureBasedScripts; }
           
        }
        public List<IScriptGenerator> TableDataBasedScripts
        {
            get { return _tableDataBasedScripts; }
        }

    }
}
