namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Data;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства идентити в таблице Sql Server.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperIdentityFieldStorageSqlServer : BaseSchemaMapperIdentityFieldStorage {

        /// <summary>
        /// Возвращает или задает имя поля в таблице.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает тип поля в базе данных.
        /// </summary>
        public SqlDbType Type;

        /// <summary>
        /// Возвращает или задает название последовательности или null, если её нет.
        /// </summary>
        public string SequenceName;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperIdentityFieldStorageSqlServer(SchemaMapperIdentityFieldStorageSqlServer schema)
            : this() {
            this.Name = schema.Name;
            this.Type = schema.Type;
            this.SequenceName = schema.SequenceName;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperIdentityFieldStorageSqlServer"/>.
        /// </summary>
        public SchemaMapperIdentityFieldStorageSqlServer() {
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
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, this.Type));
            if(this.SequenceName != null) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.SequenceName, this.SequenceName));
            }
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperIdentityFieldStorageSqlServer FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperIdentityFieldStorageSqlServer();
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.Type = XmlReadHelpers.ReadEnum<SqlDbType>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.SequenceName, out XAttribute sequenceNameAttribute)) {
                result.SequenceName = sequenceNameAttribute.Value;
            }
            return result;
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperIdentityFieldStorage DoClone() {
            return new SchemaMapperIdentityFieldStorageSqlServer(this);
        }
    }
}
