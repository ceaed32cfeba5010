/*
 * Generates a script that declares a table variable with one column per schema row in
 * dtParameters. It then fills the variable with an INSERT INTO ... followed by the query, and
 * selects everything back. Column names are ColumnPrefix + BaseColumnName + ColumnSuffix, and
 * types come from SqlTools.getDatatypeExpression.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    [DefaultProperty("TableName")]
    public class InsertTableVariableGenerator : IScriptGenerator
    {
        /// <summary>
        /// Used after "@" in the DECLARE, INSERT and SELECT statements, so it must be a valid
        /// variable name without the @.
        /// </summary>
        private string _tableName = "myTable";
        private string _columnPrefix;
        private string _columnSuffix;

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

        [Category("Table settings"), Description("Characters that will be appended to every generated table column.")]
        public string ColumnSuffix
        {
            get { return _columnSuffix; }
            set { _columnSuffix = value; }
        }

        public override string ToString()
        {
            return "Insert into table-variable";
        }

        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] columnNames = new string[dtParameters.Rows.Count];

            sb.AppendLine("DECLARE @" + TableName + " TABLE (");

            string c;
            for (int i = 0; i < dtParameters.Rows.Count; i++)
            {
                DataRow dr = dtParameters.Rows[i];
                int columnSize = Convert.ToInt32(dr["ColumnSize"]);
                string dataTypeName = dr["DataTypeName"].ToString();
                string baseColumnName = dr["BaseColumnName"].ToString();

                // Adds a comma after every column except the last, so the column list closes
                // cleanly before ")".
                if (i + 1 < dtParameters.Rows.Count)
                    c = ",";
                else
                    c = "";

                columnNames[i] = ColumnPrefix + baseColumnName + ColumnSuffix;
                sb.AppendLine("\t" + columnNames[i] + " " + SqlTools.getDatatypeExpression(dataTypeName, columnSize) + c);

            }
            sb.AppendLine(")");
            sb.AppendLine("");
            sb.Append("INSERT INTO @" + TableName + " (");
            // The insert list follows the declared column order, so the query must return its
            // columns in that same order and count.
            sb.Append(String.Join(", ", columnNames));
            sb.AppendLine(")");
            // The query text is pasted verbatim, so it acts as the SELECT source of the INSERT.
            sb.AppendLine(query);
            sb.AppendLine("");
            // Reads the filled table variable back, so running the script shows the query's rows
            // through the declared types.
            sb.AppendLine("SELECT * FROM @" + TableName);
            return sb.ToString();
        }
    }
}
