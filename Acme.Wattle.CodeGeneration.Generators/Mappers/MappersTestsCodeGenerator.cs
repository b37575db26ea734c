/*
 * For each mapper in the schema model, builds test source for its storage kind and adds it to the
 * compilation, naming the file by putting the storage into the given file name. DoGenerate picks
 * the SQL Server or PostgreSQL test generator.
 */
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using System;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public class MappersTestsCodeGenerator : IMappersCodeGenerator
    {
        /// <summary>
        /// Generate replaces every occurrence of this token with the storage's text, so
        /// "Mappers_Storage_.cs" with storage SqlServer becomes "MappersSqlServer.cs".
        /// </summary>
        public static readonly string SchemaMapperStoragePlaceHolder = "_Storage_";

        public void Generate(SourceProductionContext context, string fileName, SchemaModel schemaModel)
        {
            foreach (SchemaMappers mapper in schemaModel.Mappers)
            {
                string code = DoGenerate(mapper);
                // Hint names given to AddSource within one run must differ, and here only the
                // storage text sets them apart.
                context.AddSource(fileName.Replace(SchemaMapperStoragePlaceHolder, mapper.Storage.ToString()), SourceText.From(code, Encoding.UTF8));
            }
        }

        private string DoGenerate(SchemaMappers schemaMappers)
        {
            // A null entry in Mappers stops generation for the whole schema, including sources not
            // yet added.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            if (schemaMappers.Storage == Common.SchemaMapperStorage.SqlServer)
            {
                var generator = new SqlServerMappersTestsCodeGenerator();
                return generator.Generate(schemaMappers);
            }
            else if (schemaMappers.Storage == Common.SchemaMapperStorage.PostgreSql)
            {
                var generator = new PostgreSqlMappersTestsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            // Any storage kind other than SqlServer or PostgreSql ends here, which stops generation with
            // an error.
            throw new InvalidOperationException($"Хранилище '{schemaMappers.Storage}' не поддерживается.");
        }
    }
}
