/*
 * Stores one location fix as a SQLite row: position, altitude, speed and their accuracies, with a
 * UTC time. ConvertToModel turns the row into a LocationTrackingModel tagged with a user the
 * caller supplies.
 */
using System;
using welmeVo.Models;
using welmeVo.Models.JsonModels;
using SQLite;

namespace welmeVo.Utils.LocalDatabase
{
    [Table("LocationTracking")]
    public class DbLocationTracking : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public DateTime DateUtc { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }

        /// <summary>
        /// The accuracy values are stored exactly as given, with no range check or unit conversion.
        /// </summary>
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public double SpeedAccuracy { get; set; }
          
        public string TableName => "LocationTracking";

        /// <summary>
        /// Copies every stored column except ID onto a new model and adds the caller's userId,
        /// which this table does not hold.
        /// </summary>
        public object ConvertToModel(int userId)
        {
            var model = new LocationTrackingModel();
            model.UserId = userId;
            model.DateUtc = DateUtc;
            model.Longitude = Longitude;
            model.Latitude = Latitude;
            model.Altitude = Altitude;
            model.Speed = Speed;
            model.HorizontalAccuracy = HorizontalAccuracy;
            model.VerticalAccuracy = VerticalAccuracy;
            model.SpeedAccuracy = SpeedAccuracy;
            return model;
        }
    }
}
