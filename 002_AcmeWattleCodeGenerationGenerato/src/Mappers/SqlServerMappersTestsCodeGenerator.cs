using System;
using Acme.Wattle.CodeGeneration.Generators.Schem;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public class SqlServerMappersTestsCodeGenerator
    {
        // TODO(sqlserver-tests)
        public string Generate(SchemaMappers schemaMappers) => throw new NotImplementedException();
    }
}
