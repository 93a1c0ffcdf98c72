// Stands in for small device plug-ins: Xam.Plugin.Connectivity (IsConnected, settable by the host),
// Plugin.XamJam.Screen (the screen size in device-independent units, settable by the host),
// Plugin.CurrentActivity (the activity given to Init), and Sharpnado.MaterialFrame's initializer.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected { get; set; } = true;
    }
}

namespace Plugin.XamJam.Screen
{
    public static class CrossScreen
    {
        public static ScreenImplementation Current { get; } = new ScreenImplementation();
    }

    public class ScreenImplementation
    {
        public ScreenSize Size { get; set; } = new ScreenSize(360, 640);
    }

    public struct ScreenSize
    {
        public ScreenSize(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        object Activity { get; set; }
        void Init(object activity, object bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        public object Activity { get; set; }
        public void Init(object activity, object bundle) => Activity = activity;
    }
}

namespace Sharpnado.MaterialFrame
{
    public static class Initializer
    {
        /// <summary>No MaterialFrame is used by the app's pages, so there is nothing to set up.</summary>
        public static void Initialize(bool loggerEnable, bool debugLogEnable) { }
    }
}
