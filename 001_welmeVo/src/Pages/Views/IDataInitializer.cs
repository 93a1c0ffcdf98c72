using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Pages.Views
{
    /// <summary>
    /// Defines methods to init a view with question data
    /// </summary>
    public interface IDataInitializer
    {
        /// <summary>
        /// Sets question object
        /// </summary>
        /// <param name="obj">Question</param>
        void SetQuestionObject(BaseQuestionRes obj);
    }
}
