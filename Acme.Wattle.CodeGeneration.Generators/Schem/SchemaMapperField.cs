/*
 * Holds the settings of one mapped field and moves them between objects and XML. ToXml writes the
 * scalar settings as attributes, then has the Storage and Query objects fill their own child
 * elements, and finally writes the alternate keys and collections as lists of child elements.
 * FromXml reads the same layout back and passes the storage kind on to the Storage and Query
 * readers. Clone makes a deep copy through the private copy constructor, which relies on the
 * parameterless constructor having created the two lists first.
 */
namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля таблицы, используемые при построении схемы отображения данных.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperField : ICloneable {

        /// <summary>
        /// Возвращает или задает имя поля.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает тип свойства объекта.
        /// </summary>
        public Type Type;

        /// <summary>
        /// Возвращает или задает признак допустимости null для типа свойства.
        /// </summary>
        public bool? IsNullableType;

        /// <summary>
        /// Возвращает или задает описание свойства объекта.
        /// </summary>
        public string Description;

        /// <summary>
        /// Возвращает или задает свойства хранилища поля.
        /// </summary>
        public BaseSchemaMapperFieldStorage Storage;

        /// <summary>
        /// Возвращает или задает свойства поля для запросов.
        /// </summary>
        public SchemaMapperFieldQuery Query;

        /// <summary>
        /// Возвращает или задает признак скрытия поля.
        /// </summary>
        public bool UseHide;

        /// <summary>
        /// Возвращает или задает признак ключа обновления.
        /// </summary>
        public bool UpdateKey;

        /// <summary>
        /// Возвращает или задает режим обновления поля.
        /// </summary>
        public SchemaMapperFieldUpdateMode UpdateMode;

        /// <summary>
        /// Возвращает или задает признак неиспользования модификатора new.
        /// </summary>
        public bool NotUseNew;

        /// <summary>
        /// Возвращает или задает список альтернативных ключей.
        /// </summary>
        public List<AlternateKey> AlternateKeys;

        /// <summary>
        /// Возвращает или задает список коллекций.
        /// </summary>
        public List<Collection> Collections;

        /// <summary>
        /// Выполняет копирование параметра схемы.
        /// </summary>
        /// <param name="schema">Копируемое свойство.</param>
        private SchemaMapperField(SchemaMapperField schema)
            : this() {
            // The chained this() has already created fresh empty lists, so the loops below fill
            // the copy's own lists and never share the source's. Name, Type and Description are
            // copied by reference.
            this.Name = schema.Name;
            this.Type = schema.Type;
            this.IsNullableType = schema.IsNullableType;
            this.Description = schema.Description;
            // Storage must be set on the source, because the Clone call here has no null check.
            // Its Clone returns object, hence the cast back to the storage base type.
            this.Storage = (BaseSchemaMapperFieldStorage)((ICloneable)schema.Storage).Clone();
            // Query is optional, so a null Query stays null in the copy.
            this.Query = schema.Query?.Clone();
            this.UseHide = schema.UseHide;
            this.UpdateKey = schema.UpdateKey;
            this.UpdateMode = schema.UpdateMode;
            this.NotUseNew = schema.NotUseNew;
            // Each key is cloned individually, so editing a key in the copy leaves the source's
            // key unchanged.
            foreach(AlternateKey alternateKey in schema.AlternateKeys) {
                this.AlternateKeys.Add((AlternateKey)alternateKey.Clone());
            }
            foreach(Collection collection in schema.Collections) {
                this.Collections.Add((Collection)collection.Clone());
            }
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperField"/>.
        /// </summary>
        public SchemaMapperField() {
            // These are the defaults that FromXml keeps whenever an optional attribute is missing.
            this.UpdateMode = SchemaMapperFieldUpdateMode.Normal;
            this.UseHide = false;
            this.UpdateKey = false;
            this.NotUseNew = false;
            // The lists start non-null here. ToXml and the copy constructor use Count and foreach
            // on them without checking for null.
            this.AlternateKeys = new List<AlternateKey>();
            this.Collections = new List<Collection>();
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperField Clone() {
            // The typed Clone goes through the explicit ICloneable implementation, which calls the
            // copy constructor.
            return (SchemaMapperField)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapperField(this);
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            // The checks run interleaved with the writes. A missing Description, for example,
            // throws only after the Name, Type and IsNullableType attributes have already been
            // added to node, so on failure the node is left partly filled.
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
            // The type is written as a name string, which FromXml turns back into a Type through
            // CodeGeneratorHelpers.ReadType.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(this.Type)));
            // The attribute is written only when a value is set. A missing attribute reads back as
            // null, so all three states (true, false, null) survive a round trip.
            if(this.IsNullableType.HasValue) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsNullableType, this.IsNullableType.ToString()));
            }
            if(this.Description == null) {
                throw new InvalidOperationException("Не определено поле 'Description' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, this.Description));
            // The bool and enum values go straight to XAttribute, which stores each bool as "true"
            // or "false" and each enum as its name. ReadBool and ReadEnum read these forms back in
            // FromXml.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UseHide, this.UseHide));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateKey, this.UpdateKey));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateMode, this.UpdateMode));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.NotUseNew, this.NotUseNew));
            // Storage is required. Its element is attached to node first and then filled by the
            // storage object's own ToXml.
            if(this.Storage == null) {
                throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
            } else {
                XElement nodeStorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
                node.Add(nodeStorage);
                this.Storage.ToXml(nodeStorage);
            }
            // Query is optional. When it is null no element is written, and FromXml then leaves
            // Query null.
            if(this.Query != null) {
                XElement nodeQuery = new XElement(XmlElementsSchemaModel.Nodes.Query);
                node.Add(nodeQuery);
                this.Query.ToXml(nodeQuery);
            }
            // The container element is written only for a non-empty list. FromXml treats a missing
            // container as an empty list, so an empty list round-trips unchanged.
            if(this.AlternateKeys.Count > 0) {
                XElement nodeAlternateKeys = new XElement(XmlElementsSchemaModel.Nodes.AlternateKeys);
                node.Add(nodeAlternateKeys);
                foreach(AlternateKey alternateKey in this.AlternateKeys) {
                    XElement alternateKeyElement = new XElement(XmlElementsSchemaModel.Nodes.AlternateKey);
                    nodeAlternateKeys.Add(alternateKeyElement);
                    alternateKeyElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, alternateKey.Name));
                    // The invariant culture keeps the number's text independent of the machine
                    // locale.
                    alternateKeyElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Index, alternateKey.Index.ToString(CultureInfo.InvariantCulture)));
                    // IgnoreDbSize is always written explicitly, even though FromXml falls back to
                    // true when the attribute is absent.
                    alternateKeyElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IgnoreDbSize, alternateKey.IgnoreDbSize));
                }
            }
            // Collections use the same element layout as the alternate keys, with name, index and
            // IgnoreDbSize on each item.
            if(this.Collections.Count > 0) {
                XElement nodeCollections = new XElement(XmlElementsSchemaModel.Nodes.Collections);
                node.Add(nodeCollections);
                foreach(Collection collection in this.Collections) {
                    XElement collectionElement = new XElement(XmlElementsSchemaModel.Nodes.Collection);
                    nodeCollections.Add(collectionElement);
                    collectionElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, collection.Name));
                    collectionElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Index, collection.Index.ToString(CultureInfo.InvariantCulture)));
                    collectionElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IgnoreDbSize, collection.IgnoreDbSize));
                }
            }
        }

        /// <summary>
        /// Считывает данные поля из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static SchemaMapperField FromXml(XElement node, SchemaMapperStorage storage) {
            // Name, Type, Description and Storage are read through ReadAttribute or ReadElement.
            // Every other value goes through TryReadAttribute or TryReadElement and otherwise
            // keeps its constructor default.
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            // The new instance supplies the defaults: UpdateMode Normal, all flags false, and
            // empty lists.
            SchemaMapperField result = new SchemaMapperField();

            // Name is read first, because it mirrors the order in which ToXml writes the
            // attributes.
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;

            result.Type = CodeGeneratorHelpers.ReadType(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsNullableType, out XAttribute isNullableTypeAttribute)) {
                // When the attribute is missing, IsNullableType stays null rather than false.
                result.IsNullableType = XmlReadHelpers.ReadBool(isNullableTypeAttribute);
            }

            result.Description = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Description).Value;

            // The storage argument is passed to the storage and query readers; this method uses it
            // for nothing else.
            result.Storage = BaseSchemaMapperFieldStorage.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage), storage);

            // When there is no Query element, Query stays null, matching a field that ToXml wrote
            // with a null Query.
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Query, out XElement nodeQuery)) {
                result.Query = SchemaMapperFieldQuery.FromXml(nodeQuery, storage);
            }
            // UseHide, UpdateKey, UpdateMode and NotUseNew are optional on read even though ToXml
            // always writes them. Absent values keep the defaults false, false, Normal and false.
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UseHide, out XAttribute useHideAttribute)) {
                result.UseHide = XmlReadHelpers.ReadBool(useHideAttribute);
            }
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateKey, out XAttribute updateKeyAttribute)) {
                result.UpdateKey = XmlReadHelpers.ReadBool(updateKeyAttribute);
            }
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateMode, out XAttribute updateModeAttribute)) {
                // The enum is parsed from the name text that XAttribute produced in ToXml.
                result.UpdateMode = XmlReadHelpers.ReadEnum<SchemaMapperFieldUpdateMode>(updateModeAttribute);
            }
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.NotUseNew, out XAttribute notUseNewAttribute)) {
                result.NotUseNew = XmlReadHelpers.ReadBool(notUseNewAttribute);
            }
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.AlternateKeys, out XElement nodeAlternateKeys)) {
                foreach(XElement alternateKeyElement in XmlReadHelpers.ReadElements(nodeAlternateKeys, XmlElementsSchemaModel.Nodes.AlternateKey)) {
                    XAttribute attributeName = XmlReadHelpers.ReadAttribute(alternateKeyElement, XmlElementsSchemaModel.Attributes.Name);
                    XAttribute attributeIndex = XmlReadHelpers.ReadAttribute(alternateKeyElement, XmlElementsSchemaModel.Attributes.Index);
                    // The return value is ignored because the out attribute is null when the
                    // attribute is missing. In that case IgnoreDbSize falls back to true, unlike
                    // an AlternateKey created in code, whose field defaults to false.
                    XmlReadHelpers.TryReadAttribute(alternateKeyElement, XmlElementsSchemaModel.Attributes.IgnoreDbSize, out XAttribute attributeIgnoreDbSize);
                    result.AlternateKeys.Add(
                        new AlternateKey {
                            Name = attributeName.Value,
                            Index = XmlReadHelpers.ReadInt32(attributeIndex),
                            IgnoreDbSize = attributeIgnoreDbSize != null ? XmlReadHelpers.ReadBool(attributeIgnoreDbSize) : true
                        }
                    );
                }
            }

            if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Collections, out XElement nodeCollections))
            {
                // Each Collection item is read the same way as an alternate key, including the
                // true default for a missing IgnoreDbSize.
                foreach (XElement collectionElement in XmlReadHelpers.ReadElements(nodeCollections, XmlElementsSchemaModel.Nodes.Collection))
                {
                    XAttribute attributeName = XmlReadHelpers.ReadAttribute(collectionElement, XmlElementsSchemaModel.Attributes.Name);
                    XAttribute attributeIndex = XmlReadHelpers.ReadAttribute(collectionElement, XmlElementsSchemaModel.Attributes.Index);
                    XmlReadHelpers.TryReadAttribute(collectionElement, XmlElementsSchemaModel.Attributes.IgnoreDbSize, out XAttribute attributeIgnoreDbSize);
                    result.Collections.Add(
                        new Collection()
                        {
                            Name = attributeName.Value,
                            Index = XmlReadHelpers.ReadInt32(attributeIndex),
                            IgnoreDbSize = attributeIgnoreDbSize != null ? XmlReadHelpers.ReadBool(attributeIgnoreDbSize) : true
                        }
                    );
                }
            }
            // The result is fully populated except for values that were missing from the XML,
            // which keep the defaults described above.
            return result;
        }

        /// <summary>
        /// Описывает свойства индекса таблицы объектной модели для алтернативного ключа.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class AlternateKey : ICloneable {

            /// <summary>
            /// Возвращает или задает название индекса.
            /// </summary>
            public string Name;

            /// <summary>
            /// Возвращает или задает индекс поля.
            /// </summary>
            public Int32 Index;

            /// <summary>
            /// Возвращает или задает признак игнорировать проверку размера поля в базе данных.
            /// </summary>
            public Boolean IgnoreDbSize;

            /// <summary>
            /// Реализация ICloneable.
            /// </summary>
            public object Clone() {
                // The copy is member-wise: Index and IgnoreDbSize are copied as values, and the
                // Name string is shared.
                return new AlternateKey {
                    Index = this.Index,
                    Name = this.Name,
                    IgnoreDbSize = this.IgnoreDbSize
                };
            }
        }

        /// <summary>
        /// Описывает свойства коллекции объектной модели.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class Collection : ICloneable {

            /// <summary>
            /// Возвращает или задает название индекса.
            /// </summary>
            public string Name;

            /// <summary>
            /// Возвращает или задает индекс поля.
            /// </summary>
            public Int32 Index;

            /// <summary>
            /// Возвращает или задает признак игнорировать проверку размера поля в базе данных.
            /// </summary>
            public Boolean IgnoreDbSize;

            /// <summary>
            /// Реализация ICloneable.
            /// </summary>
            public object Clone() {
                // Same member-wise copy as AlternateKey.Clone, with the same three members.
                return new Collection {
                    Index = this.Index,
                    Name = this.Name,
                    IgnoreDbSize = this.IgnoreDbSize
                };
            }
        }
    }
}
