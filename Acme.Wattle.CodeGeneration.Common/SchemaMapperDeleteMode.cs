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
        HideUpdate = 3,

        /// <summary>
        /// Полное удаление записи.
        /// </summary>
        DeleteReal = Delete,

        /// <summary>
        /// Логическое удаление записи.
        /// </summary>
        DeleteLogic = 4,

        /// <summary>
        /// Пометка записи как удалённой.
        /// </summary>
        MarkDeleted = 5,

        /// <summary>
        /// Пометка записи как удалённой с обновлением ревизии.
        /// </summary>
        MarkDeletedRevision = 6,

        /// <summary>
        /// Повторное скрытие записи.
        /// </summary>
        ReHide = 7,

        /// <summary>
        /// Эмуляция удаления.
        /// </summary>
        Emulate = 8
    }
}
