/*
 * Names a survey type and holds its reset interval, its use count and its surveys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class SurveyType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ResetInterval { get; set; }
        public int UseCount{ get; set; }


        public SurveyType()
        {
            this.Surveys = new List<Survey>();
        }

        /// <summary>
        /// JsonIgnore leaves this list out of JSON, so a serialized Survey does not loop back
        /// through its type.
        /// </summary>
        [JsonIgnore]
        public List<Survey> Surveys { get; set; }

    }
}
