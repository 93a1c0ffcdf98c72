/*
 * Records an activity label for a user at a UTC time, with an integer confidence.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class UserActivityData
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public string Activity { get; set; }
        public int Confidence { get; set; }

    }

}
