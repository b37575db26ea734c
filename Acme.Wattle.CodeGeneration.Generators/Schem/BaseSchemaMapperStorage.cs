namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;

    /// <summary>
    /// Описывает свойства хранилища маппера.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class BaseSchemaMapperStorage : BaseSchemaStorage<BaseSchemaMapperStorage> {

        /// <summary>
        /// Считывает данные из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        public static BaseSchemaMapperStorage FromXml(XElement node, SchemaMapperStorage storage) {
            return Read(node, storage, SchemaMapperStoragePostgreSql.FromXml, SchemaMapperStorageSqlServer.FromXml);
        }
    }
}
