// Stands in for the phone's display and touch screen. After each action it waits until the app has
// settled (no work on the main thread and no request in flight for a short while), then prints the
// shell's route, the tab bar and the current page's visible elements in order, numbered where a
// finger can act, then a pending alert or action sheet and what the phone was asked to open.
// The phone's console and the tests drive the same object.
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using Application = Xamarin.Forms.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// Drives and reads the app's screen as text for the phone's console and the tests. Launch
    /// clears the alert, the sheet and the log, points XDG_DATA_HOME at the phone's data folder and
    /// starts the first installed activity marked MainLauncher. Every action first calls Render,
    /// which waits through Settle and then redraws, so the numbers in the targets list match the
    /// screen the user last saw. The action then runs on the main thread, and a second Render
    /// returns the new screen with any new log lines. Alerts and action sheets are caught through
    /// MessagingCenter and stay pending until Answer resolves them. HTTP requests in flight are
    /// counted from the diagnostics that HttpClient reports.
    /// </summary>
    public class TextScreen
    {
        public const string Help = "input: tap N|text, type N|text TEXT, pick N|text OPTION, select N, refresh N, back, answer BUTTON, quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(150);
        static readonly object subscriber = new object();
        static AlertArguments alert;
        static ActionSheetArguments sheet;
        static int requests;

        readonly List<Target> targets = new List<Target>();
        int logShown;

        class Target
        {
            public string Label;
            public Element Element;
            public object Item;
        }

        static TextScreen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => alert = args);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => sheet = args);
            DiagnosticListener.AllListeners.Subscribe(new RequestWatch());
        }

        /// <summary>Starts the app as the launcher does: the MainLauncher activity of the installed app.</summary>
        public static TextScreen Launch()
        {
            alert = null;
            sheet = null;
            Android.Runtime.Phone.Log.Clear();
            // The app's own data folder, where .NET's local application data lies on Android.
            var data = Directory.CreateDirectory(Path.Combine(Android.Runtime.Phone.Folder, "data"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data.FullName);

            Activity.Launch(FindMainLauncher());
            var screen = new TextScreen();
            screen.Settle();
            return screen;
        }

        static Type FindMainLauncher()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (Regex.IsMatch(name, @"^(System|Microsoft|Xamarin|xunit|testhost|Newtonsoft|MetadataExtractor|XmpCore|Mono|NuGet)"))
                    continue;
                Type[] types;
                try { types = Assembly.Load(new AssemblyName(name)).GetTypes(); }
                catch (Exception) { continue; }
                var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false));
                if (launcher != null)
                    return launcher;
            }
            throw new InvalidOperationException("no app with a MainLauncher activity is installed");
        }

        public string Render()
        {
            Settle();
            return MainThread.Run(Draw);
        }

        public string Tap(string target) => Act(target, t =>
        {
            switch (t.Element)
            {
                case Button button:
                    // A disabled button throws here, whereas a tap on a disabled button on a real
                    // screen simply does nothing.
                    Enabled(button);
                    ((IButtonController)button).SendClicked();
                    break;
                case ImageButton imageButton:
                    Enabled(imageButton);
                    ((IButtonController)imageButton).SendClicked();
                    break;
                case ShellSection section:
                    Shell.Current.GoToAsync("//" + section.CurrentItem.Route);
                    break;
                case SelectableItemsView items:
                    items.SelectedItem = t.Item;
                    break;
                case RefreshView refresh:
                    refresh.IsRefreshing = true;
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                default:
                    // A tap on an element with no handler throws, where a phone would ignore the
                    // touch.
                    throw new ArgumentException(t.Label + " can't be tapped");
            }
        });

        public string Select(string target) => Tap(target);
        public string Refresh(string target = "refresh") => Tap(target);

        public string Type(string target, string text) => Act(target, t =>
        {
            var entry = t.Element as Entry ?? throw new ArgumentException(t.Label + " is not an entry");
            Enabled(entry);
            entry.Text = text;
        });

        public string Pick(string target, string option) => Act(target, t =>
        {
            var picker = t.Element as Picker ?? throw new ArgumentException(t.Label + " is not a picker");
            var index = picker.Items.IndexOf(option);
            if (index < 0)
                throw new ArgumentException($"{t.Label} has no option {option}");
            picker.SelectedIndex = index;
        });

        public string Back() => Act(null, t => Application.Current.MainPage.SendBackButtonPressed());

        public string Answer(string button)
        {
            Render();
            logShown = Android.Runtime.Phone.Log.Count;
            MainThread.Run(() =>
            {
                if (alert != null)
                {
                    var args = alert;
                    if (button != args.Accept && button != args.Cancel)
                        throw new ArgumentException("the alert has no button " + button);
                    alert = null;
                    args.SetResult(button == args.Accept);
                }
                else if (sheet != null)
                {
                    var args = sheet;
                    if (!args.Buttons.Contains(button) && button != args.Cancel && button != args.Destruction)
                        throw new ArgumentException("the sheet has no button " + button);
                    sheet = null;
                    args.SetResult(button);
                }
                else
                    throw new InvalidOperationException("no alert or sheet is open");
                return true;
            });
            return Render();
        }

        /// <summary>One input line, as typed on the phone's console.</summary>
        public string Do(string line)
        {
            var match = Regex.Match(line.Trim(), @"^(\w+)\s*(.*)$");
            var verb = match.Groups[1].Value;
            var rest = match.Groups[2].Value;
            var split = Regex.Match(rest, @"^(\d+)\s+(.*)$");
            switch (verb)
            {
                case "tap": return Tap(rest);
                case "select": return Select(rest);
                case "refresh": return Refresh(rest.Length > 0 ? rest : "refresh");
                case "type" when split.Success: return Type(split.Groups[1].Value, split.Groups[2].Value);
                case "pick" when split.Success: return Pick(split.Groups[1].Value, split.Groups[2].Value);
                case "back": return Back();
                case "answer": return Answer(rest);
                default: throw new ArgumentException("unknown input: " + line + "\n" + Help);
            }
        }

        string Act(string target, Action<Target> action)
        {
            Render();
            var found = target == null ? null : Find(target);
            logShown = Android.Runtime.Phone.Log.Count;
            MainThread.Run(() =>
            {
                // Any action throws while an alert or sheet is open, whereas on a phone the touch
                // behind a modal dialog is just not delivered.
                if (alert != null || sheet != null)
                    throw new InvalidOperationException("answer the open alert first");
                action(found);
                return true;
            });
            return Render();
        }

        Target Find(string target)
        {
            if (int.TryParse(target, out var number) && number >= 1 && number <= targets.Count)
                return targets[number - 1];
            return targets.FirstOrDefault(t => t.Label == target)
                ?? targets.FirstOrDefault(t => t.Label != null && t.Label.Contains(target))
                ?? throw new ArgumentException("nothing on the screen to act on: " + target);
        }

        static void Enabled(VisualElement element)
        {
            if (!element.IsEnabled)
                throw new InvalidOperationException("it is not enabled");
        }

        /// <summary>Waits until the app is done: the main thread idle, no request in flight, no handler running.</summary>
        public void Settle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(25);
                if (!MainThread.IsIdle || Volatile.Read(ref requests) > 0 || DateTime.UtcNow - MainThread.LastWork < Quiet)
                    continue;
                if (MainThread.Run(ShowPages))
                    continue;
                // Done unless the app's handlers (async void) still run without waiting for the user.
                if (MainThread.Operations == 0 || alert != null || sheet != null)
                    return;
            }
        }

        /// <summary>Makes the current page, as the platform does for what it shows, and enables it.</summary>
        static bool ShowPages()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return false;
            var changed = Enable(main);
            if (main is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null)
            {
                content.GetOrCreateContent();
                changed = true;
            }
            if (main is Shell current && current.CurrentPage != null)
                changed |= Enable(current.CurrentPage);
            return changed;
        }

        static bool Enable(VisualElement element)
        {
            if (element.IsPlatformEnabled)
                return false;
            element.IsPlatformEnabled = true;
            return true;
        }

        string Draw()
        {
            targets.Clear();
            var text = new StringBuilder();
            var page = Application.Current?.MainPage;
            if (page is Shell shell)
            {
                text.AppendLine("route: " + shell.CurrentState?.Location);
                if (shell.CurrentItem is TabBar bar)
                    text.AppendLine("tabs:" + string.Concat(bar.Items.Select(s => $" [{Add(s.Title, s)}] {s.Title}{(s == bar.CurrentItem ? "*" : "")}")));
                page = shell.CurrentPage;
            }
            text.AppendLine("--------");
            if (page != null)
                Walk(page, text, 0);
            text.AppendLine("--------");
            if (alert != null)
                text.AppendLine($"alert \"{alert.Title}\": {alert.Message} {Buttons(alert.Accept, alert.Cancel)}");
            if (sheet != null)
                text.AppendLine($"sheet \"{sheet.Title}\": {Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray())}");
            foreach (var line in Android.Runtime.Phone.Log.Skip(logShown))
                text.AppendLine(line);
            return text.ToString();
        }

        static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => b != null).Select(b => $"[{b}]"));

        int Add(string label, Element element, object item = null)
        {
            targets.Add(new Target { Label = label, Element = element, Item = item });
            return targets.Count;
        }

        void Walk(Element element, StringBuilder text, int depth)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            var pad = new string(' ', depth * 2);
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    var words = LabelText(label);
                    if (words.Length == 0)
                        break;
                    var tappable = label.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
                    text.AppendLine(pad + (tappable ? $"[{Add(words, label)}] " : "") + words);
                    break;
                case Entry entry:
                    var placeholder = entry.Placeholder?.Trim();
                    var value = entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text;
                    text.AppendLine($"{pad}[{Add(placeholder, entry)}] entry \"{placeholder}\": {value}{disabled}");
                    break;
                case Button button:
                    var caption = button.Text ?? Glyph(button.ImageSource);
                    text.AppendLine($"{pad}[{Add(caption, button)}] button \"{caption}\"{disabled}");
                    break;
                case ImageButton imageButton:
                    var glyph = Glyph(imageButton.Source);
                    text.AppendLine($"{pad}[{Add(glyph, imageButton)}] image button {glyph}{disabled}");
                    break;
                case Picker picker:
                    var chosen = picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "";
                    text.AppendLine($"{pad}[{Add(picker.Title, picker)}] picker \"{picker.Title}\": {chosen} ({string.Join(" | ", picker.Items)})");
                    break;
                case Image image:
                    // Only images from a URI or a file appear; images from any other source, such
                    // as a stream, are left out, though the phone would show them.
                    if (image.Source is UriImageSource || image.Source is FileImageSource)
                        text.AppendLine(pad + "image: " + Glyph(image.Source));
                    break;
                case ItemsView items:
                    DrawItems(items, text, depth);
                    break;
                case RefreshView refresh:
                    text.AppendLine($"{pad}[{Add("refresh", refresh)}] refresh view{(refresh.IsRefreshing ? " (refreshing)" : "")}");
                    Walk(refresh.Content, text, depth + 1);
                    break;
                default:
                    foreach (var child in ((IElementController)element).LogicalChildren)
                        Walk(child, text, depth);
                    break;
            }
        }

        /// <summary>Each item drawn through the view's template, numbered where the view selects.</summary>
        void DrawItems(ItemsView view, StringBuilder text, int depth)
        {
            var pad = new string(' ', depth * 2);
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (view.EmptyView is View empty)
                {
                    empty.BindingContext = view.BindingContext;
                    Walk(empty, text, depth);
                }
                else if (view.EmptyView != null)
                    text.AppendLine(pad + view.EmptyView);
                return;
            }
            var selectable = view is SelectableItemsView selecting && selecting.SelectionMode != SelectionMode.None;
            foreach (var item in items)
            {
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                if (!(template?.CreateContent() is View content))
                {
                    text.AppendLine(pad + item);
                    continue;
                }
                content.Parent = view;
                content.BindingContext = item;
                var target = selectable ? new Target { Element = view, Item = item } : null;
                if (target != null)
                    targets.Add(target);
                var inner = new StringBuilder();
                Walk(content, inner, depth + 1);
                target = target ?? new Target();
                target.Label = Regex.Replace(inner.ToString(), @"\s+", " ").Trim();
                text.AppendLine(pad + (selectable ? $"[{targets.IndexOf(target) + 1}] item:" : "item:"));
                text.Append(inner);
            }
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText == null
                ? label.Text ?? ""
                : string.Concat(label.FormattedText.Spans.Select(s => Glyphs(s.Text) + (IsGlyph(s.Text) && s.TextColor != Color.Default ? $"{{{s.TextColor.ToHex()}}}" : "")));
            if (label.TextType == TextType.Html)
                text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " "));
            return Regex.Replace(Glyphs(text), @"\s*\n\s*", " ").Trim();
        }

        static bool IsGlyph(string text) => text != null && text.Length == 1 && text[0] >= '\uE000' && text[0] <= '\uF8FF';

        static string Glyphs(string text) => Regex.Replace(text ?? "", "[\uE000-\uF8FF]", m => $"({(int)m.Value[0]:X4})");

        static string Glyph(ImageSource source)
        {
            switch (source)
            {
                case FontImageSource font: return Glyphs(font.Glyph);
                case UriImageSource uri: return uri.Uri?.ToString();
                case FileImageSource file: return file.File;
                default: return "";
            }
        }

        /// <summary>Counts the HTTP requests in flight, from the diagnostics every HttpClient reports.</summary>
        class RequestWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref requests);
                else if (e.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref requests);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
