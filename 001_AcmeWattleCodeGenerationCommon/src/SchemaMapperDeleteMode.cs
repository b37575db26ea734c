namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Режим удаления.
    /// </summary>
    public enum SchemaMapperDeleteMode
    {
        /// <summary>
        /// Удаление отключено.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// Полное удаление записи.
        /// </summary>
        Delete = 1,

        /// <summary>
        /// Скрытие записи.
        /// </summary>
        Hide = 2,

        /// <summary>
        /// Скрытие записи с обновлением данных об обновлении.
        /// </summary>
        HideUpdate = 3
    }
}
