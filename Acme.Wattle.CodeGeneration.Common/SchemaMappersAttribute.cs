using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Атрибут, определящий набор схем данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SchemaMappersAttribute : Attribute
    {
        /// <summary>
        /// Задает константу, определяющий маску для хранилища.
        /// </summary>
        public const string PlaceHolderStorage = "%Storage%";
        /// <summary>
        /// Задает константу, определяющий маску для название простанства имен.
        /// </summary>
        public const string PlaceHolderNamespaceName = "%Namespace%";

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="storage">Хранилище данных.</param>
        public SchemaMappersAttribute(SchemaMapperStorage storage)
        {
            // Storage is fixed at construction; the placeholder defaults below keep it out of the
            // names until it is substituted.
            Storage = storage;

            // A default root namespace; it replaces the placeholder in the templates below and can
            // be overridden as a named argument.
            Namespace = "Acme.Wattle";
            UnitTestCategoryName = "Unit";
            // Milliseconds: 5 minutes * 60 * 1000 = 300000.
            UnitTestTimeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;

            // These defaults hold placeholder text, not final names. For example, with Namespace
            // "Acme.Wattle" this one would read "Acme.Wattle.Generated.Common" once the
            // placeholder is substituted.
            MappersCommonNamespaceName = $"{PlaceHolderNamespaceName}.Generated.Common";
            MappersIntefacesNamespaceName = $"{PlaceHolderNamespaceName}.Generated.Interface";
            // Only this template also contains the storage placeholder, so the implementations of
            // each storage go into separate namespaces.
            MappersImplementsNamespaceName = $"{PlaceHolderNamespaceName}.Generated.{PlaceHolderStorage}.Implements";
            MappersTestsNamespaceName = $"{PlaceHolderNamespaceName}.Generated.Tests";
        }

        /// <summary>
        /// Возвращает хранилище данных.
        /// </summary>
        public SchemaMapperStorage Storage { get; }

        /// <summary>
        /// Возвращает или задает пространство имен.
        /// </summary>
        public string Namespace { get; set; }
        /// <summary>
        /// Возвращает или задает пространство имен для интерфейсов.
        /// </summary>
        public string MappersIntefacesNamespaceName { get; set; }
        /// <summary>
        /// Возвращает или задает пространство имен для привидения схемы данных.
        /// </summary>
        public string MappersImplementsNamespaceName { get; set; }
        /// <summary>
        /// Возвращает или задает пространство имен для общих классов
        /// </summary>
        public string MappersCommonNamespaceName { get; set; }
        /// <summary>
        /// Возвращает или задает пространство имен для проверочных тестов.
        /// </summary>
        public string MappersTestsNamespaceName { get; set; }
        /// <summary>
        /// Возвращает или задает категорию для проверочных тестов.
        /// </summary>
        public string UnitTestCategoryName { get; set; }
        /// <summary>
        /// Возвращает или задает таймаут выполнения для проверочных тестов.
        /// </summary>
        public int UnitTestTimeout { get; set; }
    }
}
