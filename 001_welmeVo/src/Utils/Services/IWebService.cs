using System.Threading.Tasks;
using welmeVo.Models;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to work with Web API
    /// </summary>
    public interface IWebService
    {
        /// <summary>
        /// Sends POST request to specified endpoint
        /// </summary>
        /// <typeparam name="Tout">Responce type</typeparam>
        /// <param name="resource">Endpoint</param>
        /// <param name="postObject">POST body</param>
        /// <returns>Responce instance</returns>
        Task<Tout> Post<Tout>(string resource, object postObject = null) where Tout : ResponseBase;

        /// <summary>
        /// Sends GET request to specified endpoint
        /// </summary>
        /// <typeparam name="TResponce">Responce type</typeparam>
        /// <param name="resource">Endpoint</param>
        /// <returns>Responce instance</returns>
        Task<TResponce> Get<TResponce>(string resource) where TResponce : ResponseBase;
    }
}
