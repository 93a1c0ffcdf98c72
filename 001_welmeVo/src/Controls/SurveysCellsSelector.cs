using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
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
                // Non-null items are expected to be SurveyDetailResModel, whose ID decides the
                // template.
                var surveyModel = item as SurveyDetailResModel;
                if (VMLocator.SurveyViewModel.LocalDataManager.HasUnhandledNotificationsForSurvey(surveyModel.ID))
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
