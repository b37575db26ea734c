namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля ревизии.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperRevisionField : ICloneable {

        /// <summary>
        /// Возвращает или задает признак использования номера версии вместо отметки времени.
        /// </summary>
        public bool IsVersion;

        /// <summary>
        /// Возвращает или задает свойства хранилища поля ревизии.
        /// </summary>
        public BaseSchemaMapperRevisionFieldStorage Storage;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperRevisionField(SchemaMapperRevisionField schema)
            : this() {
            this.IsVersion = schema.IsVersion;
            this.Storage = (BaseSchemaMapperRevisionFieldStorage)((ICloneable)schema.Storage).Clone();
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperRevisionField"/>.
        /// </summary>
        public SchemaMapperRevisionField() {
        }

        /// <summary>
        /// Возвращает имя поля.
        /// </summary>
        public string Name {
            get {
                return SchemaModel.FieldNameRevision;
            }
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperRevisionField Clone() {
            return (SchemaMapperRevisionField)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapperRevisionField(this);
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            // Name is written although FromXml never reads it back, since the getter always
            // returns the same value.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsVersion, this.IsVersion));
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
        public static SchemaMapperRevisionField FromXml(XElement node, SchemaMapperStorage storage) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperRevisionField();
            result.IsVersion = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsVersion));
            result.Storage = BaseSchemaMapperRevisionFieldStorage.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage), storage);
            return result;
        }
    }
}
