using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий поле альтернативного ключа бъекта.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SchemaMapperFieldAlternateKeyAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="name">Название ключа.</param>
        /// <param name="index">Индекс поля.</param>
        /// <param name="ignoreDbSize">Размер поля в БД игнорируется.</param>
        public SchemaMapperFieldAlternateKeyAttribute(string name, int index, bool ignoreDbSize = true)
        {
            // The key name is required, and fields sharing one name form the same key.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // Index is not checked, so negative or repeated indexes are accepted as given.
            Index = index;
            // Defaults to true when the third argument is omitted, so the size check is skipped
            // unless false is passed.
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
        /// Возвращает название ключа.
        /// </summary>
        public string Name { get; }
    }
}
