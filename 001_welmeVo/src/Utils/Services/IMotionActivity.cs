using System.Collections.Generic;
using System.Threading.Tasks;
using welmeVo.Models.JsonModels;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for motion activities access
    /// </summary>
    public interface IMotionActivity
    {
        /// <summary>
        /// Gets list of activities that started after specified date
        /// </summary>
        /// <param name="start">Date activities should've started from</param>
        /// <returns>List of activities represented by <see cref="UserActivityModel"/></returns>
        Task<List<UserActivityModel>> GetActivities(System.DateTime start);

        /// <summary>
        /// Gets list of steps for the specified time span
        /// </summary>
        /// <param name="start">Time span start</param>
        /// <returns>List of steps</returns>
        Task<List<StepModel>> GetUserSteps(System.DateTime start);
    }
}
