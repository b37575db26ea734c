namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства таблицы PostgreSql маппера.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperStoragePostgreSql : BaseSchemaMapperStorage {

        /// <summary>
        /// Возвращает или задает имя таблицы.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает признак имени в кавычках.
        /// </summary>
        public bool IsQuotedName;

        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты командой New и Get.
        /// </summary>
        public bool IsGenerateMapperTestsNewGet;

        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты командой BulkInsert.
        /// </summary>
        public bool IsGenerateMapperTestsBulkInsert;

        /// <summary>
        /// Возвращает или задает признак необходимости формировать тесты командой GetNextId.
        /// </summary>
        public bool IsGenerateMapperTestsGetNextId;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperStoragePostgreSql(SchemaMapperStoragePostgreSql schema)
            : this() {
            this.Name = schema.Name;
            this.IsQuotedName = schema.IsQuotedName;
            this.IsGenerateMapperTestsNewGet = schema.IsGenerateMapperTestsNewGet;
            this.IsGenerateMapperTestsBulkInsert = schema.IsGenerateMapperTestsBulkInsert;
            this.IsGenerateMapperTestsGetNextId = schema.IsGenerateMapperTestsGetNextId;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperStoragePostgreSql"/>.
        /// </summary>
        public SchemaMapperStoragePostgreSql() {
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
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsNewGet, this.IsGenerateMapperTestsNewGet));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsBulkInsert, this.IsGenerateMapperTestsBulkInsert));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsGetNextId, this.IsGenerateMapperTestsGetNextId));
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperStoragePostgreSql FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperStoragePostgreSql();
            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            result.IsQuotedName = ReadFlag(node, XmlElementsSchemaModel.Attributes.IsQuotedName);
            result.IsGenerateMapperTestsNewGet = ReadFlag(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsNewGet);
            result.IsGenerateMapperTestsBulkInsert = ReadFlag(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsBulkInsert);
            result.IsGenerateMapperTestsGetNextId = ReadFlag(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsGetNextId);
            return result;
        }

        /// <summary>
        /// Считывает необязательный признак; отсутствующий атрибут означает false.
        /// </summary>
        private static bool ReadFlag(XElement node, string name) {
            return XmlReadHelpers.TryReadAttribute(node, name, out XAttribute attribute) && XmlReadHelpers.ReadBool(attribute);
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperStorage DoClone() {
            return new SchemaMapperStoragePostgreSql(this);
        }
    }
}
