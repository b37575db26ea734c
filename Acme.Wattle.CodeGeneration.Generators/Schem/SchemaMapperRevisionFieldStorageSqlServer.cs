namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля ревизии в таблице Sql Server.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperRevisionFieldStorageSqlServer : BaseSchemaMapperRevisionFieldStorage {

        /// <summary>
        /// Возвращает или задает имя в базе данных.
        /// </summary>
        public string Name;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperRevisionFieldStorageSqlServer(SchemaMapperRevisionFieldStorageSqlServer schema)
            : this() {
            this.Name = schema.Name;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperRevisionFieldStorageSqlServer"/>.
        /// </summary>
        public SchemaMapperRevisionFieldStorageSqlServer() {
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
        public static SchemaMapperRevisionFieldStorageSqlServer FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            return new SchemaMapperRevisionFieldStorageSqlServer { Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value };
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperRevisionFieldStorage DoClone() {
            return new SchemaMapperRevisionFieldStorageSqlServer(this);
        }
    }
}
