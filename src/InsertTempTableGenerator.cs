/*
 * Generates a script that creates a #temp table with one column per schema row in dtParameters and
 * inserts the query's output into it. The script then selects the temp table and drops it at the
 * end. Column names are ColumnPrefix + BaseColumnName + ColumnSuffix, and types come from
 * SqlTools.getDatatypeExpression.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    public class InsertTempTableGenerator : IScriptGenerator
    {
        /// <summary>
        /// Written after "#" in CREATE, INSERT, SELECT and DROP, so it must be a valid identifier
        /// without the #.
        /// </summary>
        private string _tableName = "tempTable";
        private string _columnPrefix;
        private string _columnSuffix;

        [Category("Table settings"), Description("The name of the generated temp table (#TABLENAME).")]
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
            return "Insert into temp-table";
        }

        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] columnNames = new string[dtParameters.Rows.Count];

            sb.AppendLine("CREATE TABLE #" + TableName + " (");

            string c;
            for (int i = 0; i < dtParameters.Rows.Count; i++)
            {
                DataRow dr = dtParameters.Rows[i];
                int columnSize = Convert.ToInt32(dr["ColumnSize"]);
                string dataTypeName = dr["DataTypeName"].ToString();
                string baseColumnName = dr["BaseColumnName"].ToString();

                // Adds a comma after every column definition except the last.
                if (i + 1 < dtParameters.Rows.Count)
                    c = ",";
                else
                    c = "";

                columnNames[i] = ColumnPrefix + baseColumnName + ColumnSuffix;
                sb.AppendLine("\t" + columnNames[i] + " " + SqlTools.getDatatypeExpression(dataTypeName, columnSize) + c);

            }
            sb.AppendLine(")");
            sb.AppendLine("");
            sb.Append("INSERT INTO #" + TableName + " (");
            // The insert columns follow the CREATE TABLE order, and the query must return its
            // columns in that same order.
            sb.Append(String.Join(", ", columnNames));
            sb.AppendLine(")");
            sb.AppendLine(query);
            sb.AppendLine("");
            // This line becomes part of the generated script text as a SQL comment; it is not a
            // comment in this C# file.
            sb.AppendLine("-- TODO: use temp table here!");
            sb.AppendLine("SELECT * FROM #" + TableName);
            sb.AppendLine("");
            // A temp table lasts for the session, so dropping it lets the script run again without
            // CREATE TABLE failing on an existing name.
            sb.AppendLine("DROP TABLE #" + TableName);
            return sb.ToString();
        }
    }
}
