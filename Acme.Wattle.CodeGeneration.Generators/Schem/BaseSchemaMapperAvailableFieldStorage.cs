namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;

    /// <summary>
    /// Описывает свойства хранилища поля доступности.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class BaseSchemaMapperAvailableFieldStorage : BaseSchemaStorage<BaseSchemaMapperAvailableFieldStorage> {

        /// <summary>
        /// Считывает данные из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static BaseSchemaMapperAvailableFieldStorage FromXml(XElement node, SchemaMapperStorage storage) {
            return Read(node, storage, SchemaMapperAvailableFieldStoragePostgreSql.FromXml, SchemaMapperAvailableFieldStorageSqlServer.FromXml);
        }
    }
}
