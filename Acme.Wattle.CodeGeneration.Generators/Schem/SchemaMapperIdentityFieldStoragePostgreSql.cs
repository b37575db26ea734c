namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;
    using Acme.Wattle.Primitives.ComplexIdentity;

    /// <summary>
    /// Описывает свойства идентити в таблице PostgreSql.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperIdentityFieldStoragePostgreSql : BaseSchemaMapperIdentityFieldStorage {

        /// <summary>
        /// Возвращает или задает имя поля в таблице.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает тип поля в базе данных.
        /// </summary>
        public LocalNpgsqlDbType Type;

        /// <summary>
        /// Возвращает или задает название последовательности или null, если её нет.
        /// </summary>
        public string SequenceName;

        /// <summary>
        /// Возвращает или задает признак имени в кавычках.
        /// </summary>
        public bool IsQuotedName;

        /// <summary>
        /// Возвращает или задает секции партиционирования или null, если их нет.
        /// </summary>
        public PartitionsInfo Partitions;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperIdentityFieldStoragePostgreSql(SchemaMapperIdentityFieldStoragePostgreSql schema)
            : this() {
            this.Name = schema.Name;
            this.Type = schema.Type;
            this.SequenceName = schema.SequenceName;
            this.IsQuotedName = schema.IsQuotedName;
            this.Partitions = schema.Partitions == null ? null : new PartitionsInfo {
                Level = schema.Partitions.Level,
                PartitionsExpandInterface = schema.Partitions.PartitionsExpandInterface
            };
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>.
        /// </summary>
        public SchemaMapperIdentityFieldStoragePostgreSql() {
        }

        /// <summary>
        /// Сохраняет данные в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public override void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            if(this.Name == null) {
                throw new InvalidOperationException("Не определено поле 'Name' объекта '" + this.GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.EnumToString(this.Type)));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
            if(this.SequenceName != null) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.SequenceName, this.SequenceName));
            }
            if(this.Partitions != null) {
                node.Add(new XElement(XmlElementsSchemaModel.Nodes.Partitions,
                    new XAttribute(XmlElementsSchemaModel.Attributes.Level, this.Partitions.Level),
                    new XAttribute(XmlElementsSchemaModel.Attributes.PartitionsExpandInterface, this.Partitions.PartitionsExpandInterface)));
            }
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperIdentityFieldStoragePostgreSql FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperIdentityFieldStoragePostgreSql();
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.Type = XmlReadHelpers.ReadEnum<LocalNpgsqlDbType>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out XAttribute isQuotedNameAttribute)) {
                result.IsQuotedName = XmlReadHelpers.ReadBool(isQuotedNameAttribute);
            }
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.SequenceName, out XAttribute sequenceNameAttribute)) {
                result.SequenceName = sequenceNameAttribute.Value;
            }
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Partitions, out XElement nodePartitions)) {
                result.Partitions = new PartitionsInfo {
                    Level = XmlReadHelpers.ReadEnum<Level>(XmlReadHelpers.ReadAttribute(nodePartitions, XmlElementsSchemaModel.Attributes.Level)),
                    PartitionsExpandInterface = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(nodePartitions, XmlElementsSchemaModel.Attributes.PartitionsExpandInterface))
                };
            }
            return result;
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperIdentityFieldStorage DoClone() {
            return new SchemaMapperIdentityFieldStoragePostgreSql(this);
        }

        /// <summary>
        /// Описывает секции партиционирования.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class PartitionsInfo {

            /// <summary>
            /// Возвращает или задает количество уровней секций партиционирования.
            /// </summary>
            public Level Level;

            /// <summary>
            /// Возвращает или задает признак необходимости расширить интерфейс в секции партиционирования.
            /// </summary>
            public bool PartitionsExpandInterface;
        }
    }
}
