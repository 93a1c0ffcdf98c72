namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to get path to local database
    /// </summary>
    public interface ISqliteFilePathService
    {
        /// <summary>
        /// Gets path to specified SQLite DB
        /// </summary>
        /// <param name="filename">Initial DB filename</param>
        /// <returns>Full path to DB</returns>
        string GetFilePath(string filename);
    }
}
