using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий доступный атрибут сформированный по средствам объединения (PostgreSQL).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SchemaMapperFieldPostgreSqlAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperFieldPostgreSqlAttribute()
        {
            // Created once; this attribute targets fields only, not properties.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации атрибута.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает признак необходимости заключать название объекта в кавычки.
        /// </summary>
        public bool IsQuotedName
        {
            // Reading always throws; the value lives in Configuration.IsQuotedName, whose HasValue
            // shows whether it was given.
            get { throw new NotSupportedException(); }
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
                // Starts unset, so quoting stays unspecified unless named explicitly.
                IsQuotedName = new OptionalValue<bool>();
            }

            /// <summary>
            /// Возвращает признак необходимости заключать название объекта в кавычки.
            /// </summary>
            public OptionalValue<bool> IsQuotedName { get; }
        }
    }
}
