/*
 * Builds the text of a C# source file that holds SQL Server mapper implementations, driven by a
 * SchemaMappers description. Generate creates a new StringBuilder in m_text and writes a header,
 * the nullable directive and the usings, then opens the namespace. Three private helpers then
 * append to the same buffer in turn: a static class that builds the query schema, the Mappers
 * registry class, and one class per mapper. Generate then closes the namespace, returns the
 * finished string and clears m_text. The helpers write only through m_text, so they can run only
 * while Generate has the buffer set.
 */
using System;
using System.Text;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using JetBrains.Annotations;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор реализации мапперов <see cref="SqlServerMappers"/>
    /// </summary>
    public partial class SqlServerMappersImplementsCodeGenerator
    {
        /// <summary>
        /// Output buffer shared by every generator method. It is replaced at the start of Generate
        /// and set to null before Generate returns, so one instance cannot serve two Generate calls
        /// at the same time without mixing their text.
        /// </summary>
        [NotNull]
        private StringBuilder m_text = null!; // Инициализируется в Generate

        /// <summary>
        /// Генерация.
        /// </summary>
        [NotNull]
        public string Generate(SchemaMappers schemaMappers)
        {
            // The check runs before any buffer is created, so a null argument leaves m_text as it
            // was and writes nothing.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            #region Генерируем

            {
                // A new builder on each call keeps text from an earlier call out of this result.
                m_text = new StringBuilder();

                m_text.AppendLine("/*");
                m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
                m_text.AppendLine("*");
                m_text.AppendLine("* Реализации мапперов.");
                m_text.AppendLine("*");
                // GetType() gives the runtime type, so the header names the class that actually
                // ran, including any derived class.
                m_text.AppendLine("* Генератор - " + GetType().FullName);
                m_text.AppendLine("*/");
                m_text.AppendLine();

                // The emitted code uses nullable annotations such as Func<Guid, string>? and
                // object?, which need a nullable context to compile without warnings.
                m_text.AppendLine("#nullable enable");
                m_text.AppendLine();

                #region Using's

                {
                    // UsingBuilder collects the namespace names, and Release returns the text that
                    // is appended to the output.
                    var usings = new UsingBuilder();

                    usings
                        .Add("System")
                        .Add("System.Collections.Generic")
                        .Add("System.Data")
                        .Add("System.Text")
                        .Add("System.Threading")
                        .Add("System.Threading.Tasks")
                        .Add("System.Linq")
                        .Add("System.Runtime.ExceptionServices")
                        .Add("System.Diagnostics.CodeAnalysis")
                        .Add("System.Runtime.CompilerServices");

                    usings
                        .Add("Microsoft.Data.SqlClient");

                    usings
                        .Add("Acme.Wattle.DomainObjects.Interfaces")
                        .Add("Acme.Wattle.Mappers")
                        .Add("Acme.Wattle.Mappers.SqlServer")
                        .Add("Acme.Wattle.Mappers.SqlServer.Schema")
                        .Add("Acme.Wattle.Utils")
                        .Add("Acme.Wattle.Infrastructures.Interfaces.Monitors")
                        .Add("Acme.Wattle.Mappers.Interfaces")
                        .Add("Acme.Wattle.Caching.Interfaces")
                        .Add("Acme.Wattle.Primitives")
                        .Add("Acme.Wattle.Mappers.Primitives");

                    // An alias is passed as a plain string, so the builder gets "Constants = ..."
                    // in the same way as a namespace name.
                    usings
                        .Add("Constants = Acme.Wattle.Mappers.Constants");

                    // The schema names the namespace that holds the mapper interfaces, so the
                    // generated classes can refer to those types without qualifying them.
                    usings
                        .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName);

                    m_text.Append(usings.Release());
                    m_text.AppendLine("");
                }

                #endregion Using's

                // Turns off CS1591, the missing-XML-comment warning, for the public members
                // emitted below.
                m_text.AppendLine("#pragma warning disable 1591");
                m_text.AppendLine("");
                m_text.AppendLine("// ReSharper disable once CheckNamespace");
                // Every type emitted from here on sits inside this namespace, and the brace
                // appended after the mapper loop closes it.
                m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
                m_text.AppendLine("{");

                // Each helper appends to the end of m_text, so this order sets the file's layout:
                // schema provider first, then the registry, then the mapper classes.
                GenerateSqlServerSchemaQueriesProvider(schemaMappers);
                GenerateMappers(schemaMappers);

                // The classes are emitted in the same order as Mappers, which is also the order of
                // the AddMapper calls in the registry constructor.
                foreach (var schemaMapper in schemaMappers.Mappers)
                {
                    GenerateMapperImplement(schemaMapper);
                }

                m_text.AppendLine("}");
            }

            #endregion Генерируем

            // If a helper throws, control never reaches this point, and m_text keeps the partial
            // text until the next Generate call replaces it.
            var result = m_text.ToString();

            m_text = null!;

            return (result);
        }

        #region реестр SQL-запросов

        /// <summary>
        /// Emits a static class whose static constructor fills Schema once, on first access. For
        /// each mapper it adds one SqlServerSchemaObjectQuey holding the description, Id and
        /// IdentityFieldId. Each regular field that has a Query adds one field entry, and the
        /// identity field adds a last entry when its Query is set.
        /// </summary>
        private void GenerateSqlServerSchemaQueriesProvider(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    public static class SqlServerSchemaQueriesProvider");
            m_text.AppendLine("    {");
            m_text.AppendLine("        public static readonly SqlServerSchemaQueries Schema;");
            m_text.AppendLine("");
            m_text.AppendLine("        static SqlServerSchemaQueriesProvider()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Schema = new SqlServerSchemaQueries();");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                m_text.AppendLine("");
                // Each mapper's statements go in their own brace block, so the local
                // schemaObjectQuey can be declared again for the next mapper without a name clash.
                m_text.AppendLine("            {");
                m_text.AppendLine("                var schemaObjectQuey = new SqlServerSchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");
                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                // The Id is placed inside a string literal passed to new Guid, so its text form
                // must be one the Guid constructor can parse.
                m_text.AppendLine($"                schemaObjectQuey.Id = new Guid(\"{schemaMapper.Id}\");");

                // The same condition decides, after the field loop, whether an entry is emitted
                // for the identity field, so IdentityFieldId and that entry appear together or not
                // at all.
                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine($"                schemaObjectQuey.IdentityFieldId = new Guid(\"{schemaMapper.IdentityField.Query.Id}\");");
                }
                else
                {
                    m_text.AppendLine("                schemaObjectQuey.IdentityFieldId = null;");
                }

                m_text.AppendLine("");

                foreach (var schemaMapperField in schemaMapper.Fields)
                {
                    // Fields with no Query get no entry, so Fields lists only the queryable
                    // fields, plus the identity field.
                    if (schemaMapperField.Query == null)
                    {
                        continue;
                    }

                    m_text.AppendLine("                #region Поле " + schemaMapperField.Name);
                    m_text.AppendLine("");
                    m_text.AppendLine("                {");
                    m_text.AppendLine("                    var schemaObjectFieldQuey = new SqlServerSchemaObjectFieldQuey();");
                    m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                    m_text.AppendLine("");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapperField.Description) + ";");
                    m_text.AppendLine($"                    schemaObjectFieldQuey.Id = new Guid(\"{schemaMapperField.Query.Id}\");");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(schemaMapperField.Query.Order) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(schemaMapperField.Query.Where) + ";");

                    // A direct cast, so field storage of any other type throws
                    // InvalidCastException and stops the whole generation.
                    var storage = (SchemaMapperFieldStorageSqlServer)schemaMapperField.Storage;

                    // The column name goes through three steps: BuildDbColumnName joins the field
                    // name with the storage name, GetDbColumnName converts the result, and
                    // AsLiteral turns it into C# literal text.
                    m_text.AppendLine($"                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(
                        CodeGeneratorHelpers.GetDbColumnName(
                            SchemaMapperBuilder.BuildDbColumnName(schemaMapperField.Name, storage.Name)))
                        + ";");

                    // When Query.Storage is null, null is written out. When Storage exists but its
                    // EvaluatedValue is null, no line is emitted and the property keeps its
                    // default.
                    if (schemaMapperField.Query.Storage != null)
                    {
                        var queryStorage = (SchemaMapperFieldQueryStorageSqlServer)schemaMapperField.Query.Storage;
                        // The table name passes false to GetDbTableName, while
                        // GenerateMapperImplement passes true for the same mapper, so the two
                        // outputs can differ.
                        var storageMapper = (SchemaMapperStorageSqlServer)schemaMapper.Storage;

                        // ReSharper disable once InconsistentNaming
                        var TableName_ = CodeGeneratorHelpers.GetDbTableName(
                            SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storageMapper.Name), false);

                        var storageField = (SchemaMapperFieldStorageSqlServer)schemaMapperField.Storage;

                        // ReSharper disable once InconsistentNaming
                        var ColumnName_ = CodeGeneratorHelpers.GetDbColumnName(
                            SchemaMapperBuilder.BuildDbColumnName(schemaMapperField.Name, storageField.Name));

                        if (queryStorage.EvaluatedValue != null)
                        {
                            // Every occurrence of the placeholders is replaced, table name first.
                            // For example, "%TableName%.%ColumnName% > 0" with table "T" and
                            // column "C" becomes "T.C > 0".
                            var value = queryStorage.EvaluatedValue.Replace("%TableName%", TableName_);
                            value = value.Replace("%ColumnName%", ColumnName_);

                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.AsLiteral(value) + ";");
                        }
                    }
                    else
                    {
                        m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = null;");
                    }

                    m_text.AppendLine("                }");
                    m_text.AppendLine("");
                    m_text.AppendLine("                #endregion Поле " + schemaMapperField.Name);
                    m_text.AppendLine("");
                }

                // Repeats the field steps for the identity field, using the identity storage
                // types. Because it runs after the loop, its entry is always last in Fields.
                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine("                #region Поле " + schemaMapper.IdentityField.Name);
                    m_text.AppendLine("");
                    m_text.AppendLine("                {");
                    m_text.AppendLine("                    var schemaObjectFieldQuey = new SqlServerSchemaObjectFieldQuey();");
                    m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                    m_text.AppendLine("");

                    m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                    m_text.AppendLine($"                    schemaObjectFieldQuey.Id = new Guid(\"{schemaMapper.IdentityField.Query.Id}\");");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.IdentityField.Query.Order) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.IdentityField.Query.Where) + ";");

                    // The null-forgiving operator assumes identity storage is present whenever the
                    // identity Query is set. If it is null, the cast yields null and reading
                    // storage.Name throws.
                    var storage = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage!;

                    m_text.AppendLine($"                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(
                        CodeGeneratorHelpers.GetDbColumnName(
                            SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storage.Name)))
                        + ";");

                    if (schemaMapper.IdentityField.Query.Storage != null)
                    {
                        var queryStorage = (SchemaMapperFieldQueryStorageSqlServer)schemaMapper.IdentityField.Query.Storage;
                        var storageMapper = (SchemaMapperStorageSqlServer)schemaMapper.Storage;

                        // ReSharper disable once InconsistentNaming
                        var TableName_ = CodeGeneratorHelpers.GetDbTableName(
                            SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storageMapper.Name), false);

                        var storageField = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;

                        // ReSharper disable once InconsistentNaming
                        var ColumnName_ = CodeGeneratorHelpers.GetDbColumnName(
                            SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storageField.Name));

                        if (queryStorage.EvaluatedValue != null)
                        {
                            var value = queryStorage.EvaluatedValue.Replace("%TableName%", TableName_);
                            value = value.Replace("%ColumnName%", ColumnName_);

                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.AsLiteral(value) + ";");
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

            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        #endregion реестр SQL-запросов

        #region реестр мапперов

        /// <summary>
        /// Emits the partial Mappers class, which derives from BaseSqlServerMappers. Its
        /// constructor passes its arguments to the base, calls the OnEnterConstructor hook, builds
        /// the select filter factory, registers one mapper per schema entry and then calls
        /// OnExitConstructor. The hooks are partial methods with no body here, so the compiler
        /// drops their calls unless another part of the class implements them.
        /// </summary>
        private void GenerateMappers(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    public partial class Mappers : BaseSqlServerMappers");
            m_text.AppendLine("    {");
            m_text.AppendLine("        private readonly ISqlServerMapperSelectFilterFactory m_selectFilterFactory;");
            m_text.AppendLine("        private readonly Func<Guid, string>? m_getMapperDisplayName;");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantArgumentDefaultValue\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvocationIsSkipped\")]");
            m_text.AppendLine("        public Mappers(IMappersExceptionPolicy exceptionPolicy, string connectionString, ITimeService timeService, Guid id, string name, string description, int commandTimeout = CommandTimeoutInfinity, object? context = null)");
            m_text.AppendLine("            : base(exceptionPolicy, connectionString, timeService, id, name, description, commandTimeout)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            m_getMapperDisplayName = null;");
            m_text.AppendLine("");
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");

            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            // The filter context wraps SqlServerSchemaQueriesProvider.Schema, so building the
            // first registry also runs the provider's static constructor, which builds the full
            // query schema.
            m_text.AppendLine("                var selectFilterContext = new SqlServerMapperSelectFilterContext(SqlServerSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new SqlServerMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // A mapper with IsOverrideTableName gets the four-argument constructor with two
                // nulls, and any other mapper gets the two-argument form. Both forms must exist in
                // the class emitted by BeginMapperImplement.
                if (schemaMapper.IsOverrideTableName)
                {
                    m_text.AppendLine("            " + "AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory, null, null));");
                }
                else
                {
                    m_text.AppendLine("            " + "AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory));");
                }

                m_text.AppendLine("");
            }

            m_text.AppendLine("            OnExitConstructor(context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvertIf\")]");
            m_text.AppendLine("        protected override string GetMapperDisplayName(Guid mapperId)");
            m_text.AppendLine("        {");
            // The delegate is tried first. If it is null or returns null, the name comes from
            // WellknownMappers.GetDisplayName.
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
            m_text.AppendLine("        partial void OnEnterConstructor(object? context);");
            m_text.AppendLine("");
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Конец конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        partial void OnExitConstructor(object? context);");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        #endregion реестр мапперов

        #region реализации мапперов

        /// <summary>
        /// Emits the mapper class that the registry creates: its fields and the constructor forms
        /// the registry calls. The methods of the interface are left to other parts of the partial
        /// class.
        /// </summary>
        private void GenerateMapperImplement(SchemaMapper schemaMapper)
        {
            // A direct cast, so mapper storage that is not SchemaMapperStorageSqlServer throws
            // here, before anything is written for this mapper.
            var storage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
            // The wrapper writes to the same shared buffer with a four-space indent, so the class
            // lines up inside the namespace.
            var mct = new MapperCodeText(m_text, "    ");

            // The shared helper opens the class and emits its members, tagged with "SqlServer" and
            // given the table name built with true. EndScope closes the scope it opened, and Line
            // adds a blank line after the class.
            MappersImplementsCodeGenerator.BeginMapperImplement(mct, schemaMapper, "SqlServer",
                CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name), true));
            mct.EndScope()
                .Line();
        }

        #endregion реализации мапперов
    }
}
