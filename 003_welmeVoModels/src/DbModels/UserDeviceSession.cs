/*
 * Records a device event for a user: a timestamp, an integer status, a name and the device model.
 */
using System;
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class UserDeviceSession
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public DateTime TimeStamp { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public string DeviceModel { get; set; }

    }
}
