/*
 * Runs the four source generators over schema files through Program.Run and checks their output as
 * text. GeneratedSources is an xUnit class fixture, so one generator run is shared by every fact
 * in GeneratorsTests, and its results are kept as a map from hint name to source text. Each fact
 * first parses one output to require no syntax errors, then looks for exact snippets of it. Spaces
 * and Environment.NewLine are part of those snippets, so changing the generators' indentation or
 * line breaks breaks these tests. SchemaFileErrorsTests writes broken schema text to a temporary
 * folder and expects each generator to put the read error into its output instead of failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acme.Wattle.CodeGeneration.Example;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Acme.Wattle.CodeGeneration.Tests;

/// <summary>
/// Runs the four generators once over Data/DbMappers.Schema.xml (a PostgreSQL and a SQL Server group) through the example's host.
/// </summary>
public sealed class GeneratedSources
{
    /// <summary>
    /// Resolved against AppContext.BaseDirectory, so Data/DbMappers.Schema.xml must be copied next
    /// to the test binaries. SchemaModelTests reads the same file.
    /// </summary>
    public static readonly string SchemaPath = Path.Combine(AppContext.BaseDirectory, "Data", "DbMappers.Schema.xml");

    public GeneratedSources()
    {
        Texts = Run(SchemaPath);
    }

    public IReadOnlyDictionary<string, string> Texts { get; }

    /// <summary>
    /// Asserts that there are no diagnostics, so a generator error fails here before any content
    /// check. ToDictionary throws if two generators emit the same hint name.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Run(string schemaPath)
    {
        var result = Program.Run(schemaPath);
        Assert.Empty(result.Diagnostics);
        return result.Results.SelectMany(r => r.GeneratedSources).ToDictionary(s => s.HintName, s => s.SourceText.ToString());
    }

    /// <summary>
    /// Catches only syntax errors of Error severity. Unknown types or members in the generated code
    /// are not detected, because the text is parsed and not compiled.
    /// </summary>
    public string Parsed(string hintName)
    {
        var text = Texts[hintName];
        var errors = CSharpSyntaxTree.ParseText(text, new CSharpParseOptions(LanguageVersion.Latest)).GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error);
        Assert.Empty(errors);
        return text;
    }

    /// <summary>
    /// Builds the three lines written for one query field, with 20 spaces of indentation, which
    /// must match the generator exactly. For example, QueryField("1b7e…", false, true) gives the Id
    /// line, then "Order = false;", then "Where = true;".
    /// </summary>
    public static string QueryField(string id, bool order, bool where) =>
        $"schemaObjectFieldQuey.Id = new Guid(\"{id}\");" + Environment.NewLine
        + $"                    schemaObjectFieldQuey.Order = {(order ? "true" : "false")};" + Environment.NewLine
        + $"                    schemaObjectFieldQuey.Where = {(where ? "true" : "false")};";
}

public class GeneratorsTests(GeneratedSources sources) : IClassFixture<GeneratedSources>
{
    [Fact]
    public void EveryGeneratorWritesItsFilesUnderTheirHintNames()
    {
        // The keys are sorted, so the expected names are listed in sorted order. That gives one
        // Common and one Interfaces file, plus one Implements and one Tests file for each of the
        // PostgreSql and SqlServer groups in the schema.
        Assert.Equal(
            new[]
            {
                "DbMappers.Common.Generated.cs", "DbMappers.Implements.PostgreSql.Generated.cs", "DbMappers.Implements.SqlServer.Generated.cs",
                "DbMappers.Interfaces.Generated.cs", "DbMappers.Tests.PostgreSql.Generated.cs", "DbMappers.Tests.SqlServer.Generated.cs",
            },
            sources.Texts.Keys.Order());
    }

    [Fact]
    public void CommonGeneratorWritesQueryFieldsWithWhereFromTheSchema()
    {
        var text = sources.Parsed("DbMappers.Common.Generated.cs");

        Assert.Contains("public static QueryBuilder QueryForOrder()", text);
        // The schema's field with this id sets Where and not Order, and the next field does the
        // opposite. The same two ids are checked again in the PostgreSQL implementation.
        Assert.Contains(GeneratedSources.QueryField("1b7e8f90-2c3d-4e5f-8a9b-0c1d2e3f4a52", false, true), text);
        Assert.Contains(GeneratedSources.QueryField("3d9a0b12-4e5f-4071-8c1d-2e3f4a5b6c74", true, false), text);
    }

    [Fact]
    public void InterfacesGeneratorWritesMapperInterfacesAndDtos()
    {
        var text = sources.Parsed("DbMappers.Interfaces.Generated.cs");

        // The interface must list all three base interfaces in this order, because the whole
        // declaration line is matched.
        Assert.Contains("public partial interface IMapperOrder : IMapper, IAbstractMapper, IPartitionsMapper", text);
        Assert.Contains("public sealed partial class AuditEntryDtoActual : IMapperDto", text);
    }

    [Fact]
    public void PostgreSqlImplementationsHoldMapperClassesAndTheirMethods()
    {
        var text = sources.Parsed("DbMappers.Implements.PostgreSql.Generated.cs");

        // A PostgreSQL mapper registered here takes only the exception policy and filter factory.
        // In the SQL Server registry the call also passes two nulls.
        Assert.Contains("AddMapper(new MapperOrder(exceptionPolicy, m_selectFilterFactory));", text);
        Assert.Contains("public partial class MapperOrder : BasePostgreSqlMapper<OrderDtoActual>, IMapperOrder", text);
        // AuditEntry has a constructor that also takes a table name and a sequence name. The
        // m_tableName form of the SQL checked below depends on that.
        Assert.Contains("public MapperAuditEntry(IMappersExceptionPolicy exceptionPolicy, IPostgreSqlMapperSelectFilterFactory selectFilterFactory, string? tableName, string? sequenceName)", text);
        // A nullable column has to be read behind an IsDBNull check that yields null.
        Assert.Contains("result.Comment = reader.IsDBNull(indexComment) ? null : reader.GetString(indexComment);", text);
        // Each name is matched with a "public virtual " prefix, so these generated methods must
        // stay virtual.
        foreach (var method in new[] { "bool Exists(", "bool ExistsByNumber(", "OrderDtoActual? Get(", "OrderDtoActual? GetByNumber(", "IEnumerable<OrderDtoActual> GetEnumeratorAsCustomer(", "async IAsyncEnumerable<OrderDtoActual> GetEnumeratorAsCustomerAsync(" })
        {
            Assert.Contains("public virtual " + method, text);
        }

        // In the verbatim string the doubled quotes produce a quoted table name, orders, for a
        // mapper with a fixed name. The next assertion covers the same query built from
        // m_tableName at run time.
        Assert.Contains("command.CommandText = @\"SELECT 1 FROM \"\"orders\"\" WHERE (Id = @Id) LIMIT 1\";", text);
        Assert.Contains("command.CommandText = @\"SELECT 1 FROM \" + m_tableName + @\" WHERE (Id = @Id) LIMIT 1\";", text);
        Assert.Contains(GeneratedSources.QueryField("1b7e8f90-2c3d-4e5f-8a9b-0c1d2e3f4a52", false, true), text);
        Assert.Contains(GeneratedSources.QueryField("3d9a0b12-4e5f-4071-8c1d-2e3f4a5b6c74", true, false), text);
    }

    [Fact]
    public void SqlServerImplementationsHoldTheRegistryAndMapperClasses()
    {
        var text = sources.Parsed("DbMappers.Implements.SqlServer.Generated.cs");

        // SQL Server mappers are registered with null for the table name and the sequence name.
        Assert.Contains("AddMapper(new MapperProduct(exceptionPolicy, m_selectFilterFactory, null, null));", text);
        Assert.Contains("public partial class MapperCustomer : BaseSqlServerMapper<CustomerDtoActual>, IMapperCustomer", text);
        // SQL Server table names are written in square brackets.
        Assert.Contains("m_tableName = @\"[product]\";", text);
        Assert.Contains(GeneratedSources.QueryField("5f1c2d34-6071-4293-8e3f-4a5b6c7d8e96", true, false), text);
        Assert.Contains(GeneratedSources.QueryField("6a2d3e45-7182-43a4-9f4a-5b6c7d8e9fa7", false, true), text);
    }

    [Fact]
    public void PostgreSqlTestsHoldAFixtureForEachMapper()
    {
        var text = sources.Parsed("DbMappers.Tests.PostgreSql.Generated.cs");

        Assert.Contains("public partial class AutoTestsMapperOrder : BaseAutoTestsMapper", text);
        Assert.Contains("public partial class AutoTestsMapperAuditEntry : BaseAutoTestsMapper", text);
        // The generated fixture creates a row with New and then reads it back by the new Id.
        Assert.Contains("dataNew = m_mapper.New(session, template);", text);
        Assert.Contains("var data = m_mapper.Get(mappersSession, dataNew.Id);", text);
    }

    [Fact]
    public void SqlServerTestsCheckEveryColumnOfEachMapper()
    {
        var text = sources.Parsed("DbMappers.Tests.SqlServer.Generated.cs");

        // The generated SQL Server tests pass the table name as an NVarChar(128) parameter.
        Assert.Contains("command.Parameters.Add(new SqlParameter(@\"@tableName\", SqlDbType.NVarChar, 128) { Value = m_tableName });", text);
        // Slices out the Customer fixture, so a column check cannot be satisfied by the Product
        // fixture. This relies on Customer being generated before Product; otherwise the range
        // throws.
        var customer = text[text.IndexOf("class AutoTestsMapperCustomer : BaseAutoTestsMapper")..text.IndexOf("class AutoTestsMapperProduct : BaseAutoTestsMapper")];
        Assert.Contains("m_tableName = \"Customers\";", customer);
        // Each of these four columns must have its own three-line block: take the column, remove
        // it from the map, and assert that it is not nullable.
        foreach (var column in new[] { "name", "CustomerId", "IsAvailable", "RowVersion" })
        {
            Assert.Contains("var columnInfo = columns[@\"" + column + "\"];" + Environment.NewLine + "                columns.Remove(@\"" + column + "\");" + Environment.NewLine + "                Assert.IsFalse(columnInfo.IsNullable, columnsText);", customer);
        }

        Assert.Contains("Assert.AreEqual(100, columnInfo.MaxLength, columnsText);", customer);
        // Product is expected to be the last fixture, so its slice runs to the end of the text.
        var product = text[text.IndexOf("class AutoTestsMapperProduct : BaseAutoTestsMapper")..];
        // Unlike the Customer columns, title must be checked as nullable.
        Assert.Contains("var columnInfo = columns[@\"title\"];" + Environment.NewLine + "                columns.Remove(@\"title\");" + Environment.NewLine + "                Assert.IsTrue(columnInfo.IsNullable, columnsText);", product);
        Assert.Contains("Assert.AreEqual(250, columnInfo.MaxLength, columnsText);", product);
    }
}

public class SchemaFileErrorsTests
{
    /// <summary>
    /// The first case is cut-off XML, reported with the XmlException type name. The second is a
    /// well-formed model whose version is refused, reported with the reader's own message.
    /// </summary>
    [Theory]
    [InlineData("<Model Version=\"1.0.0.0\"", "System.Xml.XmlException")]
    [InlineData("<Model Version=\"2.0.0.0\" Description=\"\"><Mappers /></Model>", "Версия '2.0.0.0' не поддерживаеться.")]
    public void UnreadableSchemaGivesTheErrorTextInsteadOfAnException(string schemaText, string expected)
    {
        // A new folder is used for each case, and its path appears in the expected error text.
        var directory = Directory.CreateTempSubdirectory().FullName;
        var schemaPath = Path.Combine(directory, "DbMappers.Schema.xml");
        File.WriteAllText(schemaPath, schemaText);

        var texts = GeneratedSources.Run(schemaPath);

        // There is one output per generator, four in all, instead of the six that a valid
        // two-group schema gives.
        Assert.Equal(4, texts.Count);
        Assert.All(texts.Values, text => Assert.StartsWith("Ошибка чтения модели " + schemaPath, text));
        Assert.All(texts.Values, text => Assert.Contains(expected, text));
    }
}
