namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает свойства поля таблицы Sql Server, используемые при построении схемы отображения данных.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperFieldQueryStorageSqlServer : BaseSchemaMapperFieldQueryStorage {

        /// <summary>
        /// Возвращает или задает вычисляемое значение.
        /// </summary>
        public string EvaluatedValue;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMapperFieldQueryStorageSqlServer(SchemaMapperFieldQueryStorageSqlServer schema)
            : this() {
            // EvaluatedValue is a string, so copying the reference is enough for an independent
            // copy.
            this.EvaluatedValue = schema.EvaluatedValue;
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMapperFieldQueryStorageSqlServer"/>.
        /// </summary>
        public SchemaMapperFieldQueryStorageSqlServer() {
        }

        /// <summary>
        /// Сохраняет данные поля в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public override void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            // A null EvaluatedValue writes no attribute, and FromXml leaves the value null when
            // the attribute is missing, so null round-trips; an empty string is kept as empty.
            if(this.EvaluatedValue != null) {
                node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.EvaluatedValue, this.EvaluatedValue));
            }
        }

        /// <summary>
        /// Считывает данные объекта из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMapperFieldQueryStorageSqlServer FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            SchemaMapperFieldQueryStorageSqlServer result = new SchemaMapperFieldQueryStorageSqlServer();

            if(XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.EvaluatedValue, out XAttribute evaluatedValueAttribute)) {
                result.EvaluatedValue = evaluatedValueAttribute.Value;
            }
            return result;
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMapperFieldQueryStorageSqlServer Clone() {
            // The typed Clone goes through ICloneable, which the base class routes to
            // DoClone below.
            return (SchemaMapperFieldQueryStorageSqlServer)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected override BaseSchemaMapperFieldQueryStorage DoClone() {
            return new SchemaMapperFieldQueryStorageSqlServer(this);
        }
    }
}
