/*
 * Generates, as one string, the C# source of a PostgreSQL mapper layer from a SchemaMappers
 * description. Generate writes the header, usings and namespace into the shared m_text builder,
 * then appends three parts in order: the schema query provider, the Mappers registry class, and
 * one implementation class per mapper. m_text is the only shared state: Generate creates it at the
 * start and sets it back to null at the end, so the private writers work only while a Generate
 * call is in progress. GenerateMapperImplement writes through a MapperCodeText wrapper over that
 * builder and delegates the bodies of the read, exists, get and enumerator methods to the Write*
 * helpers. After everything is written, Generate replaces the temporary identifier marker with the
 * final SQL delimiter across the whole text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Acme.Wattle.CodeGeneration.Generators.Schem;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор реализации мапперов.
    /// </summary>
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        /// <summary>
        /// Buffer for the file being generated. It is non-null only between its creation and its
        /// reset inside Generate, and every private Generate* writer appends to it. Because it is
        /// an instance field, two Generate calls running at once on the same instance would write
        /// into the same builder.
        /// </summary>
        private StringBuilder m_text;

        /// <summary>
        /// Сгенерировать текст.
        /// </summary>
        /// <param name="schemaMappers">Обобщенная схема мапперов.</param>
        /// <returns>Сгенерированный текст.</returns>
        public string Generate(SchemaMappers schemaMappers)
        {
            // The argument is checked before m_text is touched, so a null schema leaves the
            // builder as it was.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // Each call starts from an empty builder, so no text from an earlier call is carried
            // over.
            m_text = new StringBuilder();

            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Реализации мапперов.");
            m_text.AppendLine("*");
            // GetType() reports the runtime type, so a derived generator writes its own full name
            // into the header.
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");
            m_text.AppendLine();
            // Nullable annotations are enabled because the emitted code declares `Func<Guid,
            // string>?` and `object?`.
            m_text.AppendLine("#nullable enable");
            m_text.AppendLine();

            // UsingBuilder collects the namespaces and Release returns their text. The last
            // namespace comes from the schema's CodeGeneration settings, which lets the generated
            // classes see the mapper interfaces they implement.
            m_text.Append(new UsingBuilder()
                .Add("System")
                .Add("System.Collections.Generic")
                .Add("System.Data")
                .Add("System.Text")
                .Add("System.Runtime.ExceptionServices")
                .Add("System.Runtime.CompilerServices")
                .Add("System.Threading")
                .Add("System.Threading.Tasks")
                .Add("System.Linq")
                .Add("NpgsqlTypes")
                .Add("Npgsql")
                .Add("System.Diagnostics.CodeAnalysis")
                .Add("Acme.Wattle.Mappers")
                .Add("Acme.Wattle.Mappers.PostgreSql")
                .Add("Acme.Wattle.Mappers.PostgreSql.Schema")
                .Add("Acme.Wattle.Utils")
                .Add("Acme.Wattle.DomainObjects.Interfaces")
                .Add("Acme.Wattle.Infrastructures.Interfaces.Monitors")
                .Add("Acme.Wattle.Mappers.Interfaces")
                .Add("Acme.Wattle.Caching.Interfaces")
                .Add("Acme.Wattle.Primitives")
                .Add("Acme.Wattle.Mappers.Primitives")
                .Add("Acme.Wattle.Json.Extensions")
                .Add("Acme.Wattle.Common.Exceptions")
                .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                .Release());

            m_text.AppendLine("");
            // Warning 1591 reports public members that lack XML comments, and it is turned off for
            // the rest of the generated file.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");

            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The namespace name comes from the schema settings. The brace opened on the next line
            // is closed only after every part has been written.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
            m_text.AppendLine("{");

            // The call order sets the layout of the output: provider, then registry, then the
            // implementations. C# does not depend on declaration order, so the registry can still
            // refer to the provider and to the implementation types.
            GeneratePostgreSqlSchemaQueriesProvider(schemaMappers);
            GenerateMappers(schemaMappers);

            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperImplement(m_text, schemaMapper);
            }

            m_text.AppendLine("}");

            // Идентификаторы СУБД при генерации помечаются временной меткой, здесь она заменяется на итоговый разделитель.
            string result = m_text.Replace(CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration, CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierSqlCode).ToString();
            // Clearing the field after ToString releases the large builder between calls. Any
            // writer called after this point would hit a null reference. The marker replacement
            // above runs over the whole buffer, so markers inserted by every part are converted.
            m_text = null;

            return result;
        }

        /// <summary>
        /// Сгенерировать поставщика запросов в СУБД PostgreSQL.
        /// </summary>
        /// <param name="schemaMappers">Обобщенная схема мапперов.</param>
        private void GeneratePostgreSqlSchemaQueriesProvider(SchemaMappers schemaMappers)
        {
            // The emitted static class fills Schema in its static constructor, so the query schema
            // is built once, on first access, with one object entry for each mapper.
            m_text.AppendLine("    public static class PostgreSqlSchemaQueriesProvider");
            m_text.AppendLine("    {");

            m_text.AppendLine("        public static readonly PostgreSqlSchemaQueries Schema;");
            m_text.AppendLine("");

            m_text.AppendLine("        static PostgreSqlSchemaQueriesProvider()");
            m_text.AppendLine("        {");

            m_text.AppendLine("            Schema = new PostgreSqlSchemaQueries();");
            m_text.AppendLine("");

            // The identity field's names are computed once per mapper here and used later, when
            // the identity field's own entry is written after the regular fields.
            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                var identityFieldNamesPoint = new FieldNamesPoint(schemaMapper.IdentityField);

                // The region wraps a brace block. That block scope lets every object entry declare
                // its own local schemaObjectQuey without a name clash.
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                m_text.AppendLine("");

                m_text.AppendLine("            {");

                m_text.AppendLine("                var schemaObjectQuey = new PostgreSqlSchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");

                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapper.Description) + ";");
                // The id is concatenated into a `new Guid("...")` call, so the generated code
                // parses it from text at run time.
                m_text.AppendLine("                schemaObjectQuey.Id = new Guid(\"" + schemaMapper.Id + "\");");

                // An identity field without a Query gets a null IdentityFieldId. In that case the
                // identity block further down is skipped as well.
                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine("                schemaObjectQuey.IdentityFieldId = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");");
                }
                else
                {
                    m_text.AppendLine("                schemaObjectQuey.IdentityFieldId = null;");
                }

                m_text.AppendLine("");

                // Only fields that have a Query produce a field entry; all others are skipped. The
                // identity field's entry is added after these, so it is last in Fields.
                foreach (SchemaMapperField field in schemaMapper.Fields)
                {
                    if (field.Query != null)
                    {
                        // The FieldNamesPoint supplies the ColumnName that is used both as the
                        // entry's Name and as the replacement for %ColumnName%.
                        var fieldNamesPoint = new FieldNamesPoint(field);

                        m_text.AppendLine("                #region Поле " + field.Name);
                        m_text.AppendLine("");

                        m_text.AppendLine("                {");

                        m_text.AppendLine("                    var schemaObjectFieldQuey = new PostgreSqlSchemaObjectFieldQuey();");
                        m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                        m_text.AppendLine("");

                        m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(field.Description) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Id = new Guid(\"" + field.Query.Id + "\");");
                        // Order and Where go through GetLiteral, while the text values use
                        // GetStringLiteral.
                        m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.GetLiteral(field.Query.Order) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.GetLiteral(field.Query.Where) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.GetStringLiteral(fieldNamesPoint.ColumnName) + ";");

                        // The storages are cast to their PostgreSQL-specific types. A storage of
                        // any other type makes the cast throw InvalidCastException while the code
                        // is being generated.
                        if (field.Query.Storage != null)
                        {
                            var storage = (SchemaMapperFieldQueryStoragePostgreSql)field.Query.Storage;
                            var schemaMapperStorage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;
                            // Here GetPostgreSqlTableName gets false as its third argument. The
                            // mapper implementation passes true for its class header and calls it
                            // with two arguments for the SQL text.
                            string tableName = CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, schemaMapperStorage.Name), schemaMapperStorage.IsQuotedName, false);

                            // When Storage is set but EvaluatedValue is null, no assignment is
                            // emitted and the property keeps its default. When Storage itself is
                            // null, null is assigned explicitly.
                            if (storage.EvaluatedValue != null)
                            {
                                string queryText;
                                // The template placeholders are replaced as plain text. For
                                // example, "lower(%ColumnName%)" with column name `code` becomes
                                // "lower(code)" before it is turned into a string literal.
                                queryText = storage.EvaluatedValue.Replace("%TableName%", tableName);
                                queryText = queryText.Replace("%ColumnName%", fieldNamesPoint.ColumnName);

                                m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.GetStringLiteral(queryText) + ";");
                            }
                        }
                        else
                        {
                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = null;");
                        }

                        m_text.AppendLine("                }");

                        m_text.AppendLine("");
                        m_text.AppendLine("                #endregion Поле " + field.Name);
                        m_text.AppendLine("");
                    }
                }

                // This block repeats the per-field logic for the identity field, using
                // identityFieldNamesPoint, and takes its Description from the mapper.
                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine("                #region Поле " + schemaMapper.IdentityField.Name);
                    m_text.AppendLine("");

                    m_text.AppendLine("                {");

                    m_text.AppendLine("                    var schemaObjectFieldQuey = new PostgreSqlSchemaObjectFieldQuey();");
                    m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                    m_text.AppendLine("");

                    m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapper.Description) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Id = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.GetLiteral(schemaMapper.IdentityField.Query.Order) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.GetLiteral(schemaMapper.IdentityField.Query.Where) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.GetStringLiteral(identityFieldNamesPoint.ColumnName) + ";");

                    if (schemaMapper.IdentityField.Query.Storage != null)
                    {
                        var storage = (SchemaMapperFieldQueryStoragePostgreSql)schemaMapper.IdentityField.Query.Storage;
                        var schemaMapperStorage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;
                        string tableName = CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, schemaMapperStorage.Name), schemaMapperStorage.IsQuotedName, false);

                        if (storage.EvaluatedValue != null)
                        {
                            string queryText;
                            queryText = storage.EvaluatedValue.Replace("%TableName%", tableName);
                            queryText = queryText.Replace("%ColumnName%", identityFieldNamesPoint.ColumnName);

                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.GetStringLiteral(queryText) + ";");
                        }
                    }
                    else
                    {
                        m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = null;");
                    }

                    m_text.AppendLine("                }");

                    m_text.AppendLine("");
                    m_text.AppendLine("                #endregion Поле " + schemaMapper.IdentityField.Name);
                    m_text.AppendLine("");
                }

                m_text.AppendLine("            }");

                m_text.AppendLine("");
                m_text.AppendLine("            #endregion Объект " + schemaMapper.Name);
                m_text.AppendLine("");
            }

            // These lines close the static constructor and the provider class. The blank line
            // after them separates the provider from the registry.
            m_text.AppendLine("        }");
            m_text.AppendLine("    }");

            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать мапперы.
        /// </summary>
        /// <param name="schemaMappers">Обобщенная схема мапперов.</param>
        private void GenerateMappers(SchemaMappers schemaMappers)
        {
            // The registry is emitted as a partial class, so the hooks declared below can be
            // implemented in another part of it. The suppressions cover the case where only this
            // part exists.
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");

            m_text.AppendLine("    public partial class Mappers : BasePostgreSqlMappers");
            m_text.AppendLine("    {");

            // The emitted constructor fills this field when it is null after OnEnterConstructor.
            // That first read of PostgreSqlSchemaQueriesProvider.Schema runs the provider's static
            // constructor.
            m_text.AppendLine("        private readonly IPostgreSqlMapperSelectFilterFactory m_selectFilterFactory;");
            m_text.AppendLine("        private readonly Func<Guid, string>? m_getMapperDisplayName;");
            m_text.AppendLine("");

            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantArgumentDefaultValue\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvocationIsSkipped\")]");
            // The constructor passes its connection, time service, identity and timeout arguments
            // to the base class. Context is used only by the two hooks.
            m_text.AppendLine("        public Mappers(IMappersExceptionPolicy exceptionPolicy, string connectionString, ITimeService timeService, Guid id, string name, string description, int commandTimeout = CommandTimeoutInfinity, object? context = null)");
            m_text.AppendLine("            : base(exceptionPolicy, connectionString, timeService, id, name, description, commandTimeout)");
            m_text.AppendLine("        {");

            // With the delegate set to null, the emitted GetMapperDisplayName takes its name from
            // WellknownMappers.GetDisplayName.
            m_text.AppendLine("            m_getMapperDisplayName = null;");
            m_text.AppendLine("");

            // OnEnterConstructor runs before the filter factory is created and before any mapper
            // is registered. OnExitConstructor runs after the last AddMapper call.
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");

            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var selectFilterContext = new PostgreSqlMapperSelectFilterContext(PostgreSqlSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new PostgreSqlMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");

            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                // A mapper that overrides its table name is constructed with two further null
                // arguments after the filter factory. Other mappers get only the exception policy
                // and the factory.
                if (schemaMapper.IsOverrideTableName)
                {
                    m_text.AppendLine("            AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory, null, null));");
                }
                else
                {
                    m_text.AppendLine("            AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory));");
                }

                m_text.AppendLine("");
            }

            m_text.AppendLine("            OnExitConstructor(context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");

            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvertIf\")]");
            // The emitted override asks the delegate first and falls back to WellknownMappers when
            // the delegate is absent or returns null.
            m_text.AppendLine("        protected override string GetMapperDisplayName(Guid mapperId)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var result = m_getMapperDisplayName?.Invoke(mapperId);");
            m_text.AppendLine("");
            m_text.AppendLine("            if (result == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                result = WellknownMappers.GetDisplayName(mapperId);");
            m_text.AppendLine("");
            m_text.AppendLine("                return (result);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            return (result);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Начало конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            // A partial void method with no implementation has its calls removed by the C#
            // compiler, which is why the constructor suppresses InvocationIsSkipped.
            m_text.AppendLine("        partial void OnEnterConstructor(object? context);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Конец конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        partial void OnExitConstructor(object? context);");
            m_text.AppendLine("    }");

            m_text.AppendLine("");
        }

        /// <summary>
        /// Метка таблицы в тексте SQL, который строят методы записи; она заменяется на имя таблицы
        /// внутри литерала.
        /// </summary>
        private const string PlaceHolder = "%TableName%";

        /// <summary>
        /// Сгенерировать реализацию маппера: класс, который создаёт реестр, его чтение записи и методы
        /// получения, проверки существования и перечисления, объявленные в интерфейсе маппера.
        /// </summary>
        /// <param name="text">Текст кода.</param>
        /// <param name="schemaMapper">Схема маппера.</param>
        private void GenerateMapperImplement(StringBuilder text, SchemaMapper schemaMapper)
        {
            // The table name comes from the mapper name and the storage name. It is formatted once
            // for the class header, with true as the third argument, and once for the SQL text.
            var storage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;
            var tableName = SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name);
            // Inside the generated verbatim SQL literal the table is the schema's name, or, for a
            // mapper that overrides it, the m_tableName field spliced into the literal.
            var codeTextTableNameAsInnerText = schemaMapper.IsOverrideTableName
                ? "\" + m_tableName + @\""
                : CodeGeneratorHelpers.GetPostgreSqlTableName(tableName, storage.IsQuotedName);

            // The wrapper writes into the same builder passed as text, indented by four spaces.
            // BeginMapperImplement opens the class, and EndScope at the end closes it.
            var mct = new MapperCodeText(text, "    ");
            MappersImplementsCodeGenerator.BeginMapperImplement(mct, schemaMapper, "PostgreSql",
                CodeGeneratorHelpers.GetPostgreSqlTableName(tableName, storage.IsQuotedName, true));

            // The revision and available points are null when the mapper has no such field. They
            // are passed on as null, so the helpers must accept that.
            var pointIdentity = new FieldNamesPoint(schemaMapper.IdentityField);
            var fieldStorageIdentity = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
            var pointRevision = schemaMapper.RevisionField != null ? new FieldNamesPoint(schemaMapper.RevisionField) : null;
            var pointAvailable = schemaMapper.AvailableField != null ? new FieldNamesPoint(schemaMapper.AvailableField) : null;
            // The null-conditional access yields null when there is no available field, and
            // casting null gives null instead of throwing.
            var fieldStorageAvailable = (SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField?.Storage;

            // GetColumnIndexes and Read are written first, ahead of the query methods.
            WriteRead(mct, schemaMapper, pointIdentity, fieldStorageIdentity, pointRevision);

            // The methods, their names, parameters and descriptions follow
            // MappersInterfacesCodeGenerator.GenerateMapperInterface.
            var identityParameters = new (string, string, string, SchemaMapperField, bool)[] { ("long", "id", "Идентити записи.", null, false) };
            // Each alternate key and collection keeps its schema item next to its ordered
            // parameter list. The per-item IgnoreDbSize flag is read through the selector lambda.
            var alternateKeys = MappersInterfacesCodeGenerator.GetAlternateKeys(schemaMapper).Values
                .Select(pair => (pair.Item1, GetMethodParameters(pair.Item2, ak => ak.IgnoreDbSize))).ToList();
            var collections = MappersInterfacesCodeGenerator.GetCollections(schemaMapper).Values
                .Select(pair => (pair.Item1, GetMethodParameters(pair.Item2, c => c.IgnoreDbSize))).ToList();

            // The identity check passes the identity point and the argument name "id". The
            // alternate-key checks pass null for both and use their own parameter lists.
            WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, "id",
                "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            foreach (var (alternateKey, parameters) in alternateKeys)
            {
                WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity, null,
                    "ExistsBy" + alternateKey.Name, "Проверка существования записи по альтернативному ключу '" + alternateKey.Description + "'.", parameters);
            }

            // The async writers also receive the name of the matching sync method, for example
            // ExistsAsync paired with Exists.
            WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, "id",
                "ExistsAsync", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            foreach (var (alternateKey, parameters) in alternateKeys)
            {
                WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity, null,
                    "ExistsBy" + alternateKey.Name + "Async", "ExistsBy" + alternateKey.Name, "Проверка существования записи по альтернативному ключу '" + alternateKey.Description + "'.", parameters);
            }

            WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision, "id",
                "Get", "Получить запись с указаным идентити.", identityParameters);
            foreach (var (alternateKey, parameters) in alternateKeys)
            {
                WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision, null,
                    "GetBy" + alternateKey.Name, "Получить запись записи по альтернативному ключу '" + alternateKey.Description + "'.", parameters);
            }

            WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision, "id",
                "GetAsync", "Get", "Получить запись с указаным идентити.", identityParameters);
            foreach (var (alternateKey, parameters) in alternateKeys)
            {
                WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision, null,
                    "GetBy" + alternateKey.Name + "Async", "GetBy" + alternateKey.Name, "Получить запись по альтернативному ключу '" + alternateKey.Description + "'.", parameters);
            }

            // Collections produce only enumerator methods, one sync and one async each; no Exists
            // or Get methods are written for them.
            foreach (var (collection, parameters) in collections)
            {
                WriteGetEnumerator(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей коллекции '" + collection.Description + "'.", parameters);
                WriteGetEnumeratorAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    "GetEnumeratorAs" + collection.Name + "Async", "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей коллекции '" + collection.Description + "'.", parameters);
            }

            // EndScope closes the class opened by BeginMapperImplement, and the blank line
            // separates it from the next implementation.
            mct.EndScope()
                .Line();
        }

        /// <summary>
        /// Параметры метода по упорядоченным полям ключа или коллекции, с именами аргументов как в интерфейсе.
        /// </summary>
        private static (string, string, string, SchemaMapperField, bool)[] GetMethodParameters<TFieldItem>(
            List<(TFieldItem, SchemaMapperField)> fields, Func<TFieldItem, bool> getIgnoreDbSize)
        {
            // Each tuple holds the type name (nullable if the field is), the argument name, the
            // description, the field, and the ignore-size flag, in the order of the key's fields.
            // For example, if AsPublicFieldName returns Code, the argument is named argCode.
            return fields
                .Select(f => (CodeGeneratorHelpers.GetTypeName(f.Item2.Type, f.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(f.Item2.Name), f.Item2.Description, f.Item2, getIgnoreDbSize(f.Item1)))
                .ToArray();
        }

        /// <summary>
        /// Пишет GetColumnIndexes и Read, которые вызывает код методов записи: по одному индексу колонки
        /// для идентити, ревизии (если есть) и каждого поля, в порядке списка SELECT.
        /// </summary>
        private static void WriteRead(MapperCodeText mct, SchemaMapper schemaMapper,
            FieldNamesPoint pointIdentity, SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity, FieldNamesPoint pointRevision)
        {
            // Column order is identity, then revision if present, then fields in schema order.
            // GetColumnIndexes and Read take their index parameters in this same order, so callers
            // pass them by position. The identity value is read as long using the identity
            // storage's database type.
            var columns = new List<(FieldNamesPoint Point, string ColumnName, string ValueCode)>
            {
                (pointIdentity, SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, fieldStorageIdentity.Name),
                    CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", fieldStorageIdentity.Type, pointIdentity.IndexReaderName, typeof(long)))
            };
            if (pointRevision != null)
            {
                // The revision is always read as Bigint into a long, whatever its storage name.
                var storageRevision = (SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage;
                columns.Add((pointRevision, SchemaMapperBuilder.BuildDbColumnName(schemaMapper.RevisionField.Name, storageRevision.Name),
                    CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", LocalNpgsqlDbType.Bigint, pointRevision.IndexReaderName, typeof(long))));
            }

            foreach (var field in schemaMapper.Fields)
            {
                var point = new FieldNamesPoint(field);
                var storageField = (SchemaMapperFieldStoragePostgreSql)field.Storage;
                var valueCode = CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", storageField.Type, point.IndexReaderName, field.Type);
                // A DB NULL in a nullable column is read as null.
                if (storageField.IsNull)
                {
                    valueCode = "reader.IsDBNull(" + point.IndexReaderName + ") ? null : " + valueCode;
                }

                // Every field, nullable or not, adds one column, so Read assigns each public field
                // of the DTO.
                columns.Add((point, SchemaMapperBuilder.BuildDbColumnName(field.Name, storageField.Name), valueCode));
            }

            // GetColumnIndexes resolves each column name once with GetOrdinal, so per-row reads
            // can use indexes. For example, an identity column plus two fields gives three out int
            // parameters.
            mct.Line("private static void GetColumnIndexes(")
                .MethodParameters(new[] { "NpgsqlDataReader reader" }.Concat(columns.Select(c => "out int " + c.Point.IndexReaderName)).ToArray())
                .BeginMethod();
            foreach (var column in columns)
            {
                // The column name is written as a literal. If the result set lacks that column,
                // GetOrdinal throws at run time.
                mct.Line(column.Point.IndexReaderName + " = reader.GetOrdinal(" + CodeGeneratorHelpers.AsLiteral(column.ColumnName) + ");");
            }
            mct.EndMethod();

            // Read creates a fresh DTO for each call and assigns every column's value expression
            // to its public field, in column order.
            var dtoTypeName = CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name);
            mct.Line("private static " + dtoTypeName + " Read(")
                .MethodParameters(new[] { "NpgsqlDataReader reader" }.Concat(columns.Select(c => "int " + c.Point.IndexReaderName)).ToArray())
                .BeginMethod()
                .Line("var result = new " + dtoTypeName + "();");
            foreach (var column in columns)
            {
                mct.Line("result." + column.Point.PublicFieldName + " = " + column.ValueCode + ";");
            }
            mct.Line("return (result);")
                .EndMethod();
        }

        /// <summary>
        /// Получить выражение значения поля.
        /// </summary>
        /// <param name="instanceName">Имя экземпляра, указывается с точкой, обычно инстанс это entity.</param>
        /// <param name="schemaMapperField">Поле.</param>
        /// <returns>Выражение значения.</returns>
        private static string GetFieldValue(string instanceName, SchemaMapperField schemaMapperField)
        {
            // The dot is added here, so instanceName must be passed without one. For example,
            // "entity" and a field with public name Code give "entity.Code".
            var fieldNamesPoint = new FieldNamesPoint(schemaMapperField);

            return (instanceName + "." + fieldNamesPoint.PublicFieldName);
        }

        /// <summary>
        /// Получить выражение значения поля параметра команды СУБД.
        /// </summary>
        /// <param name="instanceName">Имя экземпляра, указывается с точкой, обычно инстанс это entity.</param>
        /// <param name="schemaMapperField">Поле.</param>
        /// <returns>Выражение значения.</returns>
        private static string GetCommandParameterValue(string instanceName, SchemaMapperField schemaMapperField)
        {
            // Значения DateTimeOffset всегда передаются в СУБД в UTC через ToUniversalTime.

            if (schemaMapperField.Type == typeof(DateTimeOffset))
            {
                // The DateTimeOffset checks come before the general Nullable check. Without that
                // order, a nullable DateTimeOffset would get only .Value and skip the conversion
                // to UTC.
                return (GetFieldValue(instanceName, schemaMapperField) + ".ToUniversalTime()");
            }
            else if (schemaMapperField.Type == typeof(Nullable<DateTimeOffset>))
            {
                // Reading .Value throws InvalidOperationException when the value is null, so a
                // null value has to be handled before this expression runs. For example, this
                // returns "entity.Created.Value.ToUniversalTime()".
                return (GetFieldValue(instanceName, schemaMapperField) + ".Value.ToUniversalTime()");
            }

            // Any other Nullable<T> is passed as .Value, with the same precondition that the value
            // is not null.
            if (schemaMapperField.Type.IsGenericType && (schemaMapperField.Type.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                // Для Nullable-типов в параметр передается .Value.
                return (GetFieldValue(instanceName, schemaMapperField) + ".Value");
            }

            // Reference types and non-nullable value types other than DateTimeOffset are passed as
            // they are.
            return (GetFieldValue(instanceName, schemaMapperField));
        }
    }
}
