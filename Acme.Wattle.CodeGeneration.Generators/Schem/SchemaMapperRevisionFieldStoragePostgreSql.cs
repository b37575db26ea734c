namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля ревизии в таблице PostgreSql.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperRevisionFieldStoragePostgreSql : BaseSchemaMapperRevisionFieldStorage {

        /// <summary>
        /// Возвращает или задает имя поля в таблице.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает признак имени в кавычках.
        /// </summary>
        public bool IsQuotedName;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperRevisionFieldStoragePostgreSql(SchemaMapperRevisionFieldStoragePostgreSql schema)
            : this() {
            this.Name = schema.Name;
            this.IsQuotedName = schema.IsQuotedName;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperRevisionFieldStoragePostgreSql"/>.
        /// </summary>
        public SchemaMapperRevisionFieldStoragePostgreSql() {
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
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
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperRevisionFieldStoragePostgreSql FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperRevisionFieldStoragePostgreSql();
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out XAttribute isQuotedNameAttribute)) {
                result.IsQuotedName = XmlReadHelpers.ReadBool(isQuotedNameAttribute);
            }
            return result;
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperRevisionFieldStorage DoClone() {
            return new SchemaMapperRevisionFieldStoragePostgreSql(this);
        }
    }
}
