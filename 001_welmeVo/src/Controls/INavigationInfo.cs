namespace welmeVo.Controls
{
    /// <summary>
    /// Defines methods to notify a view about page appearance
    /// </summary>
    public interface INavigationInfo
    {
        /// <summary>
        /// Called when view is about to appear
        /// </summary>
        void ViewWillAppear();

        /// <summary>
        /// Called when view is about to disappear
        /// </summary>
        void ViewWillDisappear();
    }
}
