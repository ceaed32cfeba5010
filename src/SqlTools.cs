using System;
using System.Globalization;

namespace SqlScriptCreator.Generators
{
    /// <summary>
    /// Shared helpers that turn .NET values and schema type names into T-SQL literals and type
    /// declarations.
    /// </summary>
    class SqlTools
    {

        /// <summary>
        /// A fixed en-US culture keeps the decimal separator a dot whatever the machine's locale.
        /// </summary>
        private static CultureInfo sqlCultureInfo = new CultureInfo("en-US",false);

        public static string getSqlDataRepresentation(object data, string dataType)
        {

                // DBNull becomes the SQL keyword NULL before any type-specific formatting.
                if (Convert.IsDBNull(data))
                {
                    return "NULL";
                }

                if (dataType.ToLower() == "datetime")
                {
                    // Single quotes are doubled so the value stays inside the string literal.
                    return "CONVERT(DATETIME,'" + data.ToString().Replace("'", "''") + "')";
                }

                if (dataType.ToLower() == "float")
                    return Convert.ToDouble(data).ToString(sqlCultureInfo.NumberFormat);

                // Decimal and money go through decimal, so every digit stays.
                if (dataType.ToLower() == "decimal" ||
                    dataType.ToLower() == "money")
                    return Convert.ToDecimal(data).ToString(sqlCultureInfo.NumberFormat);

                if (dataType.ToLower() == "varchar" ||
                    dataType.ToLower() == "char" )
                    return "'" + data.ToString().Replace("'", "''") + "'";

                // The N prefix keeps non-ASCII characters in Unicode columns.
                if (dataType.ToLower() == "nvarchar" ||
                    dataType.ToLower() == "nchar" )
                    return "N'" + data.ToString().Replace("'", "''") + "'";

                if (dataType.ToLower() == "bit")
                {
                    if(Convert.ToBoolean(data))
                        return "1";
                    return "0";
            }

            // Other types, such as int, are emitted via their ToString text with no quoting.
            return data.ToString();
        }

        /// <summary>
        /// Rejects types that T-SQL does not allow for local variables.
        /// </summary>
        public static bool isValidForLocalVariable(string dataType)
        {
            if (dataType.ToLower() == "text" ||
                dataType.ToLower() == "ntext" ||
                dataType.ToLower() == "image" )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only character types get a length; e.g. ("nvarchar", 50) gives "NVARCHAR(50)" and
        /// ("int", 4) gives "INT".
        /// </summary>
        public static string getDatatypeExpression(string datatype, int size)
        {
            string dtSize = "";
            if (datatype.ToLower() == "varchar" ||
                datatype.ToLower() == "char" ||
                datatype.ToLower() == "nvarchar" ||
                datatype.ToLower() == "nchar")
            {
                dtSize = "(" + size.ToString() + ")";
            }

            return datatype.ToUpper() + dtSize;
        }
    }
}
