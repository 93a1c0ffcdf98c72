// Stands in for the phone's launcher, screen and touch: starts MainActivity with an Intent as the
// launcher (or a tapped notification) does, runs the main thread, shows the Xamarin.Forms page on the
// screen (with the popups, alerts and permission dialogs above it) as numbered text lines, and acts on
// them as a finger would. Used by Program (stdin commands) and by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Hardware;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using welmeVo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AHost = Android.Host;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    public class Phone
    {
        /// <summary>One numbered line of the screen: what it shows (Kind: button, entry, picker, ... or "" for text) and the element behind it.</summary>
        public class Item
        {
            public int N; public string Kind, Label, Text; public Element Element; public Action Row; public string[] Options;
            public override string ToString() => $"{N,3} {Text}";
        }

        public List<Item> Items { get; } = new List<Item>();
        public List<string> Lines { get; } = new List<string>();
        /// <summary>The visible elements of the screen in drawing order (later ones on top).</summary>
        readonly List<VisualElement> drawn = new List<VisualElement>();
        public List<Exception> Errors { get; } = new List<Exception>();
        /// <summary>After an action the main thread runs until the screen stays the same for Quiet (nothing busy), at most SettleLimit.</summary>
        public TimeSpan SettleLimit = TimeSpan.FromSeconds(20), Quiet = TimeSpan.FromSeconds(1.2);
        public static readonly List<Uri> Opened = new List<Uri>();
        int openedShown, urisShown;

        static Phone() => Xamarin.Essentials.Launcher.Opened += (s, uri) => Opened.Add(uri);

        /// <summary>Starts the app as the launcher does (extras: those of the starting Intent), in the data folder given (WELMEVO_DATA_DIR).</summary>
        public static Phone Start(IDictionary<string, string> extras = null, string dataDir = null)
        {
            if (dataDir != null) AHost.DataDir = dataDir;
            var phone = new Phone();
            AHost.OnError = e => { phone.Errors.Add(e); Console.Error.WriteLine(e); };
            PlatformNavigation.OverlayPages = () => PopupNavigation.Instance.PopupStack;
            PermissionsImplementation.RequestHandler = (p, code) => AHost.CurrentActivity?.RequestPermissions(p, code);
            phone.openedShown = Opened.Count;
            if (statics == null) statics = AppStatics();
            phone.Launch(extras);
            return phone;
        }

        /// <summary>An Intent for MainActivity: a new activity if the app is not on, else OnNewIntent (SingleTop) and resume.</summary>
        public void Launch(IDictionary<string, string> extras = null)
        {
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity)) { Action = "android.intent.action.MAIN" };
            foreach (var e in extras ?? new Dictionary<string, string>()) intent.PutExtra(e.Key, e.Value);
            AHost.StartActivity(intent);
            Settle();
        }

        // ---- the app's process ----
        static Dictionary<FieldInfo, object> statics;

        /// <summary>The app's process ends as Android ends it: its static state starts over on the next start; the
        /// device (notifications, alarms, grants, clock, phone data) stays unless <paramref name="newDevice"/>.</summary>
        public static void EndProcess(bool newDevice = false)
        {
            var notes = AHost.Notifications.ToList(); var alarms = AHost.Alarms.ToList(); var channels = AHost.Channels.ToList();
            var granted = AHost.Granted.ToList(); var offset = AHost.Offset; var token = AHost.PushToken; var usage = AHost.UsageAccessGranted;
            var content = AHost.Content.ToList(); var stats = AHost.UsageStats.ToList(); var sensors = AHost.Sensors;
            foreach (var p in PopupNavigation.Instance.PopupStack) PopupNavigation.Instance.RemovePageAsync(p);
            AHost.Reset();
            if (!newDevice)
            {
                foreach (var n in notes) AHost.Notifications[n.Key] = n.Value;
                foreach (var c in channels) AHost.Channels[c.Key] = c.Value;
                AHost.Alarms.AddRange(alarms); AHost.Granted.UnionWith(granted); AHost.PushToken = token; AHost.UsageAccessGranted = usage;
                foreach (var c in content) AHost.Content[c.Key] = c.Value;
                AHost.UsageStats.AddRange(stats); AHost.Sensors = sensors;
                if (offset != TimeSpan.Zero) AHost.AdvanceTime(offset);
            }
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            Application.Current = null;
            if (statics == null) statics = AppStatics();
            else foreach (var s in statics) s.Key.SetValue(null, s.Value);
            GC.Collect(); GC.WaitForPendingFinalizers();
        }

        /// <summary>The app's static fields as they are when its process starts.</summary>
        static Dictionary<FieldInfo, object> AppStatics() => new[] { typeof(welmeVo.App).Assembly, typeof(MainActivity).Assembly }.Distinct()
                .Where(a => a != typeof(Phone).Assembly).SelectMany(a => a.GetTypes())
                .Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => { try { return (f, f.GetValue(null), ok: true); } catch { return (f, null, ok: false); } })
                .Where(x => x.ok).ToDictionary(x => x.f, x => x.Item2);

        // ---- the screen ----
        public Page Page => AHost.CurrentActivity?.IsResumed == true ? PlatformNavigation.Current?.VisiblePage : null;
        public bool Busy => Items.Any(i => i.Kind == "busy");
        /// <summary>An alert, action sheet or permission dialog waits for the user.</summary>
        public bool Waiting => Items.Any(i => i.Kind == "alert" || i.Kind == "sheet" || i.Kind == "permission");
        public string ScreenText => string.Join("\n", Screen());
        public bool Shows(string text) => Screen().Any(l => l.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>What the screen shows now, as lines; the numbered ones can be acted on.</summary>
        public List<string> Screen()
        {
            Items.Clear(); Lines.Clear(); drawn.Clear();
            var page = Page;
            var other = AHost.ExternalActivities.LastOrDefault();
            if (other != null) Lines.Add($"(another app's screen: {other.Action ?? other.Component?.Name} {other.Data}; back returns to the app)".Replace(" ;", ";"));
            else if (page == null) Lines.Add(AHost.CurrentActivity == null ? "(the app is not on the screen)" : "(the app is in the background)");
            else
            {
                var popups = PopupNavigation.Instance.PopupStack;
                var carousel = page.Parent as MultiPage<ContentPage>;
                Lines.Add($"== {page.Title ?? page.GetType().Name}{(carousel != null ? $" (slide {carousel.Children.IndexOf((ContentPage)page) + 1}/{carousel.Children.Count})" : "")} ==");
                foreach (var t in page.ToolbarItems) Add("tool", t.Text, t);
                if (popups.Count == 0) Walk(page, null);
                else { Lines.Add("-- popup " + popups.Last().GetType().Name + " --"); Walk(popups.Last(), null); }
            }
            foreach (var a in AHost.Alerts) Add("alert", $"{a.Title}: {a.Message} [{string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]", null);
            foreach (var s in AHost.ActionSheets) Add("sheet", $"{s.Title}: [{string.Join("] [", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null))}]", null);
            foreach (var r in AHost.PermissionRequests) Add("permission", string.Join(", ", r.Permissions) + " [allow] [deny]", null);
            foreach (var u in Opened.Skip(openedShown).Concat(AHost.OpenedUris.Skip(urisShown))) Lines.Add("(opened outside the app: " + u + ")");
            return Lines;
        }

        Item Add(string kind, string label, Element e, Action row = null, string text = null, string[] options = null)
        {
            var it = new Item { N = Items.Count + 1, Kind = kind, Label = label ?? "", Element = e, Row = row, Options = options };
            it.Text = kind == "" ? it.Label : $"[{kind}] {text ?? it.Label}";
            Items.Add(it); Lines.Add(it.ToString());
            return it;
        }

        void Walk(Element e, Action row)
        {
            if (e is VisualElement v) { if (!v.IsVisible) return; drawn.Add(v); }
            Describe(e, row);
            if (e is ListView lv)
            {
                var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i]; int index = i, before = Items.Count;
                    Action tapRow = () => lv.NotifyRowTapped(index, cell);
                    if (cell is ViewCell vc) Walk(vc.View, tapRow);
                    else if (cell is TextCell tc) Add("", $"{tc.Text} {tc.Detail}".Trim(), tc, tapRow);
                    if (Items.Count == before) Add("row", $"row {i + 1}", cell, tapRow);
                }
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, row);
        }

        static string Strip(string s) => s == null ? null : Regex.Replace(Regex.Replace(s, "<[^>]+>", " "), @"\s+", " ").Trim();
        static string Src(object source) => source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString()
            : source is FontImageSource g ? g.Glyph : source is ImageSource ? "(image)" : source?.ToString();
        static object Prop(object o, string name) => o.GetType().GetProperties().FirstOrDefault(p => p.Name == name)?.GetValue(o);
        static string Field(string placeholder, string text) => string.IsNullOrEmpty(placeholder) ? text : $"{placeholder}: {text}";
        static string Num(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);

        void Describe(Element e, Action row)
        {
            switch (e)
            {
                case Label l: var t = Strip(l.FormattedText?.ToString() ?? l.Text); if (!string.IsNullOrEmpty(t)) Add("", t, l, row); return;
                case Button b: Add("button", b.Text ?? Src(b.ImageSource), b, row, (b.Text ?? Src(b.ImageSource)) + (IsEnabled(b) ? "" : " (disabled)")); return;
                case ImageButton ib: Add("button", Src(ib.Source), ib, row); return;
                case Entry en: Add("entry", en.Placeholder, en, row, Field(en.Placeholder, en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)); return;
                case Editor ed: Add("editor", ed.Placeholder, ed, row, Field(ed.Placeholder, ed.Text)); return;
                case Picker p:
                    var items = p.Items.ToArray();
                    Add("picker", p.Title, p, row, $"{p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < items.Length ? items[p.SelectedIndex] : "-")} {{{string.Join(" | ", items)}}}", items); return;
                case TimePicker tp: Add("time", tp.Time.ToString(@"hh\:mm"), tp, row); return;
                case DatePicker dp: Add("date", dp.Date.ToString("yyyy-MM-dd"), dp, row); return;
                case Slider s: Add("slider", Num(s.Value), s, row, $"{Num(s.Value)} ({Num(s.Minimum)}..{Num(s.Maximum)})"); return;
                case Switch sw: Add("switch", sw.IsToggled ? "on" : "off", sw, row); return;
                case CheckBox cb: Add(cb.IsChecked ? "x" : " ", "", cb, row); return;
                case Xamarin.Forms.RadioButton rb: Add(rb.IsChecked ? "•" : " ", rb.Content?.ToString(), rb, row); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add("busy", "", ai, row); return;
                case Image im: Add("image", Src(im.Source), im, row); return;
                case WebView w: Add("web", Strip((w.Source as HtmlWebViewSource)?.Html ?? (w.Source as UrlWebViewSource)?.Url), w, row); return;
            }
            if (!(e is View) || e is Layout || e.GetType().Assembly == typeof(View).Assembly) return;
            // The app's and the libraries' own views, by their members.
            var text = Prop(e, "Text") as string;
            if (Prop(e, "Checked") is bool on) Add(on ? "•" : " ", text, e, row);
            else if (Prop(e, "Value") is double d && Prop(e, "Maximum") is double max) Add("slider", Num(d), e, row, $"{Num(d)} ({Num((double)Prop(e, "Minimum"))}..{Num(max)})");
            else if ((Prop(e, "SelectedIndex") ?? Prop(e, "SelectedSegment")) is int sel)
            {
                var opts = ((Prop(e, "ItemsSource") ?? Prop(e, "Children")) as System.Collections.IEnumerable)?.Cast<object>().Select(o => o is Element x ? Prop(x, "Text") as string : o?.ToString()).ToArray() ?? new string[0];
                Add("choice", "", e, row, $"{(sel >= 0 && sel < opts.Length ? opts[sel] : "-")} {{{string.Join(" | ", opts)}}}", opts);
            }
            else if (Prop(e, "HorizontalCellIndex") is int cx && Prop(e, "VerticalCellIndex") is int cy) Add("grid", "", e, row, $"cell {cx},{cy} (pick N x,y taps a cell)");
            else if (e.GetType().GetProperty("Source") != null) Add(e.GetType().Name, Src(Prop(e, "Source")), e, row, $"{Src(Prop(e, "Source"))} {Prop(e, "State")}".Trim());
            else if (!string.IsNullOrEmpty(text)) Add("", text, e, row);
        }

        static bool IsEnabled(Element e) { for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsEnabled) return false; return true; }

        // ---- touch ----
        /// <summary>The item numbered n, or the first whose visible text (or placeholder/title) is the text, else contains it.</summary>
        public Item Find(string what)
        {
            Screen();
            if (Waiting) throw new InvalidOperationException("A dialog is open, answer it first: " + Items.Last().Text);
            if (int.TryParse(what, out var n) && n >= 1 && n <= Items.Count) return Items[n - 1];
            return Items.FirstOrDefault(i => string.Equals(i.Label.Trim(), what.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? Items.FirstOrDefault(i => i.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new InvalidOperationException($"Nothing on the screen shows \"{what}\":\n{string.Join("\n", Lines)}");
        }

        /// <summary>A finger taps the item: a button clicks, a check box or switch toggles, a tap gesture of it or
        /// of the view around it fires, else the list row it is in is tapped.</summary>
        public string Tap(string what)
        {
            var it = Find(what); var e = it.Element;
            // A finger on a text or picture lands on the topmost view there that takes touches (a button laid over a row, a tappable frame).
            if (e is VisualElement v && !TakesTouch(v) && Place(v) is var at && at.r.Width > 0 && at.r.Height > 0)
                e = drawn.LastOrDefault(d => TakesTouch(d) && Place(d) is var p && p.root == at.root && p.r.Contains(at.r.Center)) ?? e;
            if (it.Kind == "tool") ((IMenuItemController)e).Activate();
            else if (e == null || !IsEnabled(e)) return "nothing happens";
            else if (e is Button || e is ImageButton) { var b = (IButtonController)e; b.SendPressed(); b.SendClicked(); b.SendReleased(); }
            else if (e is CheckBox || e is Switch || Prop(e, "Checked") is bool) Check(it);
            else if (e is Xamarin.Forms.RadioButton rb) rb.IsChecked = true;
            else if (!TapGesture(e))
            {
                if (it.Row == null) return "nothing happens";
                it.Row();
            }
            Settle();
            return null;
        }

        static bool TakesTouch(VisualElement v) => v is Button || v is ImageButton || v is InputView || v is Picker || v is CheckBox || v is Switch
            || v is Slider || v is View w && w.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Prop(v, "Checked") is bool;

        /// <summary>Where the element is, in the coordinates of its page (or list row): its root.</summary>
        static (Rectangle r, Element root) Place(VisualElement v)
        {
            var r = v.Bounds; var p = v.Parent;
            for (; p is VisualElement pv && !(p is Page); p = pv.Parent) r = r.Offset(pv.X, pv.Y);
            return (r, p);
        }

        static bool TapGesture(Element e)
        {
            for (; e is View v; e = e.Parent)
            {
                var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null) { tap.SendTapped(v); return true; }
            }
            return false;
        }

        void Check(Item it)
        {
            switch (it.Element)
            {
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; break;
                case Switch sw: sw.IsToggled = !sw.IsToggled; break;
                default: var p = it.Element.GetType().GetProperty("Checked"); p.SetValue(it.Element, !(bool)p.GetValue(it.Element)); break;
            }
        }

        /// <summary>Types into an entry or editor (found by number, placeholder or text); a time or date picker takes "hh:mm" or a date.</summary>
        public void Type(string what, string text)
        {
            var e = Find(what).Element;
            switch (e)
            {
                case InputView iv: iv.Text = text.Length > iv.MaxLength ? text.Substring(0, iv.MaxLength) : text; break;
                case TimePicker tp: tp.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture); break;
                case DatePicker dp: dp.Date = DateTime.Parse(text, CultureInfo.InvariantCulture); break;
                default: e.GetType().GetProperty("Text").SetValue(e, text); break;
            }
            Settle();
        }

        /// <summary>Picks an option of a picker (or the app's segmented/snap lists) by its text, or by index from 0; on a cell grid, the cell "x,y".</summary>
        public void Pick(string what, string option)
        {
            var it = Find(what);
            if (it.Kind == "grid")
            {   // a finger on the cell x,y of a cell grid
                var xy = option.Split(',').Select(v => int.Parse(v.Trim())).ToArray();
                it.Element.GetType().GetProperty("HorizontalCellIndex").SetValue(it.Element, xy[0]);
                it.Element.GetType().GetProperty("VerticalCellIndex").SetValue(it.Element, xy[1]);
                Settle(); return;
            }
            int i = Array.FindIndex(it.Options ?? new string[0], o => string.Equals(o, option, StringComparison.OrdinalIgnoreCase));
            if (i < 0 && !int.TryParse(option, out i)) throw new InvalidOperationException($"\"{option}\" is not an option of {it.Text}");
            if (it.Element is Picker p) p.SelectedIndex = i;
            else (it.Element.GetType().GetProperty("SelectedIndex") ?? it.Element.GetType().GetProperty("SelectedSegment")).SetValue(it.Element, i);
            Settle();
        }

        /// <summary>Drags a slider to a value: through its native control when it has a renderer (Drag), else its Value.</summary>
        public void Slide(string what, double value)
        {
            var e = Find(what).Element;
            var native = Renderers.Get((VisualElement)e) is IVisualElementRenderer r ? Prop(r, "Control") : null;
            var drag = native?.GetType().GetMethod("Drag", new[] { typeof(double) });
            if (drag != null) drag.Invoke(native, new object[] { value });
            else (e.GetType().GetProperties().FirstOrDefault(p => p.Name == "Value" && p.PropertyType == typeof(double))
                ?? throw new InvalidOperationException("Nothing to slide there")).SetValue(e, value);
            Settle();
        }

        public void Check(string what) { Check(Find(what)); Settle(); }

        /// <summary>Answers the alert, action sheet or permission dialog on top: accept/cancel or a button's text; allow/deny.</summary>
        public void Answer(string button)
        {
            bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            if (AHost.Alerts.Count > 0)
            {
                var a = AHost.Alerts[0];
                AHost.AnswerAlert(a.Accept != null && (Is(button, "accept") || Is(button, a.Accept)));
            }
            else if (AHost.ActionSheets.Count > 0)
            {
                var s = AHost.ActionSheets[0];
                AHost.AnswerActionSheet(Is(button, "cancel") ? s.Cancel : s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).FirstOrDefault(b => Is(b, button))
                    ?? throw new InvalidOperationException($"No button \"{button}\" on the action sheet"));
            }
            else if (AHost.PermissionRequests.Count > 0) AHost.AnswerPermissions(Is(button, "allow") || Is(button, "accept"));
            else throw new InvalidOperationException("No alert or dialog is open");
            Settle();
        }

        /// <summary>Swipes a carousel of pages: left shows the next page, right the one before.</summary>
        public void Swipe(string direction)
        {
            var carousel = Page?.Parent as MultiPage<ContentPage> ?? throw new InvalidOperationException("Nothing to swipe here");
            int i = carousel.Children.IndexOf(carousel.CurrentPage) + (direction == "right" ? -1 : 1);
            if (i >= 0 && i < carousel.Children.Count) carousel.CurrentPage = carousel.Children[i];
            Settle();
        }

        /// <summary>The back button: closes another app's screen on top (the app resumes), else goes to the app.</summary>
        public void Back() { AHost.Back(); Settle(); }
        public void Pause() { AHost.SendToBackground(); Settle(); }
        public void Resume() => Launch();

        /// <summary>The status bar: posted and foreground notifications, in the order shown.</summary>
        public List<KeyValuePair<int, Notification>> Notifications => AHost.Notifications.Concat(AHost.ForegroundNotifications).ToList();

        /// <summary>Taps the notification numbered n (from 1) or whose title/text contains the text: its Intent starts or reaches the app.</summary>
        public void TapNotification(string what)
        {
            var list = Notifications;
            var note = int.TryParse(what, out var n) && n >= 1 && n <= list.Count ? list[n - 1]
                : list.FirstOrDefault(x => x.Value.ToString().IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (note.Value == null) throw new InvalidOperationException($"No notification \"{what}\"");
            AHost.TapNotification(note.Key);
            Settle();
        }

        public void Push(IDictionary<string, string> data, string body = null) { AHost.Push(data, body); Settle(); }
        public void Sensor(SensorType type, params float[] values) { AHost.FeedSensor(type, values); Settle(); }
        /// <summary>Lets time pass on the phone's clock: timers and alarms that fall due fire.</summary>
        public void Wait(TimeSpan span) { AHost.AdvanceTime(span); Settle(); }

        /// <summary>Runs the main thread until the screen has stayed the same for a moment with nothing busy (or the limit passes).</summary>
        public void Settle()
        {
            var end = DateTime.UtcNow + SettleLimit; string last = null; var since = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                AHost.RunFor(TimeSpan.FromMilliseconds(100));
                // A popup waits for the user even while a countdown on it runs: there a change of numbers alone does not count.
                var now = PopupNavigation.Instance.PopupStack.Count > 0 ? Regex.Replace(ScreenText, @"\d", "") : ScreenText;
                if (now != last) { last = now; since = DateTime.UtcNow; }
                else if (DateTime.UtcNow - since > Quiet && (!Busy || Waiting)) return;
            }
        }

        /// <summary>Runs the main thread until the screen shows the text; false if it does not within the limit.</summary>
        public bool WaitFor(string text, double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Shows(text)) { if (DateTime.UtcNow > end) return false; AHost.RunFor(TimeSpan.FromMilliseconds(50)); }
            return true;
        }

        // ---- the commands of the host's stdin ----
        public const string Help = "tap N|text, type N text, pick N option, slide N value, check N, alert accept|cancel|button, allow, deny, swipe left|right, back, " +
            "notifications, tapnote N, push [body=TEXT] key=value..., sensor TYPE values..., location LAT LON, activity TYPE [CONFIDENCE], screen off|on, " +
            "grant usage, call NUMBER NAME SECONDS [in|out|missed|rejected], sms ADDRESS in|out, app PACKAGE MINUTES, wait SECONDS, pause, resume, reboot, " +
            "offline, online, kill, look, quit";

        /// <summary>A row the phone keeps (call log, SMS) with the phone's time as its date.</summary>
        static void AddContent(Android.Net.Uri uri, params (string column, object value)[] cells)
        {
            if (!AHost.Content.TryGetValue(uri.ToString(), out var rows)) AHost.Content[uri.ToString()] = rows = new List<Dictionary<string, object>>();
            rows.Add(cells.Append(("date", AHost.CurrentTimeMillis)).ToDictionary(c => c.column, c => c.value));
        }

        /// <summary>key=value words; a word without '=' goes on the value before it (push body=Your survey is ready).</summary>
        static Dictionary<string, string> Pairs(string text)
        {
            var pairs = new Dictionary<string, string>(); string key = null;
            foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                if (word.Contains('=') || key == null) { var kv = word.Split('=', 2); pairs[key = kv[0]] = kv.Length > 1 ? kv[1] : ""; }
                else pairs[key] += " " + word;
            return pairs;
        }

        /// <summary>Runs one command line; returns what to tell the user besides the screen (or null).</summary>
        public string Execute(string line)
        {
            var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            openedShown = Opened.Count; urisShown = AHost.OpenedUris.Count;
            string Arg(int i) => w.Length > i ? w[i] : throw new ArgumentException("usage: " + Help);
            string Rest(int i) => string.Join(" ", w.Skip(i));
            float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
            var a = Rest(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string A(int i, string otherwise = null) => a.Length > i ? a[i] : otherwise ?? throw new ArgumentException("usage: " + Help);
            switch (w.Length == 0 ? "look" : w[0].ToLowerInvariant())
            {
                case "look": Settle(); return null;
                case "tap": return Tap(Rest(1));
                case "type": Type(Arg(1), w.Length > 2 ? w[2] : ""); return null;
                case "pick": Pick(Arg(1), Arg(2)); return null;
                case "slide": Slide(Arg(1), double.Parse(Arg(2), CultureInfo.InvariantCulture)); return null;
                case "check": Check(Arg(1)); return null;
                case "alert": Answer(Rest(1)); return null;
                case "allow": case "deny": Answer(w[0]); return null;
                case "back": Back(); return null;
                case "swipe": Swipe(w.Length > 1 ? w[1] : "left"); return null;
                case "notifications": return string.Join("\n", Notifications.Select((n, i) => $"{i + 1,3} {n.Value} ({n.Value.ChannelId})").DefaultIfEmpty("(no notifications)"));
                case "tapnote": TapNotification(Rest(1)); return null;
                case "push":
                    var data = Pairs(Rest(1)); data.Remove("body", out var body);
                    Push(data, body); return null;
                case "sensor": Sensor(Enum.Parse<SensorType>(Arg(1), true), Rest(2).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(F).ToArray()); return null;
                case "location": AHost.FeedLocation(F(a[0]), F(a[1])); Settle(); return null;
                case "activity":
                    var kind = typeof(Android.Gms.Location.DetectedActivity).GetField(A(0), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                    AHost.FeedActivity(kind != null ? (int)kind.GetValue(null) : int.Parse(A(0)), int.Parse(A(1, "100"))); Settle(); return null;
                case "screen": AHost.SendBroadcast(new Intent(Arg(1) == "off" ? "android.intent.action.SCREEN_OFF" : "android.intent.action.SCREEN_ON")); Settle(); return null;
                case "grant" when Arg(1) == "usage": AHost.UsageAccessGranted = true; return "(usage access given in the phone's settings)";
                case "call":
                    var callType = A(3, "in");
                    AddContent(Android.Provider.CallLog.Calls.ContentUri, ("number", A(0)), ("name", A(1)), ("duration", long.Parse(A(2))),
                        ("type", callType == "out" ? Android.Provider.CallLog.Calls.OutgoingType : callType == "missed" ? Android.Provider.CallLog.Calls.MissedType
                            : callType == "rejected" ? Android.Provider.CallLog.Calls.RejectedType : Android.Provider.CallLog.Calls.IncomingType));
                    return "(a call in the phone's call log)";
                case "sms":
                    AddContent(Android.Provider.Telephony.Sms.ContentUri, ("address", A(0)),
                        ("type", A(1, "in") == "out" ? Android.Provider.Telephony.TextBasedSmsColumns.MessageTypeSent : Android.Provider.Telephony.TextBasedSmsColumns.MessageTypeInbox));
                    return "(an SMS in the phone's messages)";
                case "app":
                    var used = (long)(double.Parse(A(1), CultureInfo.InvariantCulture) * 60000);
                    AHost.UsageStats.Add(new Android.App.Usage.UsageStats { PackageName = A(0), FirstTimeStamp = AHost.CurrentTimeMillis - used,
                        LastTimeStamp = AHost.CurrentTimeMillis, LastTimeUsed = AHost.CurrentTimeMillis, TotalTimeInForeground = used });
                    return "(the app's use in the phone's usage stats)";
                case "reboot":
                    AHost.Shutdown(); EndProcess(); AHost.Boot();
                    return "(the phone shut down and booted; resume starts the app)";
                case "wait": Wait(TimeSpan.FromSeconds(double.Parse(Arg(1), CultureInfo.InvariantCulture))); return null;
                case "pause": Pause(); return null;
                case "resume": Resume(); return null;
                case "offline": case "online":
                    Plugin.Connectivity.CrossConnectivity.Current.IsConnected = w[0] == "online";
                    Xamarin.Essentials.Connectivity.NetworkAccess = w[0] == "online" ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;
                    return null;
                case "kill": EndProcess(); return "(the app's process ended; tapnote or resume starts it again)";
                default: return "commands: " + Help;
            }
        }
    }
}
