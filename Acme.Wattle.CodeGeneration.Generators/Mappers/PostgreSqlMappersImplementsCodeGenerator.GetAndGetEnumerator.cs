/*
 * Emits C# source text for the PostgreSQL mapper methods that read records: a single-record getter
 * and a synchronous and an asynchronous enumerator. Each writer builds the parameter list strings,
 * writes XML docs and attributes, then writes a body that asserts the session, builds a SELECT
 * over the identity, optional revision and field columns, delegates the WHERE part to
 * WriteGetQuery, and maps rows through the emitted GetColumnIndexes and Read calls. Schema flags
 * decide whether the emitted code prepares the command, consults or updates the cache, and seeds
 * the revision. Emitted failures are routed to a partial CatchExceptionOn hook named after the
 * sync method.
 */
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор файла реализации класса объекта доступа к источнику данных.
    /// </summary>
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        /// <summary>
        /// Writes a CatchExceptionOn partial hook and then a method that returns the first matching
        /// record or null. Only this writer passes an identity parameter name to WriteGetQuery and
        /// can emit a cache lookup.
        /// </summary>
        private static void WriteGet(
            [NotNull] MapperCodeText mct,
            [NotNull] SchemaMapper schemaMapper,
            [NotNull] string codeTextTableNameAsInnerText,
            [NotNull] FieldNamesPoint pointAvailable,
            [NotNull] SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            [NotNull] FieldNamesPoint pointIdentity,
            [NotNull] SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            [NotNull] FieldNamesPoint pointRevision,
            [CanBeNull] string methodParameterNameIdentity,
            [NotNull] string methodName,
            [NotNull] string methodDescription,
            // ReSharper disable once InconsistentNaming
            [NotNull] [ItemNotNull] (string csTypeName, string parameterName, string parameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Both strings start with a comma so they can follow the fixed session parameter. For
            // one tuple (int, id) they become ", int id" and ", id"; an empty array leaves both
            // empty and the method takes only the session.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.csTypeName + " " + methodParameter.parameterName;
                methodParametersNamesText += ", " + methodParameter.parameterName;
            }

            // Переопределения обработки иключений.

            mct.SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.")
                .Line("/// <param name=\"session\">Сессия БД.</param>")
                .Line("/// <param name=\"exception\">Исключение мапппера.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.parameterName + "\">" + methodParameter.parameterDescription + "</param>");
            }
            // The hook is emitted as a partial void method without a body. The language removes
            // calls to a partial void method that has no implementation, so the generated catch
            // path compiles whether or not a user implements it.
            mct.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");")
                .Line();

            // Метод получения записи по идентификатору.

            var isMayHide = schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide || schemaMapper.DeleteMode == SchemaMapperDeleteMode.ReHide;

            // Hide and ReHide are the delete modes that keep rows but mark them hidden. For them
            // the summary and returns text warn that hidden rows are not returned, and isMayHide
            // is passed on to WriteGetQuery.
            mct.SummarySimple(methodDescription + (isMayHide ? Environment.NewLine + "ВАЖНО : Получение не учитывает скрытые записи." : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.parameterName + "\">" + methodParameter.parameterDescription + "</param>");
            }
            if (isMayHide)
            {
                mct.Line( "/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }
            // The return type is the nullable actual DTO, because the emitted body returns null
            // when no row is read.
            mct.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "? " + methodName + "(IMappersSession session" + methodParametersText + ")");
            using (mct.OpenScope())
            {
                // The session assertion is emitted before the critical section begins, so it is
                // not routed through the CatchExceptionOn hook that closes the section.
                mct.AssertArgementNotNull("session")
                    .Line().BeginCriticalSection();

                // The cache is consulted only when an identity parameter name is given and
                // IsCached is set. A cache hit returns before any command is created.
                if (methodParameterNameIdentity != null && schemaMapper.IsCached == true)
                {
                    // On a hit the emitted code returns the cached value without casting the
                    // session or creating a command.
                    mct.Line("if (TryGetFromCache(" + methodParameterNameIdentity + ", out var cacheResult))")
                        .BeginScope().Line("return (cacheResult);")
                        .EndScope();
                    mct.Line();
                }

                // The session is cast to the PostgreSQL session type to create the command. The
                // command sits in a using block, so it is disposed on both the return-result and
                // return-null paths.
                mct.Line("var typedSession = (IPostgreSqlMappersSession)session;")
                    .Line()
                    .Line("// ReSharper disable once ConvertToUsingDeclaration")
                    .Line("using (var command = typedSession.CreateCommand(false))");
                using (mct.OpenScope())
                {
                    mct.Line("command.CommandType = CommandType.Text;");

                    // Column order is identity, then revision if one exists, then every field in
                    // schema order. The emitted GetColumnIndexes and Read calls below list the
                    // same points in the same order. With a revision and fields A and B the text
                    // is "SELECT", identity, revision, A, B, each column except the last followed
                    // by a comma and a line break.
                    var commandText = new StringBuilder();
                    commandText.AppendLine("SELECT");
                    commandText.Append(pointIdentity.ColumnName);
                    if (schemaMapper.RevisionField != null)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(pointRevision.ColumnName);
                    }
                    foreach (var field in schemaMapper.Fields)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(new FieldNamesPoint(field).ColumnName);
                    }
                    commandText.AppendLine("");
                    // The SELECT stops at "WHERE". WriteGetQuery receives the builder to write the
                    // condition and receives the table name text separately from the PlaceHolder
                    // token.
                    commandText.AppendLine("FROM " + PlaceHolder + " WHERE");

                    // The identity parameter name goes through here, as it did to the cache check.
                    // Both enumerator writers pass null instead.
                    WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, methodParameters, isMayHide, commandText, methodParameterNameIdentity);

                    mct.Line();

                    // Prepare is emitted only when IsPrepared is set, and always before the command
                    // is executed.
                    if (schemaMapper.IsPrepared == true)
                    {
                        mct.Line("command.Prepare();");
                        mct.Line();
                    }

                    // SequentialAccess means columns have to be read in ascending ordinal order.
                    // The emitted Read call gets its indexes in the same order as the SELECT list.
                    mct.Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))");
                    using (mct.OpenScope())
                    {
                        // Only one Read is emitted. If several rows match, the first is mapped and
                        // returned and the rest are not read.
                        mct.Line("if (reader.Read())");
                        using (mct.OpenScope())
                        {
                            // indexCount is the number of emitted arguments after the reader. It
                            // is decremented before each one, and the argument that brings it to
                            // zero ends with ");" instead of ",". With a revision and two fields
                            // it starts at 4, so the identity, revision and first field get commas
                            // and the second field closes the call. With no revision and no fields
                            // the identity argument closes it.
                            var indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                            mct.Line("GetColumnIndexes(")
                                .Line("    reader,")
                                .Line("    out var " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line("    out var " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }
                            foreach (var field in schemaMapper.Fields)
                            {
                                var point = new FieldNamesPoint(field);
                                mct.Line("    out var " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }
                            mct.Line();

                            // The counter is reset because the GetColumnIndexes block has already
                            // taken it to zero. Read gets the same index variables in the same
                            // order.
                            indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                            mct.Line("var result = Read(")
                                .Line("    reader,")
                                .Line("    " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line("    " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }
                            foreach (var field in schemaMapper.Fields)
                            {
                                var point = new FieldNamesPoint(field);
                                mct.Line("    " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }

                            // Emitted only when the schema has a revision field. The revision
                            // value just read is passed to SeedRevision before the result is
                            // cached or returned.
                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line();
                                mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");");
                            }

                            // The getter adds the record to the cache whenever IsCached is true.
                            // The enumerators also require UpdateCacheOnEnumerator.
                            if (schemaMapper.IsCached == true)
                            {
                                mct.Line();
                                mct.Line("AddActualState(typedSession, result);");
                            }

                            mct.Line();
                            mct.Line("return (result);");
                        }
                    }
                    mct.Line();
                    // Reached when reader.Read() returns false: nothing matched, or for the hide
                    // delete modes, the match was hidden.
                    mct.Line("return (null);");
                }

                // Closes the critical section that was opened after the session assertion. The
                // lambda writes the hook call, passing session, the caught exception and every
                // method parameter by name in declaration order.
                mct.EndCriticalSection(() => mct.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session");
            }

            mct.Line();
        }

        /// <summary>
        /// Writes an IAsyncEnumerable method that streams every matching record. No
        /// CatchExceptionOn declaration is emitted here. Every hook call uses methodNameNotAsync,
        /// so the generated class needs the partial hook that the synchronous writer declares under
        /// that name.
        /// </summary>
        private static void WriteGetEnumeratorAsync(
            [NotNull] MapperCodeText mct,
            [NotNull] SchemaMapper schemaMapper,
            [NotNull] string codeTextTableNameAsInnerText,
            [NotNull] FieldNamesPoint pointAvailable,
            [NotNull] SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            [NotNull] FieldNamesPoint pointIdentity,
            [NotNull] SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            [NotNull] FieldNamesPoint pointRevision,
            [NotNull] string methodName,
            [NotNull] string methodNameNotAsync,
            [NotNull] string methodDescription,
            // ReSharper disable once InconsistentNaming
            [NotNull] [ItemNotNull] (string csTypeName, string parameterName, string parameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Uses the same comma-prefixed strings as in WriteGet. The names string feeds the
            // three hook calls emitted below.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.csTypeName + " " + methodParameter.parameterName;
                methodParametersNamesText += ", " + methodParameter.parameterName;
            }

            var isMayHide = schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide || schemaMapper.DeleteMode == SchemaMapperDeleteMode.ReHide;

            mct.SummarySimple(methodDescription + (isMayHide ? Environment.NewLine + "ВАЖНО : Выбор не учитывает скрытые записи." : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.parameterName + "\">" + methodParameter.parameterDescription + "</param>");
            }
            // The async variant adds a cancellation token after the schema parameters, so it gets
            // its own param line after theirs.
            mct.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>");
            if (isMayHide)
            {
                mct.Line("/// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }
            // EnumeratorCancellation lets a token given through WithCancellation on the async
            // sequence reach this parameter. Its default value keeps callers that pass no token
            // valid.
            mct.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual async IAsyncEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + methodParametersText + ", [EnumeratorCancellation] CancellationToken cancellationToken = default)");
            using (mct.OpenScope())
            {
                // The command variable is declared before the try and set to null! so that the
                // emitted finally block can dispose it.
                mct.AssertArgementNotNull("session")
                    .Line()

                    .Line("NpgsqlCommand command = null!;")
                    .Line("try");
                using (mct.OpenScope())
                {
                    // The first section wraps the session cast, the async command creation and the
                    // query text, so failures while building the command are passed to the hook.
                    mct.BeginCriticalSection();
                    mct.Line("var typedSession = (IPostgreSqlMappersSession) session;")
                        .Line()
                        .Line("// ReSharper disable once PossibleNullReferenceException")
                        .Line("command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);")
                        .Line("command.CommandType = CommandType.Text;");

                    var commandText = new StringBuilder();
                    commandText.AppendLine("SELECT");
                    commandText.Append(pointIdentity.ColumnName);
                    if (schemaMapper.RevisionField != null)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(pointRevision.ColumnName);
                    }
                    foreach (var field in schemaMapper.Fields)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(new FieldNamesPoint(field).ColumnName);
                    }
                    commandText.AppendLine("");
                    commandText.AppendLine("FROM " + PlaceHolder + " WHERE");

                    // Null is passed as the identity name: the enumerator filters only by the
                    // method parameters and the hide condition that WriteGetQuery writes.
                    WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, methodParameters, isMayHide, commandText, null);

                    // The section is closed before the reader's try block is emitted. Each later
                    // stage (execute, then each row) gets its own section and hook call.
                    mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session")
                        .Line();
                    mct.Line("NpgsqlDataReader reader = null!;")
                        .Line("try");
                    using (mct.OpenScope())
                    {
                        // The index variables are declared before the next section opens and
                        // filled with plain out, not out var, so they stay in scope for the read
                        // loop emitted after that section closes.
                        mct.Line("int " + pointIdentity.IndexReaderName + ";");
                        if(schemaMapper.RevisionField != null)
                        {
                            mct.Line("int " + pointRevision.IndexReaderName + ";");
                        }
                        foreach (var field in schemaMapper.Fields)
                        {
                            var point = new FieldNamesPoint(field);
                            mct.Line("int " + point.IndexReaderName + ";");
                        }

                        // With both cache flags set, a typed session variable is declared at this
                        // level and assigned inside the section, so the loop can use it after the
                        // section is closed.
                        if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                        {
                            mct.Line("IPostgreSqlMappersSession typedSession;");
                        }

                        // This section covers Prepare (when IsPrepared), the reader execution and
                        // the column-index lookup, so their failures reach the hook.
                        mct.BeginCriticalSection();
                        if (schemaMapper.IsPrepared == true)
                        {
                            mct.Line("command.Prepare();");
                            mct.Line();
                        }

                        if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                        {
                            mct.Line("typedSession = (IPostgreSqlMappersSession) session;");
                        }

                        // The reader uses the same sequential, single-result behaviour as the
                        // getter and gets the caller's token. ConfigureAwait(false) keeps
                        // continuations off any captured context.
                        mct.Line("reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);")
                            .Line();

                        // Same counter scheme as in WriteGet. For example, with no revision and
                        // one field it starts at 2, so the identity gets a comma and the field
                        // closes the call.
                        var indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                        mct.Line("GetColumnIndexes(")
                            .Line("    reader,")
                            .Line("    out " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        if (schemaMapper.RevisionField != null)
                        {
                            mct.Line("    out " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        }
                        foreach (var field in schemaMapper.Fields)
                        {
                            var point = new FieldNamesPoint(field);
                            mct.Line("    out " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        }

                        mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session")
                           .Line();
                        // The loop has no condition of its own. It leaves only through the break
                        // emitted when ReadAsync returns false, or by an exception.
                        mct.Line("while (true)");
                        using (mct.OpenScope())
                        {
                            // The result is declared outside the per-row section, so it can be
                            // used after that section ends, both for the cache call and for yield
                            // return.
                            mct.Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;");

                            // Each iteration opens a new section around ReadAsync and Read, so a
                            // failure on any single row is passed to the hook.
                            mct.BeginCriticalSection()
                            .Line("var hasRecord = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);")
                            .Line("if (hasRecord == false)");
                            using (mct.OpenScope())
                            {
                                mct.Line("break;");
                            }
                            mct.Line();

                            indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                            mct.Line("result = Read(")
                                .Line("    reader,")
                                .Line("    " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line("    " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }
                            foreach (var field in schemaMapper.Fields)
                            {
                                var point = new FieldNamesPoint(field);
                                mct.Line("    " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }

                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line();
                                mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");");
                            }

                            // The row section is closed before the cache update and yield return
                            // are emitted. Language rules forbid yield return inside a try block
                            // that has a catch clause, so the yield has to stay outside the
                            // handled region.
                            mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session");

                            // The cache is updated per row only when both IsCached and
                            // UpdateCacheOnEnumerator are true, using the typed session assigned
                            // before execution.
                            if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                            {
                                mct.Line();
                                mct.Line("AddActualState(typedSession, result);");
                            }

                            mct.Line()
                            .Line("yield return (result);");
                        }
                    }
                    // The reader is disposed in its own finally, which is nested inside the
                    // command's try. It is disposed when enumeration ends, breaks early or fails,
                    // and always before the command.
                    mct.Line("finally");
                    using (mct.OpenScope())
                    {
                        mct.Line("await reader.SilentDisposeAsync().ConfigureAwait(false);");
                    }
                }
                // The outer finally disposes the command last, after the inner finally has handled
                // the reader.
                mct.Line("finally");
                using (mct.OpenScope())
                {
                    mct.Line("await command.SilentDisposeAsync().ConfigureAwait(false);");
                }
            }

            mct.Line();
        }

        /// <summary>
        /// Writes the synchronous IEnumerable counterpart of the async enumerator: same structure
        /// and sections, with blocking calls. Unlike the async writer, it first declares the
        /// CatchExceptionOn hook under its own method name.
        /// </summary>
        private static void WriteGetEnumerator(
            [NotNull] MapperCodeText mct,
            [NotNull] SchemaMapper schemaMapper,
            [NotNull] string codeTextTableNameAsInnerText,
            [NotNull] FieldNamesPoint pointAvailable,
            [NotNull] SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            [NotNull] FieldNamesPoint pointIdentity,
            [NotNull] SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            [NotNull] FieldNamesPoint pointRevision,
            [NotNull] string methodName,
            [NotNull] string methodDescription,
            // ReSharper disable once InconsistentNaming
            [NotNull] [ItemNotNull] (string csTypeName, string parameterName, string parameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Same parameter strings as above. The names string ends up in every hook call inside
            // the iterator.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.csTypeName + " " + methodParameter.parameterName;
                methodParametersNamesText += ", " + methodParameter.parameterName;
            }

            // Переопределения обработки иключений.

            mct.SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.")
                .Line("/// <param name=\"session\">Сессия БД.</param>")
                .Line("/// <param name=\"exception\">Исключение мапппера.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.parameterName + "\">" + methodParameter.parameterDescription + "</param>");
            }
            // This declaration also serves the async enumerator, which calls the hook under this
            // same name.
            mct.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");")
                .Line();

            var isMayHide = schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide || schemaMapper.DeleteMode == SchemaMapperDeleteMode.ReHide;

            // The summary and returns text depend on the same Hide or ReHide check as in the other
            // writers.
            mct.SummarySimple(methodDescription + (isMayHide ? Environment.NewLine + "ВАЖНО : Выбор не учитывает скрытые записи." : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.parameterName + "\">" + methodParameter.parameterDescription + "</param>");
            }
            if (isMayHide)
            {
                mct.Line("/// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }
            // No cancellation parameter is added. The emitted method is an iterator, so its body
            // only starts running when enumeration begins.
            mct.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + methodParametersText + ")");
            using (mct.OpenScope())
            {
                // As in the async writer, the command is declared before the try and set to null!
                // so the outer finally can reference it.
                mct.AssertArgementNotNull("session")
                    .Line()

                    .Line("NpgsqlCommand command = null!;")
                    .Line("try");
                using (mct.OpenScope())
                {
                    // The session cast and command creation are inside the first section, so their
                    // failures are passed to the hook under methodName.
                    mct.BeginCriticalSection()
                        .Line("var typedSession = (IPostgreSqlMappersSession) session;")
                        .Line()
                        .Line("// ReSharper disable once PossibleNullReferenceException")
                        .Line("command = typedSession.CreateCommand(false);")
                        .Line("command.CommandType = CommandType.Text;");

                    var commandText = new StringBuilder();
                    commandText.AppendLine("SELECT");
                    commandText.Append(pointIdentity.ColumnName);
                    if (schemaMapper.RevisionField != null)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(pointRevision.ColumnName);
                    }
                    foreach (var field in schemaMapper.Fields)
                    {
                        commandText.AppendLine(",");
                        commandText.Append(new FieldNamesPoint(field).ColumnName);
                    }
                    commandText.AppendLine("");
                    commandText.AppendLine("FROM " + PlaceHolder + " WHERE");

                    // Null identity name: no cache lookup and no identity filter, only the
                    // parameter and hide conditions from WriteGetQuery.
                    WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, methodParameters, isMayHide, commandText, null);

                    // Closing here keeps the reader's try and the read loop outside this section's
                    // handler.
                    mct.EndCriticalSection(() => mct.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session")
                        .Line();
                    mct.Line("NpgsqlDataReader reader = null!;")
                        .Line("try");
                    using (mct.OpenScope())
                    {
                        // The indexes are declared ahead of the section that fills them, so the
                        // read loop emitted after it can still use them.
                        mct.Line("int " + pointIdentity.IndexReaderName + ";");
                        if (schemaMapper.RevisionField != null)
                        {
                            mct.Line("int " + pointRevision.IndexReaderName + ";");
                        }
                        foreach (var field in schemaMapper.Fields)
                        {
                            var point = new FieldNamesPoint(field);
                            mct.Line("int " + point.IndexReaderName + ";");
                        }

                        // Declared at this level only when enumerated rows are cached, so the
                        // assignment inside the section stays visible to AddActualState in the
                        // loop.
                        if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                        {
                            mct.Line("IPostgreSqlMappersSession typedSession;");
                        }

                        // Groups Prepare, execution and the column-index lookup under one hook
                        // call.
                        mct.BeginCriticalSection();

                        if (schemaMapper.IsPrepared == true)
                        {
                            mct.Line("command.Prepare();");
                            mct.Line();
                        }

                        if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                        {
                            mct.Line("typedSession = (IPostgreSqlMappersSession) session;");
                        }

                        // Executes with the same flags as the getter. The reader variable was set
                        // to null! earlier, so the finally block can call SilentDispose on it.
                        mct.Line("reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult);")
                            .Line();

                        // The counter restarts at the full argument count, one identity plus an
                        // optional revision plus all fields, and the last out argument closes the
                        // call.
                        var indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                        mct.Line("GetColumnIndexes(")
                            .Line("    reader,")
                            .Line("    out " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        if (schemaMapper.RevisionField != null)
                        {
                            mct.Line("    out " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        }
                        foreach (var field in schemaMapper.Fields)
                        {
                            var point = new FieldNamesPoint(field);
                            mct.Line("    out " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                        }

                        // The section is closed before the loop, because the loop contains a yield
                        // return.
                        mct.EndCriticalSection(() => mct.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session")
                           .Line();
                        // Runs until reader.Read() returns false. Each pass yields one mapped
                        // record.
                        mct.Line("while (true)");
                        using (mct.OpenScope())
                        {
                            mct.Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;");

                            // A new section per row surrounds Read and the mapping, so each row's
                            // failure reaches the hook.
                            mct.BeginCriticalSection()
                            .Line("var hasRecord = reader.Read();")
                            .Line("if (hasRecord == false)");
                            using (mct.OpenScope())
                            {
                                mct.Line("break;");
                            }
                            mct.Line();

                            indexCount = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                            mct.Line("result = Read(")
                                .Line("    reader,")
                                .Line("    " + pointIdentity.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line("    " + pointRevision.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }
                            foreach (var field in schemaMapper.Fields)
                            {
                                var point = new FieldNamesPoint(field);
                                mct.Line("    " + point.IndexReaderName + (--indexCount == 0 ? ");" : ","));
                            }

                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line();
                                mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");");
                            }
                            
                            // Closed before the cache update and yield, for the same yield rule as
                            // in the async writer.
                            mct.EndCriticalSection(() => mct.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session");

                            // Emitted only when both IsCached and UpdateCacheOnEnumerator are
                            // true.
                            if (schemaMapper.IsCached == true && schemaMapper.UpdateCacheOnEnumerator == true)
                            {
                                mct.Line();
                                mct.Line("AddActualState(typedSession, result);");
                            }

                            // The record is yielded once it has been mapped and, when the schema
                            // has a revision, once SeedRevision has run.
                            mct.Line()
                            .Line("yield return (result);");
                        }
                    }
                    // Disposes the reader whether the loop ends, the caller stops enumerating
                    // early, or a row fails.
                    mct.Line("finally");
                    using (mct.OpenScope())
                    {
                        mct.Line("reader.SilentDispose();");
                    }
                }
                // The outer finally disposes the command after the inner one has disposed the
                // reader.
                mct.Line("finally");
                using (mct.OpenScope())
                {
                    mct.Line("command.SilentDispose();");
                }
            }

            mct.Line();
        }
    }
}
