// Stand-in for the phone that hosts the app: no phone runs here, so this loads App as an Android
// MainActivity would, on the stand-in platform (Platform.cs), and shows the screen and takes touch as
// text. Screen: "page: <class> | entries: <names> | buttons: <texts>" on each page change; alerts,
// action sheets and the plug-ins' picks as "alert:", "choose:" and "pick:". Touch, one command a line:
// type <field> <text>, tap <target>, back, show <field>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Financial;
using Financial.helpers;
using Financial.views;
using Plugin.FilePicker;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone
    {
        readonly TextReader input;
        readonly TextWriter output;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        MainLoop loop;
        App app;
        Page shown;
        bool closed;

        public Phone(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        /// <summary>Optional argument: the server's address, in place of GeneralConstants.BASEURL.</summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0)
                GeneralConstants.BASEURL = args[0];
            return new Phone(Console.In, Console.Out).Run();
        }

        /// <summary>The page on top, as the screen shows it.</summary>
        public Page CurrentPage => (app?.MainPage as NavigationPage)?.CurrentPage;

        /// <summary>Runs work on the main thread, as the platform does for the app.</summary>
        public void Post(Action action) => loop.Post(_ => action(), null);

        /// <summary>Starts the app and runs until the input ends or the app closes.</summary>
        public int Run()
        {
            loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            Device.PlatformServices = new PlatformServices(loop, () => closed = true);
            Ticker.SetDefault(new PhoneTicker(loop));
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                output.WriteLine("alert: " + args.Message);
                args.SetResult(args.Accept != null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null);
                output.WriteLine("choose: " + string.Join(", ", buttons));
                args.SetResult(lines.TryTake(out var choice, Timeout.Infinite) ? choice.Trim() : args.Cancel);
            });
            MessagingCenter.Subscribe<SplashScreen>(this, "hideFullScreen", _ => output.WriteLine("full screen: off"));
            MessagingCenter.Subscribe<LoginScreen>(this, "closeApp", _ => closed = true);
            MessagingCenter.Subscribe<DashboardScreen>(this, "closeApp", _ => closed = true);
            CrossMedia.HostPick = Pick;
            CrossFilePicker.HostPick = Pick;
            new Thread(ReadInput) { IsBackground = true }.Start();
            try
            {
                app = new App();
                app.MainPage.IsPlatformEnabled = true;
                Refresh();
                while (!closed)
                {
                    if (loop.RunOne(10))
                        Refresh();
                    else if (loop.Busy)
                        continue;
                    else if (lines.TryTake(out var line))
                    {
                        Execute(line.Trim());
                        Refresh();
                    }
                    else if (lines.IsCompleted)
                        break;
                }
                if (closed)
                    output.WriteLine("app closed");
                return 0;
            }
            catch (Exception e)
            {
                output.WriteLine("crash: " + e);
                return 1;
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<SplashScreen>(this, "hideFullScreen");
                MessagingCenter.Unsubscribe<LoginScreen>(this, "closeApp");
                MessagingCenter.Unsubscribe<DashboardScreen>(this, "closeApp");
                CrossMedia.HostPick = null;
                CrossFilePicker.HostPick = null;
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        void ReadInput()
        {
            string line;
            while ((line = input.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }

        /// <summary>The gallery, camera and file browser: the next input line is the file's path.</summary>
        string Pick()
        {
            output.WriteLine("pick:");
            var path = lines.TryTake(out var line, Timeout.Infinite) ? line.Trim() : "";
            if (path == "" || File.Exists(path))
                return path;
            output.WriteLine("no file: " + path);
            return null;
        }

        /// <summary>On a page change, enables the new page as a renderer would and shows it.</summary>
        void Refresh()
        {
            var page = CurrentPage;
            if (page == null || page == shown || closed)
                return;
            shown = page;
            page.IsPlatformEnabled = true;
            var entries = Fields<InputView>(page).Select(f => f.Key);
            var buttons = Views(page).OfType<Button>().Select(b => b.Text);
            output.WriteLine($"page: {page.GetType().Name} | entries: {string.Join(", ", entries)} | buttons: {string.Join(", ", buttons)}");
        }

        void Execute(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "":
                    break;
                case "type":
                    var parts = rest.Split(' ', 2);
                    var field = Field<InputView>(parts[0]);
                    if (field == null)
                        output.WriteLine("no entry: " + parts[0]);
                    else
                        field.Text = parts.Length > 1 ? parts[1] : "";
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "back":
                    if (!app.MainPage.SendBackButtonPressed())
                        closed = true;
                    break;
                case "show":
                    var view = Field<Element>(rest);
                    var text = view?.GetType().GetProperty("Text")?.GetValue(view);
                    output.WriteLine(view == null ? "no view: " + rest : $"{rest}: {text}");
                    break;
                default:
                    output.WriteLine("unknown command: " + line);
                    break;
            }
        }

        /// <summary>
        /// Taps a button by its name or text, or a view with a tap gesture by its name, the text of a
        /// label inside it or the file of an image inside it. Where several match, "target N" takes the Nth.
        /// </summary>
        void Tap(string target)
        {
            var matches = Tappable(target);
            var index = 1;
            var words = target.Split(' ');
            if (matches.Count == 0 && words.Length > 1 && int.TryParse(words[^1], out index))
                matches = Tappable(string.Join(" ", words[..^1]));
            if (index < 1 || index > matches.Count)
            {
                output.WriteLine("nothing to tap: " + target);
                return;
            }
            var view = matches[index - 1];
            if (view is Button button)
                ((IButtonController)button).SendClicked();
            else
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(view);
        }

        List<View> Tappable(string target)
        {
            var page = CurrentPage;
            var named = Fields<View>(page).Where(f => f.Key == target).Select(f => f.Value).ToList();
            return Views(page).OfType<View>().Where(v => v is Button button
                ? button.Text == target || named.Contains(v)
                : v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && (named.Contains(v)
                    || Views(v).Any(d => (d as Label)?.Text == target || ((d as Image)?.Source as FileImageSource)?.File == target))).ToList();
        }

        T Field<T>(string name) where T : Element
        {
            return Fields<T>(CurrentPage).FirstOrDefault(f => f.Key == name).Value;
        }

        /// <summary>The views the page's code names, in the order it declares them.</summary>
        static IEnumerable<KeyValuePair<string, T>> Fields<T>(Page page)
        {
            if (page == null)
                return Enumerable.Empty<KeyValuePair<string, T>>();
            return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType) && f.GetValue(page) != null)
                .Select(f => new KeyValuePair<string, T>(f.Name, (T)f.GetValue(page)));
        }

        /// <summary>The element and all that it holds.</summary>
        static IEnumerable<Element> Views(Element element)
        {
            if (element == null)
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var view in Views(child))
                    yield return view;
        }
    }
}
