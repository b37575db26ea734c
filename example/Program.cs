// Does the C# compiler's part as host: runs the four source generators through
// Roslyn's CSharpGeneratorDriver over a DbMappers.Schema.xml and writes every generated source
// into a folder. Without a schema path it first writes one from the attributed SampleSchema class.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Acme.Wattle.CodeGeneration.Example;

public static class Program
{
    public static int Main(string[] args)
    {
        var outputDirectory = Directory.CreateDirectory(args.Length > 1 ? args[1] : "out").FullName;
        var schemaPath = args.Length > 0 ? args[0] : Path.Combine(outputDirectory, "DbMappers.Schema.xml");
        if (args.Length == 0)
        {
            File.WriteAllText(schemaPath, SchemaModel.FromType(typeof(SampleSchema)).ToXml());
            Console.WriteLine($"schema: {schemaPath}");
        }

        var result = Run(schemaPath);
        foreach (var source in result.Results.SelectMany(r => r.GeneratedSources))
        {
            File.WriteAllText(Path.Combine(outputDirectory, source.HintName), source.SourceText.ToString());
            Console.WriteLine(source.HintName);
        }

        foreach (var diagnostic in result.Diagnostics)
        {
            Console.WriteLine(diagnostic);
        }

        return result.Diagnostics.IsEmpty ? 0 : 1;
    }

    /// <summary>
    /// Runs the Common, Interfaces, Implements and Tests generators over one schema file, as the
    /// compiler does for an AdditionalFiles item.
    /// </summary>
    public static GeneratorDriverRunResult Run(string schemaPath)
    {
        IIncrementalGenerator[] generators =
        [
            new Generator.Common.SourceGenerator(),
            new Generator.Interfaces.SourceGenerator(),
            new Generator.Implements.SourceGenerator(),
            new Generator.Tests.SourceGenerator(),
        ];
        GeneratorDriver driver = CSharpGeneratorDriver.Create(
            generators.Select(GeneratorExtensions.AsSourceGenerator),
            [new SchemaFile(Path.GetFullPath(schemaPath))]);
        return driver.RunGenerators(CSharpCompilation.Create("DbMappers")).GetRunResult();
    }

    private sealed class SchemaFile(string path) : AdditionalText
    {
        public override string Path { get; } = path;

        public override SourceText GetText(CancellationToken cancellationToken = default) => SourceText.From(File.ReadAllText(Path));
    }
}

/// <summary>
/// A small attributed schema: one PostgreSQL group with one mapper.
/// </summary>
[SchemaMappers(SchemaMapperStorage.PostgreSql, Namespace = "Acme.Wattle.Sample")]
public static class SampleSchema
{
    [SchemaMapper(MapperId = "2f6b1c3d-4e5a-4b6c-8d7e-9f0a1b2c3d4e", Name = "order", Description = "Заказ.", MaxPageSize = 500)]
    [SchemaMapperIdentityField(DbSequenceName = "%ObjectName%_seq")]
    [SchemaMapperRevisionField(IsVersion = true)]
    [SchemaMapperAlternateKey("Number", "Номер заказа")]
    public class Order
    {
        [SchemaMapperField<string>(Description = "Номер заказа.", DbSize = 20, Where = true)]
        [SchemaMapperFieldAlternateKey("Number", 0)]
        public string Number = "";

        [SchemaMapperField<decimal>(Description = "Сумма.")]
        public decimal Amount;
    }
}
