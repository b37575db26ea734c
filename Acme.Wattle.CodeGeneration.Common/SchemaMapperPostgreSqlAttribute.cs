using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий схему данных PostgreSQL.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperPostgreSqlAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperPostgreSqlAttribute()
        {
            // Created once; the four setters write into it.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации атрибута.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты упакованного состояния данных получаемого командой New и Get.
        /// </summary>
        public bool IsGenerateMapperTestsNewGet
        {
            // Reading always throws; the generator reads Configuration, where HasValue separates
            // an explicit false from an omitted option.
            get { throw new NotSupportedException(); }
            set { Configuration.IsGenerateMapperTestsNewGet.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты упакованного состояния данных получаемого командой BulkInsert.
        /// </summary>
        public bool IsGenerateMapperTestsBulkInsert
        {
            get { throw new NotSupportedException(); }
            // An explicit false is recorded as given and differs from leaving the option out.
            set { Configuration.IsGenerateMapperTestsBulkInsert.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты упакованного состояния данных получаемого командой GetNextId.
        /// </summary>
        public bool IsGenerateMapperTestsGetNextId
        {
            get { throw new NotSupportedException(); }
            set { Configuration.IsGenerateMapperTestsGetNextId.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости именовать все сущности объекта с кавычками.
        /// </summary>
        public bool IsQuotedName
        {
            get { throw new NotSupportedException(); }
            // An object-wide quoting flag, stored separately from the per-field and per-identity
            // IsQuotedName options.
            set { Configuration.IsQuotedName.Value = value; }
        }

        /// <summary>
        /// Конфигурация настроек атрибута.
        /// </summary>
        public class ConfigurationSettings
        {
            /// <summary>
            /// Инициализирует новый экземпляр класса.
            /// </summary>
            protected internal ConfigurationSettings()
            {
                // All options start unset.
                IsGenerateMapperTestsNewGet = new OptionalValue<bool>();
                IsGenerateMapperTestsBulkInsert = new OptionalValue<bool>();
                IsGenerateMapperTestsGetNextId = new OptionalValue<bool>();
                IsQuotedName = new OptionalValue<bool>();
            }

            /// <summary>
            /// Возвращает признак необходимости формировать тесты упакованного состояния данных получаемого командой New и Get.
            /// </summary>
            public OptionalValue<bool> IsGenerateMapperTestsNewGet { get; }
            /// <summary>
            /// Возвращает признак необходимости формировать тесты упакованного состояния данных получаемого командой BulkInsert.
            /// </summary>
            public OptionalValue<bool> IsGenerateMapperTestsBulkInsert { get; }
            /// <summary>
            /// Возвращает признак необходимости формировать тесты упакованного состояния данных получаемого командой GetNextId.
            /// </summary>
            public OptionalValue<bool> IsGenerateMapperTestsGetNextId { get; }
            /// <summary>
            /// Возвращает признак необходимости именовать все сущности объекта с кавычками.
            /// </summary>
            public OptionalValue<bool> IsQuotedName { get; }
        }
    }
}
