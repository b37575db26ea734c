/*
 * Writes C# source text, through MapperCodeText, for the exists-check and get-by-key methods of a
 * generated PostgreSQL mapper that runs Npgsql commands. WriteExists and WriteExistsAsync emit the
 * signature, XML docs and body of a bool-returning check, and hand the SELECT 1 … LIMIT 1 text and
 * its parameters to WriteExistsQuery. WriteGetAsync builds the SELECT column list itself, then
 * passes a StringBuilder to WriteGetQuery, which appends the filter and writes CommandText and the
 * parameters. Both query writers filter either by the identity column or by a list of (type, name,
 * description, field, ignore-size) tuples, and use WriteCommandParameter for each field parameter.
 * In MarkDeleted and MarkDeletedRevision modes they also require the available column to be true,
 * and cached mappers get cache lookups or evictions written around the query.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        /// <summary>
        /// Returns the text of a member access on a DTO variable. For example, arguments "dto", a
        /// field name and "Value" give "dto." plus the result of GetPublicFieldName for that field,
        /// followed by ".Value". A null filedValueAccess leaves out the trailing member.
        /// </summary>
        private static string GetDtoValueText(string varNameDto, string filedName,
            string? filedValueAccess = null)
        {
            // Turns the optional member into either a ".member" suffix or an empty string, so the
            // return expression below can always concatenate it.
            filedValueAccess = filedValueAccess != null ? "." + filedValueAccess : "";
            return (varNameDto + "." + CodeGeneratorHelpers.GetPublicFieldName(filedName) +
                    filedValueAccess);
        }

        /// <summary>
        /// Writes the statements that add one field's Npgsql parameter to "command". fieldRawValue
        /// is the expression tested for null, and fieldResultValue is the expression assigned as
        /// the value. Three shapes are possible: a null/DBNull branch for nullable storage, a
        /// generic NpgsqlParameter&lt;T&gt; with TypedValue for value types, or an untyped
        /// Add(...).Value for other types. useScope wraps the generic form in its own block so that
        /// several fields can each declare "var parameter" in the same generated method.
        /// </summary>
        private static void WriteCommandParameter(MapperCodeText mctCodeText,
            SchemaMapperField schemaMapperField,
            string fieldRawValue, string fieldResultValue, bool useScope, bool ignoreDbSize = false)
        {
            var point = new FieldNamesPoint(schemaMapperField);
            // The cast assumes the field's storage is PostgreSQL storage. Any other storage type
            // makes this cast throw InvalidCastException while the code is being generated.
            var fieldStoragePostgreSql = (SchemaMapperFieldStoragePostgreSql) schemaMapperField.Storage;
            var parameterName = point.SqlParamName;
            // The size is written as an extra Add argument. With Size 50 the text is ", 50",
            // formatted with InvariantCulture so the digits never depend on the generator's
            // locale. It stays empty when ignoreDbSize is set or when Size is null.
            var parameterDbSize = "";
            if (!ignoreDbSize)
            {
                parameterDbSize = fieldStoragePostgreSql.Size != null
                    ? ", " + fieldStoragePostgreSql.Size.Value.ToString(CultureInfo.InvariantCulture)
                    : "";
            }

            // Comparing with "== true" means an IsNull of false or null both count as a
            // non-nullable column and skip the null branch.
            if (fieldStoragePostgreSql.IsNull == true)
            {
                // The generated if/else sends DBNull.Value when the raw value is null, and sends
                // the result expression otherwise. Both branches add a parameter with the same
                // name, type and size, so exactly one parameter is added at run time.
                mctCodeText
                    .Line("if (" + fieldRawValue + " == null)", false);
                using (mctCodeText.OpenScope(null))
                {
                    mctCodeText
                        .Line("command.Parameters.Add(" +
                              "\"" + parameterName + "\"" +
                              ", " +
                              CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(
                                  fieldStoragePostgreSql.Type) +
                              parameterDbSize + ")" +
                              ".Value = " + "DBNull.Value" + ";", false);
                }

                mctCodeText
                    .Line("else", false);
                using (mctCodeText.OpenScope(null))
                {
                    mctCodeText
                        .Line("command.Parameters.Add(" +
                              "\"" + parameterName + "\"" +
                              ", " +
                              CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(
                                  fieldStoragePostgreSql.Type) +
                              parameterDbSize + ")" +
                              ".Value = " + fieldResultValue + ";", false);
                }
            }
            else
            {
                // Value types use the generic parameter class, whose type argument comes from
                // GetTypeName with the field's nullable flag. Setting TypedValue stores the value
                // without boxing it to object.
                if (schemaMapperField.Type.IsValueType)
                {
                    // Both branches write the same two statements. The scoped one puts them in
                    // their own block so that "parameter" can be declared again for the next
                    // field.
                    if (useScope)
                    {
                        mctCodeText
                            .BeginScope()
                            .Line("var parameter = " + "new NpgsqlParameter<" +
                                  CodeGeneratorHelpers
                                      .GetTypeName(schemaMapperField.Type, schemaMapperField.IsNullableType) +
                                  ">(" +
                                  "\"" + parameterName + "\"" +
                                  ", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStoragePostgreSql.Type) +
                                  parameterDbSize + ")" +
                                  " { " + "TypedValue = " + fieldResultValue + " };", false)
                            .Line("command.Parameters.Add(parameter);", false)
                            .EndScope();
                    }
                    else
                    {
                        mctCodeText
                            .Line("var parameter = " + "new NpgsqlParameter<" + CodeGeneratorHelpers
                                      .GetTypeName(schemaMapperField.Type, schemaMapperField.IsNullableType) +
                                  ">(" +
                                  "\"" + parameterName + "\"" +
                                  ", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStoragePostgreSql.Type) +
                                  parameterDbSize + ")" +
                                  " { " + "TypedValue = " + fieldResultValue + " };", false)
                            .Line("command.Parameters.Add(parameter);", false);
                    }
                }
                else
                {
                    // Non-nullable reference-type fields are added through the untyped Add
                    // overload, with the value assigned through the Value property.
                    mctCodeText
                        .Line("command.Parameters.Add(" +
                              "\"" + parameterName + "\"" +
                              ", " +
                              CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStoragePostgreSql.Type) +
                              parameterDbSize + ")" +
                              ".Value = " + fieldResultValue + ";", false);
                }
            }
        }

        /// <summary>
        /// Writes the CommandText and parameter statements for an exists check. The check selects
        /// the constant 1 with LIMIT 1, so at most one row is ever returned. When pointIdentity is
        /// given, the filter uses only the identity column and the generated method must have a
        /// variable named "id". Otherwise every tuple in methodParameters becomes one predicate.
        /// </summary>
        private static void WriteExistsQuery(
            MapperCodeText mctCodeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable, SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint? pointIdentity, SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            (string, string, string, SchemaMapperField, bool)[] methodParameters)
        {
            // The identity branch ignores methodParameters and binds the value of the generated
            // variable "id" as a long.
            if (pointIdentity != null)
            {
                // In both mark-deleted modes, the available column must equal a parameter bound to
                // true. Rows whose available flag is false therefore report as not existing.
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                    schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                {
                    // need check available state
                    mctCodeText
                        .Line(
                            "command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " WHERE (" +
                            pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ") AND (" +
                            pointAvailable.ColumnName + " = " + pointAvailable.SqlParamName + ") LIMIT 1\";", false);
                    // The available parameter is bool typed and always carries true. Its Npgsql
                    // type literal comes from the available field's storage type.
                    mctCodeText
                        .Line()
                        .BeginScope()
                        .Line(
                            "var parameter = new NpgsqlParameter<bool>(" + "\"" + pointAvailable.SqlParamName + "\"" +
                            ", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageAvailable.Type) + ")" +
                            " { " + "TypedValue = " + "true" + " };", false)
                        .Line("command.Parameters.Add(parameter);", false)
                        .EndScope();
                }
                else
                {
                    // Without a delete-marking mode, only the identity equality decides the
                    // result.
                    mctCodeText
                        .Line(
                            "command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " WHERE (" +
                            pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ") LIMIT 1\";", false);
                }

                // The identity parameter is written after the optional available parameter. Its
                // value is the literal identifier "id", so the surrounding generated method has to
                // declare a variable with that name.
                mctCodeText
                    .Line()
                    .BeginScope()
                    .Line(
                        "var parameter = new NpgsqlParameter<long>(" + "\"" + pointIdentity.SqlParamName + "\"" + ", " +
                        CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageIdentity.Type) + ")" + " { " +
                        "TypedValue = " + "id" + " };", false)
                    .Line("command.Parameters.Add(parameter);", false)
                    .EndScope();
            }
            else
            {
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                    schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                {
                    // need check available state
                    var sqlByParameters = methodParameters.Aggregate(
                        "",
                        (current, methodParameter) =>
                        {
                            // Each tuple's Item4 is the schema field whose column and parameter
                            // names build the predicate. Its storage is cast to PostgreSQL
                            // storage, as in WriteCommandParameter.
                            var point = new FieldNamesPoint(methodParameter.Item4);
                            var fieldStoragePostgreSql =
                                (SchemaMapperFieldStoragePostgreSql) methodParameter.Item4.Storage;
                            // A plain "column = parameter" is never true in SQL when the parameter
                            // is NULL. Nullable columns therefore use a CASE expression: with
                            // column C and parameter P, it tests "C IS NULL" when P is NULL and "C
                            // = P" otherwise. The Aggregate leaves a trailing " AND " after each
                            // predicate, and the available predicate written below completes that
                            // trailing AND.
                            if (fieldStoragePostgreSql.IsNull == true)
                                return (current +
                                        "(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" +
                                        point.ColumnName + " IS NULL) ELSE (" + point.ColumnName + " = " +
                                        point.SqlParamName + ") END) AND ");
                            else
                                return (current +
                                        "(" + point.ColumnName + " = " + point.SqlParamName + ") AND ");
                        }
                    );

                    // Builds the final text: each field predicate followed by " AND ", then the
                    // available predicate, then LIMIT 1. For two fields the result is "(f1) AND
                    // (f2) AND (available = …)".
                    mctCodeText
                        .Line(
                            "command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " WHERE " +
                            sqlByParameters +
                            "(" + pointAvailable.ColumnName + " = " + pointAvailable.SqlParamName +
                            ") LIMIT 1\";", false);
                    // Adds the available-is-true parameter before the field parameters are written
                    // by the loop below.
                    mctCodeText
                        .Line()
                        .BeginScope()
                        .Line(
                            "var parameter = new NpgsqlParameter<bool>(" + "\"" + pointAvailable.SqlParamName + "\"" +
                            ", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageAvailable.Type) + ")" +
                            " { " + "TypedValue = " + "true" + " };", false)
                        .Line("command.Parameters.Add(parameter);", false)
                        .EndScope();
                }
                else
                {
                    // Without an available predicate, " AND " goes only between predicates. Two
                    // fields give "(f1) AND (f2)", and one field gives just its own predicate.
                    var sqlByParameters = "";
                    for (var index = 0; index < methodParameters.Length; index++)
                    {
                        // The separator is prepended from the second item on, so the string never
                        // starts or ends with AND.
                        if (index > 0) sqlByParameters += " AND ";
                        var parameterInfo = methodParameters[index];
                        var point = new FieldNamesPoint(parameterInfo.Item4);
                        var fieldStoragePostgreSql = (SchemaMapperFieldStoragePostgreSql) parameterInfo.Item4.Storage;
                        // Uses the same null-aware CASE form as the mark-deleted branch, so a null
                        // argument matches rows whose column is NULL.
                        if (fieldStoragePostgreSql.IsNull == true)
                            sqlByParameters += "(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" +
                                               point.ColumnName + " IS NULL) ELSE (" + point.ColumnName + " = " +
                                               point.SqlParamName + ") END)";
                        else
                            sqlByParameters += "(" + point.ColumnName + " = " + point.SqlParamName + ")";
                    }

                    mctCodeText
                        .Line(
                            "command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " WHERE " +
                            sqlByParameters +
                            " LIMIT 1\";", false);
                }

                // Each tuple's Item2 is both the raw value that is tested for null and the value
                // that is assigned. The generated method's argument is passed straight through as
                // the parameter value.
                foreach (var parameterInfo in methodParameters)
                {
                    var parameterName = parameterInfo.Item2;
                    var valueText = parameterName;
                    var field = parameterInfo.Item4;
                    var ignoreDbSize = parameterInfo.Item5;

                    mctCodeText.Line();
                    // useScope is true, so each value-type field gets its own block and its own
                    // "var parameter" declaration. Item5 decides whether the declared column size
                    // is left out.
                    WriteCommandParameter(mctCodeText, field, parameterName, valueText, true, ignoreDbSize);
                }
            }
        }

        /// <summary>
        /// Writes a partial CatchExceptionOn&lt;methodName&gt; declaration plus a public virtual
        /// synchronous bool method that opens a command, runs the exists query and returns whether
        /// a row was read. Each methodParameters tuple supplies the type, name and description of
        /// one extra argument and the field it filters. methodParameterNameIdentity names the
        /// argument used to evict the cache entry when the row is not found.
        /// </summary>
        private static void WriteExists(
            MapperCodeText mctCodeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint? pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            string? methodParameterNameIdentity,
            string methodName, string methodDescription,
            params (string ParameterType, string ParameterName, string ParameterDescription,
                    SchemaMapperField Field, bool IgnoreDbSize)[] methodParameters
        )
        {
            // Builds the extra signature text and the argument list text in one pass. For tuples
            // ("string", "code") and ("int", "kind") they become ", string code, int kind" and ",
            // code, kind". Both strings start with a comma because they follow the session
            // argument.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var (parameterTypeText, parameterName, _, _, _) in methodParameters)
            {
                methodParametersText += ", " + parameterTypeText + " " + parameterName;
                methodParametersNamesText += ", " + parameterName;
            }

            // The hook declaration takes the session, the exception and the same extra arguments
            // as the public method. A partial void with no implementation is removed by the
            // compiler, call sites included.
            mctCodeText
                .SummarySimple($"Обработка исключения мапппера в методе <see cref=\"{methodName}\"/>.")
                .Line("/// <param name=\"session\">Сессия БД.</param>", false)
                .Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);
            foreach (var (_, parameterName, parameterDescription, _, _) in methodParameters)
                mctCodeText
                    .Line("/// <param name=\"" + parameterName + "\">" + parameterDescription + "</param>", false);
            // The async writer does not write its own hook. It calls this declaration by the
            // synchronous method's name, so both must be generated with the same parameter list.
            mctCodeText
                .Line("partial void CatchExceptionOn" + methodName + "(" +
                      "IMappersSession session, Exception exception" + methodParametersText + ");",
                    false);
            mctCodeText
                .Line();
            
            // In mark-deleted modes, an extra warning line is appended to the summary on a new
            // line, and the returns text below also mentions hidden records.
            mctCodeText
                .SummarySimple(methodDescription +
                               ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                                 schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                                   ? Environment.NewLine + "ВАЖНО : Проверка не учитывает скрытые записи."
                                   : ""));
            mctCodeText
                .Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var (_, parameterName, parameterDescription, _, _) in methodParameters)
                mctCodeText
                    .Line("/// <param name=\"" + parameterName + "\">" + parameterDescription + "</param>", false);
            // The two returns texts differ only in whether "hidden" is given as a reason for
            // false. They follow the same delete-mode test as the summary.
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                mctCodeText
                    .Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует " +
                          "иначе возвращает <see langword=\"false\" /> " +
                          "если запись не существует или скрыта.</returns>", false);
            else
                mctCodeText
                    .Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует " +
                          "иначе возвращает <see langword=\"false\" /> " +
                          "если запись не существует.</returns>", false);
            // The generated method is virtual, so a derived mapper can override the check.
            mctCodeText
                .Line("public virtual " + "bool" + " " + methodName +
                      "(IMappersSession session" + methodParametersText + ")", false);
            using (mctCodeText.OpenScope(null))
            {
                // The session argument is asserted non-null before anything else. The critical
                // section opened here is closed by EndCriticalSection below, which takes the hook
                // call to write.
                mctCodeText
                    .AssertArgementNotNull("session")
                    .Line()
                    .BeginCriticalSection();
                // The session is cast to the PostgreSQL session interface to create the command.
                // The command sits in a using block, so it is disposed on every exit path.
                mctCodeText
                    .Line("var typedSession = (IPostgreSqlMappersSession) session;", false)
                    .Line()
                    .Line(
                        "// ReSharper disable once ConvertToUsingDeclaration",
                        false)
                    .Line(
                        "using (var command = typedSession.CreateCommand(false)) ",
                        false
                    );
                using (mctCodeText.OpenScope(null))
                {
                    mctCodeText
                        .Line("command.CommandType = CommandType.Text;", false);

                    // WriteExistsQuery writes CommandText and parameters inside the command's
                    // block, where "command" is in scope.
                    WriteExistsQuery(mctCodeText, schemaMapper, codeTextTableNameAsInnerText,
                        pointAvailable, fieldStorageAvailable,
                        pointIdentity, fieldStorageIdentity,
                        methodParameters);

                    mctCodeText
                        .Line();
                    
                    // When the mapper is marked prepared, the generated code prepares the
                    // statement after the parameters are added and before it is executed.
                    if (schemaMapper.IsPrepared)
                    {
                        mctCodeText
                            .Line("command.Prepare();", false);
                        mctCodeText
                            .Line();
                    }

                    // The query returns at most one row from a single result set. SequentialAccess
                    // and SingleResult only limit how the reader is used, and the code below never
                    // reads a column.
                    mctCodeText
                        .Line(
                            "using (var reader = command.ExecuteReader(" +
                            "CommandBehavior.SequentialAccess | CommandBehavior.SingleResult" +
                            ")) ",
                            false
                        );
                    using (mctCodeText.OpenScope(null))
                    {
                        // Read returning true is the whole answer: a row means a match, and no row
                        // means no match.
                        mctCodeText
                            .Line("var result = reader.Read();", false);

                        // For cached mappers that check by identity, a missing row removes the
                        // cached value and its actual state. A later get then queries the database
                        // instead of returning an entry for a record that is gone or hidden.
                        if (methodParameterNameIdentity != null && schemaMapper.IsCached)
                            mctCodeText
                                .Line()
                                .Line("if (false == result)", false)
                                .BeginScope()
                                .Line("Remove(" + methodParameterNameIdentity + ");",
                                    false)
                                .Line("RemoveActualState(" + "typedSession" + ", " +
                                      methodParameterNameIdentity + ");", false)
                                .EndScope();

                        mctCodeText
                            .Line();
                        mctCodeText
                            .Line("return (result);", false);
                    }
                }

                // The callback writes the call to the partial hook, using the names session and
                // exception along with the extra arguments. The "session" argument is passed to
                // EndCriticalSection together with it.
                mctCodeText
                    .EndCriticalSection(
                        () =>
                        {
                            mctCodeText
                                .Line(
                                    "CatchExceptionOn" + methodName + "(session, exception" +
                                    methodParametersNamesText +
                                    ");",
                                    false
                                );
                        },
                        "session"
                    );
            }
            mctCodeText
                .Line();
        }

        /// <summary>
        /// Async counterpart of WriteExists. It writes a ValueTask&lt;bool&gt; method with an
        /// optional CancellationToken, creates the command and reader with await using, and passes
        /// the token to Prepare, ExecuteReader and Read. It writes no hook declaration. Its hook
        /// call uses methodNameNotAsync, so it depends on the declaration written by WriteExists
        /// for that name.
        /// </summary>
        private static void WriteExistsAsync(
            MapperCodeText mctCodeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint? pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            string? methodParameterNameIdentity,
            string methodName, string methodNameNotAsync, string methodDescription,
            params (string ParameterType, string ParameterName, string ParameterDescription,
                    SchemaMapperField Field, bool FieldIgnoreDbSize)[] methodParameters
        )
        {
            // Same signature and argument texts as in WriteExists. The cancellation token is added
            // only to the signature, never to the hook arguments.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var (parameterTypeText, parameterName, _, _, _) in methodParameters)
            {
                methodParametersText += ", " + parameterTypeText + " " + parameterName;
                methodParametersNamesText += ", " + parameterName;
            }

            // Summary and returns texts match the synchronous method. The only addition is the
            // cancellationToken param tag.
            mctCodeText
                .SummarySimple(methodDescription +
                               ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                                 schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                                   ? Environment.NewLine + "ВАЖНО : Проверка не учитывает скрытые записи."
                                   : ""));
            mctCodeText
                .Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var (_, parameterName, parameterDescription, _, _) in methodParameters)
                mctCodeText
                    .Line("/// <param name=\"" + parameterName + "\">" + parameterDescription + "</param>", false);
            mctCodeText
                .Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false);
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision)
                mctCodeText
                    .Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует " +
                          "иначе возвращает <see langword=\"false\" /> " +
                          "если запись не существует или скрыта.</returns>", false);
            else
                mctCodeText
                    .Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует " +
                          "иначе возвращает <see langword=\"false\" /> " +
                          "если запись не существует.</returns>", false);
            // The token defaults to default, so callers can leave it out.
            mctCodeText
                .Line("public virtual async " + "ValueTask" + "<" + "bool" + "> " + methodName +
                      "(IMappersSession session" + methodParametersText + ", CancellationToken cancellationToken = default)", false);
            using (mctCodeText.OpenScope(null))
            {
                mctCodeText
                    .AssertArgementNotNull("session")
                    .Line()
                    .BeginCriticalSection();
                // The command is created with await and disposed through "await using".
                // ConfigureAwait(false) is applied to the create call and to the disposal, so
                // neither resumes on a captured context.
                mctCodeText
                    .Line("var typedSession = (IPostgreSqlMappersSession) session;", false)
                    .Line()
                    .Line(
                        "var command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);",
                        false)
                    .Line(
                        "// ReSharper disable once ConvertToUsingDeclaration",
                        false)
                    .Line(
                        "await using (command.ConfigureAwait(false))",
                        false
                    );
                using (mctCodeText.OpenScope(null))
                {
                    mctCodeText
                        .Line("command.CommandType = CommandType.Text;", false);

                    // Shares the query writer with the synchronous method, so both variants send
                    // the same SQL and parameters.
                    WriteExistsQuery(mctCodeText, schemaMapper, codeTextTableNameAsInnerText,
                        pointAvailable, fieldStorageAvailable,
                        pointIdentity, fieldStorageIdentity,
                        methodParameters);

                    mctCodeText
                        .Line();
                    
                    // Prepares asynchronously with the token, only for prepared mappers and only
                    // after the parameters are added.
                    if (schemaMapper.IsPrepared)
                    {
                        mctCodeText
                            .Line("await command.PrepareAsync(cancellationToken).ConfigureAwait(false);", false);
                        mctCodeText
                            .Line();
                    }

                    // Like the command, the reader is declared first and then disposed through a
                    // separate "await using" block.
                    mctCodeText
                        .Line(
                            "var reader = " + "await command.ExecuteReaderAsync(" +
                            "CommandBehavior.SequentialAccess | CommandBehavior.SingleResult" +
                            ", cancellationToken).ConfigureAwait(false);",
                            false
                        )
                        .Line(
                            "await using (reader.ConfigureAwait(false))",
                            false
                        );
                    using (mctCodeText.OpenScope(null))
                    {
                        // ReadAsync's result is the answer, exactly as Read is in the synchronous
                        // form.
                        mctCodeText
                            .Line(
                                "var result = " + "await reader.ReadAsync(cancellationToken).ConfigureAwait(false);",
                                false);

                        // Same cache eviction on a miss as the synchronous method. It is written
                        // only when an identity argument exists and the mapper is cached.
                        if (methodParameterNameIdentity != null && schemaMapper.IsCached)
                            mctCodeText
                                .Line()
                                .Line("if (false == result)", false)
                                .BeginScope()
                                .Line("Remove(" + methodParameterNameIdentity + ");",
                                    false)
                                .Line("RemoveActualState(" + "typedSession" + ", " +
                                      methodParameterNameIdentity + ");", false)
                                .EndScope();

                        mctCodeText
                            .Line();
                        mctCodeText
                            .Line("return (result);", false);
                    }
                }

                // The hook is called by the synchronous method's name, so one partial declaration
                // serves both variants.
                mctCodeText
                    .EndCriticalSectionAsync(
                        () =>
                        {
                            mctCodeText
                                .Line(
                                    "CatchExceptionOn" + methodNameNotAsync + "(session, exception" +
                                    methodParametersNamesText +
                                    ");",
                                    false
                                );
                        },
                        "session"
                    );
            }
            mctCodeText
                .Line();
        }

        /// <summary>
        /// Appends the WHERE predicate of a get query to sqlText, which already holds the SELECT
        /// list and "FROM &lt;PlaceHolder&gt; WHERE". It then writes CommandText and the parameter
        /// statements. When methodParameterNameIdentity is not null, pointIdentity is dereferenced,
        /// so a non-null identity point is a precondition of that case.
        /// </summary>
        private static void WriteGetQuery(
            MapperCodeText mctCodeText, 
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable, SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable, 
            FieldNamesPoint? pointIdentity, SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity, 
            (string, string, string, SchemaMapperField, bool)[] methodParameters, bool isHideDeleteMode,
            StringBuilder sqlText, string? methodParameterNameIdentity)
        {
            // Filtering by identity ignores methodParameters entirely. The identity parameter's
            // value is the generated argument named by methodParameterNameIdentity.
            if (methodParameterNameIdentity != null)
            {
                sqlText.Append("(" + pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ")");
            }
            else
            {
                // Field predicates are separated by a newline and "AND ", so each condition after
                // the first starts its own line of the SQL text.
                for (var index = 0; index < methodParameters.Length; index++)
                {
                    if (index > 0)
                    {
                        sqlText.AppendLine();
                        sqlText.Append("AND ");
                    }

                    var parameterInfo = methodParameters[index];
                    var point = new FieldNamesPoint(parameterInfo.Item4);
                    var fieldStoragePostgreSql = (SchemaMapperFieldStoragePostgreSql) parameterInfo.Item4.Storage;
                    // Uses the same null-aware CASE form as the exists query, so a null argument
                    // matches NULL columns instead of matching nothing.
                    if (fieldStoragePostgreSql.IsNull == true)
                        sqlText.Append("(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" +
                                       point.ColumnName + " IS NULL) ELSE (" + point.ColumnName +
                                       " = " +
                                       point.SqlParamName + ") END)");
                    else
                        sqlText.Append("(" + point.ColumnName + " = " + point.SqlParamName + ")");
                }
            }

            // Stays null unless hide mode is on, and is only read inside the two isHideDeleteMode
            // blocks.
            string? paramNameData = null;
            if (isHideDeleteMode)
            {
                // The available parameter is named "@Old_" plus the available field's public name.
                // The condition requires that column to be true.
                paramNameData = "@Old_" + pointAvailable.PublicFieldName;
                sqlText.AppendLine("");
                sqlText.Append("AND (" + pointAvailable.ColumnName + " = " + paramNameData + ")");
            }

            // The whole SQL text is turned into a C# literal before the table name is put in.
            var sqlTextSource = CodeGeneratorHelpers.AsLiteral(sqlText.ToString());

            // The table text replaces PlaceHolder after AsLiteral has run, so it goes into the
            // literal exactly as given and is not processed by AsLiteral.
            sqlTextSource = sqlTextSource.Replace(PlaceHolder, codeTextTableNameAsInnerText);

            mctCodeText
                .Line(
                    "command.CommandText = " + sqlTextSource + ";", true);

            // Identity lookups bind a single long parameter, written in its own block like the
            // other parameters.
            if (methodParameterNameIdentity != null)
            {
                mctCodeText
                    .Line()
                    .BeginScope()
                    .Line("var parameter = new NpgsqlParameter<long>(" +
                          "\"" + pointIdentity.SqlParamName + "\"" + ", " +
                          CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(
                              fieldStorageIdentity.Type) + ")" + " { " + "TypedValue = " +
                          methodParameterNameIdentity + " };",
                        false)
                    .Line("command.Parameters.Add(parameter);", false)
                    .EndScope();
            }
            else
            {
                // Composite lookups add one parameter per tuple, each in its own scope, with Item5
                // controlling whether the column size is dropped.
                foreach (var parameterInfo in methodParameters)
                {
                    var parameterName = parameterInfo.Item2;
                    var valueText = parameterName;
                    var field = parameterInfo.Item4;
                    var ignoreDbSize = parameterInfo.Item5;

                    mctCodeText.Line();
                    WriteCommandParameter(mctCodeText, field, parameterName, valueText, true, ignoreDbSize);
                }
            }

            // The hidden-record parameter is added last and always carries true. Its name must
            // match the "@Old_" name used in the SQL above.
            if (isHideDeleteMode)
                mctCodeText
                    .Line()
                    .BeginScope()
                    .Line("var parameter = new NpgsqlParameter<bool>(" +
                          "\"" + paramNameData + "\"" + ", " +
                          CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(
                              fieldStorageAvailable.Type) + ")" + " { " + "TypedValue = " + "true" + " };",
                        false)
                    .Line("command.Parameters.Add(parameter);", false)
                    .EndScope();
        }

        /// <summary>
        /// Writes an async get method that returns the mapped record as IMapperDto, or null when
        /// there is no row. It first checks the cache for identity lookups on cached mappers,
        /// builds a SELECT of the identity column, the optional revision column and every field
        /// column, and uses WriteGetQuery for the filter. Column indexes are resolved once, Read
        /// builds the result, and revision seeding and actual-state tracking follow. When
        /// RevisionField is set, pointRevision is dereferenced, so it must not be null in that
        /// case.
        /// </summary>
        private static void WriteGetAsync(
            MapperCodeText mctCodeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable, SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint? pointIdentity, SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            FieldNamesPoint? pointRevision,
            string? methodParameterNameIdentity,
            string methodName, string methodNameNotAsync, string methodDescription,
            params (string ParameterType, string ParameterName, string ParameterDescription,
                    SchemaMapperField Field, bool FieldIgnoreDbSize)[] methodParameters
        )
        {
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var (parameterTypeText, parameterName, _, _, _) in methodParameters)
            {
                methodParametersText += ", " + parameterTypeText + " " + parameterName;
                methodParametersNamesText += ", " + parameterName;
            }

            // Computed once here and passed on, so the summary, the returns text and the SQL
            // filter always agree on whether hidden records are excluded.
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeleted ||
                                   schemaMapper.DeleteMode == SchemaMapperDeleteMode.MarkDeletedRevision;
            
            mctCodeText
                .SummarySimple(methodDescription +
                               (isHideDeleteMode
                                   ? Environment.NewLine + "ВАЖНО : Получение не учитывает скрытые записи."
                                   : ""));
            mctCodeText
                .Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var (_, parameterName, parameterDescription, _, _) in methodParameters)
                mctCodeText
                    .Line("/// <param name=\"" + parameterName + "\">" + parameterDescription + "</param>", false);
            mctCodeText
                .Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false);
            if (isHideDeleteMode)
                mctCodeText
                    .Line("/// <returns>Возвращает значение если запись существует " +
                          "иначе возвращает <see langword=\"null\" /> " +
                          "если запись не существует или скрыта.</returns>", false);
            else
                mctCodeText
                    .Line("/// <returns>Возвращает значение если запись существует " +
                          "иначе возвращает <see langword=\"null\" /> " +
                          "если запись не существует.</returns>", false);

            mctCodeText
                .Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
                .Line("public virtual async " + "ValueTask" + "<" + "IMapperDto" + "?> " + methodName +
                      "(IMappersSession session" + methodParametersText + ", CancellationToken cancellationToken = default)", false);
            using (mctCodeText.OpenScope(null))
            {
                mctCodeText
                    .AssertArgementNotNull("session")
                    .Line()
                    .BeginCriticalSection();

                // A cache hit returns before any command is created. This applies only to identity
                // lookups on cached mappers.
                if (methodParameterNameIdentity != null && schemaMapper.IsCached)
                {
                    mctCodeText
                        .Line(
                            "if (TryGetFromCache(" + methodParameterNameIdentity + ", out var cacheResult))",
                            false)
                        .BeginScope()
                        .Line("return (cacheResult);", false)
                        .EndScope()
                        .Line();
                }

                // The command is created asynchronously and disposed with "await using" and
                // ConfigureAwait(false), as in the async exists method.
                mctCodeText
                    .Line("var typedSession = (IPostgreSqlMappersSession)session;", false)
                    .Line()
                    .Line(
                        "// ReSharper disable once ConvertToUsingDeclaration",
                        false)
                    .Line(
                        "var command = " + "await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);",
                        false)
                    .Line(
                        "await using (command.ConfigureAwait(false))",
                        false
                    );
                using (mctCodeText.OpenScope(null))
                {
                    mctCodeText
                        .Line("command.CommandType = CommandType.Text;", false);

                    // The SQL is built in a StringBuilder because WriteGetQuery keeps appending to
                    // it before it is turned into a literal.
                    var sqlText = new StringBuilder();

                    sqlText
                        .AppendLine("SELECT");
                    // The column order is identity, then revision if present, then
                    // schemaMapper.Fields in order. The GetColumnIndexes and Read argument lists
                    // below use the same order and must stay in step with it.
                    sqlText
                        .Append(pointIdentity.ColumnName);
                    // The test is on schemaMapper.RevisionField, while the column name comes from
                    // pointRevision.
                    if (schemaMapper.RevisionField != null)
                    {
                        sqlText
                            .AppendLine(",");
                        sqlText
                            .Append(pointRevision.ColumnName);
                    }

                    // Each column is preceded by "," and a line break, so no trailing comma is
                    // left before FROM.
                    foreach (var field in schemaMapper.Fields)
                    {
                        var point = new FieldNamesPoint(field);
                        sqlText
                            .AppendLine(",");
                        sqlText
                            .Append(point.ColumnName);
                    }

                    sqlText
                        .AppendLine("");
                    // FROM uses the PlaceHolder token, which WriteGetQuery replaces with the table
                    // text after building the literal.
                    sqlText
                        .AppendLine(@"FROM " + PlaceHolder + @" WHERE");

                    // Appends the WHERE conditions, writes CommandText and adds every parameter
                    // before the prepare and execute lines that follow.
                    WriteGetQuery(mctCodeText, codeTextTableNameAsInnerText,
                        pointAvailable, fieldStorageAvailable,
                        pointIdentity, fieldStorageIdentity,
                        methodParameters, isHideDeleteMode,
                        sqlText, methodParameterNameIdentity
                    );

                    mctCodeText
                        .Line();
                    
                    // The optional prepare step comes after all parameters are added, as in the
                    // exists methods.
                    if (schemaMapper.IsPrepared)
                    {
                        mctCodeText
                            .Line("await command.PrepareAsync(cancellationToken).ConfigureAwait(false);", false);
                        mctCodeText
                            .Line();
                    }

                    mctCodeText
                        .Line(
                            "var reader = " + "await command.ExecuteReaderAsync(" +
                            "CommandBehavior.SequentialAccess | CommandBehavior.SingleResult" +
                            ", cancellationToken).ConfigureAwait(false);",
                            false
                        );
                    mctCodeText
                        .Line(
                            "await using (reader.ConfigureAwait(false))",
                            false
                        );
                    using (mctCodeText.OpenScope(null))
                    {
                        // Only the first row is read. The filter is expected to select at most one
                        // record, and any further rows are left unread.
                        mctCodeText
                            .Line(
                                "if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))",
                                false
                            );
                        using (mctCodeText.OpenScope(null))
                        {
                            // A countdown ends the argument list. Each emitted line decrements the
                            // counter, and the line that brings it to zero closes with ");" while
                            // the others end with ",". With a revision and two fields it starts at
                            // 4, and the lines end ",", ",", "," and ");". The identity column is
                            // always counted, so the list is always closed.
                            var columnIndexesLeft = 1 + (schemaMapper.RevisionField != null ? 1 : 0) +
                                                    schemaMapper.Fields.Count;
                            mctCodeText
                                .Line("GetColumnIndexes(", false)
                                .Line("    reader,", false)
                                .Line("    out var " + pointIdentity.IndexReaderName +
                                      (--columnIndexesLeft == 0 ? ");" : ","), false);
                            // The revision index is declared only when the SELECT includes the
                            // revision column, which keeps the positions aligned.
                            if (schemaMapper.RevisionField != null)
                            {
                                mctCodeText
                                    .Line("    out var " + pointRevision.IndexReaderName +
                                          (--columnIndexesLeft == 0 ? ");" : ","), false);
                            }

                            foreach (var field in schemaMapper.Fields)
                            {
                                var point = new FieldNamesPoint(field);
                                mctCodeText
                                    .Line("    out var " + point.IndexReaderName +
                                          (--columnIndexesLeft == 0 ? ");" : ","), false);
                            }

                            mctCodeText
                                .Line();
                            {
                                // Read gets the same countdown and the same order as
                                // GetColumnIndexes, so each index variable is passed in the
                                // position where it was declared.
                                var readArgumentsLeft = 1 + (schemaMapper.RevisionField != null ? 1 : 0) +
                                                        schemaMapper.Fields.Count;
                                mctCodeText
                                    .Line("var result = Read(",
                                        false)
                                    .Line(
                                        "    reader,",
                                        false
                                    )
                                    .Line("    " + pointIdentity.IndexReaderName +
                                          (--readArgumentsLeft == 0 ? ");" : ","), false);
                                if (schemaMapper.RevisionField != null)
                                {
                                    mctCodeText
                                        .Line("    " + pointRevision.IndexReaderName +
                                              (--readArgumentsLeft == 0 ? ");" : ","), false);
                                }

                                foreach (var field in schemaMapper.Fields)
                                {
                                    var point = new FieldNamesPoint(field);
                                    mctCodeText
                                        .Line("    " + point.IndexReaderName +
                                              (--readArgumentsLeft == 0 ? ");" : ","), false);
                                }

                                // Passes the revision value read from the row to SeedRevision, and
                                // only for mappers that have a revision field.
                                if (schemaMapper.RevisionField != null)
                                {
                                mctCodeText
                                    .Line();
                                mctCodeText
                                    .Line("SeedRevision(result." +
                                          pointRevision.PublicFieldName + ");", false);
                                }

                                // Cached mappers record the read result as the actual state for
                                // this session before returning it.
                                if (schemaMapper.IsCached)
                                {
                                    mctCodeText
                                        .Line()
                                        .Line(
                                            "AddActualState(" + "typedSession" + ", result);", false);
                                }
                                mctCodeText
                                    .Line();
                                // The cast to IMapperDto matches the declared return type and is
                                // the reason for the RedundantCast suppression above.
                                mctCodeText
                                    .Line("return ((IMapperDto)result);", false);
                            }
                        }
                    }

                    mctCodeText
                        .Line();
                    // Reached when ReadAsync finds no row, which covers a missing record and, in
                    // hide mode, a hidden one.
                    mctCodeText
                        .Line("return (null);", false);
                }

                // The hook call uses the synchronous method's name, so it relies on the partial
                // declaration written for that method with the same arguments.
                mctCodeText
                    .EndCriticalSectionAsync(
                        () =>
                        {
                            mctCodeText
                                .Line(
                                    "CatchExceptionOn" + methodNameNotAsync + "(session, exception" +
                                    methodParametersNamesText +
                                    ");",
                                    false);
                        },
                        "session"
                    );
            }
            mctCodeText
                .Line();
        }
    }
}
