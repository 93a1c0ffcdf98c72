using System;
using System.Collections.Generic;
using welmeVo.Models.JsonModels;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for SMS history
    /// </summary>
    public interface ISmsHistory
    {
        /// <summary>
        /// Gets list of SMSes that happened after specified date
        /// </summary>
        /// <param name="from">Time SMSes were started from</param>
        /// <returns>List of SMSes represented by <see cref="SmsItemModel"/></returns>
        List<SmsItemModel> GetSmses(DateTime from);
    }
}
