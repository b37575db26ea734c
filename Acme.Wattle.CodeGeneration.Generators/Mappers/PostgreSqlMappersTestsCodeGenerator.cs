/*
 * Builds, from a mapper schema, the C# source of NUnit tests that run PostgreSQL mapper
 * implementations against a live database. Generate writes a header comment, the using directives
 * and the namespace. It then writes a shared AutoTestsMappersContext class that lazily creates one
 * stored record per mapper, the base test text from MappersTestsCodeText, and one test fixture per
 * mapper through GenerateMapperTests. That method emits setup, partial hooks and comparison
 * helpers, and calls the bulk-insert, create-and-read, next-id and column-check writers according
 * to flags on the mapper's storage. Every method appends to the one m_text builder, which only
 * Generate creates and clears, so the private writers work only during a Generate call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор тестов маппера абстрактной схемы PostgreSql.
    /// </summary>
    public class PostgreSqlMappersTestsCodeGenerator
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
            // Generation needs the schema. Null is refused at once instead of failing partway
            // through the text.
            if (schemaMappers == null)
                throw new ArgumentNullException(nameof(schemaMappers));

            // A new builder is made on each call, so text from an earlier run cannot carry over.
            // All the private writers below append to this same instance, and their text appears
            // in the order they are called.
            m_text = new StringBuilder();

            // The generated file opens with a block comment saying it was produced automatically
            // and is not to be edited by hand, so regenerating it is the way to change it.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Тесты реализаций мапперов.");
            m_text.AppendLine("*");
            // GetType() returns the runtime type, so if a subclass runs the generator, that
            // subclass's full name goes into the header.
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");

            // The namespaces cover NUnit, Newtonsoft.Json, Npgsql types and the framework's mapper
            // libraries that the generated tests use. The last two entries come from the schema's
            // code-generation settings: the mapper interfaces namespace, and an alias named
            // __Mappers that points at the Mappers namespace of the implementations. The text
            // returned by Release is appended as one piece.
            m_text.Append(
                new UsingBuilder()
                    .Add("System")
                    .Add("System.Data")
                    .Add("System.Threading")
                    .Add("System.Collections.Generic")
                    .Add("System.Linq")
                    .Add("NpgsqlTypes")
                    .Add("Newtonsoft.Json")
                    .Add("NUnit.Framework")
                    .Add("Acme.Wattle.DomainObjects.Interfaces")
                    .Add("Acme.Wattle.Utils")
                    .Add("Acme.Wattle.DomainObjects.Common")
                    .Add("Acme.Wattle.Mappers")
                    .Add("Acme.Wattle.Mappers.PostgreSql")
                    .Add("Acme.Wattle.Testing")
                    .Add("Acme.Wattle.Mappers.Interfaces")
                    .Add("Acme.Wattle.CodeGeneration.Generators")
                    .Add("Acme.Wattle.Common.Interfaces")
                    .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                    .Add("__Mappers = " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName + ".Mappers")
                    .Release());

            m_text.AppendLine();
            // Warning 1591 is switched off because the generated public members do not all carry
            // XML docs.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine();
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersTestsNamespaceName);
            m_text.AppendLine("{");

            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            // The context is partial, so a hand-written part can add members and implement its
            // hooks. The getters written below use Mappers and m_lockObject, which this class
            // never declares, so they have to come from BaseAutoTestsMappersContext or another
            // part.
            m_text.AppendLine("    public partial class AutoTestsMappersContext : BaseAutoTestsMappersContext");
            m_text.AppendLine("    {");

            // MapperCodeText writes into the same builder as the direct AppendLine calls, so both
            // kinds of output interleave in call order. Its BeginScope and EndScope calls lay out
            // the nested blocks of the generated members.
            var mapperCodeText = new MapperCodeText(m_text, 0);

            // Both names come from the mapper's actual DTO type name: the record field uses its
            // private-field form, and the flag is that type name prefixed with m_init. Both are
            // protected, so a derived or hand-written part can read or preset them.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Each mapper gets a cached-object field and a flag that marks its creation in
                // progress.
                mapperCodeText
                    .Line("/// <summary>")
                    .Line("/// Объект тестовой среды.")
                    .Line(CodeGeneratorHelpers.GetDocCommentBody("", schemaMapper.Description))
                    .Line("/// </summary>")
                    .Line("// ReSharper disable once InconsistentNaming")
                    .Line("protected " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ";")
                    .Line()
                    .Line("/// <summary>")
                    .Line("/// Признак процесса создания объекта тестовой среды.")
                    .Line(CodeGeneratorHelpers.GetDocCommentBody("", schemaMapper.Description))
                    .Line("/// </summary>")
                    .Line("// ReSharper disable once InconsistentNaming")
                    .Line("protected bool m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ";")
                    .Line()
                    ;
            }

            // The context constructor only hands the mappers to the base class. Records are
            // created later, when their properties are first read.
            mapperCodeText
                .Line("public AutoTestsMappersContext(IMappers mappers) : base(mappers)")
                .BeginScope()

                .Line("/* NONE */")

                .EndScope(1)
                .Line();

            // This second pass writes, after the constructor, a creation hook and the property
            // that hands out the shared record for each mapper. The property's setter replaces the
            // cached record under the same lock without touching the database. Assigning null
            // makes the next read create a new record.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // The getter locks m_lockObject, so other threads wait while a record is built. A
                // C# lock can be re-entered by the thread that holds it, so if building this
                // record reads the same property again, the m_init flag turns that into an
                // InvalidOperationException instead of endless recursion, and finally clears the
                // flag even when creation fails. On the first read the record comes from the
                // fixture's GetRandomNew. It is then passed to this hook, stored with New in its
                // own session and committed, and cached for every later read.
                mapperCodeText
                    .Line("/// <summary>")
                    .Line("/// Cтратегия обработки параметров создания объекта тестовой среды.")
                    .Line(CodeGeneratorHelpers.GetDocCommentBody("", schemaMapper.Description))
                    .Line("/// </summary>")
                    .Line("// ReSharper disable once PartialMethodWithSinglePart")
                    .Line("static partial void DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " dto, AutoTestsMappersContext context);")
                    .Line()

                    .Line("/// <summary>")
                    .Line("/// Получение/Установка объекта тестовой среды.")
                    .Line(CodeGeneratorHelpers.GetDocCommentBody("", schemaMapper.Description))
                    .Line("/// </summary>")
                    .Line("// ReSharper disable once UnusedMember.Global")
                    .Line("public virtual " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPublicFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)))
                    .BeginScope()

                        .Line("get")
                        .BeginScope()
                            .Line("lock (m_lockObject)")
                            .BeginScope()
                                .Line("if (m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ")")
                                .BeginScope()
                                    .Line("throw new InvalidOperationException(\"Рекуcия для '" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "'.\");")
                                .EndScope(1)
                                .Line()
                                .Line("m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " = true;")
                                .Line("try")
                                .BeginScope()
                                    .Line("if (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " == null)")
                                    .BeginScope()
                                        .Line("var dtoNew = " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + ".GetRandomNew(this);")
                                        .Line("DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "(dtoNew, this);")

                                        .Line("// ReSharper disable once ConvertToUsingDeclaration")
                                        .Line("using (var session = Mappers.OpenSession())")
                                        .BeginScope()

                                            .Line("var mapper = Mappers.GetMapper<" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ">();")
                                            .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " = mapper.New(session, dtoNew);")
                                            .Line("")
                                            .Line("session.Commit();")

                                    .EndScope(2)

                                    .Line()
                                    .Line("return (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ");")

                                .EndScope(1)
                                .Line("finally")
                                .BeginScope()
                                    .Line("m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " = false;")
                        .EndScope(3)

                        .Line("set")
                            .BeginScope()

                                .Line("lock (m_lockObject)")
                                .BeginScope()
                                    .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " = value;")

                    .EndScope(3)
                    .Line()
                    ;
            }

            // This closes the context class opened above. Its members were written through the
            // helper into the same builder.
            m_text.AppendLine("    }");
            m_text.AppendLine();

            // The base text is written between the context class and the fixtures. The fixtures
            // use m_mappers and m_context without declaring them, so these must come from
            // BaseAutoTestsMapper, their base class.
            MappersTestsCodeText.AppendBaseAutoTestsMapper(m_text, true);

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Each fixture is written whole before the next one starts, because
                // GenerateMapperTests appends straight to m_text. The fixtures follow the schema's
                // mapper order.
                GenerateMapperTests(schemaMappers, schemaMapper);
            }

            // This brace closes the namespace opened before the context class, so everything
            // written since then, the fixtures included, sits inside it.
            m_text.AppendLine("}");

            var result = m_text.ToString();
            // The builder is dropped after use, so each call starts from empty text. The field is
            // shared, so two calls must not overlap on one instance.
            m_text = null;

            return (result);
        }

        /// <summary>
        /// Генерация класса тестов маппера.
        /// </summary>
        private void GenerateMapperTests(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            // Append rather than AppendLine is used for the description, so this call adds no line
            // break of its own. The helper's text, with the four-space indent, sits between the
            // summary tags.
            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [TestFixture]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            // The fixture's class name comes from GetMapperTestTypeName, the same name the context
            // getter uses to call GetRandomNew, which ties each context property to this class.
            // The class is partial so a hand-written part can implement the hooks declared below.
            m_text.AppendLine("    public partial class " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + " : BaseAutoTestsMapper");
            m_text.AppendLine("    {");
            m_text.AppendLine("        #region Private Class PostgreSqlColumnInfo");
            m_text.AppendLine();
            // PostgreSqlColumnInfo holds one catalogue row: the column name, whether the column
            // accepts nulls, and the character length limit, which stays null when the catalogue
            // reports none.
            m_text.AppendLine("        private class PostgreSqlColumnInfo");
            m_text.AppendLine("        {");
            m_text.AppendLine("            public string ColumnName;");
            m_text.AppendLine("            public bool IsNullable;");
            m_text.AppendLine("            public int? MaxLength;");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            m_text.AppendLine("        #endregion");
            m_text.AppendLine();
            // m_tableName is filled in SetUp and later interpolated into the catalogue query.
            // m_mapper is typed as the mapper's interface, so the generated calls to New, Get,
            // BulkInsert and GetNextId resolve against it.
            m_text.AppendLine("        protected string m_tableName;");
            m_text.AppendLine("        protected " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " m_mapper;");
            m_text.AppendLine();
            #region SetUp / TearDown / DoTearDown

            m_text.AppendLine("        [SetUp]");
            m_text.AppendLine("        public void SetUp()");
            m_text.AppendLine("        {");
            // SetUp runs before each test, so the mapper is looked up each time through the
            // WellknownMappers entry named after the schema mapper. The general result is then
            // cast to the mapper's interface.
            m_text.AppendLine("            m_mapper = (" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ") m_mappers.GetMapper(WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ");");

            // The mapper storage must be the PostgreSQL kind. Any other kind makes this cast throw
            // and stops the generation.
            var storage = (Schem.SchemaMapperStoragePostgreSql)schemaMapper.Storage;

            // The table name follows the same case rule as the columns. An unquoted name is
            // lowered to match how the catalogue stores it.
            if (storage.IsQuotedName)
            {
                // A quoted name is written exactly as BuildDbTableName returns it from the mapper
                // name and the storage name.
                m_text.AppendLine("            m_tableName = \"" + Schem.SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name) + "\";");
            }
            else
            {
                // ToLower without arguments uses the current culture of the process that runs the
                // generator.
                m_text.AppendLine("            m_tableName = \"" + Schem.SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name).ToLower() + "\";");
            }

            // DoSetUp runs after the mapper and the table name are set, so a hand-written part can
            // use both, and before the default partition check.
            m_text.AppendLine("            DoSetUp();");

            // Partitioned tables get a default partition before each test if none exists, so
            // inserts in the tests have somewhere to land.
            if (((Schem.SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage).Partitions != null)
            {
                m_text.AppendLine();

                // The generated braces confine the using declaration, so the session is disposed
                // when this block ends. m_mapper must also implement IPartitionsMapper, or the
                // generated cast throws when the test runs.
                m_text.AppendLine("            {");
                m_text.AppendLine("                var partitions = ((IPartitionsMapper)m_mapper).Partitions;");
                m_text.AppendLine("                using var session = m_mappers.OpenSession();");
                m_text.AppendLine("                if (false == partitions.GetHasDefaultPartition(session))");
                m_text.AppendLine("                {");
                m_text.AppendLine("                    partitions.CreatedDefaultPartition(session);");
                // The commit happens only when a partition was just created. When a default
                // partition already exists, the session is disposed without committing.
                m_text.AppendLine("                    session.Commit();");
                m_text.AppendLine("                }");
                m_text.AppendLine("            }");
            }

            m_text.AppendLine("        }");
            m_text.AppendLine();
            m_text.AppendLine("        [TearDown]");
            m_text.AppendLine("        public void TearDown()");
            m_text.AppendLine("        {");
            // TearDown only calls the DoTearDown hook, so with no hand-written part it does
            // nothing.
            m_text.AppendLine("            DoTearDown();");
            m_text.AppendLine("        }");

            m_text.AppendLine();
            // The hooks are partial methods, so a hand-written part may fill them in. Without one,
            // the calls are removed at compile time.
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // The hook takes the context as object because GetRandomNew is static and receives
            // whatever context its caller passes.
            m_text.AppendLine("        static partial void DoGetRandomNew(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " dto, object context);");
            m_text.AppendLine();

            // The DoBulkInsert hook is declared only when the bulk test that calls it is
            // generated.
            if (storage.IsGenerateMapperTestsBulkInsert)
            {
                m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
                m_text.AppendLine("        static partial void DoBulkInsert(List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> dtos, object context);");
                m_text.AppendLine();
            }

            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // The two DoAssertAreEqual hooks mirror the two AssertAreEqual overloads: creation
            // object against stored record, and stored record against stored record.
            m_text.AppendLine("        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context);");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context);");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // DoSetUp and DoTearDown are instance hooks, unlike the static ones above, so they can
            // reach m_mapper and m_tableName.
            m_text.AppendLine("        partial void DoSetUp();");
            m_text.AppendLine();
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoTearDown();");
            m_text.AppendLine();

            // DoTest_New_Get is declared only together with the test that calls it.
            if (storage.IsGenerateMapperTestsNewGet)
            {
                m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
                m_text.AppendLine("        partial void DoTest_New_Get();");
                m_text.AppendLine();
            }

            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // DoValidate_Columns receives the same dictionary that the column checks read, so a
            // hand-written part can remove or adjust entries before any assertion runs.
            m_text.AppendLine("        partial void DoValidate_Columns(Dictionary<string, PostgreSqlColumnInfo> columns);");
            m_text.AppendLine();
            #endregion
            #region Test_BulkInsert

            // The tests are written in a fixed order: bulk insert, create and read, next id, then
            // the column check. Every fixture gets the column check whatever the storage flags
            // say.
            if (storage.IsGenerateMapperTestsBulkInsert)
            {
                GenerateMapperTestsBulkInsert(schemaMappers, schemaMapper);
            }
            #endregion
            #region Test_New_Get

            if (storage.IsGenerateMapperTestsNewGet)
            {
                GenerateMapperTestsNewGet(schemaMappers, schemaMapper);
            }
            #endregion
            #region Test_GetNextId

            // Even with this flag set, Test_GetNextId can still be left out, because its writer
            // returns early when the identity storage has no sequence name.
            if (storage.IsGenerateMapperTestsGetNextId)
            {
                GenerateMapperTestsGetNextId(schemaMappers, schemaMapper);
            }
            #endregion
            #region Test_Validate_Columns

            GenerateMapperTestsColumns(schemaMappers, schemaMapper);
            #endregion

            // GetRandomNew is static so the context getter can call it through the class name
            // without a fixture instance.
            m_text.AppendLine("        public static " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " GetRandomNew(object context)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var result = new " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name));
            m_text.AppendLine("            {");
            // The identity is filled with long.MinValue rather than a real id. The bulk insert
            // test replaces it before inserting.
            m_text.AppendLine("                " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.IdentityField.Name) + " = long.MinValue,");

            // In the template, {0} is the field name, {1} the field's C# type name, and {2} the
            // argument list: the Npgsql type literal, then the optional nullable flag and size.
            var template = @"                {0} = PostgreSqlRandomValuesProvider.GetRandomValue<{1}>({2}),";

            foreach (var field in schemaMapper.Fields)
            {
                // A NotUseNew field gets no random value and keeps its default in the creation
                // object.
                if (field.NotUseNew)
                    continue;

                // Each field's storage must be the PostgreSQL field kind, or this cast throws and
                // generation stops.
                var storageField = (Schem.SchemaMapperFieldStoragePostgreSql)field.Storage;

                // The nullable flag is passed by position and the size follows it by position.
                // Without the flag, the size has to be named. For example, a nullable field of
                // size 50 produces ", true, 50", and a non-null one produces ", size: 50".
                var getRandomValueTypedGenerate = CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storageField.Type, true) + (storageField.IsNull ? ", true" : "");
                // With no size, the argument list is just the type literal, plus ", true" when the
                // field is nullable.
                if (storageField.Size.HasValue)
                {
                    if (storageField.IsNull)
                    {
                        getRandomValueTypedGenerate += ", ";
                    }
                    else
                    {
                        getRandomValueTypedGenerate += ", size: ";
                    }
                    // Invariant culture keeps the size a plain integer literal in any locale.
                    getRandomValueTypedGenerate += storageField.Size.Value.ToString(CultureInfo.InvariantCulture);
                }

                // One initializer line is written per field, and each one ends with a comma inside
                // the object initializer.
                m_text.AppendLine(string.Format(template, CodeGeneratorHelpers.GetPublicFieldName(field.Name), CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType), getRandomValueTypedGenerate));
            }

            // With emulated deletion, the availability flag is set to true, so a new record is
            // created as available and the comparisons can check it.
            if (schemaMapper.DeleteMode == Common.SchemaMapperDeleteMode.Emulate)
            {
                // The availability field is set after all the ordinary fields.
                m_text.AppendLine("                " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + " = true,");
            }

            // The last property line keeps its trailing comma, which C# allows before the closing
            // brace of an object initializer.
            m_text.AppendLine("            };");
            m_text.AppendLine();
            // The hook runs after all random values are set, so it can overwrite any of them,
            // including the long.MinValue identity.
            m_text.AppendLine("            DoGetRandomNew(result, context);");
            m_text.AppendLine();
            m_text.AppendLine("            return (result);");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            // This overload checks that a stored record matches the creation object it was made
            // from.
            m_text.AppendLine("        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context)");
            m_text.AppendLine("        {");
            // A null on either side fails at once, before any field is read.
            m_text.AppendLine("            Assert.IsNotNull(expected);");
            m_text.AppendLine("            Assert.IsNotNull(actual);");
            m_text.AppendLine();

            // Fields marked NotUseNew are absent from the creation object, so they are left out
            // when it is compared with a stored record.
            foreach (var field in schemaMapper.Fields)
            {
                if (field.NotUseNew)
                    continue;

                var storageField = (Schem.SchemaMapperFieldStoragePostgreSql)field.Storage;

                // A jsonb value is compared after a parse and re-serialise round trip with
                // Newtonsoft.Json. This way the formatting of the stored text does not decide the
                // result, but a null on one side must match a null on the other.
                if (storageField.Type == LocalNpgsqlDbType.Jsonb)
                {
                    m_text.AppendLine("            if (expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + " != null)");
                    m_text.AppendLine("            {");
                    m_text.AppendLine("                Assert.IsNotNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine();
                    m_text.AppendLine("                var expectedJsonObject = JsonConvert.DeserializeObject<dynamic>(expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("                var actualJsonObject = JsonConvert.DeserializeObject<dynamic>(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("                var expectedJsonText = JsonConvert.SerializeObject(expectedJsonObject);");
                    m_text.AppendLine("                var actualJsonText = JsonConvert.SerializeObject(actualJsonObject);");
                    m_text.AppendLine("                Assert.AreEqual(expectedJsonText, actualJsonText);");
                    m_text.AppendLine("            }");
                    m_text.AppendLine("            else");
                    m_text.AppendLine("            {");
                    m_text.AppendLine("                Assert.IsNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("            }");
                }
                else
                {
                    // Other types are compared by Assert.AreEqual as whole values, so the stored
                    // value must equal the generated one exactly.
                    m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                }
            }

            if (schemaMapper.DeleteMode == Common.SchemaMapperDeleteMode.Emulate)
            {
                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ");");
            }

            m_text.AppendLine();
            // The hook is called last, only after the generic field checks have passed.
            m_text.AppendLine("            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine("        }");
            m_text.AppendLine();
            // This overload compares two stored records, such as the record New returned and the
            // one Get read back later.
            m_text.AppendLine("        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Assert.IsNotNull(expected);");
            m_text.AppendLine("            Assert.IsNotNull(actual);");
            m_text.AppendLine();

            // Comparing two stored records covers every field, including those skipped when
            // comparing with the creation object.
            foreach (var field in schemaMapper.Fields)
            {
                // The storage cast applies to every field here, so NotUseNew fields also need
                // PostgreSQL field storage.
                var storageField = (Schem.SchemaMapperFieldStoragePostgreSql)field.Storage;

                if (storageField.Type == LocalNpgsqlDbType.Jsonb)
                {
                    m_text.AppendLine("            if (expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + " != null)");
                    m_text.AppendLine("            {");
                    m_text.AppendLine("                Assert.IsNotNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine();
                    m_text.AppendLine("                var expectedJsonObject = JsonConvert.DeserializeObject<dynamic>(expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("                var actualJsonObject = JsonConvert.DeserializeObject<dynamic>(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("                var expectedJsonText = JsonConvert.SerializeObject(expectedJsonObject);");
                    m_text.AppendLine("                var actualJsonText = JsonConvert.SerializeObject(actualJsonObject);");
                    m_text.AppendLine("                Assert.AreEqual(expectedJsonText, actualJsonText);");
                    m_text.AppendLine("            }");
                    m_text.AppendLine("            else");
                    m_text.AppendLine("            {");
                    m_text.AppendLine("                Assert.IsNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                    m_text.AppendLine("            }");
                }
                else
                {
                    m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ");");
                }
            }

            if (schemaMapper.DeleteMode == Common.SchemaMapperDeleteMode.Emulate)
            {
                // In both overloads, the availability flag is compared after the ordinary fields.
                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ");");
            }

            m_text.AppendLine();
            m_text.AppendLine("            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine("        }");
            // This brace closes the fixture class, and the blank line after it separates it from
            // the next fixture.
            m_text.AppendLine("    }");
            m_text.AppendLine();
        }

        /// <summary>
        /// Writes Test_BulkInsert. The test builds a list of random creation objects and inserts
        /// them with one BulkInsert call in one committed session. It then reads each record back
        /// by id in a second session and compares it with its template.
        /// </summary>
        private void GenerateMapperTestsBulkInsert(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            // GetStringLiteral turns the configured category name into a C# string literal for the
            // NUnit Category attribute.
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            // Invariant culture keeps the timeout digits free of locale-specific formatting in the
            // generated attribute.
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            // The cases cover an empty batch, a single record, a few records and a larger batch.
            m_text.AppendLine("        [TestCase(0)]");
            m_text.AppendLine("        [TestCase(1)]");
            m_text.AppendLine("        [TestCase(3)]");
            m_text.AppendLine("        [TestCase(20)]");
            m_text.AppendLine("        [Description(\"Массовая вставка записей\")]");
            m_text.AppendLine("        public void Test_BulkInsert(int size)");
            m_text.AppendLine("        {");
            // The list holds the creation DTO type, the same type that GetRandomNew returns and
            // BulkInsert receives.
            m_text.AppendLine("            var templates = new List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + ">();");
            m_text.AppendLine("            for (var i = 0; i < size; i++)");
            m_text.AppendLine("            {");
            // Each template comes from the same GetRandomNew as in the other tests, so the
            // DoGetRandomNew hook runs for every record.
            m_text.AppendLine("                var template = GetRandomNew(m_context);");
            // The bulk test overwrites the generated identity with 1..size, so each template can
            // be read back by its own id. A size of 0 yields an empty list, and the read-back loop
            // then checks nothing.
            m_text.AppendLine("                template.Id = i + 1;");
            m_text.AppendLine("                templates.Add(template);");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            // The hook sees the whole list after the ids are set and before the insert, so it can
            // change records or the list itself.
            m_text.AppendLine("            DoBulkInsert(templates, m_context);");
            m_text.AppendLine();
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            // All records go in with one BulkInsert call, and the single commit makes them visible
            // to the next session.
            m_text.AppendLine("                m_mapper.BulkInsert(session, templates);");
            m_text.AppendLine();
            m_text.AppendLine("                session.Commit();");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            // Reading in a separate session after the commit checks what was stored rather than
            // what the inserting session still holds.
            m_text.AppendLine("            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                foreach (var template in templates)");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    var data = m_mapper.Get(mappersSession, template.Id);");
            // The creation-object overload is used here, so NotUseNew fields are not compared.
            m_text.AppendLine("                    AssertAreEqual(template, data, m_context);");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine();
        }

        /// <summary>
        /// Writes Test_GetNextId, which checks that GetNextId returns consecutive sequence values
        /// across sessions, whether or not those sessions commit.
        /// </summary>
        private void GenerateMapperTestsGetNextId(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            // A mapper whose identity storage has no sequence name gets no Test_GetNextId at all,
            // because there is no sequence to query.
            if (((Schem.SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage).SequenceName == null)
                return;

            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Получение следующего значения идентити из последовательности\")]");
            m_text.AppendLine("        public void Test_GetNextId()");
            m_text.AppendLine("        {");
            // The base value is drawn in its own session, which is disposed without a commit, and
            // all later expectations count up from it.
            m_text.AppendLine("            long baseValue;");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                baseValue = m_mapper.GetNextId(session);");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            // Three rounds of four draws each follow. For baseValue = 10 the last expected value
            // is 10 + 4 + 2 * 4 = 22.
            m_text.AppendLine("            for (var i = 0; i < 3; i++)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("                {");
            // PostgreSQL sequences are not rolled back with a transaction, so the first session in
            // each round is never committed and yet its two values stay used. The test expects
            // four consecutive values per round. For example, with baseValue = 10, round 0 expects
            // 11, 12, 13 and 14, and round 1 expects 15 to 18. This holds only if the sequence
            // steps by one and nothing else draws from it during the test.
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 1 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 2 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                }");
            m_text.AppendLine();
            m_text.AppendLine("                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 3 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 4 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine();
            // Only this second session commits, and the next round's expected values do not depend
            // on that commit.
            m_text.AppendLine("                    session.Commit();");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine();
        }

        /// <summary>
        /// Writes Test_New_Get. The test creates one random record and compares it with its
        /// template before and after a commit. It also compares the returned record and the re-read
        /// record with each other.
        /// </summary>
        private void GenerateMapperTestsNewGet(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Создание и Получение\")]");
            m_text.AppendLine("        public void Test_New_Get()");
            m_text.AppendLine("        {");
            // DoTest_New_Get runs before the template is built, so a hand-written part can prepare
            // state first.
            m_text.AppendLine("            DoTest_New_Get();");
            m_text.AppendLine();
            // The record is compared with its template twice: once as returned by New inside the
            // creating session, and again after a fresh read in a new session. The returned and
            // the read objects are also compared with each other.
            m_text.AppendLine("            var template = GetRandomNew(m_context);");
            // dataNew is declared outside the session block, so the record that New returned is
            // still at hand for the read in the second session.
            m_text.AppendLine("            " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " dataNew;");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            // New receives a template whose identity is long.MinValue. The later read uses
            // dataNew.Id, the id on the returned record, not the template's.
            m_text.AppendLine("                dataNew = m_mapper.New(session, template);");
            // The first comparison runs before the commit, inside the same session that created
            // the record.
            m_text.AppendLine("                AssertAreEqual(template, dataNew, m_context);");
            m_text.AppendLine();
            m_text.AppendLine("                session.Commit();");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            // Get runs in a new session after the commit, so it reads back the stored row.
            m_text.AppendLine("                var data = m_mapper.Get(mappersSession, dataNew.Id);");
            m_text.AppendLine("                AssertAreEqual(template, data, m_context);");
            // The stored-record overload compares every field, so fields skipped against the
            // template are checked here between the two reads.
            m_text.AppendLine("                AssertAreEqual(dataNew, data, m_context);");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine();
        }

        /// <summary>
        /// Writes Test_Validate_Columns. The test reads the table's columns from
        /// INFORMATION_SCHEMA.COLUMNS into a dictionary keyed by column name. It checks each mapped
        /// column's presence, nullability and length, removes it, and finally asserts that no
        /// column is left over.
        /// </summary>
        private void GenerateMapperTestsColumns(Schem.SchemaMappers schemaMappers, Schem.SchemaMapper schemaMapper)
        {
            // The storage cast carries the same requirement as in GenerateMapperTests: the mapper
            // storage must be the PostgreSQL kind.
            var storage = (Schem.SchemaMapperStoragePostgreSql)schemaMapper.Storage;

            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Проверка совпадения колонок маппера с реальной БД\")]");
            m_text.AppendLine("        public void Test_Validate_Columns()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var columns = new Dictionary<string, PostgreSqlColumnInfo>();");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            // The session is cast to IPostgreSqlMappersSession to reach CreateCommand, so a
            // session of another kind makes the generated cast throw.
            m_text.AppendLine("            using (var session = (IPostgreSqlMappersSession) m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                using (var command = session.CreateCommand(false))");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    command.CommandType = CommandType.Text;");

            // The query filters by m_tableName, which SetUp has already written in the catalogue's
            // case, so both branches write the same query text.
            if (storage.IsQuotedName)
            {
                m_text.AppendLine("                    command.CommandText = $@\"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{m_tableName}'\";");
            }
            else
            {
                m_text.AppendLine("                    command.CommandText = $@\"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{m_tableName}'\";");
            }

            m_text.AppendLine();
            // Each row the reader returns becomes one PostgreSqlColumnInfo entry.
            m_text.AppendLine("                    using (var reader = command.ExecuteReader())");
            m_text.AppendLine("                    {");
            m_text.AppendLine("                        while (reader.Read())");
            m_text.AppendLine("                        {");
            // The ordinal of character_maximum_length is looked up before the object is built
            // because it is used twice, once for the null check and once for the read.
            m_text.AppendLine("                            var indexMaxLength = reader.GetOrdinal(@\"character_maximum_length\");");
            m_text.AppendLine("                            var columnInfo =");
            m_text.AppendLine("                                new PostgreSqlColumnInfo");
            m_text.AppendLine("                                {");
            m_text.AppendLine("                                    ColumnName = reader.GetString(reader.GetOrdinal(@\"column_name\")),");
            // In information_schema, is_nullable holds the text YES or NO, so only an exact YES
            // counts as nullable.
            m_text.AppendLine("                                    IsNullable = (reader.GetString(reader.GetOrdinal(@\"is_nullable\")) == @\"YES\"),");
            // A null length, as for a column without a character limit, becomes a null MaxLength
            // instead of an exception from GetInt32.
            m_text.AppendLine("                                    MaxLength = reader.IsDBNull(indexMaxLength) ? (int?) null : reader.GetInt32(indexMaxLength),");
            m_text.AppendLine("                                };");
            // Dictionary.Add throws on a repeated column name. The query filters only by table
            // name, so the table name must be unique among the schemas the catalogue shows.
            m_text.AppendLine("                            columns.Add(columnInfo.ColumnName, columnInfo);");
            m_text.AppendLine("                        }");
            m_text.AppendLine("                    }");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine();
            // The hook sees the raw catalogue data before the snapshot is taken and before any
            // check runs.
            m_text.AppendLine("            DoValidate_Columns(columns);");
            m_text.AppendLine();
            // This snapshot is taken before any removal, so failure messages for individual
            // columns list every column of the table.
            m_text.AppendLine("            var columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            m_text.AppendLine();

            // Every field of the mapper is checked here, NotUseNew ones included, so the generated
            // test expects a column for each of them.
            foreach (var field in schemaMapper.Fields)
            {
                var storageField = (Schem.SchemaMapperFieldStoragePostgreSql)field.Storage;
                // BuildDbColumnName combines the field name with the storage name. The result is
                // the spelling used in the schema and in failure messages.
                var schemaColumnName = Schem.SchemaMapperBuilder.BuildDbColumnName(field.Name, storageField.Name);
                var dbColumnName = schemaColumnName;

                // PostgreSQL folds unquoted identifiers to lower case, so only quoted names keep
                // their case when looked up. The region label keeps the schema spelling.
                if (!storageField.IsQuotedName)
                {
                    dbColumnName = dbColumnName.ToLower();
                }

                m_text.AppendLine("            #region " + schemaColumnName);
                m_text.AppendLine();

                // Each column's checks sit in their own braces, so the generated locals named
                // columnInfo do not clash between columns.
                m_text.AppendLine("            {");
                // ContainsKey is asserted before indexing, so a missing column fails with its name
                // and the full column list rather than with a KeyNotFoundException.
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + dbColumnName + "\"), @\"" + schemaColumnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + dbColumnName + "\"];");
                // Each matched column is removed, so that whatever is left at the end is a column
                // the mapper does not know about.
                m_text.AppendLine("                columns.Remove(@\"" + dbColumnName + "\");");

                // A nullable field must map to a nullable column and a required field to a NOT
                // NULL one, so a mismatch in either direction fails.
                if (storageField.IsNull)
                {
                    m_text.AppendLine("                Assert.IsTrue(columnInfo.IsNullable, columnsText);");
                }
                else
                {
                    m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                }

                // GetColumnMaxSize turns the schema size into the length the catalogue should
                // report, or null when it should report none.
                var columnMaxSize = GetColumnMaxSize(storageField.Size, storageField.Type);

                if (columnMaxSize != null)
                {
                    // For a field of size 100, the test asserts that MaxLength is present and
                    // equals 100.
                    m_text.AppendLine("                Assert.IsNotNull(columnInfo.MaxLength, columnsText);");
                    // The expected length is written with invariant culture so that it stays a
                    // valid C# literal.
                    m_text.AppendLine("                Assert.AreEqual(" + columnMaxSize.Value.ToString(CultureInfo.InvariantCulture) + ", columnInfo.MaxLength, columnsText);");
                }
                else
                {
                    // When no length is expected, the column must report none. Char without a size
                    // gets its default of 1 from GetColumnMaxSize and does not reach this branch.
                    m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                }

                m_text.AppendLine("            }");
                m_text.AppendLine();
                m_text.AppendLine("            #endregion");
                m_text.AppendLine();
            }

            // The identity column is checked after the fields. Its own storage type supplies the
            // column name and the quoting flag.
            if (schemaMapper.IdentityField != null)
            {
                var storageField = (Schem.SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
                var schemaColumnName = Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storageField.Name);
                var dbColumnName = schemaColumnName;

                if (!storageField.IsQuotedName)
                {
                    dbColumnName = dbColumnName.ToLower();
                }

                m_text.AppendLine("            #region " + schemaColumnName);
                m_text.AppendLine();

                m_text.AppendLine("            {");
                // The same pattern as for fields applies: assert presence first, then read the
                // entry and remove it.
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + dbColumnName + "\"), @\"" + schemaColumnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + dbColumnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + dbColumnName + "\");");
                // Identity, availability and revision columns are always expected to be non-null
                // and to report no maximum length.
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine();
                m_text.AppendLine("            #endregion");
                m_text.AppendLine();
            }

            // The availability column is checked only when the mapper has one, in the same way as
            // the identity column.
            if (schemaMapper.AvailableField != null)
            {
                var storageField = (Schem.SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField.Storage;
                var schemaColumnName = Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.AvailableField.Name, storageField.Name);
                var dbColumnName = schemaColumnName;

                if (!storageField.IsQuotedName)
                {
                    dbColumnName = dbColumnName.ToLower();
                }

                m_text.AppendLine("            #region " + schemaColumnName);
                m_text.AppendLine();

                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + dbColumnName + "\"), @\"" + schemaColumnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + dbColumnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + dbColumnName + "\");");
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine();
                m_text.AppendLine("            #endregion");
                m_text.AppendLine();
            }

            // The revision column works the same way, and a mapper without one skips this block.
            if (schemaMapper.RevisionField != null)
            {
                var storageField = (Schem.SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage;
                var schemaColumnName = Schem.SchemaMapperBuilder.BuildDbColumnName(schemaMapper.RevisionField.Name, storageField.Name);
                var dbColumnName = schemaColumnName;

                if (!storageField.IsQuotedName)
                {
                    dbColumnName = dbColumnName.ToLower();
                }

                m_text.AppendLine("            #region " + schemaColumnName);
                m_text.AppendLine();

                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + dbColumnName + "\"), @\"" + schemaColumnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + dbColumnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + dbColumnName + "\");");
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine();
                m_text.AppendLine("            #endregion");
                m_text.AppendLine();
            }

            // The list is rebuilt after the removals, so the failure message shows only the
            // unmatched columns.
            m_text.AppendLine("            columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            // Zero leftover columns means the table has no columns beyond the fields, identity,
            // availability and revision columns checked above.
            m_text.AppendLine("            Assert.AreEqual(0, columns.Count, columnsText);");
            m_text.AppendLine("        }");
            m_text.AppendLine();
        }

        /// <summary>
        /// Returns the length expected in character_maximum_length, or null when the column should
        /// report none.
        /// </summary>
        private int? GetColumnMaxSize(int? size, LocalNpgsqlDbType type)
        {
            // The size is copied into a local so the parameter stays as given while the bytea case
            // clears the copy.
            int? colummSize = size;
            // A bytea column never reports a character length, so any schema size is ignored for
            // it.
            if (type == LocalNpgsqlDbType.Bytea)
            {
                colummSize = null;
            }
            // A size that survives the bytea check is returned unchanged. Only a missing size
            // falls through to the per-type default.
            if (false == colummSize.HasValue)
            {
                // Char is the only type with a default here, so any other type with no size yields
                // null.
                switch (type)
                {
                    // A char column declared without a size is char(1) in PostgreSQL, so the
                    // catalogue reports 1. For example, (null, Char) gives 1, (10, Char) gives 10
                    // and (10, Bytea) gives null.
                    case LocalNpgsqlDbType.Char:
                        colummSize = 1;
                        break;
                }
            }
            return (colummSize);
        }
    }
}
