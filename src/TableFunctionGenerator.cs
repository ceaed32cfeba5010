/*
 * Generates a CREATE FUNCTION script for a multi-statement table-valued function. The Arguments
 * text becomes the parameter list, and RETURNS @TableName TABLE gets one column per schema row in
 * dtParameters. The body inserts the query's output into that table variable and then RETURNs.
 * Column names are ColumnPrefix + BaseColumnName + ColumnSuffix, and types come from
 * SqlTools.getDatatypeExpression.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    public class TableFunctionGenerator : IScriptGenerator
    {
        /// <summary>
        /// Pasted raw, so a schema-qualified name like the default works.
        /// </summary>
        private string _functionName = "dbo.myFunction";

        [Category("Function settings")]
        public string FunctionName
        {
            get { return _functionName; }
            set { _functionName = value; }
        }

        private string _columnPrefix;
        private string _columnSuffix;
        private string _arguments = "@someIdRef INT";

        [Category("Function settings")]
        public string Arguments
        {
            get { return _arguments; }
            set { _arguments = value; }
        }

        private string _tableName = "myTable";

        [Category("Table settings"), Description("The name of the generated table variable (@TABLENAME).")]
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        [Category("Table settings"), Description("Characters that will be prepended to every generated table column.")]
        public string ColumnPrefix
        {
            get { return _columnPrefix; }
            set { _columnPrefix = value; }
        }

        [Category("Table settings"),Description("Characters that will be appended to every generated table column.")]
        public string ColumnSuffix
        {
            get { return _columnSuffix; }
            set { _columnSuffix = value; }
        }

        public override string ToString()
        {
            return "Create table-function";
        }

        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] columnNames = new string[dtParameters.Rows.Count];

            sb.AppendLine("CREATE FUNCTION " + FunctionName + "(" + Arguments + ")");
            sb.AppendLine("RETURNS @" + TableName + " TABLE (");

            string c;
            for (int i = 0; i < dtParameters.Rows.Count; i++)
            {
                DataRow dr = dtParameters.Rows[i];
                int columnSize = Convert.ToInt32(dr["ColumnSize"]);
                string dataTypeName = dr["DataTypeName"].ToString();
                string baseColumnName = dr["BaseColumnName"].ToString();

                // Adds a comma after every column definition except the last one.
                if (i + 1 < dtParameters.Rows.Count)
                    c = ",";
                else
                    c = "";

                columnNames[i] = ColumnPrefix + baseColumnName + ColumnSuffix;
                sb.AppendLine("\t" + columnNames[i] + " " + SqlTools.getDatatypeExpression(dataTypeName, columnSize) + c);

            }
            sb.AppendLine(")");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("");
            sb.Append("\tINSERT INTO @" + TableName + " (");
            // The insert columns follow the RETURNS TABLE order, so the query must return its
            // columns in that order.
            sb.Append(String.Join(", ", columnNames));
            sb.AppendLine(")");
            // Only the query's first line is indented; this affects layout only, not the SQL.
            sb.AppendLine("\t" + query);
            sb.AppendLine("");
            // A bare RETURN ends a multi-statement table function and hands back the filled table
            // variable.
            sb.AppendLine("\tRETURN");
            sb.AppendLine("END");
            return sb.ToString();
        }
    }
}
