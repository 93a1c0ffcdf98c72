/*
 * Reads the LabsServers key with no label from Azure App Configuration and parses its value as a
 * JSON array of server strings. An empty array throws, so callers receive either at least one
 * entry or an exception.
 */
using Azure.Data.AppConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace welmeVo.Utils.Services.Implementation
{
    public class AppSettingsService : IAppSettingsService
    {
        public AppSettingsService()
        {
        }

        public async Task<List<string>> GetWelmevoServers()
        {
            ConfigurationClient configurationClient = new ConfigurationClient(Constants.AzureAppConfigConnectionString);
            var setting = await configurationClient.GetConfigurationSettingAsync("LabsServers", null);
            var APIserverlist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(setting.Value.Value);
            if (!APIserverlist.Any())
            {
                throw new Exception("No Servers found");
            }

            return APIserverlist;
        }
    }
}
