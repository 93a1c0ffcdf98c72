using System.Collections.Generic;
using System.Threading.Tasks;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to read app settings
    /// </summary>
    public interface IAppSettingsService
    {
        /// <summary>
        /// Gets list of predefined app servers
        /// </summary>
        /// <returns>List of app servers</returns>
        Task<List<string>> GetWelmevoServers();
    }
}
