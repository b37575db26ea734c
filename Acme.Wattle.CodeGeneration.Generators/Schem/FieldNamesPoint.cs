namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;

    /// <summary>
    /// Имена поля PostgreSql, используемые в генерируемом коде: публичное поле, колонка в тексте SQL,
    /// параметр команды и переменная с индексом колонки в читателе.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class FieldNamesPoint {

        /// <summary>
        /// Возвращает имя публичного поля объекта.
        /// </summary>
        public readonly string PublicFieldName;

        /// <summary>
        /// Возвращает имя колонки так, как оно пишется в тексте SQL.
        /// </summary>
        public readonly string ColumnName;

        /// <summary>
        /// Возвращает имя параметра в тексте SQL и в параметре команды.
        /// </summary>
        public readonly string SqlParamName;

        /// <summary>
        /// Возвращает имя переменной с индексом колонки в читателе.
        /// </summary>
        public readonly string IndexReaderName;

        /// <summary>
        /// Инициализирует экземпляр <see cref="FieldNamesPoint"/> для поля.
        /// </summary>
        public FieldNamesPoint(SchemaMapperField field)
            : this(field.Name, ((SchemaMapperFieldStoragePostgreSql)field.Storage).Name, ((SchemaMapperFieldStoragePostgreSql)field.Storage).IsQuotedName) {
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="FieldNamesPoint"/> для идентити.
        /// </summary>
        public FieldNamesPoint(SchemaMapperIdentityField field)
            : this(field.Name, ((SchemaMapperIdentityFieldStoragePostgreSql)field.Storage).Name, ((SchemaMapperIdentityFieldStoragePostgreSql)field.Storage).IsQuotedName) {
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="FieldNamesPoint"/> для поля ревизии.
        /// </summary>
        public FieldNamesPoint(SchemaMapperRevisionField field)
            : this(field.Name, ((SchemaMapperRevisionFieldStoragePostgreSql)field.Storage).Name, ((SchemaMapperRevisionFieldStoragePostgreSql)field.Storage).IsQuotedName) {
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="FieldNamesPoint"/> для поля доступности.
        /// </summary>
        public FieldNamesPoint(SchemaMapperAvailableField field)
            : this(field.Name, ((SchemaMapperAvailableFieldStoragePostgreSql)field.Storage).Name, ((SchemaMapperAvailableFieldStoragePostgreSql)field.Storage).IsQuotedName) {
        }

        private FieldNamesPoint(string name, string storageName, bool isQuotedName) {
            this.PublicFieldName = CodeGeneratorHelpers.GetPublicFieldName(name);
            string columnName = SchemaMapperBuilder.BuildDbColumnName(name, storageName);
            this.ColumnName = isQuotedName ? CodeGeneratorHelpers.GetPostgreSqlColumnName(columnName) : columnName;
            this.SqlParamName = "@" + this.PublicFieldName;
            this.IndexReaderName = "index" + this.PublicFieldName;
        }
    }
}
