/*
 * Links a user to a platform name and an installation id.
 */
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class UserNotificationTokens
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public string Platform { get; set; }
        public string InstallationId { get; set; }
    }
}
