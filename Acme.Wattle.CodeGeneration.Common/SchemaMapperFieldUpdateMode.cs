namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Режим обновления данных (Update).
    /// </summary>
    public enum SchemaMapperFieldUpdateMode
    {
        /// <summary>
        /// Не выполнять обновления данных для записи.
        /// </summary>
        NotUpdate = 0,

        /// <summary>
        ///  Выполнять обновление данных, если значении равно NULL.
        /// </summary>
        Update = 1,

        /// <summary>
        /// Выполнить обновления данных для записи безусловно.
        /// </summary>
        UpdateDirect = 2,

        /// <summary>
        /// Выполнить обновления данных для записи безусловно.
        /// </summary>
        UpdateAlways = UpdateDirect,

        /// <summary>
        /// Обычное обновление данных.
        /// </summary>
        Normal = 3,

        /// <summary>
        /// Выполнять обновление данных при скрытии записи.
        /// </summary>
        UpdateHide = 4
    }
}
