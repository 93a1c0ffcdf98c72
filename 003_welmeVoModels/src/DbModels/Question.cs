/*
 * Describes one survey question: its text and answer type, display settings for sliders, grids,
 * voice recording and the camera, its possible answers, and the responses that use it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace welmeVo.Models.DbModels
{
	public class Question
	{

        /// <summary>
        /// Answers starts as an empty list, so callers can add to it without a null check;
        /// UsedInSurveies gets no default and stays null until it is set.
        /// </summary>
        public Question()
        {
			this.Answers = new List<Answer>();
		}

		public int SurveyID { get; set; }
		public int ID { get; set; }
		public string Text { get; set; }
		public bool IsFirst { get; set; }
		public bool IsLast { get; set; }
		public int Identifier { get; set; }
		// This field contains expression for automatic determining next question to be asked
		public string NextQuestionExpression { get; set; }

		/// <summary>
		/// The initializer makes a new question required unless this is set to false.
		/// </summary>
		public bool IsRequired { get; set; } = true;

		public QuestionsTypeEnum AnswersType{ get; set; }
        public string QuestionMainImage { get; set; }
        public int SliderMinValue { get; set; }
        public int SliderMaxValue { get; set; }
        public string NumberInputUnitLabel { get; set; }

        public string SliderMinImage { get; set; }
        public string SliderMaxImage { get; set; }
        public int MaxLength { get; set; }
        public string GridXLabel { get; set; }
        public string GridYLabel { get; set; }
        public bool CanVoiceRecord { get; set; }
        public TimeSpan VoiceRecordMaxTime{ get; set; }
        public string VideoUrl { get; set; }
        public bool IsUserFaceRecorded { get; set; }
        public bool HasCameraBlurEffect { get; set; }
        public bool HasCameraSilhouetteEffect { get; set; }
        public string CustomGroupId { get; set; }

        public List<Answer> Answers { get; set; }

        public List<UserSurveyDetail> UsedInSurveies { get; set; }

	}
}
