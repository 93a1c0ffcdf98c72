/*
 * Describes a survey: its name, code, order, type and unlock date, along with its questions and
 * the user sessions started on it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace welmeVo.Models.DbModels
{
	public class Survey
	{

        public Survey()
        {
            this.Questions = new List<Question>();
        }

        public int ID { get; set; }
        /// <summary>
        /// UnlockDate defaults to the UTC moment the object is constructed.
        /// </summary>
        public DateTime UnlockDate { get; set; } = DateTime.UtcNow;
        public string Name { get; set; }
        public string Code { get; set; }

        public int SurveyTypeID { get; set; }
        public int Order { get; set; }

        public SurveyType SurveyType { get; set; }
        public List<Question> Questions { get; set; }
        public List<UserSurvey> Sessions { get; set; }
    }
}
