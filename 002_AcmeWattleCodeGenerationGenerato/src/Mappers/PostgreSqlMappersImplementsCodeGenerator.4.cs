using System;
using System.Text;
using Acme.Wattle.CodeGeneration.Generators.Schem;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        private const string PlaceHolder = "%TableName%";
        private void GenerateMapperImplement(StringBuilder text, SchemaMapper schemaMapper) => throw new NotImplementedException();
    }
    public partial class SqlServerMappersImplementsCodeGenerator
    {
        private void GenerateMapperImplement(SchemaMapper schemaMapper) => throw new NotImplementedException();
    }
}
