namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля для запросов.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperFieldQuery : ICloneable {

        /// <summary>
        /// Возвращает или задает признак использования поля в условии запроса.
        /// </summary>
        public bool Where;

        /// <summary>
        /// Возвращает или задает признак использования поля в сортировке запроса.
        /// </summary>
        public bool Order;

        /// <summary>
        /// Возвращает или задает идентификатор.
        /// </summary>
        public Guid Id;

        /// <summary>
        /// Возвращает или задает свойства хранилища для запросов.
        /// </summary>
        public BaseSchemaMapperFieldQueryStorage Storage;
        
        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperFieldQuery(SchemaMapperFieldQuery schema)
            : this() {
            this.Order = schema.Order;
            this.Where = schema.Where;
            this.Id = schema.Id;
            // Unlike the field storage copy, a null Storage is allowed here and stays null,
            // because Storage for queries is optional both in ToXml and in FromXml.
            this.Storage = (BaseSchemaMapperFieldQueryStorage)((ICloneable)schema.Storage)?.Clone();
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperFieldQuery"/>.
        /// </summary>
        public SchemaMapperFieldQuery() {
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            // Id, Order and Where are always written, and FromXml requires all three, so a query
            // element without them fails to load.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Id, this.Id));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Order, this.Order));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Where, this.Where));
            // The Storage child is written only when present; FromXml leaves Storage null when the
            // element is missing, so null round-trips.
            if(this.Storage != null) {
                XElement nodeStorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
                node.Add(nodeStorage);
                this.Storage.ToXml(nodeStorage);
            }
        }

        /// <summary>
        /// Считывает данные поля из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static SchemaMapperFieldQuery FromXml(XElement node, SchemaMapperStorage storage) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            SchemaMapperFieldQuery result = new SchemaMapperFieldQuery();

            // A Guid is stored as given; no new identifier is generated on load, so a loaded query
            // keeps the Id it was saved with.
            result.Id = XmlReadHelpers.ReadGuid(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Id));
            result.Where = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Where));
            result.Order = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Order));

            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Storage, out XElement nodeStorage)) {
                // The storage argument decides which concrete query storage class the element is
                // read into.
                result.Storage = BaseSchemaMapperFieldQueryStorage.FromXml(nodeStorage, storage);
            }
            return result;
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperFieldQuery Clone() {
            return (SchemaMapperFieldQuery)((ICloneable)this).Clone();
        }
        
        /// <summary>
        /// Реализаци ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapperFieldQuery(this);
        }
    }
}
