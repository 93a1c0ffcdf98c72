using System;
using welmeVo.Models.DbModels;

namespace welmeVo.Models.JsonModels
{
    /// <summary>
    /// Rows the phone uploads in DesertationRequest batches; each is stamped with the user and
    /// the UTC time of the reading.
    /// </summary>
    public class AccelometerModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class GyroModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class LightModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public float Value { get; set; }
    }

    public class TemperatureModel : TemperatureData { }

    /// <summary>
    /// Steps is the running total of the UTC day.
    /// </summary>
    public class StepModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public int Steps { get; set; }
    }

    public class UserActivityModel : UserActivityData { }

    public class DisplayStatusModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public bool IsDisplayOn { get; set; }
    }

    public class LocationTrackingModel
    {
        public int UserId { get; set; }
        public DateTime DateUtc { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public double SpeedAccuracy { get; set; }
    }

    /// <summary>
    /// TimeStamp is when the session started or stopped (Status 1 or 0); DateUtc is when it was
    /// sent.
    /// </summary>
    public class UserDeviceSessionModel : UserDeviceSession
    {
        public DateTime DateUtc { get; set; }
    }

    public class CallHistoryModel : PhoneCallData { }

    public class SmsItemModel : PhoneSmsData { }

    /// <summary>
    /// Foreground use of one app between FirstTimeStamp and LastTimeStamp.
    /// </summary>
    public class AppUsageStatModel
    {
        public string PackageName { get; set; }
        public DateTime FirstTimeStamp { get; set; }
        public DateTime LastTimeStamp { get; set; }
        public TimeSpan TotalTimeInForeground { get; set; }
    }

    /// <summary>
    /// A boot or shutdown of the device (Action) and when it happened.
    /// </summary>
    public class DeviceBootModel
    {
        public string Action { get; set; }
        public DateTime DateUtc { get; set; }
    }
}
