namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля таблицы PostgreSql, используемые при построении схемы отображения данных.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperFieldStoragePostgreSql : BaseSchemaMapperFieldStorage {

        /// <summary>
        /// Возвращает или задает имя поля в таблице.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает признак допустимости null.
        /// </summary>
        public bool IsNull;

        /// <summary>
        /// Возвращает или задает тип поля в базе данных.
        /// </summary>
        public LocalNpgsqlDbType Type;

        /// <summary>
        /// Возвращает или задает размер поля.
        /// </summary>
        public int? Size;

        /// <summary>
        /// Возвращает или задает признак имени в кавычках.
        /// </summary>
        public bool IsQuotedName;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperFieldStoragePostgreSql(SchemaMapperFieldStoragePostgreSql schema)
            : this() {
            // Every member is a value type, nullable value or string, so a member-wise copy gives
            // a fully independent object.
            this.Name = schema.Name;
            this.IsNull = schema.IsNull;
            this.Type = schema.Type;
            this.Size = schema.Size;
            this.IsQuotedName = schema.IsQuotedName;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperFieldStoragePostgreSql"/>.
        /// </summary>
        public SchemaMapperFieldStoragePostgreSql() {
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public override void ToXml(XElement node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            // Name is the only member that can be null and is required, so it is checked before
            // anything is written.
            if (this.Name == null) {
                throw new InvalidOperationException("Не определено поле 'Name' объекта '" + this.GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsNull, this.IsNull));
            // The type goes through EnumToString, and FromXml reads it back with ReadEnum, so both
            // sides must agree on the enum text form.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.EnumToString(this.Type)));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
            // Size is optional: absent means null on load, and it is written with the invariant
            // culture so the number does not depend on the thread culture.
            if (this.Size != null) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Size, this.Size.Value.ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperFieldStoragePostgreSql FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperFieldStoragePostgreSql();

            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.IsNull = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsNull));
            result.Type = XmlReadHelpers.ReadEnum<LocalNpgsqlDbType>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.Size, out XAttribute sizeAttribute)) {
                result.Size = XmlReadHelpers.ReadInt32(sizeAttribute);
            }
            // A missing IsQuotedName loads as false, the default for bool, although ToXml always
            // writes it.
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out XAttribute isQuotedNameAttribute)) {
                result.IsQuotedName = XmlReadHelpers.ReadBool(isQuotedNameAttribute);
            }
            return result;
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperFieldStoragePostgreSql Clone() {
            return (SchemaMapperFieldStoragePostgreSql)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperFieldStorage DoClone() {
            return new SchemaMapperFieldStoragePostgreSql(this);
        }
    }
}
