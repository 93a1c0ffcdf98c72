/*
 * Records one temperature reading for a user at a UTC time, as a float.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class TemperatureData
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public float Value { get; set; }
    }
}
