namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает группу мапперов одного хранилища.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMappers : ICloneable {

        /// <summary>
        /// Возвращает или задает тип хранилища данных.
        /// </summary>
        public SchemaMapperStorage Storage;

        /// <summary>
        /// Возвращает или задает параметры генерации кода.
        /// </summary>
        public SchemaMappersCodeGeneration CodeGeneration;

        /// <summary>
        /// Возвращает или задает список мапперов.
        /// </summary>
        public List<SchemaMapper> Mappers;

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        /// <param name="schema">Копируемый объект.</param>
        private SchemaMappers(SchemaMappers schema)
            : this() {
            this.Storage = schema.Storage;
            this.CodeGeneration = schema.CodeGeneration?.Clone();
            foreach(SchemaMapper mapper in schema.Mappers) {
                this.Mappers.Add(mapper.Clone());
            }
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="SchemaMappers"/>.
        /// </summary>
        public SchemaMappers() {
            this.Mappers = new List<SchemaMapper>();
        }

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMappers Clone() {
            return (SchemaMappers)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return new SchemaMappers(this);
        }

        /// <summary>
        /// Сохраняет данные группы в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Storage, this.Storage));
            if(this.CodeGeneration == null) {
                throw new InvalidOperationException("Не определено поле 'CodeGeneration' объекта '" + GetType().Name + "'.");
            }
            XElement nodeCodeGeneration = new XElement(XmlElementsSchemaModel.Nodes.CodeGeneration);
            node.Add(nodeCodeGeneration);
            this.CodeGeneration.ToXml(nodeCodeGeneration);
            foreach(SchemaMapper mapper in this.Mappers) {
                XElement nodeMapper = new XElement(XmlElementsSchemaModel.Nodes.Mapper);
                node.Add(nodeMapper);
                mapper.ToXml(nodeMapper);
            }
        }

        /// <summary>
        /// Считывает данные группы из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMappers FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            var result = new SchemaMappers();
            result.Storage = XmlReadHelpers.ReadEnum<SchemaMapperStorage>(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Storage));
            result.CodeGeneration = SchemaMappersCodeGeneration.FromXml(XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.CodeGeneration));
            foreach(XElement nodeMapper in XmlReadHelpers.ReadElements(node, XmlElementsSchemaModel.Nodes.Mapper)) {
                result.Mappers.Add(SchemaMapper.FromXml(nodeMapper, result.Storage));
            }
            return result;
        }
    }
}
