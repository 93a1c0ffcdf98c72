namespace welmeVo.Resources.Fonts
{
    /// <summary>
    /// Contains styles for default Forms Awesome font
    /// </summary>
    public static class FaFont
    {
        /// <summary>
        /// Circle
        /// </summary>
        public const string Circle = "\uf111";

        /// <summary>
        /// Trash Alt
        /// </summary>
        public const string TrashAlt = "\uf2ed";

        /// <summary>
        /// Check
        /// </summary>
        public const string Check = "\uf00c";

        /// <summary>
        /// Play
        /// </summary>
        public const string Play = "\uf04b";

        /// <summary>
        /// Stop
        /// </summary>
        public const string Stop = "\uf04d";

        /// <summary>
        /// Microphone
        /// </summary>
        public const string Microphone = "\uf130";
    }
}
