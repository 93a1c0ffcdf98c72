using System;
using System.Collections.Generic;
using welmeVo.Models.JsonModels;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for call history
    /// </summary>
    public interface ICallHistory
    {
        /// <summary>
        /// Gets list of calls that happened after specified date
        /// </summary>
        /// <param name="from">Time calls were started from</param>
        /// <returns>List of calls represented by <see cref="CallHistoryModel"/></returns>
        List<CallHistoryModel> GetCalls(DateTime from);
    }
}
