using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий поле коллекции.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SchemaMapperFieldCollectionAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="name">Название поля.</param>
        /// <param name="index">Индекс поля.</param>
        /// <param name="ignoreDbSize">Размер поля в БД игнорируется.</param>
        public SchemaMapperFieldCollectionAttribute(string name, int index, bool ignoreDbSize = true)
        {
            // The field name is required; since the attribute may repeat, one member can belong to
            // several collections.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // Index is stored unchecked, so negative or duplicate values pass through.
            Index = index;
            // When the argument is omitted it is true, so the size is ignored by default.
            IgnoreDbSize = ignoreDbSize;
        }

        /// <summary>
        /// Возвращает или задает признак необходимости игнорировать размер в БД.
        /// </summary>
        /// <remarks>
        /// Может потребоваться для больших типов, таких как NVARCHAR(MAX) или тому подобное.
        /// </remarks>
        public bool IgnoreDbSize { get; set; }
        /// <summary>
        /// Возвращает индекс поля.
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// Возвращает название поля.
        /// </summary>
        public string Name { get; }
    }
}
