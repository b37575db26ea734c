using System;

namespace Acme.Wattle.CodeGeneration.Common
{

    /// <summary>
    /// Атрибут, определяющий поле, отвечающее за ревизию объекта (PostgreSQL).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperRevisionFieldPostgreSqlAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperRevisionFieldPostgreSqlAttribute()
        {
            // Created once and filled by IsQuotedName.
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
            // Reading always throws; the value is read from Configuration.IsQuotedName.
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
                // Starts unset, so quoting stays unspecified unless written on the attribute.
                IsQuotedName = new OptionalValue<bool>();
            }

            /// <summary>
            /// Возвращает признак необходимости заключать название объекта в кавычки.
            /// </summary>
            public OptionalValue<bool> IsQuotedName { get; }
        }
    }
}
