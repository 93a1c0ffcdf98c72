/*
 * Stores one display on/off reading with its UTC time as a SQLite row, and turns it into a
 * DisplayStatusModel for a given user.
 */
using System;
using SQLite;
using welmeVo.Models;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Utils.LocalDatabase
{
    [Table("DisplayStatus")]
    public class DbDisplayStatus : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string TableName => "DisplayStatus";

        public bool IsDisplayOn { get; set; }

        public DateTime DateUtc { get; set; }

        /// <summary>
        /// The row stores no user, so the caller supplies userId. The local ID is not copied to the
        /// model.
        /// </summary>
        public object ConvertToModel(int userId)
        {
            var model = new DisplayStatusModel();
            model.UserId = userId;
            model.DateUtc = DateUtc;
            model.IsDisplayOn = IsDisplayOn;
            return model;
        }
    }
}
