/*
 * Registers a Roslyn source generator that runs the mappers-tests code generator through the
 * shared base class, with a fixed output file-name pattern.
 */
using Acme.Wattle.CodeGeneration.Generators.Mappers;
using Microsoft.CodeAnalysis;

namespace Acme.Wattle.CodeGeneration.Generator.Tests
{
    [Generator]
    public class SourceGenerator : BaseSourceGenerator<MappersTestsCodeGenerator>
    {

        /// <summary>
        /// The file name embeds the mappers-tests generator's placeholder constant, inserted as
        /// written by string interpolation.
        /// </summary>
        public SourceGenerator()
            : base($"DbMappers.Tests.{MappersTestsCodeGenerator.SchemaMapperStoragePlaceHolder}.Generated.cs")
        {

        }

    }
}
