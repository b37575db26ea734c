/*
 * Holds one mapper of the schema model: its settings, the storage description for the chosen
 * database kind, the identity, the optional revision and availability fields, the regular fields,
 * and named alternate keys and collections. FromXml builds it from an element and passes the
 * storage kind to every part, so each storage is read as the PostgreSql or the Sql Server class.
 * ToXml writes the same attributes and child elements back and throws when a required value is
 * null. Clone goes through the explicit ICloneable implementation to a private copy constructor
 * that clones the storage and fields and rebuilds the keys and collections.
 */
namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает схему маппера объекта: таблицу, идентити, ревизию, доступность и поля.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapper : ICloneable {

        /// <summary>
        /// Возвращает или задает идентификатор маппера.
        /// </summary>
        public Guid Id;

        /// <summary>
        /// Возвращает или задает имя маппера.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает описание маппера.
        /// </summary>
        public string Description;

        /// <summary>
        /// Возвращает или задает режим удаления.
        /// </summary>
        public SchemaMapperDeleteMode DeleteMode;

        /// <summary>
        /// Возвращает или задает признак кэширования.
        /// </summary>
        public bool IsCached;

        /// <summary>
        /// Возвращает или задает признак обновления кэша при загрузке из перечислителя.
        /// </summary>
        public bool UpdateCacheOnEnumerator;

        /// <summary>
        /// Возвращает или задает признак подготовки команд загрузки.
        /// </summary>
        public bool IsPrepared;

        /// <summary>
        /// Возвращает или задает признак переопределения названия таблицы.
        /// </summary>
        public bool IsOverrideTableName;

        /// <summary>
        /// Возвращает или задает максимальный размер страницы.
        /// </summary>
        public int MaxPageSize;

        /// <summary>
        /// Возвращает или задает свойства хранилища маппера.
        /// </summary>
        public BaseSchemaMapperStorage Storage;

        /// <summary>
        /// Возвращает или задает идентити.
        /// </summary>
        public SchemaMapperIdentityField IdentityField;

        /// <summary>
        /// Возвращает или задает поле ревизии или null, если его нет.
        /// </summary>
        public SchemaMapperRevisionField RevisionField;

        /// <summary>
        /// Возвращает или задает поле доступности или null, если его нет.
        /// </summary>
        public SchemaMapperAvailableField AvailableField;

        /// <summary>
        /// Возвращает или задает список полей.
        /// </summary>
        public List<SchemaMapperField> Fields;

        /// <summary>
        /// Возвращает или задает список альтернативных ключей.
        /// </summary>
        public List<AlternateKey> AlternateKeys;

        /// <summary>
        /// Возвращает или задает список коллекций.
        /// </summary>
        public List<Collection> Collections;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapper(SchemaMapper schema)
            : this() {
            // Chaining to the public constructor first creates the three empty lists that the
            // loops below fill.
            this.Id = schema.Id;
            this.Name = schema.Name;
            this.Description = schema.Description;
            this.DeleteMode = schema.DeleteMode;
            this.IsCached = schema.IsCached;
            this.UpdateCacheOnEnumerator = schema.UpdateCacheOnEnumerator;
            this.IsPrepared = schema.IsPrepared;
            this.IsOverrideTableName = schema.IsOverrideTableName;
            this.MaxPageSize = schema.MaxPageSize;
            // Storage is copied through its ICloneable implementation, which calls the subclass
            // DoClone, so the copy keeps the PostgreSql or Sql Server type; Storage and
            // IdentityField must be non-null here.
            this.Storage = (BaseSchemaMapperStorage)((ICloneable)schema.Storage).Clone();
            this.IdentityField = schema.IdentityField.Clone();
            // The null-conditional calls let a mapper without revision or availability fields be
            // copied, and the copy then has them null too.
            this.RevisionField = schema.RevisionField?.Clone();
            this.AvailableField = schema.AvailableField?.Clone();
            // Fields are cloned one at a time into the new list in the same order, so the two
            // mappers never share a list.
            foreach(SchemaMapperField field in schema.Fields) {
                this.Fields.Add(field.Clone());
            }
            foreach(AlternateKey alternateKey in schema.AlternateKeys) {
                // AlternateKey and Collection hold only two strings, so a new object with the same
                // strings is a complete copy.
                this.AlternateKeys.Add(new AlternateKey { Name = alternateKey.Name, Description = alternateKey.Description });
            }
            foreach(Collection collection in schema.Collections) {
                this.Collections.Add(new Collection { Name = collection.Name, Description = collection.Description });
            }
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapper"/>.
        /// </summary>
        public SchemaMapper() {
            this.Fields = new List<SchemaMapperField>();
            this.AlternateKeys = new List<AlternateKey>();
            this.Collections = new List<Collection>();
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapper Clone() {
            // The public Clone returns the typed result of the explicit ICloneable.Clone, so both
            // paths produce the same copy.
            return (SchemaMapper)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMapper(this);
        }

        /// <summary>
        /// Сохраняет данные маппера в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            // Attributes are added as they are validated, so when a later required value is null
            // the exception leaves node partly filled, for example with only the Id attribute when
            // Name is null.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Id, this.Id));
            if(this.Name == null) {
                throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            if(this.Description == null) {
                throw new InvalidOperationException("Не определено поле 'Description' объекта '" + GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, this.Description));
            // XAttribute writes the enum by its member name and the booleans as true or false;
            // these are the texts FromXml passes to ReadEnum and ReadBool.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.DeleteMode, this.DeleteMode));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsCached, this.IsCached));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateCacheOnEnumerator, this.UpdateCacheOnEnumerator));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsPrepared, this.IsPrepared));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsOverrideTableName, this.IsOverrideTableName));
            // Invariant culture keeps the number in one format whatever the machine's culture.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.MaxPageSize, this.MaxPageSize.ToString(CultureInfo.InvariantCulture)));
            if(this.Storage == null) {
                throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
            }
            // The empty storage element is attached first and then filled by the storage subclass,
            // which decides its own content.
            XElement nodeStorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
            node.Add(nodeStorage);
            this.Storage.ToXml(nodeStorage);
            if(this.IdentityField == null) {
                throw new InvalidOperationException("Не определено поле 'IdentityField' объекта '" + GetType().Name + "'.");
            }
            // The identity element is always written, and FromXml reads it with ReadElement as a
            // required part.
            XElement nodeIdentity = new XElement(XmlElementsSchemaModel.Nodes.Identity);
            node.Add(nodeIdentity);
            this.IdentityField.ToXml(nodeIdentity);
            // Revision and availability elements are written only when the field exists, and
            // FromXml reads them with TryReadElement, so an absent field stays null after a round
            // trip.
            if(this.RevisionField != null) {
                XElement nodeRevision = new XElement(XmlElementsSchemaModel.Nodes.Revision);
                node.Add(nodeRevision);
                this.RevisionField.ToXml(nodeRevision);
            }
            if(this.AvailableField != null) {
                XElement nodeAvailable = new XElement(XmlElementsSchemaModel.Nodes.Available);
                node.Add(nodeAvailable);
                this.AvailableField.ToXml(nodeAvailable);
            }
            // The Fields element is always written, even for an empty list, because FromXml reads
            // it with ReadElement rather than TryReadElement.
            XElement nodeFields = new XElement(XmlElementsSchemaModel.Nodes.Fields);
            node.Add(nodeFields);
            foreach(SchemaMapperField field in this.Fields) {
                XElement nodeField = new XElement(XmlElementsSchemaModel.Nodes.Field);
                nodeFields.Add(nodeField);
                field.ToXml(nodeField);
            }
            // Empty lists produce no wrapper element, as in SchemaMapperField.
            if(this.AlternateKeys.Count > 0) {
                XElement nodeAlternateKeys = new XElement(XmlElementsSchemaModel.Nodes.AlternateKeys);
                node.Add(nodeAlternateKeys);
                foreach(AlternateKey alternateKey in this.AlternateKeys) {
                    // XAttribute rejects a null value, so an alternate key or collection with a
                    // null Name or Description makes ToXml throw ArgumentNullException part way
                    // through.
                    nodeAlternateKeys.Add(new XElement(XmlElementsSchemaModel.Nodes.AlternateKey,
                        new XAttribute(XmlElementsSchemaModel.Attributes.Name, alternateKey.Name),
                        new XAttribute(XmlElementsSchemaModel.Attributes.Description, alternateKey.Description)));
                }
            }
            if(this.Collections.Count > 0) {
                XElement nodeCollections = new XElement(XmlElementsSchemaModel.Nodes.Collections);
                node.Add(nodeCollections);
                foreach(Collection collection in this.Collections) {
                    nodeCollections.Add(new XElement(XmlElementsSchemaModel.Nodes.Collection,
                        new XAttribute(XmlElementsSchemaModel.Attributes.Name, collection.Name),
                        new XAttribute(XmlElementsSchemaModel.Attributes.Description, collection.Description)));
                }
            }
        }

        /// <summary>
        /// Считывает данные маппера из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static SchemaMapper FromXml(XElement node, SchemaMapperStorage storage) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            // A fresh instance starts with empty lists, so each Add below appends in document
            // order.
            var result = new SchemaMapper();
            // Id goes through ReadGuid, Name and Description are taken as raw attribute strings
            // and MaxPageSize goes through ReadInt32; these attributes are fetched with
            // ReadAttribute, while optional parts use TryReadElement.
            result.Id = XmlReadHelpers.ReadGuid(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Id));
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.Description = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Description).Value;
            result.DeleteMode = XmlReadHelpers.ReadEnum<SchemaMapperDeleteMode>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.DeleteMode));
            result.IsCached = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsCached));
            result.UpdateCacheOnEnumerator = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateCacheOnEnumerator));
            result.IsPrepared = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsPrepared));
            result.IsOverrideTableName = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsOverrideTableName));
            result.MaxPageSize = XmlReadHelpers.ReadInt32(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.MaxPageSize));
            // BaseSchemaMapperStorage.FromXml picks the PostgreSql or Sql Server reader by storage
            // and throws InvalidOperationException for any other kind.
            result.Storage = BaseSchemaMapperStorage.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage), storage);
            // The same storage kind goes to every part, which keeps all storages of one mapper of
            // one database kind; the Sql Server test generator relies on this when it casts each
            // storage.
            result.IdentityField = SchemaMapperIdentityField.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Identity), storage);
            // Revision and availability are optional: with no such element the field stays null.
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Revision, out XElement nodeRevision)) {
                result.RevisionField = SchemaMapperRevisionField.FromXml(nodeRevision, storage);
            }
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Available, out XElement nodeAvailable)) {
                result.AvailableField = SchemaMapperAvailableField.FromXml(nodeAvailable, storage);
            }
            // Each Field child becomes a SchemaMapperField read with the same storage kind, in
            // document order.
            foreach(XElement nodeField in XmlReadHelpers.ReadElements(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Fields), XmlElementsSchemaModel.Nodes.Field)) {
                result.Fields.Add(SchemaMapperField.FromXml(nodeField, storage));
            }
            // A missing AlternateKeys or Collections element leaves its list empty, matching
            // ToXml, which omits the element when the list is empty.
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.AlternateKeys, out XElement nodeAlternateKeys)) {
                foreach(XElement nodeAlternateKey in XmlReadHelpers.ReadElements(nodeAlternateKeys, XmlElementsSchemaModel.Nodes.AlternateKey)) {
                    result.AlternateKeys.Add(new AlternateKey {
                        Name = XmlReadHelpers.ReadAttribute(nodeAlternateKey, XmlElementsSchemaModel.Attributes.Name).Value,
                        Description = XmlReadHelpers.ReadAttribute(nodeAlternateKey, XmlElementsSchemaModel.Attributes.Description).Value
                    });
                }
            }
            if(XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Collections, out XElement nodeCollections)) {
                foreach(XElement nodeCollection in XmlReadHelpers.ReadElements(nodeCollections, XmlElementsSchemaModel.Nodes.Collection)) {
                    result.Collections.Add(new Collection {
                        Name = XmlReadHelpers.ReadAttribute(nodeCollection, XmlElementsSchemaModel.Attributes.Name).Value,
                        Description = XmlReadHelpers.ReadAttribute(nodeCollection, XmlElementsSchemaModel.Attributes.Description).Value
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Описывает альтернативный ключ маппера.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class AlternateKey {

            /// <summary>
            /// Возвращает или задает название ключа.
            /// </summary>
            public string Name;

            /// <summary>
            /// Возвращает или задает описание ключа.
            /// </summary>
            public string Description;
        }

        /// <summary>
        /// Описывает коллекцию маппера.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class Collection {

            /// <summary>
            /// Возвращает или задает название коллекции.
            /// </summary>
            public string Name;

            /// <summary>
            /// Возвращает или задает описание коллекции.
            /// </summary>
            public string Description;
        }
    }
}
