using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace welmeVo.Models.JsonModels.Responses
{
    /// <summary>
    /// A question as the survey session shows it; each kind adds the fields its view reads and the
    /// answer its view writes. Identifier and NextQuestionExpression lead to the next question.
    /// </summary>
    public abstract class BaseQuestionRes : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }
        public string QuestionText { get; set; }
        public QuestionsTypeEnum QuestionType { get; set; }
        public string NextQuestionExpression { get; set; }
        public int Identifier { get; set; }
        public bool IsFirst { get; set; }
        public int Index { get; set; }
        public bool IsRequired { get; set; }
        public bool CanRecordAudio { get; set; }
        public TimeSpan VoiceRecordMaxTime { get; set; }
        public bool IsUserFaceRecorded { get; set; }
        /// <summary>
        /// Path of the voice answer recorded on the phone, null when there is none.
        /// </summary>
        public string AudioFile { get; set; }
        /// <summary>
        /// Path of the video recorded with the answer (face recording or selfie), null when there is none.
        /// </summary>
        public string VideoFile { get; set; }
        public string Image { get; set; }
        public bool HasImage => !string.IsNullOrEmpty(Image);

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class BaseSelectionListQuestion : BaseQuestionRes
    {
        public List<AnswerResModel> Answers { get; set; } = new List<AnswerResModel>();
    }

    /// <summary>
    /// A choice list that may offer "Other" with a typed answer of at most MaxResponseLength.
    /// </summary>
    public class WithOtherSelection : BaseSelectionListQuestion
    {
        public bool HasOtherOption { get; set; }
        public int MaxResponseLength { get; set; }
        public string UserSpecifiedResponse { get; set; }
    }

    public class RadioButtonQuestionResModel : WithOtherSelection { }

    public class MultiCheckBoxQuestionResModel : WithOtherSelection { }

    /// <summary>
    /// A slider over the answers, first to last.
    /// </summary>
    public class CategorySliderQuestionResModel : BaseSelectionListQuestion
    {
        string _selectedValueText;
        public string SelectedValueText { get => _selectedValueText; set => Set(ref _selectedValueText, value); }
        public string MinValueText => Answers.FirstOrDefault()?.Text;
        public string MaxValueText => Answers.LastOrDefault()?.Text;
    }

    public class SliderQuestionResModel : BaseQuestionRes
    {
        double _value;
        public int Min { get; set; }
        public int Max { get; set; }
        public double Value { get => _value; set => Set(ref _value, value); }
    }

    /// <summary>
    /// A vertical slider between Image1 and Image2, ticked at both ends and the middle.
    /// </summary>
    public class EqualizerSliderQuestionResModel : BaseQuestionRes
    {
        double _value;
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public double TickFrequency => (Max - Min) / 2.0;
        public double Value { get => _value; set => Set(ref _value, value); }
    }

    /// <summary>
    /// The answer is a cell of the grid; the view stores both axes inverted (6 minus the cell).
    /// </summary>
    public class PointSelectionQuestionResModel : BaseQuestionRes
    {
        public string XLabel { get; set; }
        public string YLabel { get; set; }
        public PointModel Point { get; set; } = new PointModel();
    }

    public class PointModel
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class TimeQuestionResModel : BaseQuestionRes
    {
        public TimeSpan Time { get; set; }
    }

    public class DurationHMQuestionResModel : BaseQuestionRes
    {
        public TimeSpan Time { get; set; }
    }

    public class DurationHQuestionResModel : BaseQuestionRes
    {
        public int Hours { get; set; }
    }

    public class DurationMQuestionResModel : BaseQuestionRes
    {
        public int Minutes { get; set; }
    }

    public class TextQuestionResModel : BaseQuestionRes
    {
        public int MaxLength { get; set; }
        public string Text { get; set; }
    }

    public class NumberInputQuestionResModel : BaseQuestionRes
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public string UnitLabel { get; set; }
        public int Value { get; set; }
    }

    public class VideoQuestionResModel : BaseQuestionRes
    {
        public string VideoUrl { get; set; }
    }

    public class SelfieRecorderQuestionResModel : BaseQuestionRes
    {
        public bool HasCameraBlurEffect { get; set; }
        public bool HasCameraSilhouetteEffect { get; set; }
    }
}
