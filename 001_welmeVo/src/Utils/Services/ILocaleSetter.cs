namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for setting application locale
    /// </summary>
    public interface ILocaleSetter
    {
        /// <summary>
        /// Sets locale
        /// </summary>
        /// <param name="lg">Specified locale</param>
        void SetLocale(string lg);
    }
}
