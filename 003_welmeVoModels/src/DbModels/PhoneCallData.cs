/*
 * Records one phone call per row: the user, the contact, the call type, its UTC time and its
 * duration.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class PhoneCallData
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public string Contact { get; set; }
        public string CallType { get; set; }
        public DateTime DateUtc { get; set; }
        public TimeSpan Duration { get; set; }

    }

}
