using System;
using Acme.Wattle.Primitives.ComplexIdentity;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий доступный атрибут сформированный по средствам объединения (PostgreSQL).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperIdentityFieldPostgreSqlAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperIdentityFieldPostgreSqlAttribute()
        {
            // Created once per attribute and filled by the setters below.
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
            // Reading throws; read Configuration.IsQuotedName instead.
            get { throw new NotSupportedException(); }
            set { Configuration.IsQuotedName.Value = value; }
        }

        /// <summary>
        /// Возвращает или задает признак необходимости опросить состояния базы и расширить интерфейс в секции партиционирования.
        /// </summary>
        public bool PartitionsExpandInterface
        {
            get { throw new NotSupportedException(); }
            // Records only whether the option was requested; this attribute does nothing else with
            // it.
            set { Configuration.PartitionsExpandInterface.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает количество уровней секций партиционирования.
        /// </summary>
        public Level PartitionsLevel
        {
            get { throw new NotSupportedException(); }
            // Level comes from the referenced ComplexIdentity namespace and is stored as assigned,
            // without a check.
            set { Configuration.PartitionsLevel.Value = value; }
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
                // All three options start unset, so the reader sees exactly which ones were
                // written.
                IsQuotedName = new OptionalValue<bool>();
                PartitionsExpandInterface = new OptionalValue<bool>();
                PartitionsLevel = new OptionalValue<Level>();
            }

            /// <summary>
            /// Возвращает признак необходимости заключать название объекта в кавычки.
            /// </summary>
            public OptionalValue<bool> IsQuotedName { get; }
            /// <summary>
            /// Возвращает количество уровней секций партиционирования.
            /// </summary>
            public OptionalValue<Level> PartitionsLevel { get; }
            /// <summary>
            /// Возвращает признак необходимости опросить состояния базы и расширить интерфейс в секции партиционирования.
            /// </summary>
            public OptionalValue<bool> PartitionsExpandInterface { get; }
        }
    }
}
