/*
 * Declares one operation that emits mapper source for a given schema model through a Roslyn
 * source-production context.
 */
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public interface IMappersCodeGenerator
    {
        void Generate(SourceProductionContext context, string fileName, SchemaModel schemaModel);
    }
}
