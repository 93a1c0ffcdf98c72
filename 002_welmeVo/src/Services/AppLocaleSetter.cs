using System.Globalization;
using System.Threading;
using welmeVo.Utils.Services;

namespace welmeVo.Services
{
    public class AppLocaleSetter : ILocaleSetter
    {
        /// <summary>
        /// Affects only the calling thread. An unknown culture name makes CultureInfo throw.
        /// </summary>
        public void SetLocale(string lg)
        {
            var locale = new CultureInfo(lg);

            Thread.CurrentThread.CurrentCulture = locale;
            Thread.CurrentThread.CurrentUICulture = locale;
        }
    }
}
