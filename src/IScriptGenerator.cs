/*
 * Contract for every generator: turn a query, its result rows and its column schema into script
 * text.
 */
using System.Data;

namespace SqlScriptCreator.Generators
{
    public interface IScriptGenerator
    {
        string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters);
    }
}
