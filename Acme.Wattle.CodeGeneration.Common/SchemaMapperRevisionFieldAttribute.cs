using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий поле, отвечающее за ревизию объекта.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperRevisionFieldAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperRevisionFieldAttribute()
        {
            // Created once; the named-argument setters write into it.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации атрибута.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает название объекта.
        /// </summary>
        public string Name
        {
            // Reading throws; read Configuration.Name instead.
            get { throw new NotSupportedException(); }
            set { Configuration.Name.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости использовать номер версии объекта вместо отметки времени.
        /// </summary>
        public bool IsVersion
        {
            get { throw new NotSupportedException(); }
            // An explicit false is kept distinct from omitting the option, so a reader can apply
            // its own default when HasValue is false.
            set { Configuration.IsVersion.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает имя колонки таблицы БД.
        /// </summary>
        public string DbColumnName
        {
            get { throw new NotSupportedException(); }
            // Null is accepted and still counts as given.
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
                // Every option starts unset.
                Name = new OptionalValue<string>();
                IsVersion = new OptionalValue<bool>();
                DbColumnName = new OptionalValue<string>();
            }

            /// <summary>
            /// Возвращает название объекта.
            /// </summary>
            public OptionalValue<string> Name { get; }
            /// <summary>
            /// Возвращает признак необходимости использовать номер версии объекта вместо отметки времени.
            /// </summary>
            public OptionalValue<bool> IsVersion { get; }
            /// <summary>
            /// Возвращает имя колонки таблицы БД.
            /// </summary>
            public OptionalValue<string> DbColumnName { get; }
        }
    }
}
