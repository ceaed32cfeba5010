/*
 * Generates a T-SQL script that declares one local variable per column described in dtParameters
 * and opens a cursor over the given query. The script fetches each row into those variables,
 * PRINTs the values joined by two spaces, and then closes and deallocates the cursor. Each
 * variable's type and size come from the schema row's DataTypeName and ColumnSize, mapped through
 * SqlTools. Variable names are "@" + VariablePrefix + BaseColumnName + VariableSuffix.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    /// <summary>
    /// Generates cursor code for SQL Server.
    /// </summary>
    [DefaultProperty("CursorName")]
    public class CursorGenerator : IScriptGenerator
    {
        /// <summary>
        /// Pasted raw into DECLARE, OPEN, FETCH, CLOSE and DEALLOCATE, so it must be a valid cursor
        /// identifier.
        /// </summary>
        private string _cursorName = "curQuery";
        /// <summary>
        /// A null prefix or suffix concatenates as an empty string in C#.
        /// </summary>
        private string _variablePrefix;
        private string _variableSuffix;

        [Category("Cursor settings"), Description("The name of the generated cursor.")]
        public string CursorName
        {
            get { return _cursorName; }
            set { _cursorName = value; }
        }

        [Category("Cursor settings"), Description("Characters that will be prepended to every generated variable.")]
        public string VariablePrefix
        {
            get { return _variablePrefix; }
            set { _variablePrefix = value; }
        }

        [Category("Cursor settings"), Description("Characters that will be appended to every generated variable.")]
        public string VariableSuffix
        {
            get { return _variableSuffix; }
            set { _variableSuffix = value; }
        }

        public override string ToString()
        {
            return "Cursor iteration with print";
        }

        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            // One entry per schema row, so the FETCH INTO list matches the cursor's columns.
            string[] variableNames = new string[dtParameters.Rows.Count];
            string[] printVariableNames = new string[dtParameters.Rows.Count];
            int idx = 0;
            foreach (DataRow dr in dtParameters.Rows)
            {
                int columnSize = Convert.ToInt32(dr["ColumnSize"]);
                string dataTypeName = dr["DataTypeName"].ToString();
                string baseColumnName = dr["BaseColumnName"].ToString();

                // text, ntext and image cannot be local variables, so they are fetched into
                // VARCHAR(MAX), NVARCHAR(MAX) and VARBINARY(MAX) variables instead.
                if (!SqlTools.isValidForLocalVariable(dataTypeName))
                {
                    // Example: "ntext" becomes "nvarchar", "text" becomes "varchar" and "image"
                    // becomes "varbinary". Setting the size to Int32.MaxValue makes
                    // getDatatypeExpression emit (MAX), so ntext ends up declared as
                    // NVARCHAR(MAX).
                    dataTypeName = dataTypeName.ToLower() == "image" ? "varbinary" : dataTypeName.ToLower().Replace("text", "varchar");
                    columnSize = Int32.MaxValue;
                }
                variableNames[idx] = "@" + VariablePrefix + baseColumnName + VariableSuffix;
                // CONVERT to VARCHAR(MAX) and ISNULL keep PRINT working for any type and length and
                // stop one NULL from making the whole concatenation NULL.
                printVariableNames[idx] = "ISNULL(CONVERT(VARCHAR(MAX), " + variableNames[idx] + "), '')";
                sb.AppendLine("DECLARE " + variableNames[idx] + " " + SqlTools.getDatatypeExpression(dataTypeName, columnSize));
                idx++;


            }
            sb.AppendLine("");
            sb.AppendLine("DECLARE " + CursorName + " CURSOR FOR");
            // The query is inserted verbatim, and its column count and order must match the
            // variables in the FETCH INTO list.
            sb.AppendLine(query);
            sb.AppendLine("");
            sb.AppendLine("OPEN " + CursorName);
            sb.AppendLine("");
            sb.Append("FETCH NEXT FROM " + CursorName + " INTO ");
            // Every schema row gets a variable, so idx equals the row count here.
            sb.AppendLine(String.Join(", ", variableNames, 0, idx));
            sb.AppendLine("");
            // The first FETCH primes the loop, and the FETCH at the end of the body advances it
            // until @@FETCH_STATUS is no longer 0.
            sb.AppendLine("WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("BEGIN");
            sb.Append("\tPRINT ");
            // Each value after the first goes on its own continuation line, indented by two tabs
            // and joined with two spaces in the printed text.
            sb.AppendLine(String.Join(" + '  ' +\r\n\t\t", printVariableNames, 0, idx));
            sb.Append("\tFETCH NEXT FROM " + CursorName + " INTO ");
            sb.AppendLine(String.Join(", ", variableNames, 0, idx));
            sb.AppendLine("END");
            sb.AppendLine("");
            // CLOSE must come before DEALLOCATE; together they release the cursor so its name can
            // be declared again.
            sb.AppendLine("CLOSE " + CursorName);
            sb.AppendLine("DEALLOCATE " + CursorName);
            return sb.ToString();
        }


    }
}
