/*
 * Emits one INSERT INTO @TableName (...) VALUES (...) statement per result row. The schema column
 * whose BaseColumnName equals IgnoreIdColumn, ignoring case, is left out. The kept columns' names,
 * types and result positions are collected from dtParameters first, then each row's values are
 * rendered as literals by SqlTools.getSqlDataRepresentation. A null dtQueryResult or an empty
 * result gives an empty string.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    class TableDataScriptGenerator : IScriptGenerator
    {
        private string _tableName = "myTable";
        /// <summary>
        /// Gets or sets the name of the table to insert data to.
        /// </summary>
        [Category("Table settings"), Description("The name of the insert table for the generated inserts.")]
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        /// <summary>
        /// Every schema row with this name is left out, compared ignoring case under the current
        /// culture, duplicates included.
        /// </summary>
        private string _ignoreIdColumn = "ID";

        [Category("Table settings"), Description("The name of the column which will be hidden from the insert statements.")]
        public string IgnoreIdColumn
        {
            get { return _ignoreIdColumn; }
            set { _ignoreIdColumn = value; }
        }

        public override string ToString()
        {
            return "Table data script";
        }
        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            string[] columnNames = new string[dtParameters.Rows.Count];
            string[] columnTypes = new string[dtParameters.Rows.Count];
            int[] columnIndexes = new int[dtParameters.Rows.Count];

            if (dtQueryResult != null)
            {
                // Counts the kept columns; the three arrays are parallel up to idx, and the slots
                // past idx stay unused.
                int idx = 0;

                // resolve column names and types
                for (int i = 0; i < dtParameters.Rows.Count; i++)
                {
                    DataRow dr = dtParameters.Rows[i];
                    string dataTypeName = dr["DataTypeName"].ToString();
                    string baseColumnName = dr["BaseColumnName"].ToString();
                    // Example: columns ID, Name and Price with IgnoreIdColumn "id" keep Name and
                    // Price, so columnIndexes is {1, 2}.
                    if (!baseColumnName.Equals(IgnoreIdColumn, StringComparison.CurrentCultureIgnoreCase))
                    {
                        columnNames[idx] = baseColumnName;
                        columnTypes[idx] = dataTypeName;
                        columnIndexes[idx] = i;
                        idx++;
                    }

                }

                foreach (DataRow dr in dtQueryResult.Rows)
                {
                    // The target is written with "@", so it names a table variable that must be
                    // declared wherever these statements run.
                    sb.Append("INSERT INTO @" + TableName + " (");
                    sb.Append(String.Join(", ", columnNames,0,idx));
                    sb.AppendLine(")");
                    sb.Append("VALUES (");
                    for(int i = 0;i < idx;i++)
                    {
                        // Looks up values by column place, as the schema rows follow the result's
                        // column order, so aliased and repeated column names read the right value.
                        sb.Append(SqlTools.getSqlDataRepresentation(dr[columnIndexes[i]], columnTypes[i]));
                        // Adds a separator after every value except the last, matching the column
                        // list.
                        if (i + 1 < idx)
                        {
                        sb.Append(", ");
                        }

                    }
                    sb.AppendLine(")");


                }
            }
            return sb.ToString();
        }
    }
}
