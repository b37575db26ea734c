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
        UpdateDirect = 2
    }
}
