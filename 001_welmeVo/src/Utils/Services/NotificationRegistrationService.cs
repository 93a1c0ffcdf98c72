/*
 * Registers this device's push installation with the app's API and caches the push channel and
 * tags in SecureStorage. Registration sends a PUT with the installation, and deregistration sends
 * a DELETE by device ID. RefreshRegistrationAsync re-registers with the cached tags when the
 * platform token has changed. Requests go through SendAsync, which sends only when the device
 * reports internet access.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using welmeVo.Models.JsonModels.Requests;

namespace welmeVo.Utils.Services
{
    public class NotificationRegistrationService : INotificationRegistrationService
	{
		const string RequestUrl = "Announcements/installations";
		const string CachedDeviceTokenKey = "cached_device_token";
		const string CachedTagsKey = "cached_tags";

		IDeviceInstallationService DeviceInstallationService
			=> CommonServiceLocator.ServiceLocator.Current.GetInstance<IDeviceInstallationService>();

		HttpClient client;
		string _baseApiUrl;

		public NotificationRegistrationService()
		{
			client = new HttpClient();
			client.DefaultRequestHeaders.Add("Accept", "application/json");
			_baseApiUrl = Constants.ApiUrl;
		}

		public async Task DeregisterDeviceAsync()
		{
			
			// A cached token is the only record of a past registration; without one, no request is
			// made.
			if (await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false) == null)
			{
				// not registered => do nothing
				return;
			}

			var id = DeviceInstallationService?.GetDeviceId();
			if (string.IsNullOrWhiteSpace(id))
			{
				throw new Exception("Unable to resolve an ID for the device.");
			}

			// The cached token and tags are cleared after this call returns, whether it reports
			// true or false, for example when offline.
			await SendAsync(HttpMethod.Delete, RequestUrl + "/" + id).ConfigureAwait(false);

			SecureStorage.Remove(CachedDeviceTokenKey);
			SecureStorage.Remove(CachedTagsKey);
		}

		public async Task RegisterDeviceAsync(params string[] tags)
		{
			var deviceInstallation = DeviceInstallationService?.GetDeviceInstallation(tags);

			var hasSucceeded = await this.SendAsync(HttpMethod.Put, RequestUrl, deviceInstallation).ConfigureAwait(false);

			// The cache is written only after a success status, so a failed or offline attempt
			// leaves any earlier cache in place.
			if (hasSucceeded)
			{
				await SecureStorage.SetAsync(CachedDeviceTokenKey, deviceInstallation.PushChannel).ConfigureAwait(false);
				await SecureStorage.SetAsync(CachedTagsKey, JsonConvert.SerializeObject(tags));
			}
		}

		public async Task RefreshRegistrationAsync()
		{
			var cachedToken = await SecureStorage.GetAsync(CachedDeviceTokenKey).ConfigureAwait(false);
			var cachedTagsJson = await SecureStorage.GetAsync(CachedTagsKey).ConfigureAwait(false);
			if (string.IsNullOrWhiteSpace(cachedToken) ||
				string.IsNullOrWhiteSpace(cachedTagsJson) ||
				string.IsNullOrWhiteSpace(DeviceInstallationService.Token))
			{
				return;
			}

			// For example, cached token abc and current token xyz re-register with the cached
			// tags, while an unchanged token returns here with no request.
			if (cachedToken == DeviceInstallationService.Token)
			{
				return;
			}

			var cachedTags = JsonConvert.DeserializeObject<string[]>(cachedTagsJson);

			// use the cached Tags since we won't get them from device installation service.
			await RegisterDeviceAsync(cachedTags);
		}

		private async Task<bool> SendAsync<T>(HttpMethod requestType, string requestUri, T obj)
		{
			string serializedContent = null;

			// Serialization runs on a pool thread, and the resulting JSON is then sent as the
			// request body.
			await Task.Run(() => serializedContent = JsonConvert.SerializeObject(obj)).ConfigureAwait(false);

			return await SendAsync(requestType, requestUri, serializedContent);
		}

		private async Task<bool> SendAsync(HttpMethod requestType, string requestUri, string jsonRequest = null)
		{
			var request = new HttpRequestMessage(requestType, new Uri(_baseApiUrl + requestUri));

			System.Console.WriteLine("BaseURL -------- "+_baseApiUrl + requestUri);

			if (jsonRequest != null)
			{
                request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
			}

			// Without internet access, no request is made and false is returned. A non-success
			// status is reported to App Center and also gives false.
			var acc = Connectivity.NetworkAccess;
			if (acc == NetworkAccess.Internet)
			{
                var response = await client.SendAsync(request).ConfigureAwait(false);
				if (response.IsSuccessStatusCode)
				{
                    return true;
                }

                Crashes.TrackError(new Exception("Failed to communicate with notification api."));
            }

			return false;
		}
	}
}
