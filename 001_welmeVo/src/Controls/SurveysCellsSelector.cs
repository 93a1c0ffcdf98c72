using welmeVo.Models.JsonModels.Responses;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class SurveysCellsSelector : Xamarin.Forms.DataTemplateSelector

    {
        /// <summary>
        /// Built once so every call returns the same two instances, as Xamarin.Forms list recycling
        /// requires.
        /// </summary>
        public SurveysCellsSelector()
        {
            this.NormalCellTemplate = new DataTemplate(typeof(SurveysCell));
            this.NotificationCellTemplate = new DataTemplate(typeof(SurveysNotificationCell));



        }

        private readonly DataTemplate NormalCellTemplate;
        private readonly DataTemplate NotificationCellTemplate;


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                // Non-null items are expected to be SurveyDetailResModel. The template follows the
                // flag its cell's visibility binds to, so a reminder that fires after the list was
                // loaded cannot give the row an invisible cell.
                var surveyModel = item as SurveyDetailResModel;
                if (surveyModel.HasUnhandledNotifications)
                {
                    return this.NotificationCellTemplate;
                }
                else
                {
                    return this.NormalCellTemplate;
                }


            }

            // Null items get no template.
            return null;
        }
    }
}
