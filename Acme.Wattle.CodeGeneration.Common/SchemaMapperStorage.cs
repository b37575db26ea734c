using System.ComponentModel;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Тип БД.
    /// </summary>
    [Description("Òèï ÁÄ")]
    public enum SchemaMapperStorage
    {
        /// <summary>
        /// Не определено.
        /// </summary>
        [Description("Не определеоно")]
        Undefined = 0,

        /// <summary>
        /// Microsoft SQL Server.
        /// </summary>
        [Description("Microsoft SQL Server")]
        SqlServer = 1,

        /// <summary>
        /// PostgreSQL.
        /// </summary>
        [Description("PostgreSQL")]
        PostgreSql = 2,
    }
}
