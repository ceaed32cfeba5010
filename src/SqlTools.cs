/*
 * Helpers shared by the generators. One formats a .NET value as a T-SQL literal chosen by the SQL
 * type name. One tells whether a type may be declared as a local variable. One builds a type
 * declaration with its length. Every check compares the type name lowercased, and numbers and
 * dates are formatted with a fixed en-US culture.
 */
using System;
using System.Globalization;

namespace SqlScriptCreator.Generators
{
    class SqlTools
    {

        /// <summary>
        /// en-US with useUserOverride false keeps "." as the decimal separator whatever the
        /// machine's regional settings are.
        /// </summary>
        private static CultureInfo sqlCultureInfo = new CultureInfo("en-US",false);

        /// <summary>
        /// DBNull becomes NULL. Type names that match no branch, such as int or bigint, fall
        /// through to data.ToString().
        /// </summary>
        public static string getSqlDataRepresentation(object data, string dataType)
        {

                if (Convert.IsDBNull(data))
                {
                    return "NULL";
                }

                if (dataType.ToLower() == "datetime" ||
                    dataType.ToLower() == "smalldatetime" ||
                    dataType.ToLower() == "date")
                {
                    // ISO 8601 text reads as the same date whatever the machine's locale or the
                    // server's date format.
                    return "CONVERT(DATETIME,'" + Convert.ToDateTime(data).ToString("yyyy-MM-ddTHH:mm:ss.fff", sqlCultureInfo) + "')";
                }

                if (dataType.ToLower() == "float")
                    return Convert.ToDouble(data).ToString(sqlCultureInfo.NumberFormat);

                // Decimal and money go through decimal, so every digit stays.
                if (dataType.ToLower() == "decimal" ||
                    dataType.ToLower() == "money")
                    return Convert.ToDecimal(data).ToString(sqlCultureInfo.NumberFormat);

                // Single quotes are doubled; example: O'Brien becomes 'O''Brien'.
                if (dataType.ToLower() == "varchar" ||
                    dataType.ToLower() == "char" ||
                    dataType.ToLower() == "text" ||
                    dataType.ToLower() == "uniqueidentifier" )
                    return "'" + data.ToString().Replace("'", "''") + "'";

                // The N prefix marks a Unicode literal, so non-ASCII characters survive.
                if (dataType.ToLower() == "nvarchar" ||
                    dataType.ToLower() == "nchar" ||
                    dataType.ToLower() == "ntext" ||
                    dataType.ToLower() == "xml" )
                    return "N'" + data.ToString().Replace("'", "''") + "'";

                if (dataType.ToLower() == "bit")
                {
                    // Example: true becomes 1 and false becomes 0.
                    if(Convert.ToBoolean(data))
                        return "1";
                    return "0";
            }

                // Bytes become a hex literal instead of the array's type name.
                if (dataType.ToLower() == "varbinary" ||
                    dataType.ToLower() == "binary" ||
                    dataType.ToLower() == "image")
                    return "0x" + Convert.ToHexString((byte[])data);

            return data.ToString();
        }

        /// <summary>
        /// Returns false for text, ntext and image. CursorGenerator remaps these types, while
        /// SelectRowIntoVariablesGenerator skips them.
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
        /// Only character and binary types get a length; e.g. ("nvarchar", 50) gives "NVARCHAR(50)",
        /// ("int", 4) gives "INT" and the size int.MaxValue, reported for (MAX) types, gives "(MAX)".
        /// </summary>
        public static string getDatatypeExpression(string datatype, int size)
        {
            string dtSize = "";
            // Types outside this list, decimal included, are emitted with no length or precision;
            // for example, ("decimal", 9) gives "DECIMAL".
            if (datatype.ToLower() == "varchar" ||
                datatype.ToLower() == "char" ||
                datatype.ToLower() == "nvarchar" ||
                datatype.ToLower() == "nchar" ||
                datatype.ToLower() == "varbinary" ||
                datatype.ToLower() == "binary")
            {
                dtSize = "(" + (size == Int32.MaxValue ? "MAX" : size.ToString()) + ")";
            }

            return datatype.ToUpper() + dtSize;
        }
    }
}
