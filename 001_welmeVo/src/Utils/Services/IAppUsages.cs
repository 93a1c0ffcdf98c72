using System;
using System.Collections.Generic;
using welmeVo.Models.JsonModels;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for apps usage stats
    /// </summary>
    public interface IAppUsages
    {
        /// <summary>
        /// Gets list of apps usage stats that happened after specified date
        /// </summary>
        /// <param name="from">Time stats were started from</param>
        /// <returns>List of stats of apps usage represented by <see cref="AppUsageStatModel"/></returns>
        List<AppUsageStatModel> GetStats(DateTime from);

        /// <summary>
        /// Notifies the host to enable user app's usage stats
        /// </summary>
        void NotifyEnableStats();
    }
}
