namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля доступности записи.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperAvailableField : ICloneable {

        /// <summary>
        /// Возвращает или задает имя поля.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает описание поля.
        /// </summary>
        public string Description;

        /// <summary>
        /// Возвращает или задает тип свойства объекта.
        /// </summary>
        public Type Type;

        /// <summary>
        /// Возвращает или задает свойства хранилища поля.
        /// </summary>
        public BaseSchemaMapperAvailableFieldStorage Storage;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperAvailableField(SchemaMapperAvailableField schema)
            : this() {
            this.Name = schema.Name;
            this.Description = schema.Description;
            this.Type = schema.Type;
            this.Storage = (BaseSchemaMapperAvailableFieldStorage)((ICloneable)schema.Storage).Clone();
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperAvailableField"/>.
        /// </summary>
        public SchemaMapperAvailableField() {
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperAvailableField Clone() {
            return (SchemaMapperAvailableField)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapperAvailableField(this);
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            if(this.Name == null) {
                throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            if(this.Type == null) {
                throw new InvalidOperationException("Не определено поле 'Type' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(this.Type)));
            if(this.Description == null) {
                throw new InvalidOperationException("Не определено поле 'Description' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, this.Description));
            if(this.Storage == null) {
                throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
            }
            XElement nodeStorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
            node.Add(nodeStorage);
            this.Storage.ToXml(nodeStorage);
        }

        /// <summary>
        /// Считывает данные поля из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static SchemaMapperAvailableField FromXml(XElement node, SchemaMapperStorage storage) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperAvailableField();
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.Type = CodeGeneratorHelpers.ReadType(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            result.Description = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Description).Value;
            result.Storage = BaseSchemaMapperAvailableFieldStorage.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage), storage);
            return result;
        }
    }
}
