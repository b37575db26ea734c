using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий дополнительное набор данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class SchemaMapperCollectionAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="name">Название коллекции.</param>
        /// <param name="description">Описание коллекции.</param>
        public SchemaMapperCollectionAttribute(string name, string description)
        {
            // Name and description are both required and null is rejected; the attribute may be
            // applied several times, once per collection.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // A null description throws here, at the point the attribute is built.
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        /// <summary>
        /// Возвращает описание коллекции.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Возвращает название коллекции.
        /// </summary>
        public string Name { get; }
    }
}
