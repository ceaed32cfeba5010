/*
 * Builds a four-column schema and two result rows by hand, shaped like a data reader's schema
 * table and a filled result table. It then prints a heading and the script of every generator the
 * manager offers. Structure-based generators get the query and schema; data-based ones also get
 * the rows.
 */
using System;
using System.Data;
using SqlScriptCreator.Generators;

namespace SqlScriptCreator.Example
{
    /// <summary>
    /// Plays the library's caller: hands in a result schema and result rows, as a data reader gives
    /// them, and prints every offered generator's script.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string query = "SELECT Id, Title, Created, Active FROM Books";

            // One schema row per result column, in the SELECT list's order, giving size, type name
            // and column name.
            DataTable dtParameters = new DataTable();
            dtParameters.Columns.Add("ColumnSize", typeof(int));
            dtParameters.Columns.Add("DataTypeName", typeof(string));
            dtParameters.Columns.Add("BaseColumnName", typeof(string));
            dtParameters.Rows.Add(4, "int", "Id");
            dtParameters.Rows.Add(50, "nvarchar", "Title");
            dtParameters.Rows.Add(8, "datetime", "Created");
            dtParameters.Rows.Add(1, "bit", "Active");

            DataTable dtQueryResult = new DataTable();
            dtQueryResult.Columns.Add("Id", typeof(int));
            dtQueryResult.Columns.Add("Title", typeof(string));
            dtQueryResult.Columns.Add("Created", typeof(DateTime));
            dtQueryResult.Columns.Add("Active", typeof(bool));
            dtQueryResult.Rows.Add(1, "Peter's Book", new DateTime(2024, 5, 1), true);
            // DBNull stands for a SQL NULL in the second row's Created value.
            dtQueryResult.Rows.Add(2, "Atlas", DBNull.Value, false);

            // The shared Instance is used here, where the tests build a manager of their own.
            ScriptGeneratorManager manager = ScriptGeneratorManager.Instance;
            // The case block's script stays empty until its WHEN column is set.
            ((CaseBlockGenerator)manager.TableDataBasedScripts[0]).WhenColumnName = "Id";

            foreach (IScriptGenerator generator in manager.TableStructureBasedScripts)
            {
                Console.WriteLine("-- " + generator);
                // Passes null for the rows, since these scripts are built from the query and
                // schema alone.
                Console.WriteLine(generator.generateScript(query, null, dtParameters));
            }
            foreach (IScriptGenerator generator in manager.TableDataBasedScripts)
            {
                Console.WriteLine("-- " + generator);
                Console.WriteLine(generator.generateScript(query, dtQueryResult, dtParameters));
            }
        }
    }
}
