using System;
using System.Text;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Writes one implementation file per mapper group. The storage name replaces the _Storage_
    /// placeholder in the hint name, so two groups with the same storage would collide.
    /// </summary>
    public class MappersImplementsCodeGenerator : IMappersCodeGenerator
    {
        public static readonly string SchemaMapperStoragePlaceHolder = "_Storage_";

        public void Generate(SourceProductionContext context, string fileName, SchemaModel schemaModel)
        {
            foreach (SchemaMappers mapper in schemaModel.Mappers)
            {
                string code = DoGenerate(mapper);
                context.AddSource(fileName.Replace(SchemaMapperStoragePlaceHolder, mapper.Storage.ToString()), SourceText.From(code, Encoding.UTF8));
            }
        }

        private string DoGenerate(SchemaMappers schemaMappers)
        {
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            if (schemaMappers.Storage == SchemaMapperStorage.SqlServer)
            {
                var generator = new SqlServerMappersImplementsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            if (schemaMappers.Storage == SchemaMapperStorage.PostgreSql)
            {
                var generator = new PostgreSqlMappersImplementsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            // Only SqlServer and PostgreSql are supported; any other storage value makes
            // generation fail.
            throw new InvalidOperationException($"Хранилище '{schemaMappers.Storage}' не поддерживается.");
        }
    }
}
