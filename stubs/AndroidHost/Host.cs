// Stand-in for the Android device: it starts the MainLauncher activity of MivaLia.Droid on its own main loop
// and takes a person's touches as command lines (README: host commands). Tests drive it in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using SignaturePad.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public sealed class Host : IDisposable
    {
        static readonly OutputLog log = new OutputLog(Console.Out);
        readonly MainLoop loop = new MainLoop();
        readonly int start;

        static Host()
        {
            Console.SetOut(log);
        }

        Host()
        {
            start = log.Length;
        }

        // Everything the device printed since it started.
        public string Output => log.Text(start);

        public static Host Start()
        {
            var host = new Host();
            host.OnMain(() =>
            {
                var activity = Assembly.Load("MivaLia.Droid").GetTypes()
                    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Activator.CreateInstance(activity), new object[] { null });
            });
            host.Settle();
            return host;
        }

        // Runs one command line and returns what the device printed while the app worked on it.
        public string Run(string line)
        {
            int from = log.Length;
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "", name = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    OnMain(() => Tap(rest == null ? Find(name) : Row(name, int.Parse(rest)), name));
                    break;
                case "type":
                    OnMain(() => Type((Entry)Find(name), rest ?? ""));
                    break;
                case "enter":
                    OnMain(() => ((Entry)Find(name)).SendCompleted());
                    break;
                case "answer":
                    OnMain(() => Answer(name == "yes"));
                    break;
                case "draw":
                    OnMain(() => Draw(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)));
                    break;
                case "back":
                    OnMain(Back);
                    break;
                case "network":
                    Connectivity.NetworkAccess = name == "on" ? NetworkAccess.Internet : NetworkAccess.None;
                    Console.WriteLine("[Network] " + name);
                    break;
                case "screen":
                    OnMain(Screen);
                    break;
                case "wait":
                    Wait(line.Trim().Substring(5));
                    break;
                default:
                    throw new ArgumentException("unknown command: " + line);
            }
            Settle();
            return log.Text(from);
        }

        public void Dispose() => loop.Stop();

        void OnMain(Action action) => loop.Send(_ => action(), null);

        // Waits until the app has nothing left to do but wait for the person.
        void Settle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            for (int quiet = 0; quiet < 5;)
            {
                if (DateTime.UtcNow > deadline)
                {
                    Console.WriteLine("[Host] the app is still busy after 60 s");
                    return;
                }
                Thread.Sleep(20);
                bool waitsForPerson = HeadlessScreen.Alerts.Count > 0 || Popup.Showing != null;
                quiet = loop.Idle && (loop.Operations == 0 || waitsForPerson) ? quiet + 1 : 0;
            }
        }

        void Wait(string text)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!Output.Contains(text))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("wait: no \"" + text + "\" in 30 s");
                Thread.Sleep(50);
            }
        }

        static Element ScreenRoot => (Element)Popup.Showing ?? HeadlessScreen.Shown;

        static IEnumerable<Element> Walk(Element root) => root is Popup popup
            ? new[] { popup.Content }.Concat(HeadlessScreen.Descendants(popup.Content))
            : HeadlessScreen.Descendants(root);

        // The views on screen under their x:Name or field name.
        static IEnumerable<(string Name, Element View)> Named()
        {
            var root = ScreenRoot;
            var seen = new HashSet<Element>();
            foreach (var element in new[] { root }.Concat(Walk(root)))
                for (var type = element.GetType(); type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(element) is Element view && seen.Add(view))
                            yield return (field.Name, view);
        }

        static Element Find(string name) => Named().FirstOrDefault(n => n.Name == name).View
            ?? throw new ArgumentException($"no view {name} on {ScreenRoot.GetType().Name}");

        static List<object> Items(ItemsView view) => view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        // A row of a CollectionView, its template realised for that item as the renderer would.
        static View Row(string name, int row)
        {
            var list = (ItemsView)Find(name);
            var item = Items(list)[row];
            // Each call builds a new view for the item, unlike a CollectionView on Android, which
            // reuses the views it has realised, so state set on one returned row is not seen by
            // the next call.
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            view.Parent = list;
            return view;
        }

        static void Tap(Element element, string name)
        {
            // A tap on a row goes to the first Button in it, while on a device it lands on
            // whatever view is under the finger.
            if (element is View row && row.Parent is ItemsView)
                element = new[] { row }.Concat(HeadlessScreen.Descendants(row)).OfType<Button>().First();
            switch (element)
            {
                // A tap on a disabled button prints a line here; on Android it is ignored without
                // output.
                case Button button when !button.IsEnabled:
                    Console.WriteLine($"[Host] {name} is disabled");
                    break;
                case Button button:
                    button.SendClicked();
                    break;
                case RadioButton radio:
                    radio.IsChecked = true;
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                default:
                    throw new ArgumentException(name + " does not take a tap");
            }
        }

        // Focus, then the keyboard's text: MaxLength holds and TextChanged fires.
        static void Type(Entry entry, string text)
        {
            entry.Focus();
            if (text.Length > entry.MaxLength)
                text = text.Substring(0, entry.MaxLength);
            // The whole text is set in one change, so TextChanged fires once, while an Android
            // keyboard changes the text key by key and raises TextChanged each time.
            entry.SetValueFromRenderer(Entry.TextProperty, text);
        }

        static void Answer(bool yes)
        {
            if (HeadlessScreen.Alerts.Count == 0)
                throw new InvalidOperationException("no alert to answer");
            var alert = HeadlessScreen.Alerts.Dequeue();
            alert.SetResult(yes && alert.Accept != null);
        }

        static void Draw(IEnumerable<string> points)
        {
            var pad = Popup.Showing == null ? null : Walk(Popup.Showing).OfType<SignaturePadView>().FirstOrDefault();
            if (pad == null)
                throw new InvalidOperationException("no signature pad on screen");
            var stroke = points.Select(p => p.Split(',')).Select(p =>
                new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))).ToList();
            pad.Strokes = pad.Strokes.Append(stroke).ToList();
        }

        static void Back()
        {
            if (Popup.Showing is Popup popup)
            {
                if (popup.IsLightDismissEnabled)
                    popup.Dismiss(null);
            }
            else
                HeadlessScreen.Back();
        }

        static void Screen()
        {
            var text = new StringBuilder("[Screen] " + ScreenRoot.GetType().Name + Environment.NewLine);
            foreach (var (name, view) in Named())
            {
                text.Append("  " + name + ": " + Describe(view));
                if (view is VisualElement { IsVisible: false })
                    text.Append(" (hidden)");
                text.AppendLine();
                if (view is ItemsView list)
                    for (int row = 0; row < Items(list).Count; row++)
                    {
                        var cells = HeadlessScreen.Descendants(Row(name, row)).Select(c => c switch
                        {
                            Label label => label.Text,
                            Button button => button.Text,
                            _ => null
                        }).Where(c => c != null);
                        text.AppendLine($"    [{row}] " + string.Join(" | ", cells));
                    }
            }
            Console.Write(text);
        }

        static string Describe(Element view) => view switch
        {
            Entry entry => $"Entry \"{entry.Text}\"" + (entry.IsFocused ? " focused" : ""),
            Label label => $"Label \"{HeadlessScreen.OneLine(label.Text)}\"",
            Button button => $"Button \"{button.Text}\"" + (button.IsEnabled ? "" : " disabled"),
            RadioButton radio => $"RadioButton \"{radio.Content}\" " + (radio.IsChecked ? "checked" : "unchecked"),
            Image image => "Image " + (image.Source == null ? "empty" : "shown"),
            ActivityIndicator indicator => "ActivityIndicator " + (indicator.IsRunning ? "running" : "stopped"),
            ItemsView list => Items(list).Count == 0 ? $"List empty \"{list.EmptyView}\"" : $"List {Items(list).Count} rows",
            SignaturePadView pad => $"SignaturePad {pad.Strokes.Count()} strokes",
            _ => view.GetType().Name
        };

        sealed class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
            readonly Thread thread;
            int operations;
            volatile bool running;

            public MainLoop()
            {
                thread = new Thread(Run) { IsBackground = true, Name = "main" };
                thread.Start();
            }

            public bool Idle => queue.Count == 0 && !running;

            // async void methods of the app that have not finished
            public int Operations => operations;

            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    queue.Add((callback, state));
                }
                catch (InvalidOperationException)
                {
                    // the device is switched off
                }
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    callback(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                ExceptionDispatchInfo error = null;
                Post(_ =>
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e is TargetInvocationException { InnerException: Exception inner } ? inner : e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public void Stop() => queue.CompleteAdding();

            void Run()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    running = true;
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        // An exception on the main loop is printed and the loop carries on,
                        // whereas on Android an unhandled exception on the main thread ends the
                        // app.
                        Console.WriteLine("[Crash] " + e);
                    }
                    running = false;
                }
            }
        }

        // The device's output, kept so that commands and tests can read it.
        sealed class OutputLog : TextWriter
        {
            readonly TextWriter console;
            readonly StringBuilder text = new StringBuilder();

            public OutputLog(TextWriter console)
            {
                this.console = console;
            }

            public override Encoding Encoding => console.Encoding;

            public int Length
            {
                get { lock (text) return text.Length; }
            }

            public string Text(int from)
            {
                lock (text) return text.ToString(from, text.Length - from);
            }

            public override void Write(char value)
            {
                lock (text) text.Append(value);
                console.Write(value);
            }

            public override void Write(string value)
            {
                lock (text) text.Append(value);
                console.Write(value);
            }
        }
    }
}
