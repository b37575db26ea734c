using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определяющий альтернативный ключ объекта.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class SchemaMapperAlternateKeyAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="name">Название ключа.</param>
        /// <param name="description">Описание ключа.</param>
        public SchemaMapperAlternateKeyAttribute(string name, string description)
        {
            // Both arguments are required; null is rejected at construction, though an empty
            // string passes.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // The description must be non-null as well, so every alternate key carries one.
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        /// <summary>
        /// Возвращает описание атрибута.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Возвращает название атрибута.
        /// </summary>
        public string Name { get; }
    }
}
