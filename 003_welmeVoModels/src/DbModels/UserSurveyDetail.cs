/*
 * Records one response within a user's survey session: the question, the chosen answer text and
 * value, the response time, a skip flag, and any audio or video file path.
 */
using Newtonsoft.Json;
using System;

namespace welmeVo.Models.DbModels
{
	public class UserSurveyDetail
	{
		public int ID { get; set; }

		public int UserSurveyID { get; set; }

		public int QuestionID { get; set; }

		public string SelectedAnswerText { get; set; }
		public string SelectedAnswerValue { get; set; }

		public DateTime ResponseTime { get; set; }


        public bool IsSkipped { get; set; }

        public string AudioFilePath { get; set; }

        public string VideoFilePath { get; set; }

        public UserSurvey UserSurvey { get; set; }
        public Question Question { get; set; }



    }
}
