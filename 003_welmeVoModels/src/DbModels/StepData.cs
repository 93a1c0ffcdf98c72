/*
 * Records a user's step count at a UTC date, one reading per row.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class StepData
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public int StepCount { get; set; }

    }
}
