namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Xml.Linq;
    using Acme.Wattle.CodeGeneration.Common;

    /// <summary>
    /// Общая основа свойств хранилища: копирование через DoClone, запись в XML и чтение класса нужного хранилища.
    /// </summary>
    /// <typeparam name="TStorage">Базовый тип свойств хранилища.</typeparam>
    [CLSCompliant(false)]
    public abstract class BaseSchemaStorage<TStorage> : ICloneable
        where TStorage : BaseSchemaStorage<TStorage> {

        /// <summary>
        /// Сохраняет данные в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public abstract void ToXml(XElement node);

        /// <summary>
        /// Выполняет копирование объекта.
        /// </summary>
        protected abstract TStorage DoClone();

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return DoClone();
        }

        /// <summary>
        /// Считывает данные класса, соответствующего типу хранилища.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        /// <param name="storage">Тип хранилища данных объектной модели.</param>
        /// <param name="readPostgreSql">Чтение свойств PostgreSQL.</param>
        /// <param name="readSqlServer">Чтение свойств SQL Server.</param>
        protected static TStorage Read(XElement node, SchemaMapperStorage storage, Func<XElement, TStorage> readPostgreSql, Func<XElement, TStorage> readSqlServer) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            if(storage == SchemaMapperStorage.PostgreSql) {
                return readPostgreSql(node);
            }
            if(storage == SchemaMapperStorage.SqlServer) {
                return readSqlServer(node);
            }
            throw new InvalidOperationException($"Хранилище '{storage}' не поддерживается.");
        }
    }
}
