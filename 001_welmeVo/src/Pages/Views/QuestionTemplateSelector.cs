using System;
using System.Collections.Generic;
using welmeVo.Models;
using welmeVo.Models.JsonModels.Responses;
using Xamarin.Forms;

namespace welmeVo.Pages.Views
{
    /// <summary>
    /// Picks the question view for a question by its type.
    /// </summary>
    public class QuestionTemplateSelector : Controls.DataTemplateSelector
    {
        /// <summary>
        /// Every question type the server can send needs an entry; a missing type makes
        /// SelectTemplate throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<QuestionsTypeEnum, Type> Views = new Dictionary<QuestionsTypeEnum, Type>
        {
            { QuestionsTypeEnum.RadioQuestion, typeof(SingleSelectionView) },
            { QuestionsTypeEnum.CheckboxQuestion, typeof(MultiSelectionView) },
            { QuestionsTypeEnum.GridQuestion, typeof(PointSelectionView) },
            { QuestionsTypeEnum.EqualizerSlider, typeof(SliderEqualizerView) },
            { QuestionsTypeEnum.Slider, typeof(SliderSelectionView) },
            { QuestionsTypeEnum.Time, typeof(TimeSelectionView) },
            { QuestionsTypeEnum.DurationHM, typeof(HMSelectionView) },
            { QuestionsTypeEnum.DurationH, typeof(HSelectionView) },
            { QuestionsTypeEnum.DurationM, typeof(MSelectionView) },
            { QuestionsTypeEnum.Text, typeof(TextTypingView) },
            { QuestionsTypeEnum.CategorySlider, typeof(SliderCategoryView) },
            { QuestionsTypeEnum.SingleSelectionImageList, typeof(SingleImageSelectionView) },
            { QuestionsTypeEnum.MultiSelectionImageList, typeof(MultiImageSelectionView) },
            { QuestionsTypeEnum.Video, typeof(VideoView) },
            { QuestionsTypeEnum.SelfieRecorder, typeof(SelfieRecorderView) },
            { QuestionsTypeEnum.NumberInput, typeof(NumberInputView) },
        };

        /// <summary>
        /// Per instance: each selector builds a type's DataTemplate on first use and reuses it
        /// afterwards.
        /// </summary>
        readonly Dictionary<QuestionsTypeEnum, DataTemplate> templates = new Dictionary<QuestionsTypeEnum, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, BindableObject container)
        {
            // The item must be a BaseQuestionRes; any other item throws InvalidCastException, and
            // null throws NullReferenceException.
            var type = ((BaseQuestionRes)item).QuestionType;
            if (!templates.TryGetValue(type, out var template))
                templates[type] = template = new DataTemplate(Views[type]);
            return template;
        }
    }
}
