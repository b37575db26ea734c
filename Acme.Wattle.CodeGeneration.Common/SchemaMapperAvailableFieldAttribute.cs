using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий дополнительный доступный атрибут.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperAvailableFieldAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperAvailableFieldAttribute()
        {
            // Holds the settings the named-argument setters fill in; it is created once and then
            // only read.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации атрибута.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает название атрибута.
        /// </summary>
        public string Name
        {
            // Reading always throws; use Configuration.Name, whose HasValue tells whether the name
            // was written on the attribute.
            get { throw new NotSupportedException(); }
            set { Configuration.Name.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название колонки базы данных, где он находится.
        /// </summary>
        public string DbColumnName
        {
            get { throw new NotSupportedException(); }
            // Assigning records the column name as given, even when it is null.
            set { Configuration.DbColumnName.Value = value; }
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
                // Both options start unset, so a reader can fall back to its own defaults for
                // whatever was not written.
                Name = new OptionalValue<string>();
                DbColumnName = new OptionalValue<string>();
            }

            /// <summary>
            /// Возвращает название атрибута.
            /// </summary>
            public OptionalValue<string> Name { get; }
            /// <summary>
            /// Возвращает название колонки базы данных, где он находится.
            /// </summary>
            public OptionalValue<string> DbColumnName { get; }
        }
    }
}
