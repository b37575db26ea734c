namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using Acme.Wattle.CodeGeneration.Common;

    /// <summary>
    /// Построитель схемы маппера по атрибутам класса.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperBuilder {

        /// <summary>
        /// Возвращает имя таблицы: имя маппера подставляется в шаблон %ObjectName% имени хранилища.
        /// </summary>
        /// <param name="mapperName">Имя маппера.</param>
        /// <param name="storageName">Имя таблицы в хранилище (может содержать шаблон).</param>
        public static string BuildDbTableName(string mapperName, string storageName) {
            return Build(SchemaMapperConstants.ObjectNameTemplate, mapperName, storageName);
        }

        /// <summary>
        /// Возвращает имя колонки: имя поля подставляется в шаблон %FieldName% имени хранилища.
        /// </summary>
        /// <param name="fieldName">Имя поля.</param>
        /// <param name="storageName">Имя колонки в хранилище (может содержать шаблон).</param>
        public static string BuildDbColumnName(string fieldName, string storageName) {
            return Build(SchemaMapperConstants.FieldNameTemplate, fieldName, storageName);
        }

        /// <summary>
        /// Возвращает имя последовательности: имя маппера подставляется в шаблон %ObjectName%.
        /// </summary>
        /// <param name="mapperName">Имя маппера.</param>
        /// <param name="sequenceName">Имя последовательности (может содержать шаблон).</param>
        public static string BuildDbSequenceName(string mapperName, string sequenceName) {
            return Build(SchemaMapperConstants.ObjectNameTemplate, mapperName, sequenceName);
        }

        private static string Build(string template, string name, string storageName) {
            if(name == null) {
                throw new ArgumentNullException(nameof(name));
            }
            if(storageName == null) {
                throw new ArgumentNullException(nameof(storageName));
            }
            return storageName.Replace(template, name);
        }

        // TODO(builder): New, SetSchema, Configure, CreateSchema.
        public static SchemaMapperBuilder New() { throw new NotImplementedException(); }
        public SchemaMapperBuilder SetSchema(SchemaMapperStorage storage) { throw new NotImplementedException(); }
        public SchemaMapperBuilder Configure(Type type) { throw new NotImplementedException(); }
        public SchemaMapper CreateSchema(SchemaMapperStorage storage) { throw new NotImplementedException(); }
    }
}
