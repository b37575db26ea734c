/*
 * Produces the storage-specific mapper implementation sources. For each SchemaMappers in the
 * model, the Storage value selects the SqlServer or PostgreSql generator, and its code is added as
 * UTF-8 source. The hint name for each source is made by substituting the storage name for
 * _Storage_. BeginMapperImplement is the shared helper those generators use to open one mapper
 * class.
 */
using System;
using System.Text;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public class MappersImplementsCodeGenerator : IMappersCodeGenerator
    {
        /// <summary>
        /// Token replaced per storage in the hint name. For example, "Mappers._Storage_.g.cs" with
        /// PostgreSql becomes "Mappers.PostgreSql.g.cs".
        /// </summary>
        public static readonly string SchemaMapperStoragePlaceHolder = "_Storage_";

        /// <summary>
        /// An exception from DoGenerate ends the loop. Sources already added for earlier entries
        /// stay added, and the exception reaches the catch in BaseSourceGenerator.
        /// </summary>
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

            // Any storage other than SqlServer or PostgreSql reaches the InvalidOperationException
            // below.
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

            throw new InvalidOperationException($"Хранилище '{schemaMappers.Storage}' не поддерживается.");
        }

        /// <summary>
        /// Пишет начало класса маппера, который регистрирует реестр мапперов: поля и конструкторы в тех
        /// формах, в которых их вызывает реестр. Класс остаётся открытым: его закрывает вызывающий.
        /// </summary>
        /// <param name="mct">Текст кода.</param>
        /// <param name="schemaMapper">Схема маппера.</param>
        /// <param name="storagePrefix">Префикс типов хранилища (PostgreSql или SqlServer).</param>
        /// <param name="tableNameLiteral">Литерал имени таблицы схемы.</param>
        internal static void BeginMapperImplement(MapperCodeText mct, SchemaMapper schemaMapper, string storagePrefix, string tableNameLiteral)
        {
            var typeName = CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name);
            // For example, storagePrefix "PostgreSql" gives IPostgreSqlMapperSelectFilterFactory,
            // and BasePostgreSqlMapper<...> as the base class.
            var selectFilterFactoryTypeName = "I" + storagePrefix + "MapperSelectFilterFactory";

            mct.SummarySimple("Реализация маппера." + Environment.NewLine + schemaMapper.Description)
                .Line("[SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]")
                .Line("public partial class " + typeName + " : Base" + storagePrefix + "Mapper<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ">, " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name))
                .BeginScope()
                .Line("private readonly IMappersExceptionPolicy m_exceptionPolicy;")
                .Line("private readonly " + selectFilterFactoryTypeName + " m_selectFilterFactory;");
            // The table and sequence fields, and the second constructor, are written only when
            // IsOverrideTableName is set.
            if (schemaMapper.IsOverrideTableName)
            {
                mct.Line("private readonly string m_tableName;")
                    .Line("private readonly string? m_sequenceName;");
            }

            mct.Line()
                .Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, " + selectFilterFactoryTypeName + " selectFilterFactory)")
                .BeginScope()
                .Line("m_exceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));")
                .Line("m_selectFilterFactory = selectFilterFactory ?? throw new ArgumentNullException(nameof(selectFilterFactory));");
            if (schemaMapper.IsOverrideTableName)
            {
                // Seeding m_tableName with the schema literal lets the second constructor fall
                // back to it through ??. This constructor leaves m_sequenceName at its default.
                mct.Line("m_tableName = " + tableNameLiteral + ";");
            }

            mct.EndScope()
                .Line();

            // The registry passes null for both overrides, which keeps the schema's names.
            if (schemaMapper.IsOverrideTableName)
            {
                // Chains to the first constructor, so the null checks and the literal table name
                // apply before the overrides. A null tableName keeps the literal, while
                // sequenceName is stored as passed, null included.
                mct.Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, " + selectFilterFactoryTypeName + " selectFilterFactory, string? tableName, string? sequenceName)")
                    .Line("    : this(exceptionPolicy, selectFilterFactory)")
                    .BeginScope()
                    .Line("m_tableName = tableName ?? m_tableName;")
                    .Line("m_sequenceName = sequenceName;")
                    .EndScope()
                    .Line();
            }
        }
    }
}
