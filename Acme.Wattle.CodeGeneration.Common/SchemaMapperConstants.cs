namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Константы для генерации схемы данных.
    /// </summary>
    public static class SchemaMapperConstants
    {
        /// <summary>
        /// Константа обертки названия поля.
        /// </summary>
        public const string FieldNameTemplate = "%FieldName%";
        /// <summary>
        /// Константа обертки названия объекта.
        /// </summary>
        public const string ObjectNameTemplate = "%ObjectName%";
    }
}
