/*
 * Numbers the answer types a question can use; 15 is skipped, so SelfieRecorder is 16 and
 * NumberInput is 17, and stored numbers must keep these values.
 */
namespace welmeVo.Models
{
    public enum QuestionsTypeEnum
    {
        RadioQuestion = 1,
        CheckboxQuestion = 2,
        GridQuestion = 3,
        EqualizerSlider = 4,
        Slider = 5,
        Time = 6,
        DurationHM = 7,
        DurationH = 8,
        DurationM = 9,
        Text = 10,
        CategorySlider = 11,
        SingleSelectionImageList = 12,
        MultiSelectionImageList = 13,
        Video = 14,
        SelfieRecorder = 16,
        NumberInput = 17
    }
}
