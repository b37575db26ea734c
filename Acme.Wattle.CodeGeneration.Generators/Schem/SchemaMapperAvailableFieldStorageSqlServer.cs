namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля доступности в таблице Sql Server.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperAvailableFieldStorageSqlServer : BaseSchemaMapperAvailableFieldStorage {

        /// <summary>
        /// Возвращает или задает имя в базе данных.
        /// </summary>
        public string Name;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperAvailableFieldStorageSqlServer(SchemaMapperAvailableFieldStorageSqlServer schema)
            : this() {
            this.Name = schema.Name;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperAvailableFieldStorageSqlServer"/>.
        /// </summary>
        public SchemaMapperAvailableFieldStorageSqlServer() {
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
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperAvailableFieldStorageSqlServer FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            return new SchemaMapperAvailableFieldStorageSqlServer { Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value };
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperAvailableFieldStorage DoClone() {
            return new SchemaMapperAvailableFieldStorageSqlServer(this);
        }
    }
}
