namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства идентити.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperIdentityField : ICloneable {

        /// <summary>
        /// Возвращает или задает свойства хранилища идентити.
        /// </summary>
        public BaseSchemaMapperIdentityFieldStorage Storage;

        /// <summary>
        /// Возвращает или задает свойства поля для запросов.
        /// </summary>
        public SchemaMapperFieldQuery Query;
        
        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperIdentityField"/>.
        /// </summary>
        private SchemaMapperIdentityField(SchemaMapperIdentityField schema)
            : this() {
            // Neither Storage nor Query is null-checked here; the public constructor always
            // creates a Query, and ToXml requires both.
            this.Storage = (BaseSchemaMapperIdentityFieldStorage)((ICloneable)schema.Storage).Clone();
            this.Query = schema.Query.Clone();
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperIdentityField"/>.
        /// </summary>
        public SchemaMapperIdentityField() {
            // Query starts as an empty query object rather than null, because ToXml and the copy
            // constructor both need a Query.
            this.Query = new SchemaMapperFieldQuery();
        }

        /// <summary>
        /// Возвращает имя поля.
        /// </summary>
        public string Name {
            get {
                return SchemaModel.FieldNameIdentity;
            }
        }

        /// <summary>
        /// Возвращает тип свойства объекта.
        /// </summary>
        public Type Type {
            get {
                return typeof(Int64);
            }
        }

        /// <summary>
        /// Возвращает описание свойства объекта.
        /// </summary>
        public string Description {
            get {
                return "Идентити.";
            }
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperIdentityField Clone() {
            return (SchemaMapperIdentityField)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            // Name, Type and Description are written although FromXml never reads them back, since
            // the getters always return the same values.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(this.Type)));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, this.Description));
            if(this.Storage == null) {
                throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
            } else {
                XElement nodeStorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
                node.Add(nodeStorage);
                this.Storage.ToXml(nodeStorage);
            }
            // Unlike an ordinary field, the identity requires Query: ToXml throws without it and
            // FromXml requires the Query element.
            if(this.Query == null) {
                throw new InvalidOperationException("Не определено поле 'Query' объекта '" + GetType().Name + "'.");
            } else {
                XElement nodeQuery = new XElement(XmlElementsSchemaModel.Nodes.Query);
                node.Add(nodeQuery);
                this.Query.ToXml(nodeQuery);
            }
        }

        /// <summary>
        /// Считывает данные поля из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static SchemaMapperIdentityField FromXml(XElement node, SchemaMapperStorage storage) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperIdentityField();

            // Both child elements are required on load; the storage argument selects the concrete
            // identity storage class.
            result.Storage = BaseSchemaMapperIdentityFieldStorage.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage), storage);
            result.Query = SchemaMapperFieldQuery.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Query), storage);
            return result;
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapperIdentityField(this);
        } 
    }
}
