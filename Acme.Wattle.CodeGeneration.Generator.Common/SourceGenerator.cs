/*
 * Registers a Roslyn source generator; all behavior comes from the base class, given
 * MappersCommonCodeGenerator and the name "DbMappers.Common.Generated.cs".
 */
using Acme.Wattle.CodeGeneration.Generators.Mappers;
using Microsoft.CodeAnalysis;

namespace Acme.Wattle.CodeGeneration.Generator.Common
{
    /// <summary>
    /// This attribute lets the compiler find and run this class as a source generator.
    /// </summary>
    [Generator]
    public class SourceGenerator : BaseSourceGenerator<MappersCommonCodeGenerator>
    {
        public SourceGenerator() : base("DbMappers.Common.Generated.cs")
        {
        }
    }
}
