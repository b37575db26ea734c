/*
 * Produces the C# source of NUnit tests that compare the columns of each mapper with the real Sql
 * Server table. Generate writes the header, the usings with the __Mappers alias, the shared
 * BaseAutoTestsMapper without the records context and then one fixture per mapper.
 * GenerateMapperTests writes the fixture shell, GenerateMapperTestsColumns the column test, and
 * GenerateMapperTestsColumn one checking block per expected column. All helpers append to m_text,
 * which exists only during a Generate call. The generated test loads the table's columns into a
 * dictionary, removes each expected one after checking it, and fails if any remain.
 */
using System;
using System.Globalization;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор тестов маппера абстрактной схемы Sql Server.
    /// </summary>
    public class SqlServerMappersTestsCodeGenerator
    {
        /// <summary>
        /// Текст для редактирования.
        /// </summary>
        private StringBuilder m_text;

        /// <summary>
        /// Генерация кода.
        /// </summary>
        public string Generate(Schem.SchemaMappers schemaMappers)
        {
            if (schemaMappers == null)
                throw new ArgumentNullException(nameof(schemaMappers));

            // A new builder on each call, so text left from an earlier or failed run never leaks
            // into this one.
            m_text = new StringBuilder();

            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Тесты реализаций мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");

            // The __Mappers alias is what the BaseAutoTestsMapper text uses to construct the
            // mappers, and the interfaces namespace brings in the per-mapper interface types named
            // in the fixtures.
            m_text.Append(
                new UsingBuilder()
                    .Add("System")
                    .Add("System.Data")
                    .Add("System.Threading")
                    .Add("System.Collections.Generic")
                    .Add("System.Linq")
                    .Add("Microsoft.Data.SqlClient")
                    .Add("Newtonsoft.Json")
                    .Add("NUnit.Framework")
                    .Add("Acme.Wattle.DomainObjects.Interfaces")
                    .Add("Acme.Wattle.Utils")
                    .Add("Acme.Wattle.DomainObjects.Common")
                    .Add("Acme.Wattle.Mappers")
                    .Add("Acme.Wattle.Mappers.SqlServer")
                    .Add("Acme.Wattle.Testing")
                    .Add("Acme.Wattle.Mappers.Interfaces")
                    .Add("Acme.Wattle.CodeGeneration.Generators")
                    .Add("Acme.Wattle.Common.Interfaces")
                    .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                    .Add("__Mappers = " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName + ".Mappers")
                    .Release());

            m_text.AppendLine();
            // CS1591 warns about public members without XML comments, which most generated test
            // members lack.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine();
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersTestsNamespaceName);
            m_text.AppendLine("{");

            // No test here creates records, so the base is written without the context of test
            // records.
            MappersTestsCodeText.AppendBaseAutoTestsMapper(m_text, false);

            // Fixtures appear in the order of schemaMappers.Mappers; with no mappers the file
            // holds only the base class.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperTests(schemaMappers, schemaMapper);
            }

            m_text.AppendLine("}");

            var result = m_text.ToString();
            // The builder is dropped once its text is copied out, so the helper methods work only
            // while Generate runs.
            m_text = null;

            return (result);
        }

        /// <summary>
        /// Генерация класса тестов маппера.
        /// </summary>
        private void GenerateMapperTests(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            // The mapper storage must be the Sql Server kind. Any other kind makes this cast throw
            // and stops the generation.
            var storage = (Schem.SchemaMapperStorageSqlServer)schemaMapper.Storage;

            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [TestFixture]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            // Deriving from BaseAutoTestsMapper makes NUnit run Base_SetUp before this class's
            // SetUp, so m_mappers is ready when the mapper is looked up.
            m_text.AppendLine("    public partial class " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + " : BaseAutoTestsMapper");
            m_text.AppendLine("    {");
            m_text.AppendLine("        #region Private Class SqlServerColumnInfo");
            m_text.AppendLine();
            // Holds what the test reads from one row of INFORMATION_SCHEMA.COLUMNS; the checks
            // compare its nullability and maximum length.
            m_text.AppendLine("        private class SqlServerColumnInfo");
            m_text.AppendLine("        {");
            m_text.AppendLine("            public string ColumnName;");
            m_text.AppendLine("            public bool IsNullable;");
            m_text.AppendLine("            public int? MaxLength;");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            m_text.AppendLine("        #endregion");
            m_text.AppendLine();
            m_text.AppendLine("        protected string m_tableName;");
            m_text.AppendLine("        protected " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " m_mapper;");
            m_text.AppendLine();
            m_text.AppendLine("        [SetUp]");
            m_text.AppendLine("        public void SetUp()");
            m_text.AppendLine("        {");
            // The mapper is fetched by the WellknownMappers field whose name GetPublicFieldName
            // builds from the mapper name, and cast to the generated mapper interface.
            m_text.AppendLine("            m_mapper = (" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ") m_mappers.GetMapper(WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ");");
            // Sql Server keeps the case of names as written, so the table name is used as built.
            m_text.AppendLine("            m_tableName = \"" + Schem.SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name) + "\";");
            // The hook runs after m_mapper and m_tableName are set, so a partial part can read or
            // replace them.
            m_text.AppendLine("            DoSetUp();");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            m_text.AppendLine("        [TearDown]");
            m_text.AppendLine("        public void TearDown()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            DoTearDown();");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoSetUp();");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoTearDown();");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // Called by the column test after reading and before any check, so a partial part can
            // add, drop or change entries, for example to skip a column the schema does not
            // describe.
            m_text.AppendLine("        partial void DoValidate_Columns(Dictionary<string, SqlServerColumnInfo> columns);");
            m_text.AppendLine();

            GenerateMapperTestsColumns(schemaMappers, schemaMapper);

            m_text.AppendLine("    }");
            m_text.AppendLine();
        }

        private void GenerateMapperTestsColumns(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            // Invariant culture keeps the emitted number free of culture-specific formatting.
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Проверка совпадения колонок маппера с реальной БД\")]");
            m_text.AppendLine("        public void Test_Validate_Columns()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var columns = new Dictionary<string, SqlServerColumnInfo>();");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            // The session and the command are disposed by their using blocks even when the query
            // or a read throws.
            m_text.AppendLine("            using (var session = (ISqlServerMappersSession) m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                using (var command = session.CreateCommand(false))");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    command.CommandType = CommandType.Text;");
            // The table name goes to the server as a parameter, never inside the query text.
            m_text.AppendLine("                    command.CommandText = @\"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName\";");
            // NVarChar of length 128 matches sysname, the type Sql Server uses for table names.
            m_text.AppendLine("                    command.Parameters.Add(new SqlParameter(@\"@tableName\", SqlDbType.NVarChar, 128) { Value = m_tableName });");
            m_text.AppendLine();
            m_text.AppendLine("                    using (var reader = command.ExecuteReader())");
            m_text.AppendLine("                    {");
            m_text.AppendLine("                        while (reader.Read())");
            m_text.AppendLine("                        {");
            // CHARACTER_MAXIMUM_LENGTH is NULL for types without a length, so MaxLength is null
            // for an int column and 50 for nvarchar(50); Sql Server reports -1 for max types.
            m_text.AppendLine("                            var indexMaxLength = reader.GetOrdinal(@\"CHARACTER_MAXIMUM_LENGTH\");");
            m_text.AppendLine("                            var columnInfo =");
            m_text.AppendLine("                                new SqlServerColumnInfo");
            m_text.AppendLine("                                {");
            m_text.AppendLine("                                    ColumnName = reader.GetString(reader.GetOrdinal(@\"COLUMN_NAME\")),");
            // IS_NULLABLE holds the text YES or NO, so any value other than YES counts as not
            // nullable.
            m_text.AppendLine("                                    IsNullable = (reader.GetString(reader.GetOrdinal(@\"IS_NULLABLE\")) == @\"YES\"),");
            m_text.AppendLine("                                    MaxLength = reader.IsDBNull(indexMaxLength) ? (int?) null : reader.GetInt32(indexMaxLength),");
            m_text.AppendLine("                                };");
            // The query filters only by table name, so the table name must be unique among the
            // schemas of the database.
            m_text.AppendLine("                            columns.Add(columnInfo.ColumnName, columnInfo);");
            m_text.AppendLine("                        }");
            m_text.AppendLine("                    }");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            m_text.AppendLine("            DoValidate_Columns(columns);");
            m_text.AppendLine();
            // Built before any column is removed, so the per-column failure messages show every
            // column read; for one column it reads {, 1, [Code] = [Code , False , (50)], } on
            // separate lines.
            m_text.AppendLine("            var columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            m_text.AppendLine();

            // Each field's storage must be the Sql Server kind or the cast throws; its IsNull and
            // Size become the expected nullability and length.
            foreach (var field in schemaMapper.Fields)
            {
                var storageField = (Schem.SchemaMapperFieldStorageSqlServer)field.Storage;
                GenerateMapperTestsColumn(Schem.SchemaMapperBuilder.BuildDbColumnName(field.Name, storageField.Name), storageField.IsNull, storageField.Size);
            }

            // Identity, availability and revision columns are expected to be non-null and to
            // report no maximum length.
            if (schemaMapper.IdentityField != null)
            {
                var storageField = (Schem.SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;
                GenerateMapperTestsColumn(Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storageField.Name), false, null);
            }

            if (schemaMapper.AvailableField != null)
            {
                var storageField = (Schem.SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField.Storage;
                GenerateMapperTestsColumn(Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.AvailableField.Name, storageField.Name), false, null);
            }

            if (schemaMapper.RevisionField != null)
            {
                var storageField = (Schem.SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField.Storage;
                GenerateMapperTestsColumn(Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.RevisionField.Name, storageField.Name), false, null);
            }

            // Rebuilt after every expected column was removed, so the final message lists only the
            // columns the schema does not know.
            m_text.AppendLine("            columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            // Any column left in the dictionary exists in the table but not in the schema, and
            // fails the test.
            m_text.AppendLine("            Assert.AreEqual(0, columns.Count, columnsText);");
            m_text.AppendLine("        }");
        }

        /// <summary>
        /// Генерация проверки одной колонки: наличие, допустимость null и размер.
        /// </summary>
        private void GenerateMapperTestsColumn(string dbColumnName, bool isNull, int? size)
        {
            m_text.AppendLine("            #region " + dbColumnName);
            m_text.AppendLine();
            // The inner braces give each column block its own scope, so every block can declare a
            // local named columnInfo.
            m_text.AppendLine("            {");
            // The column name goes into verbatim string literals, so the lookup key is exactly the
            // name built by BuildDbColumnName.
            m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + dbColumnName + "\"), @\"" + dbColumnName + "\" + Environment.NewLine + columnsText);");
            m_text.AppendLine("                var columnInfo = columns[@\"" + dbColumnName + "\"];");
            // Removing the checked column lets the final assertion see only unexpected columns; it
            // also means a column listed twice in the schema fails its second ContainsKey check.
            m_text.AppendLine("                columns.Remove(@\"" + dbColumnName + "\");");
            // isNull picks the assertion; false, for example, emits
            // Assert.IsFalse(columnInfo.IsNullable, columnsText).
            m_text.AppendLine("                Assert." + (isNull ? "IsTrue" : "IsFalse") + "(columnInfo.IsNullable, columnsText);");

            // With a size of 50 the block asserts that MaxLength is 50; with no size it asserts
            // that MaxLength is null, so a sized column described without a size fails.
            if (size != null)
            {
                m_text.AppendLine("                Assert.IsNotNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("                Assert.AreEqual(" + size.Value.ToString(CultureInfo.InvariantCulture) + ", columnInfo.MaxLength, columnsText);");
            }
            else
            {
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
            }

            m_text.AppendLine("            }");
            m_text.AppendLine();
            m_text.AppendLine("            #endregion");
            m_text.AppendLine();
        }
    }
}
