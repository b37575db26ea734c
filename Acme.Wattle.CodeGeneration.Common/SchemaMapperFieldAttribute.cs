using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий поле объекта схемы данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SchemaMapperFieldAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="type">Тип.</param>
        public SchemaMapperFieldAttribute(Type type)
        {
            // The type is mandatory; the generic form supplies it through typeof.
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            // Type is set once here, through the protected internal setter; every other option
            // stays unset until a named argument assigns it.
            Configuration = new ConfigurationSettings() { Type = type };
        }

        /// <summary>
        /// Возвращает или задает параметры конфигурации.
        /// </summary>
        public ConfigurationSettings Configuration { get; }

        /// <summary>
        /// Возвращает или задает идентификатор поля схемы данных.
        /// </summary>
        public Guid Id
        {
            get { throw new NotSupportedException(); }
            // Reading throws; the value is read through Configuration.Id. Note that a Guid-typed
            // property cannot be given as a named argument in attribute syntax.
            set { Configuration.Id.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости определить в порядке сортировки.
        /// </summary>
        public bool Order
        {
            get { throw new NotSupportedException(); }
            // Any assignment, including false, counts as given in Configuration.Order.
            set { Configuration.Order.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости определить в условии выборке.
        /// </summary>
        public bool Where
        {
            get { throw new NotSupportedException(); }
            set { Configuration.Where.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости определить в условии для обновления данных.
        /// </summary>
        public bool UpdateKey
        {
            get { throw new NotSupportedException(); }
            // Records whether the field takes part in the update condition; leaving it out differs
            // from an explicit false.
            set { Configuration.UpdateKey.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название поля объекта.
        /// </summary>
        public string Name
        {
            get { throw new NotSupportedException(); }
            set { Configuration.Name.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает описание поля.
        /// </summary>
        public string Description
        {
            get { throw new NotSupportedException(); }
            set { Configuration.Description.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости скрывать значение, если оно вернется из БД.
        /// </summary>
        public bool UseHide
        {
            get { throw new NotSupportedException(); }
            set { Configuration.UseHide.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости не использовать ключевое слово new при парсинге методом Get.
        /// </summary>
        public bool NotUseNew
        {
            get { throw new NotSupportedException(); }
            set { Configuration.NotUseNew.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает набор данных обновлений.
        /// </summary>
        public SchemaMapperFieldUpdateMode UpdateMode
        {
            get { throw new NotSupportedException(); }
            // Any SchemaMapperFieldUpdateMode value is stored, including undeclared numeric ones;
            // no check is made.
            set { Configuration.UpdateMode.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости значение может быть null в БД.
        /// </summary>
        public bool DbIsNull
        {
            get { throw new NotSupportedException(); }
            // DbIsNull and IsNullableType are recorded separately, so the database and schema
            // nullability can differ.
            set { Configuration.DbIsNull.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает признак необходимости значение может быть null в схеме.
        /// </summary>
        public bool IsNullableType
        {
            get { throw new NotSupportedException(); }
            set { Configuration.IsNullableType.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает размер в БД.
        /// </summary>
        public int DbSize
        {
            get { throw new NotSupportedException(); }
            // Zero and negative sizes are stored as given; there is no range check.
            set { Configuration.DbSize.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название колонки таблицы БД.
        /// </summary>
        public string DbColumnName
        {
            get { throw new NotSupportedException(); }
            set { Configuration.DbColumnName.Value = value; }
        }
        /// <summary>
        /// Возвращает или задает название типа колонки таблицы БД.
        /// </summary>
        public string DbColumnTypeName
        {
            get { throw new NotSupportedException(); }
            set { Configuration.DbColumnTypeName.Value = value; }
        }

        /// <summary>
        /// Конфигурация настроек поля.
        /// </summary>
        public class ConfigurationSettings
        {
            /// <summary>
            /// Инициализирует новый экземпляр класса.
            /// </summary>
            protected internal ConfigurationSettings()
            {
                // All options start unset; only named arguments written on the attribute become
                // HasValue.
                Id = new OptionalValue<Guid>();
                Order = new OptionalValue<bool>();
                Where = new OptionalValue<bool>();
                UpdateKey = new OptionalValue<bool>();

                Name = new OptionalValue<string>();
                Description = new OptionalValue<string>();
                UseHide = new OptionalValue<bool>();
                NotUseNew = new OptionalValue<bool>();
                UpdateMode = new OptionalValue<SchemaMapperFieldUpdateMode>();
                DbIsNull = new OptionalValue<bool>();
                DbSize = new OptionalValue<int>();
                DbColumnName = new OptionalValue<string>();
                DbColumnTypeName = new OptionalValue<string>();
                IsNullableType = new OptionalValue<bool>();
            }

            /// <summary>
            /// Возвращает или задает тип объекта.
            /// </summary>
            public Type Type { get; protected internal set; }
            /// <summary>
            /// Возвращает признак необходимости значение может быть null в схеме.
            /// </summary>
            public OptionalValue<bool> IsNullableType { get; }
            /// <summary>
            /// Возвращает идентификатор поля схемы данных.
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
            /// Возвращает признак необходимости определить в условии для обновления данных.
            /// </summary>
            public OptionalValue<bool> UpdateKey { get; }
            /// <summary>
            /// Возвращает название поля объекта.
            /// </summary>
            public OptionalValue<string> Name { get; }
            /// <summary>
            /// Возвращает описание поля.
            /// </summary>
            public OptionalValue<string> Description { get; }
            /// <summary>
            /// Возвращает признак необходимости скрывать значение, если оно вернется из БД.
            /// </summary>
            public OptionalValue<bool> UseHide { get; }
            /// <summary>
            /// Возвращает признак необходимости не использовать ключевое слово new при парсинге методом Get.
            /// </summary>
            public OptionalValue<bool> NotUseNew { get; }
            /// <summary>
            /// Возвращает набор данных обновлений.
            /// </summary>
            public OptionalValue<SchemaMapperFieldUpdateMode> UpdateMode { get; }

            /// <summary>
            /// Возвращает признак необходимости значение может быть null в БД.
            /// </summary>
            public OptionalValue<bool> DbIsNull { get; }
            /// <summary>
            /// Возвращает размер в БД.
            /// </summary>
            public OptionalValue<int> DbSize { get; }
            /// <summary>
            /// Возвращает название колонки таблицы БД.
            /// </summary>
            public OptionalValue<string> DbColumnName { get; }
            /// <summary>
            /// Возвращает название типа колонки таблицы БД.
            /// </summary>
            public OptionalValue<string> DbColumnTypeName { get; }
        }
    }

    /// <summary>
    /// Атрибут, определяющий поле объекта схемы данных.
    /// </summary>
    /// <typeparam name="TType">Тип.</typeparam>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SchemaMapperFieldAttribute<TType> : SchemaMapperFieldAttribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public SchemaMapperFieldAttribute() : base(typeof(TType))
        {
        }
    }
}
