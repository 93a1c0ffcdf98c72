/*
 * Carries a user-facing text in FriendlyMessage; the base Exception message is left at its
 * default.
 */
using System;

namespace welmeVo.Utils.Exceptions
{
    public class NotificationReloadException : Exception
    {
        public string FriendlyMessage { get; set; }

        public NotificationReloadException(string friendlyMessage)
        {
            this.FriendlyMessage = friendlyMessage;
        }
    }
}
