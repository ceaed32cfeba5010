/*
 * Checks each generator's exact script text by building schema tables and object-typed result
 * tables, then comparing the output split into lines. Generators are taken from a fresh manager by
 * list index, so every cast depends on the order pinned by the first test. Settings such as
 * prefixes or the case block's columns go onto the manager's own generator objects before
 * generating. One test switches the current culture to show that literal formatting does not
 * follow it.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace SqlScriptCreator.Generators.Tests
{
    /// <summary>
    /// Runs each generator as a caller does: taken from a new ScriptGeneratorManager and handed a
    /// result schema and, for the data-based ones, result rows.
    /// </summary>
    public class GeneratorTests
    {
        /// <summary>
        /// The query text is copied verbatim into the structure-based scripts, as the expected
        /// lines show.
        /// </summary>
        private const string Query = "SELECT Id, Title, Code FROM Books";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test starts from a manager built for
        /// it.
        /// </summary>
        private readonly ScriptGeneratorManager _manager = new ScriptGeneratorManager();

        /// <summary>
        /// Each params array is one schema row in size, type-name, column-name order, so new
        /// object[] { 4, "int", "Id" } describes an int column Id.
        /// </summary>
        private static DataTable Schema(params object[][] columns)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ColumnSize", typeof(int));
            dt.Columns.Add("DataTypeName", typeof(string));
            dt.Columns.Add("BaseColumnName", typeof(string));
            foreach (object[] column in columns)
            {
                dt.Rows.Add(column);
            }
            return dt;
        }

        private static DataTable Result(string[] columnNames, params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string columnName in columnNames)
            {
                // Object-typed columns let rows mix DBNull, strings, numbers and byte arrays, so
                // any literal formatting a test checks must come from the schema's type names.
                dt.Columns.Add(columnName, typeof(object));
            }
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        private static string[] Lines(string script)
        {
            // CRLF is normalized first so results don't depend on the platform's newline; a script
            // ending in a newline yields a last empty element, which is why expected arrays end
            // with "".
            return script.Replace("\r\n", "\n").Split('\n');
        }

        private static DataTable BookSchema()
        {
            return Schema(new object[] { 4, "int", "Id" }, new object[] { 50, "nvarchar", "Title" },
                new object[] { 10, "varchar", "Code" });
        }

        [Fact]
        public void ManagerOffersStructureThenDataGeneratorsInOrder()
        {
            // Positions 0 to 4 of the structure list and 0 to 1 of the data list are what every
            // later index and cast in this class relies on.
            Assert.Equal(new[] { "Cursor iteration with print", "Insert into table-variable", "Insert into temp-table",
                "Select one row into variables", "Create table-function" },
                _manager.TableStructureBasedScripts.Select(g => g.ToString()));
            Assert.Equal(new[] { "Case-block for column results", "Table data script" },
                _manager.TableDataBasedScripts.Select(g => g.ToString()));
        }

        [Fact]
        public void CursorDeclaresVariablesAndFetchesIntoThem()
        {
            string script = _manager.TableStructureBasedScripts[0].generateScript(Query, null, BookSchema());

            // PRINT joins each variable as ISNULL(CONVERT(VARCHAR(MAX), @v), '') with two spaces
            // between, and the same FETCH appears before the loop and again at its end.
            Assert.Equal(new[] {
                "DECLARE @Id INT", "DECLARE @Title NVARCHAR(50)", "DECLARE @Code VARCHAR(10)", "",
                "DECLARE curQuery CURSOR FOR", Query, "", "OPEN curQuery", "",
                "FETCH NEXT FROM curQuery INTO @Id, @Title, @Code", "",
                "WHILE @@FETCH_STATUS = 0", "BEGIN",
                "\tPRINT ISNULL(CONVERT(VARCHAR(MAX), @Id), '') + '  ' +",
                "\t\tISNULL(CONVERT(VARCHAR(MAX), @Title), '') + '  ' +",
                "\t\tISNULL(CONVERT(VARCHAR(MAX), @Code), '')",
                "\tFETCH NEXT FROM curQuery INTO @Id, @Title, @Code", "END", "",
                "CLOSE curQuery", "DEALLOCATE curQuery", "" }, Lines(script));
        }

        [Fact]
        public void InsertTableVariableDeclaresTableAndFillsIt()
        {
            // Expects tab-indented columns with commas on all but the last, and a SELECT of the
            // filled table variable after the query.
            string script = _manager.TableStructureBasedScripts[1].generateScript(Query, null, BookSchema());

            Assert.Equal(new[] {
                "DECLARE @myTable TABLE (", "\tId INT,", "\tTitle NVARCHAR(50),", "\tCode VARCHAR(10)", ")", "",
                "INSERT INTO @myTable (Id, Title, Code)", Query, "", "SELECT * FROM @myTable", "" }, Lines(script));
        }

        [Fact]
        public void InsertTempTableCreatesFillsAndDropsIt()
        {
            string script = _manager.TableStructureBasedScripts[2].generateScript(Query, null, BookSchema());

            // Same column list as the table-variable script, plus a closing DROP TABLE of the temp
            // table.
            Assert.Equal(new[] {
                "CREATE TABLE #tempTable (", "\tId INT,", "\tTitle NVARCHAR(50),", "\tCode VARCHAR(10)", ")", "",
                "INSERT INTO #tempTable (Id, Title, Code)", Query, "", "-- TODO: use temp table here!",
                "SELECT * FROM #tempTable", "", "DROP TABLE #tempTable", "" }, Lines(script));
        }

        [Fact]
        public void SelectRowIntoVariablesSeparatesAssignmentsWithCommas()
        {
            // A ColumnSize of int.MaxValue is expected as NVARCHAR(MAX); the text column Body
            // appears in neither the declarations nor the assignments, and the last assignment has
            // no trailing comma.
            DataTable schema = Schema(new object[] { 4, "int", "Id" }, new object[] { int.MaxValue, "nvarchar", "Title" },
                new object[] { 16, "text", "Body" });

            string script = _manager.TableStructureBasedScripts[3].generateScript(Query, null, schema);

            Assert.Equal(new[] {
                "DECLARE @Id INT", "DECLARE @Title NVARCHAR(MAX)", "", "SELECT TOP 1", "\t@Id = Id,", "\t@Title = Title",
                "-- TODO: merge the two SELECT operations", Query, "", "" }, Lines(script));
        }

        [Fact]
        public void TableFunctionReturnsTableFilledByQuery()
        {
            // Expects the query indented by one tab inside the function body, after the
            // column-listed INSERT.
            string script = _manager.TableStructureBasedScripts[4].generateScript(Query, null, BookSchema());

            Assert.Equal(new[] {
                "CREATE FUNCTION dbo.myFunction(@someIdRef INT)", "RETURNS @myTable TABLE (",
                "\tId INT,", "\tTitle NVARCHAR(50),", "\tCode VARCHAR(10)", ")", "AS", "BEGIN", "",
                "\tINSERT INTO @myTable (Id, Title, Code)", "\t" + Query, "", "\tRETURN", "END", "" }, Lines(script));
        }

        [Fact]
        public void CaseBlockMapsFirstRowOfEachWhenValueWithComment()
        {
            DataTable schema = Schema(new object[] { 1, "char", "Code" }, new object[] { 20, "nvarchar", "Label" },
                new object[] { 20, "varchar", "Note" });
            // The third row repeats WHEN value A, and only the first A row is expected, so Again
            // and its note are dropped. Char values come out as 'A', nvarchar THEN values as
            // N'Alpha', and the comment column's value follows --.
            DataTable result = Result(new[] { "Code", "Label", "Note" },
                new object[] { "A", "Alpha", "first" }, new object[] { "B", "Beta", "second" },
                new object[] { "A", "Again", "dropped" });
            CaseBlockGenerator generator = (CaseBlockGenerator)_manager.TableDataBasedScripts[0];
            generator.WhenColumnName = "Code";
            generator.ThenColumnName = "Label";
            generator.CommentColumn = "Note";

            string script = generator.generateScript(Query, result, schema);

            Assert.Equal(new[] {
                "CASE Code", "\tWHEN 'A' THEN N'Alpha' -- first", "\tWHEN 'B' THEN N'Beta' -- second",
                "\tELSE NULL", "END", "" }, Lines(script));
        }

        [Fact]
        public void TableDataScriptInsertsEachRowLeavingOutIdColumnWhateverItsCase()
        {
            DataTable schema = Schema(new object[] { 4, "int", "id" }, new object[] { 50, "nvarchar", "Title" },
                new object[] { 4, "int", "Pages" });
            // Result column Name differs from schema column Title, yet the INSERT lists Title and
            // takes the value by position; the id column is left out even in lowercase.
            DataTable result = Result(new[] { "id", "Name", "Pages" },
                new object[] { 1, "Atlas", 120 }, new object[] { 2, "Maps", 80 });

            string script = _manager.TableDataBasedScripts[1].generateScript(Query, result, schema);

            Assert.Equal(new[] {
                "INSERT INTO @myTable (Title, Pages)", "VALUES (N'Atlas', 120)",
                "INSERT INTO @myTable (Title, Pages)", "VALUES (N'Maps', 80)", "" }, Lines(script));
        }

        [Fact]
        public void CursorFetchesTextNtextAndImageColumnsIntoMaxVariables()
        {
            DataTable schema = Schema(new object[] { 4, "int", "Id" }, new object[] { 16, "text", "Body" },
                new object[] { 16, "ntext", "Note" }, new object[] { 16, "image", "Cover" },
                new object[] { 50, "nvarchar", "Title" });

            string cursor = _manager.TableStructureBasedScripts[0].generateScript(Query, null, schema);

            // text maps to VARCHAR(MAX), ntext to NVARCHAR(MAX) and image to VARBINARY(MAX); only
            // the first five lines, the declarations, are compared.
            Assert.Equal(new[] { "DECLARE @Id INT", "DECLARE @Body VARCHAR(MAX)", "DECLARE @Note NVARCHAR(MAX)",
                "DECLARE @Cover VARBINARY(MAX)", "DECLARE @Title NVARCHAR(50)" }, Lines(cursor).Take(5));
            Assert.Contains("FETCH NEXT FROM curQuery INTO @Id, @Body, @Note, @Cover, @Title", Lines(cursor));
        }

        [Fact]
        public void PrefixAndSuffixSettingsReachGeneratedNames()
        {
            ((CursorGenerator)_manager.TableStructureBasedScripts[0]).VariablePrefix = "v";
            ((CursorGenerator)_manager.TableStructureBasedScripts[0]).VariableSuffix = "_c";
            ((InsertTableVariableGenerator)_manager.TableStructureBasedScripts[1]).ColumnPrefix = "t";
            ((InsertTableVariableGenerator)_manager.TableStructureBasedScripts[1]).ColumnSuffix = "_v";
            ((InsertTempTableGenerator)_manager.TableStructureBasedScripts[2]).ColumnPrefix = "t";
            ((InsertTempTableGenerator)_manager.TableStructureBasedScripts[2]).ColumnSuffix = "_t";
            ((SelectRowIntoVariablesGenerator)_manager.TableStructureBasedScripts[3]).VariablePrefix = "v";
            ((SelectRowIntoVariablesGenerator)_manager.TableStructureBasedScripts[3]).VariableSuffix = "_s";
            ((TableFunctionGenerator)_manager.TableStructureBasedScripts[4]).ColumnPrefix = "f";
            ((TableFunctionGenerator)_manager.TableStructureBasedScripts[4]).ColumnSuffix = "_f";
            // A one-column schema keeps each expected line short: prefix and suffix wrap the
            // generated name, as in @vId_c, while the select-into assignment keeps the plain
            // column name on its right.
            DataTable schema = Schema(new object[] { 4, "int", "Id" });
            string[] scripts = _manager.TableStructureBasedScripts
                .Select(g => g.generateScript(Query, null, schema)).ToArray();

            Assert.Contains("FETCH NEXT FROM curQuery INTO @vId_c", Lines(scripts[0]));
            Assert.Contains("INSERT INTO @myTable (tId_v)", Lines(scripts[1]));
            Assert.Contains("INSERT INTO #tempTable (tId_t)", Lines(scripts[2]));
            Assert.Contains("\t@vId_s = Id", Lines(scripts[3]));
            Assert.Contains("\tINSERT INTO @myTable (fId_f)", Lines(scripts[4]));
        }

        [Fact]
        public void DataLiteralsFollowTheColumnType()
        {
            DataTable schema = Schema(new object[] { 50, "nvarchar", "Name" }, new object[] { 10, "varchar", "Code" },
                new object[] { 1, "bit", "Active" }, new object[] { 8, "datetime", "Created" },
                new object[] { 8, "float", "Ratio" }, new object[] { 17, "decimal", "Amount" },
                new object[] { 4, "int", "Pages" }, new object[] { 16, "text", "Body" }, new object[] { 16, "ntext", "Note" },
                new object[] { 16, "uniqueidentifier", "Guid" }, new object[] { 3, "date", "Day" }, new object[] { -1, "xml", "Doc" },
                new object[] { 2, "varbinary", "Hash" });
            // A nonzero time shows the full datetime text; its Date value later shows that a date
            // column gets midnight in the same CONVERT(DATETIME,...) form.
            DateTime created = new DateTime(2024, 5, 1, 13, 30, 0);
            DataTable result = Result(new[] { "Name", "Code", "Active", "Created", "Ratio", "Amount", "Pages", "Body", "Note",
                "Guid", "Day", "Doc", "Hash" },
                new object[] { "O'Neil", "It's", true, created, 1.5, 12345678901234567.89m, DBNull.Value, "a b", "c d",
                    Guid.Empty, created.Date, "<a/>", new byte[] { 1, 171 } },
                new object[] { DBNull.Value, DBNull.Value, false, DBNull.Value, DBNull.Value, DBNull.Value, 7,
                    DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value });
            CultureInfo culture = CultureInfo.CurrentCulture;
            string script;
            try
            {
                // German culture writes 1,5 for 1.5, so the expected 1.5 and 12345678901234567.89
                // show that numbers are formatted independently of the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                script = _manager.TableDataBasedScripts[1].generateScript(Query, result, schema);
            }
            finally
            {
                // Restored in finally so the thread's culture returns to what it was even if
                // generation throws.
                CultureInfo.CurrentCulture = culture;
            }

            // Single quotes are doubled, nvarchar, ntext and xml values get the N prefix while
            // varchar and text do not, bit true becomes 1, a DBNull int becomes NULL and the byte
            // array becomes a 0x hex literal.
            Assert.Equal("VALUES (N'O''Neil', 'It''s', 1, CONVERT(DATETIME,'2024-05-01T13:30:00.000'), 1.5, "
                + "12345678901234567.89, NULL, 'a b', N'c d', '00000000-0000-0000-0000-000000000000', "
                + "CONVERT(DATETIME,'2024-05-01T00:00:00.000'), N'<a/>', 0x01AB)", Lines(script)[1]);
            // In the second row every DBNull column, whatever its type, becomes NULL, while bit
            // false becomes 0 and the int 7 stays bare.
            Assert.Equal("VALUES (NULL, NULL, 0, NULL, NULL, NULL, 7, NULL, NULL, NULL, NULL, NULL, NULL)", Lines(script)[3]);
        }

        [Fact]
        public void CaseBlockUsesThenValueWithoutThenColumnAndNoCommentForMissingCommentColumn()
        {
            // With no ThenColumnName each WHEN gets THEN 1 and ELSE becomes 0; int WHEN values
            // stay unquoted, and a CommentColumn absent from the result adds no comment.
            DataTable schema = Schema(new object[] { 4, "int", "Id" });
            DataTable result = Result(new[] { "Id" }, new object[] { 3 }, new object[] { 5 });
            CaseBlockGenerator generator = (CaseBlockGenerator)_manager.TableDataBasedScripts[0];
            generator.WhenColumnName = "Id";
            generator.CommentColumn = "Missing";

            string script = generator.generateScript(Query, result, schema);

            Assert.Equal(new[] { "CASE Id", "\tWHEN 3 THEN 1", "\tWHEN 5 THEN 1", "\tELSE 0", "END", "" }, Lines(script));
        }

        [Fact]
        public void DataGeneratorsReturnEmptyScriptWithoutUsableRows()
        {
            DataTable schema = Schema(new object[] { 4, "int", "Id" });
            DataTable result = Result(new[] { "Id" }, new object[] { 3 });
            CaseBlockGenerator caseBlock = (CaseBlockGenerator)_manager.TableDataBasedScripts[0];

            // Each of these returns exactly an empty string: a WHEN or THEN column missing from
            // the result, or null rows for either data-based generator.
            caseBlock.WhenColumnName = "Missing";
            Assert.Equal("", caseBlock.generateScript(Query, result, schema));
            caseBlock.WhenColumnName = "Id";
            caseBlock.ThenColumnName = "Missing";
            Assert.Equal("", caseBlock.generateScript(Query, result, schema));
            Assert.Equal("", caseBlock.generateScript(Query, null, schema));
            Assert.Equal("", _manager.TableDataBasedScripts[1].generateScript(Query, null, schema));
        }
    }
}
