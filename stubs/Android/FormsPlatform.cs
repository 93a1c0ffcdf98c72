// Stands in for Xamarin.Forms.Platform.Android (Xamarin.Forms's Android platform): Forms.Init with the
// platform services Xamarin.Forms needs (main thread, timers, alerts), FormsApplicationActivity (app
// lifecycle, modal navigation, back button, pages' appearing as the screen changes), ViewRenderer and the
// ExportRenderer registration. Nothing is drawn: the host shows the Forms element tree itself.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AContext = global::Android.Content.Context;
using AHost = global::Android.Host;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool subscribed;
        public static bool IsInitialized { get; private set; }
        [Obsolete("Context is obsolete; use a local context")] public static AContext Context { get; private set; }

        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (AHost.MainThreadId == 0) AHost.BecomeMainThread();
            if (IsInitialized) return;
            // The idiom is always Phone in this stub, unlike Xamarin.Forms on Android, which picks
            // Tablet or Phone from the device's screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HostDeviceInfo();
            Ticker.SetDefault(new HostTicker());
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (p, a) => AHost.Alerts.Add(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => AHost.ActionSheets.Add(a));
            }
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application app; PlatformNavigation navigation; bool started, sleeping;

        protected void LoadApplication(Application application)
        {
            app = application;
            Application.Current = application;
            navigation = new PlatformNavigation(application);
            application.NavigationProxy.Inner = navigation;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) navigation.MainPageChanged(); };
            application.DescendantAdded += (s, e) => navigation.TreeChanged = true;
            PlatformNavigation.Current = navigation;
            AHost.Post(navigation.Refresh);
        }

        protected override void OnStart() { base.OnStart(); if (!started && app != null) { started = true; app.SendStart(); } }
        protected override void OnResume() { base.OnResume(); if (sleeping) { sleeping = false; app.SendResume(); } }
        protected override void OnPause() { base.OnPause(); if (app != null && !sleeping) { sleeping = true; app.SendSleep(); } }

        /// <summary>Back goes to the top modal page, then to the main page; if no page takes it, the activity's default (finish).</summary>
        public override void OnBackPressed()
        {
            if (navigation != null && navigation.Back()) return;
            base.OnBackPressed();
        }
    }

    /// <summary>The platform's side of navigation: the modal stack, and Appearing/Disappearing sent as the visible page changes.</summary>
    public class PlatformNavigation : INavigation
    {
        public static PlatformNavigation Current { get; internal set; }
        readonly Application app; readonly List<Page> modals = new List<Page>(); List<Page> shown = new List<Page>();
        internal bool TreeChanged;
        /// <summary>Pages a library shows above the screen (Rg popups: the host sets this to the popup stack); they are put on the platform too.</summary>
        public static Func<IEnumerable<Page>> OverlayPages;
        internal PlatformNavigation(Application app) { this.app = app; AHost.AfterWork = Refresh; }

        public IReadOnlyList<Page> ModalStack => modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();
        /// <summary>The page on the screen: the top modal page, else the main page, down through navigation/tabbed/flyout pages.</summary>
        public Page VisiblePage => Chain().LastOrDefault();

        IEnumerable<Page> Chain()
        {
            var p = modals.LastOrDefault() ?? app.MainPage;
            while (p != null)
            {
                yield return p;
                p = p is FlyoutPage f ? f.Detail : p is IPageContainer<Page> c ? c.CurrentPage : null;
            }
        }

        internal void MainPageChanged() { modals.Clear(); Refresh(); }

        /// <summary>Sends Disappearing to pages no longer shown and Appearing to pages now shown; makes the renderers of new views.</summary>
        public void Refresh()
        {
            foreach (var overlay in OverlayPages?.Invoke() ?? Enumerable.Empty<Page>()) Renderers.CreateAll(overlay);
            var now = Chain().ToList();
            if (now.SequenceEqual(shown) && !TreeChanged) return;
            var old = shown; shown = now; TreeChanged = false;
            foreach (var p in old.Where(p => !now.Contains(p)).Reverse()) p.SendDisappearing();
            if (now.Count > 0)
            {
                Renderers.CreateAll(now[0]);
                if (!old.Contains(now[0])) now[0].Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            foreach (var p in now.Where(p => !old.Contains(p))) p.SendAppearing();
        }

        internal bool Back()
        {
            var top = modals.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return app.MainPage != null && app.MainPage.SendBackButtonPressed();
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, unlike
        /// Xamarin.Forms, which animates the modal page in before the task completes.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { modals.Add(page); Refresh(); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals.LastOrDefault();
            if (page != null) { modals.RemoveAt(modals.Count - 1); Refresh(); }
            return Task.FromResult(page);
        }
        static Exception NotModal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NotModal();
        public Task<Page> PopAsync() => throw NotModal();
        public Task<Page> PopAsync(bool animated) => throw NotModal();
        public Task PopToRootAsync() => throw NotModal();
        public Task PopToRootAsync(bool animated) => throw NotModal();
        public Task PushAsync(Page page) => throw NotModal();
        public Task PushAsync(Page page, bool animated) => throw NotModal();
        public void RemovePage(Page page) => throw NotModal();
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>The renderers registered with [assembly: ExportRenderer], made for the views on the screen.</summary>
    public static class Renderers
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> made = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The element's renderer (made and given the element on first call), or null if none is registered for its type.</summary>
        public static IVisualElementRenderer Get(VisualElement element)
        {
            if (made.TryGetValue(element, out var r)) return r;
            if (Registrar.Registered.GetHandlerType(element.GetType()) == null) return null;
            r = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element);
            if (r == null) return null;
            made.Add(element, r);
            r.SetElement(element);
            return r;
        }

        /// <summary>Marks the tree as on the platform (pending alerts go out, layout runs) and makes its renderers.</summary>
        internal static void CreateAll(Element root)
        {
            if (root is VisualElement v) { ((IVisualElementController)v).IsPlatformEnabled = true; Get(v); }
            foreach (var child in ((IElementController)root).LogicalChildren.ToList()) CreateAll(child);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
#pragma warning disable 618
        protected ViewRenderer() : base(Forms.Context) { }
#pragma warning restore 618
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = (TView)element;
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
        /// <summary>The native view goes on the screen, where it is drawn.</summary>
        protected void SetNativeControl(TNativeView control) { Control = control; control?.Invalidate(); }
    }

    public static class ColorExtensions
    {
        static int C(double v) => (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
        public static global::Android.Graphics.Color ToAndroid(this Color color) => new global::Android.Graphics.Color(C(color.R), C(color.G), C(color.B), C(color.A));
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !AHost.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, unlike Xamarin.Forms on Android, which reads the night mode
        /// of the device's configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => AHost.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => AHost.AddTimer(interval, callback);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) { using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2"))); }
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10; case NamedSize.Small: return 14; case NamedSize.Medium: return 17; case NamedSize.Large: return 22;
                case NamedSize.Body: return 16; case NamedSize.Caption: return 12; case NamedSize.Header: return 96; case NamedSize.Title: return 24; case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// The cancellation token is ignored in this stub, unlike Xamarin.Forms on Android, which
        /// passes it to the request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
        public void OpenUriAction(Uri uri) => AHost.OpenedUris.Add(uri);
        public void QuitApplication() => AHost.CurrentActivity?.Finish();
        /// <summary>No native views to measure: a view asks for its constraint's width (100 if unbounded) and one line (40).</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, double.IsInfinity(heightConstraint) ? 40 : Math.Min(40, heightConstraint)));
    }

    /// <summary>The app's own storage (the image cache of UriImageSource): the "isolated" folder in the app's files folder.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        static string P(string path) { var root = Path.Combine(AHost.DataDir, "isolated"); Directory.CreateDirectory(root); return Path.Combine(root, path); }
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    /// <summary>Animation frames every 16 ms on the main thread.</summary>
    class HostTicker : Ticker
    {
        bool on;
        protected override void EnableTimer() { if (on) return; on = true; AHost.AddTimer(TimeSpan.FromMilliseconds(16), () => { if (on) SendSignals(); return on; }); }
        protected override void DisableTimer() => on = false;
    }

    class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes in this stub, unlike Xamarin.Forms, which reads the device's display
        /// metrics; 411 × 2.625 ≈ 1079 pixels wide.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2160);
        public override Size ScaledScreenSize => new Size(411, 823);
        public override double ScalingFactor => 2.625;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, unlike Xamarin.Forms on Android, which fills it with
        /// the Device.Styles entries, so those style keys do not resolve here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
