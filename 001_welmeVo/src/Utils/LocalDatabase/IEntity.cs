using SQLite;

namespace welmeVo.Utils.LocalDatabase
{
    /// <summary>
    /// Defines methods for local DB entities
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Entity's ID
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// Associated table name
        /// </summary>
        string TableName { get; }

        /// <summary>
        /// Converts entity to corresponding model
        /// </summary>
        /// <param name="userId">User ID</param>
        /// <returns>Converted model</returns>
        object ConvertToModel(int userId);
    }
}
