using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий уникальный идентификатор объекта схемы данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperIdentityFieldAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperIdentityFieldAttribute()
        {
            // Holds the options written as named arguments; it is created once and never replaced.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации объекта.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает идентификатор схемы данных.
        /// </summary>
        public Guid Id
        {
            get { throw new NotSupportedException(); }
            // A Guid-typed named argument cannot be written in attribute syntax, so this is
            // reachable only through code that assigns it directly.
            set { Configuration.Id.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости определить в порядке сортировки.
        /// </summary>
        public bool Order
        {
            get { throw new NotSupportedException(); }
            set { Configuration.Order.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости определить в условии выборке.
        /// </summary>
        public bool Where
        {
            get { throw new NotSupportedException(); }
            // As with Order, an explicit false is kept distinct from leaving the option out.
            set { Configuration.Where.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название последовательности данных в базе данных.
        /// </summary>
        public string DbSequenceName
        {
            get { throw new NotSupportedException(); }
            // The sequence name is stored without validation; null still counts as given.
            set { Configuration.DbSequenceName.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает имя колонки таблицы БД.
        /// </summary>
        public string DbColumnName
        {
            get { throw new NotSupportedException(); }
            set { Configuration.DbColumnName.Value = value; }
        }

        /// <summary>
        /// Конфигурация настроек объекта.
        /// </summary>
        public class ConfigurationSettings
        {
            /// <summary>
            /// Инициализирует новый экземпляр класса.
            /// </summary>
            protected internal ConfigurationSettings()
            {
                // Every option begins unset, so an attribute with no arguments specifies nothing.
                Id = new OptionalValue<Guid>();
                Order = new OptionalValue<bool>();
                Where = new OptionalValue<bool>();
                DbSequenceName = new OptionalValue<string>();
                DbColumnName = new OptionalValue<string>();
            }

            /// <summary>
            /// Возвращает идентификатор схемы данных.
            /// </summary>
            public OptionalValue<Guid> Id { get; }
            /// <summary>
            /// Возвращает признак необходимости определить в порядке сортировки.
            /// </summary>
            public OptionalValue<bool> Order { get; }
            /// <summary>
            /// Возвращает признак необходимости определить в условии выборке.
            /// </summary>
            public OptionalValue<bool> Where { get; }
            /// <summary>
            /// Возвращает название последовательности данных в базе данных.
            /// </summary>
            public OptionalValue<string> DbSequenceName { get; }
            /// <summary>
            /// Возвращает имя колонки таблицы БД.
            /// </summary>
            public OptionalValue<string> DbColumnName { get; }
        }
    }
}
