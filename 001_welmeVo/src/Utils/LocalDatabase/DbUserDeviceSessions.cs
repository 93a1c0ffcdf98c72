/*
 * Stores one device session event as a SQLite row and turns it into a UserDeviceSessionModel for a
 * given user.
 */
using System;
using SQLite;
using welmeVo.Models;
using welmeVo.Models.JsonModels;

namespace welmeVo.Utils.LocalDatabase
{
    [Table("UserDeviceSessions")]
    public class DbUserDeviceSessions : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public DateTime TimeStamp { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public string DeviceModel { get; set; }
        public string TableName => "UserDeviceSessions";

        public object ConvertToModel(int userId)
        {
            var model = new UserDeviceSessionModel() { TimeStamp = TimeStamp ,Status = Status , Name = Name,DeviceModel = DeviceModel};
            model.UserId = userId;
            // DateUtc is the moment of conversion, not the stored TimeStamp. Converting the same
            // row twice therefore gives two different DateUtc values.
            model.DateUtc = DateTime.UtcNow;
            return model;
        }
    }
}
