using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий корневой объект схемы данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMapperAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperAttribute()
        {
            // The settings object is created once per attribute and never replaced; the
            // named-argument setters below write into it.
            Configuration = new ConfigurationSettings();
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации объекта.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает признак удаления.
        /// </summary>
        public SchemaMapperDeleteMode DeleteMode
        {
            // Reading any of these properties always throws. They exist only so the attribute can
            // take named arguments; readers go through Configuration, where HasValue shows whether
            // the argument was given.
            get { throw new NotSupportedException(); }
            // Assigning marks DeleteMode as given, so an explicit Disabled can be told apart from
            // leaving it out.
            set { Configuration.DeleteMode.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает идентификатор схемы данных.
        /// </summary>
        public string MapperId
        {
            // The identifier is taken as a string because a Guid cannot be an attribute argument.
            get { throw new NotSupportedException(); }
            // The string is parsed here, so a malformed value throws when the attribute is
            // constructed (at reflection time), not when the declaring code is compiled.
            set { Configuration.MapperId.Value = new Guid(value); }
        }
        /// <summary>
        /// Возвращает или задает название объекта схемы данных.
        /// </summary>
        public string Name
        {
            get { throw new NotSupportedException(); }
            // A null name still counts as given, because OptionalValue marks any assignment as
            // set.
            set { Configuration.Name.Value = value; }
        }
        /// <summary>
        /// Возвращает описание объекта схемы данных.
        /// </summary>
        public string Description
        {
            get { throw new NotSupportedException(); }
            set { Configuration.Description.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает максимальное количество загружаемых данных.
        /// </summary>
        public int MaxPageSize
        {
            get { throw new NotSupportedException(); }
            // Any int is accepted here, including zero and negative values; no range check is
            // made.
            set { Configuration.MaxPageSize.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости кэширования.
        /// </summary>
        public bool IsCached
        {
            get { throw new NotSupportedException(); }
            // An explicit false is kept as given, distinct from not specifying caching at all.
            set { Configuration.IsCached.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости обновлять кэш при загрузке из перечислителя.
        /// </summary>
        public bool UpdateCacheOnEnumerator
        {
            get { throw new NotSupportedException(); }
            set { Configuration.UpdateCacheOnEnumerator.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости подготавливать команды загрузки.
        /// </summary>
        public bool IsPrepared
        {
            get { throw new NotSupportedException(); }
            set { Configuration.IsPrepared.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости переопределять название таблицы.
        /// </summary>
        public bool IsOverrideTableName
        {
            get { throw new NotSupportedException(); }
            set { Configuration.IsOverrideTableName.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название таблицы в базе данных.
        /// </summary>
        public string DbTableName
        {
            get { throw new NotSupportedException(); }
            // A given table name is stored whether or not IsOverrideTableName is also set; the two
            // are recorded independently.
            set { Configuration.DbTableName.Value = value; }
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
                // Every option starts unset; only the named arguments written on the attribute
                // become HasValue.
                DeleteMode = new OptionalValue<SchemaMapperDeleteMode>();
                MapperId = new OptionalValue<Guid>();
                Name = new OptionalValue<string>();
                Description = new OptionalValue<string>();
                MaxPageSize = new OptionalValue<int>();
                IsCached = new OptionalValue<bool>();
                UpdateCacheOnEnumerator = new OptionalValue<bool>();
                IsPrepared = new OptionalValue<bool>();
                IsOverrideTableName = new OptionalValue<bool>();
                DbTableName = new OptionalValue<string>();
            }

            /// <summary>
            /// Возвращает признак удаления.
            /// </summary>
            public OptionalValue<SchemaMapperDeleteMode> DeleteMode { get; }
            /// <summary>
            /// Возвращает идентификатор схемы данных.
            /// </summary>
            public OptionalValue<Guid> MapperId { get; }
            /// <summary>
            /// Возвращает название объекта схемы данных.
            /// </summary>
            public OptionalValue<string> Name { get; }
            /// <summary>
            /// Возвращает описание объекта схемы данных.
            /// </summary>
            public OptionalValue<string> Description { get; }
            /// <summary>
            /// Возвращает максимальное количество загружаемых данных.
            /// </summary>
            public OptionalValue<int> MaxPageSize { get; }
            /// <summary>
            /// Возвращает признак необходимости кэширования.
            /// </summary>
            public OptionalValue<bool> IsCached { get; }
            /// <summary>
            /// Возвращает признак необходимости обновлять кэш при загрузке из перечислителя.
            /// </summary>
            public OptionalValue<bool> UpdateCacheOnEnumerator { get; }
            /// <summary>
            /// Возвращает признак необходимости подготавливать команды загрузки.
            /// </summary>
            public OptionalValue<bool> IsPrepared { get; }
            /// <summary>
            /// Возвращает признак необходимости переопределять название таблицы.
            /// </summary>
            public OptionalValue<bool> IsOverrideTableName { get; }
            /// <summary>
            /// Возвращает название таблицы в базе данных.
            /// </summary>
            public OptionalValue<string> DbTableName { get; }
        }
    }
}
