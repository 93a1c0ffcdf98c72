using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Utils.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;

namespace welmeVo.Services
{
    /// <summary>
    /// Wraps calls to Constants.ApiUrl. Failures never throw to the caller; they come back as a
    /// response with Success false and the exception attached.
    /// </summary>
    public class AppWebService : IWebService
    {
        public string Server { get; set; }

        /// <summary>
        /// Dates are sent and read as US month-first text, e.g. 3 April 2024 14:05:08 becomes
        /// "04/03/2024 14:05:08". Text without a zone is read as UTC.
        /// </summary>
        private IsoDateTimeConverter dateConverter = new IsoDateTimeConverter
        {
            Culture = new CultureInfo("en-US"),
            DateTimeFormat = "MM/dd/yyyy H:mm:ss",
            DateTimeStyles = DateTimeStyles.AssumeUniversal
        };
        /// <summary>
        /// Tout needs a public parameterless constructor, since an instance is made before the
        /// request so the error paths always have an object to fill.
        /// </summary>
        public async Task<Tout> Post<Tout>(string resource, object postObject = null) where Tout : ResponseBase
        {
            // Create the response to give back
            Tout response = (Tout)Activator.CreateInstance(typeof(Tout));
            response.Success = true;

            try
            {
                // Get the domain URL
                var pltformInfo= CommonServiceLocator.ServiceLocator.Current.GetInstance<IPlatformInfoService>();
                var urlStr = Constants.ApiUrl + resource;

                // Post
                var httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(10)
                };

                // A null postObject is sent as the JSON text null.
                var postJson =JsonConvert.SerializeObject(postObject,new JsonConverter[]{ dateConverter});
                var httpResponce = await httpClient.PostAsync(
                    urlStr,
                    new StringContent(postJson, Encoding.UTF8, "application/json")
                );
                // A non-2xx status throws here and lands in the general catch, so an error reply's
                // body is never parsed.
                httpResponce.EnsureSuccessStatusCode();
                var responseString = await httpResponce.Content.ReadAsStringAsync();


                // On success the caller gets the server's object as is, so Success comes from the
                // body.
                response = JsonConvert.DeserializeObject<Tout>(responseString, dateConverter);
                return response;
            }
            catch (TaskCanceledException ex)
            {
                response.Success = false;
                response.ErrorMessage = ex.ToString();
                response.ResponseException = ex;
                // On iOS a plain cancellation, such as the 10-minute timeout, keeps Success false
                // but clears the message.
                if (Device.RuntimePlatform == Device.iOS && ex.ToString().Contains("A task was canceled"))
                {
                    response.ErrorMessage = "";
                }
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorMessage = ex.ToString();
                response.ResponseException = ex;
                return response;
            }
        }

        /// <summary>
        /// The status code is not checked here; any body that comes back is deserialized. An empty
        /// body, as an error status may have, comes back as a response with Success false.
        /// </summary>
        public async Task<TResponce> Get<TResponce>(string resource) where TResponce : ResponseBase
        {
            var response = (TResponce)Activator.CreateInstance(typeof(TResponce));

            try
            {

                var urlStr = Constants.ApiUrl + resource;
                var httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(10)
                };
                var httpResponce = await httpClient.GetAsync(urlStr);
                var responseString = await httpResponce.Content.ReadAsStringAsync();

                response = JsonConvert.DeserializeObject<TResponce>(responseString, dateConverter) ?? response;
                return response;
            }
            catch (TaskCanceledException ex)
            {
                response.Success = false;
                response.ErrorMessage = ex.ToString();
                response.ResponseException = ex;
                if (Device.RuntimePlatform == Device.iOS && ex.ToString().Contains("A task was canceled"))
                {
                    response.ErrorMessage = "";
                }
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorMessage = ex.ToString();
                response.ResponseException = ex;
                return response;
            }
            
        }
    }
}
