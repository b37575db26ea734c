using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий доступный атрибут сформированный по средствам объединения (PostgreSQL).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperAvailableFieldPostgreSqlAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperAvailableFieldPostgreSqlAttribute()
        {
            // Created once per attribute instance; the IsQuotedName setter writes into it.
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
            // Write-only in practice: reading throws, and the value is read from
            // Configuration.IsQuotedName instead.
            get { throw new NotSupportedException(); }
            // An explicit false is recorded as given, unlike simply omitting the argument.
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
                // Starts unset, so an attribute with no arguments leaves quoting unspecified.
                IsQuotedName = new OptionalValue<bool>();
            }

            /// <summary>
            /// Возвращает признак необходимости заключать название объекта в кавычки.
            /// </summary>
            public OptionalValue<bool> IsQuotedName { get; }
        }
    }
}
