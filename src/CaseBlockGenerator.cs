/*
 * Builds a T-SQL CASE expression from the query's result rows. Each distinct value of the WHEN
 * column becomes one WHEN branch. That branch takes the THEN column's value from the first row
 * holding it, or the fixed ThenValue, plus an optional trailing comment from CommentColumn. Values
 * are turned into SQL literals by SqlTools.getSqlDataRepresentation, using type names read from
 * dtParameters. Those schema rows are looked up by the column's position in dtQueryResult, so they
 * must follow the result's column order. Settings are public properties carrying ComponentModel
 * Category and Description attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.ComponentModel;

namespace SqlScriptCreator.Generators
{
    public class CaseBlockGenerator : IScriptGenerator
    {

        private string _whenColumnName = "";

        [Category("Source table settings"), Description("Name of the column to use for the WHEN values in the CASE statement.")]
        public string WhenColumnName
        {
            get { return _whenColumnName; }
            set { _whenColumnName = value; }
        }

        private string _thenColumnName = "";

        [Category("Source table settings"), Description("The name of the column to use for the THEN values in the CASE statement.")]
        public string ThenColumnName
        {
            get { return _thenColumnName; }
            set { _thenColumnName = value; }
        }

        /// <summary>
        /// Default THEN literal, pasted into the script as raw SQL text without quoting. It is used
        /// only when ThenColumnName is null or empty.
        /// </summary>
        private string _thenValue = "1";

        [Category("Source table settings"), Description("The dafault value to use for the then values (when ThenColumn is empty).")]
        public string ThenValue
        {
            get { return _thenValue; }
            set { _thenValue = value; }
        }

        /// <summary>
        /// When this names no result column, every branch gets an empty comment instead.
        /// </summary>
        private string _commentColumn = "";

        [Category("Source table settings"), Description("Column that is used to generate comments.")]
        public string CommentColumn
        {
            get { return _commentColumn; }
            set { _commentColumn = value; }
        }

        public override string ToString()
        {
            return "Case-block for column results";
        }

        /// <summary>
        /// Returns an empty string when dtQueryResult is null. Otherwise dtParameters needs a row
        /// for every result column up to the WHEN and THEN columns' positions.
        /// </summary>
        public string generateScript(string query, DataTable dtQueryResult, DataTable dtParameters)
        {
            StringBuilder sb = new StringBuilder();
            List<String> whenValues = new List<String>();
            List<String> thenValues = new List<String>();
            List<String> comments = new List<String>();

            if (dtQueryResult != null)
            {
                // Returns an empty script when the WHEN column is unset or not in the result, or when
                // a THEN column is named that is not in the result.
                if (WhenColumnName != null && dtQueryResult.Columns.Contains(WhenColumnName) &&
                    (String.IsNullOrEmpty(ThenColumnName) || dtQueryResult.Columns.Contains(ThenColumnName)))
                {
                    // With no THEN column, the index stays 0 and the type name stays empty, and
                    // the empty type name leads to the ELSE 0 branch below.
                    int thenColumnIndex = 0;
                    int whenColumnIndex = dtQueryResult.Columns.IndexOf(WhenColumnName);
                    // The schema row is taken by the column's position in the result, not by its
                    // name.
                    string whenDataTypeName = dtParameters.Rows[whenColumnIndex]["DataTypeName"].ToString();
                    string thenDataTypeName = "";


                    if (ThenColumnName != null && ThenColumnName.Length > 0)
                    {
                        thenColumnIndex = dtQueryResult.Columns.IndexOf(ThenColumnName);
                        thenDataTypeName = dtParameters.Rows[thenColumnIndex]["DataTypeName"].ToString();
                    }

                    // Keeps the first row for each WHEN value. Example: rows (A,1), (B,2), (A,3)
                    // give WHEN 'A' THEN 1 and WHEN 'B' THEN 2, and the third row is dropped.
                    foreach (DataRow dr in dtQueryResult.Rows)
                    {
                        string whenValue = SqlTools.getSqlDataRepresentation(dr[WhenColumnName], whenDataTypeName);
                        // Duplicates are detected on the rendered literal text, so two values that
                        // render the same count as one.
                        if (whenValues.Contains(whenValue)==false)
                        {
                            whenValues.Add(whenValue);
                            if (ThenColumnName != null && ThenColumnName.Length > 0)
                            {
                                thenValues.Add(SqlTools.getSqlDataRepresentation(dr[ThenColumnName], thenDataTypeName));
                            }
                            else
                            {
                                thenValues.Add(ThenValue);
                            }
                            // A comment is added even when empty, so the three lists stay parallel
                            // and index i lines up in each.
                            if (CommentColumn != null && dtQueryResult.Columns.Contains(CommentColumn))
                            {
                                comments.Add(" -- " + dr[CommentColumn].ToString());
                            }
                            else
                            {
                                comments.Add("");
                            }
                        }
                    }

                    // The column name is pasted unquoted as the input of a simple CASE, which
                    // compares it against each WHEN literal.
                    sb.AppendLine("CASE " + WhenColumnName);
                    for (int i = 0; i < whenValues.Count; i++)
                    {
                        sb.Append("\tWHEN " + whenValues[i] + " THEN " + thenValues[i]);
                        sb.AppendLine(comments[i]);
                    }
                    // Character THEN values get ELSE NULL, as ELSE 0 would make the server convert
                    // them to int.
                    bool characterThen = thenDataTypeName.ToLower().Contains("char") || thenDataTypeName.ToLower().Contains("text");
                    // Example: a THEN type of nvarchar gives ELSE NULL, while int, or no THEN
                    // column at all, gives ELSE 0.
                    sb.AppendLine("\tELSE " + (characterThen ? "NULL" : "0"));
                    sb.AppendLine("END");

                }
            }


            return sb.ToString();
        }
    }
}
