/*
 * Generates a script that declares one variable per schema column whose type may be a local
 * variable. It then emits a SELECT TOP 1 list assigning each column to its variable, followed by
 * the query text. text, ntext and image columns are left out entirely rather than remapped.
 * Variable names are "@" + VariablePrefix + BaseColumnName + VariableSuffix.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    public class SelectRowIntoVariablesGenerator : IScriptGenerator
    {

        private string variablePrefix;

        [Category("Variable settings"), Description("Characters that will be prepended to every generated variable.")]
        public string VariablePrefix
        {
            get { return variablePrefix; }
            set { variablePrefix = value; }
        }

        private string variableSuffix;

        [Category("Variable settings"), Description("Characters that will be appended to every generated variable.")]
        public string VariableSuffix
        {
            get { return variableSuffix; }
            set { variableSuffix = value; }
        }

        public override string ToString()
        {
            return "Select one row into variables";
        }

        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] columnNames = new string[dtParameters.Rows.Count];
            string[] variableNames = new string[dtParameters.Rows.Count];
            // idx counts only the kept columns, so array slots from idx onward stay null and are
            // never read.
            int idx = 0;
            foreach (DataRow dr in dtParameters.Rows)
            {
                int columnSize = Convert.ToInt32(dr["ColumnSize"]);
                string dataTypeName = dr["DataTypeName"].ToString();
                string baseColumnName = dr["BaseColumnName"].ToString();

                // A skipped column gets neither a DECLARE nor an assignment.
                if (SqlTools.isValidForLocalVariable(dataTypeName))
                {
                    columnNames[idx] = baseColumnName;
                    variableNames[idx] = "@" + VariablePrefix + baseColumnName + VariableSuffix;
                    sb.AppendLine("DECLARE " + variableNames[idx] + " " + SqlTools.getDatatypeExpression(dataTypeName, columnSize));
                    idx++;
                }


            }
            sb.AppendLine("");
            sb.AppendLine("SELECT TOP 1");
            for (int i = 0; i < idx; i++)
            {
                // Example: schema columns a, b (ntext) and c give idx 2, producing "@a = a," and
                // then "@c = c" with no comma after the last.
                sb.AppendLine("\t" + variableNames[i] + " = " + columnNames[i] + (i + 1 < idx ? "," : ""));
            }
            sb.AppendLine("-- TODO: merge the two SELECT operations");
            // The query text follows the assignment list verbatim.
            sb.AppendLine(query);
            sb.AppendLine("");
            return sb.ToString();
        }
    }
}
