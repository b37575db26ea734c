/*
 * Roslyn source generator that runs MappersImplementsCodeGenerator through the shared base, with
 * an output file name containing the schema mapper placeholder.
 */
using Acme.Wattle.CodeGeneration.Generators.Mappers;

namespace Acme.Wattle.CodeGeneration.Generator.Implements
{
    [Microsoft.CodeAnalysis.Generator]
    public class SourceGenerator : BaseSourceGenerator<MappersImplementsCodeGenerator>
    {
        public SourceGenerator() : base($"DbMappers.Implements.{MappersImplementsCodeGenerator.SchemaMapperStoragePlaceHolder}.Generated.cs") {}
    }
}
