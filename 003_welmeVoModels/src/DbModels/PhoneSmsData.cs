/*
 * Records one text message per row: the user, the contact, the message type and its UTC time.
 */
using System;
using Newtonsoft.Json;


namespace welmeVo.Models.DbModels
{
    public class PhoneSmsData
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public string Contact { get; set; }
        public string SmsType { get; set; }
        public DateTime DateUtc { get; set; }
    }


}
