namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Data;
    using System.Globalization;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля таблицы Sql Server, используемые при построении схемы отображения данных.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperFieldStorageSqlServer : BaseSchemaMapperFieldStorage {

        /// <summary>
        /// Возвращает или задает имя поля в таблице.
        /// </summary>
        public string Name;

        /// <summary>
        /// Возвращает или задает признак допустимости null.
        /// </summary>
        public bool IsNull;

        /// <summary>
        /// Возвращает или задает тип поля в базе данных.
        /// </summary>
        public SqlDbType Type;

        /// <summary>
        /// Возвращает или задает размер поля.
        /// </summary>
        public int? Size;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperFieldStorageSqlServer(SchemaMapperFieldStorageSqlServer schema)
            : this() {
            // Every member is a value type, nullable value or string, so a member-wise copy gives
            // a fully independent object.
            this.Name = schema.Name;
            this.IsNull = schema.IsNull;
            this.Type = schema.Type;
            this.Size = schema.Size;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperFieldStorageSqlServer"/>.
        /// </summary>
        public SchemaMapperFieldStorageSqlServer() {
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public override void ToXml(XElement node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            if (this.Name == null) {
                throw new InvalidOperationException("Не определено поле 'Name' объекта '" + this.GetType().Name + "'.");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsNull, this.IsNull));
            // The SqlDbType value is written through XAttribute's own conversion, while the
            // PostgreSQL storage uses EnumToString; FromXml reads both with ReadEnum.
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, this.Type));
            // Size is optional and written with the invariant culture; when absent, FromXml leaves
            // it null.
            if (this.Size != null) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Size, this.Size.Value.ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperFieldStorageSqlServer FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMapperFieldStorageSqlServer();

            result.Name = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name).Value;
            // IsNull and Type are required on load, although here the attribute reads have no
            // defaults to fall back on.
            result.IsNull = XmlReadHelpers.ReadBool(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsNull));
            result.Type = XmlReadHelpers.ReadEnum<SqlDbType>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type));
            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.Size, out XAttribute sizeAttribute)) {
                result.Size = XmlReadHelpers.ReadInt32(sizeAttribute);
            }
            return result;
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperFieldStorageSqlServer Clone() {
            return (SchemaMapperFieldStorageSqlServer)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperFieldStorage DoClone() {
            return new SchemaMapperFieldStorageSqlServer(this);
        }
    }
}
