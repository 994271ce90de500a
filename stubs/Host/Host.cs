// Stand-in for the phone that hosts the app: MainActivity's start, the platform's Appearing and
// Disappearing on push, pop and a new Detail, the back key, the dialogs (kept open until answered),
// and a person's touches (tap, type, slide, rows and their context actions), with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DrabeTor;
using DrabeTor.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static class Host
    {
        public static MainLoop Loop { get; private set; }
        public static App App { get; private set; }
        public static bool Closed { get; private set; }
        public static readonly List<object> Dialogs = new List<object>();
        private static Page visible;

        private static void Init()
        {
            Loop = new MainLoop();
            Loop.AfterEach += SyncPages;
            Loop.Start();
            Device.PlatformServices = new PlatformServices(Loop);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            DependencyService.Register<INotificationManager, NotificationShade>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Loop, Page.AlertSignalName, (page, alert) =>
                Open(alert, $"dialog '{alert.Title}': {alert.Message} " + (alert.Accept == null ? "" : $"[{alert.Accept}] ") + $"[{alert.Cancel}]"));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName, (page, sheet) =>
                Open(sheet, $"action sheet '{sheet.Title}': [{string.Join("] [", sheet.Buttons)}] [{sheet.Cancel}]"));
        }

        /// <summary>MainActivity's part: init, new App(), start, first Appearing.</summary>
        public static App Start()
        {
            if (Loop == null)
            {
                Init();
            }
            Loop.Invoke(() =>
            {
                visible = null;
                Closed = false;
                lock (Dialogs)
                {
                    Dialogs.Clear();
                }
                App = new App();
                App.SendStart();
            });
            return App;
        }

        private static void Open(object dialog, string text)
        {
            lock (Dialogs)
            {
                Dialogs.Add(dialog);
            }
            PhoneScreen.Show(text);
        }

        private static Page Leaf(Page page)
        {
            if (page is NavigationPage navigation)
            {
                return Leaf(navigation.CurrentPage);
            }
            return page is MasterDetailPage masterDetail ? Leaf(masterDetail.Detail) : page;
        }

        private static void SyncPages()
        {
            var now = App?.MainPage == null || Closed ? null : Leaf(App.MainPage);
            if (now == visible)
            {
                return;
            }
            var gone = visible;
            visible = now;
            gone?.SendDisappearing();
            if (now != null)
            {
                PhoneScreen.Show($"page {now.GetType().Name} '{now.Title}'");
                // As a renderer does on the phone; pages hold their dialogs back until then.
                now.IsPlatformEnabled = true;
                now.SendAppearing();
            }
        }

        public static Page Visible => Loop.Invoke(() => visible);

        /// <summary>The back key: the app closes where nothing takes it.</summary>
        public static void Back()
        {
            Loop.Invoke(() =>
            {
                if (!App.MainPage.SendBackButtonPressed())
                {
                    Closed = true;
                    App.SendSleep();
                    PhoneScreen.Show("app closed");
                }
            });
        }

        /// <summary>Answers the oldest open dialog with one of its buttons.</summary>
        public static void Answer(string button)
        {
            object dialog;
            WaitFor(() => Dialogs.Count > 0);
            lock (Dialogs)
            {
                dialog = Dialogs[0];
                Dialogs.RemoveAt(0);
            }
            PhoneScreen.Show("answered " + button);
            if (dialog is AlertArguments alert)
            {
                alert.SetResult(button == alert.Accept);
            }
            else
            {
                ((ActionSheetArguments)dialog).SetResult(button);
            }
        }

        /// <summary>The menu page, also while LoginPage's NavigationPage holds it.</summary>
        private static MasterDetailPage Menu => (App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage) as MasterDetailPage;

        /// <summary>What the person sees: the current page, and the menu while it is open.</summary>
        private static IEnumerable<Element> Screen()
        {
            var roots = new List<Element> { visible };
            if (Menu?.IsPresented == true)
            {
                roots.Insert(0, Menu.Master);
            }
            return roots.SelectMany(Shown).Distinct();
        }

        private static IEnumerable<Element> Shown(Element element)
        {
            if (element is VisualElement v && !v.IsVisible)
            {
                return Enumerable.Empty<Element>();
            }
            var children = ((IElementController)element).LogicalChildren.SelectMany(Shown);
            return new[] { element }.Concat(children);
        }

        /// <summary>A named element on the screen; call it on the main thread.</summary>
        public static T Find<T>(string name) where T : Element => (T)Find(name);

        private static Element Find(string name)
        {
            return Screen().FirstOrDefault(e => e.StyleId == name || (e as Button)?.Text == name)
                ?? (Element)visible.ToolbarItems.FirstOrDefault(t => t.Text == name)
                ?? throw new InvalidOperationException($"'{name}' is not on the screen");
        }

        public static void Tap(string name)
        {
            Loop.Invoke(() =>
            {
                switch (Find(name))
                {
                    case Button button:
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                        break;
                    case MenuItem item:
                        ((IMenuItemController)item).Activate();
                        break;
                    case View view:
                        // Fires only the first TapGestureRecognizer, whatever its
                        // NumberOfTapsRequired, and throws when there is none; on the phone one
                        // tap fires each recognizer that needs a single tap.
                        view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
                        break;
                }
            });
        }

        public static void Type(string name, string text)
        {
            Loop.Invoke(() => ((InputView)Find(name)).Text = text);
        }

        public static void Slide(string name, double value)
        {
            Loop.Invoke(() =>
            {
                var slider = (Slider)Find(name);
                ((ISliderController)slider).SendDragStarted();
                // The value jumps in one step between drag start and end, whereas a finger's drag
                // on the phone passes through many values, each raising ValueChanged.
                slider.Value = value;
                ((ISliderController)slider).SendDragCompleted();
            });
        }

        private static string TitleOf(object item)
        {
            return item.GetType().GetProperty("Title")?.GetValue(item)?.ToString() ?? item.ToString();
        }

        private static IEnumerable<(ListView list, int index, object item)> AllRows()
        {
            return Screen().OfType<ListView>().SelectMany(list => (list.ItemsSource ?? new object[0]).Cast<object>()
                .Select((item, index) => (list, index, item)));
        }

        /// <summary>The nth row of that title (a downloaded folder follows the server's of its name).</summary>
        private static (ListView, int, object) FindRow(string title, int nth)
        {
            var rows = AllRows().Where(row => TitleOf(row.item) == title).ToList();
            return rows.Count >= nth ? rows[nth - 1] : throw new InvalidOperationException($"no row '{title}' #{nth} on the screen");
        }

        public static void Row(string title, int nth = 1)
        {
            Loop.Invoke(() =>
            {
                var (list, index, _) = FindRow(title, nth);
                list.NotifyRowTapped(index, null);
            });
        }

        /// <summary>A row's context action (a long press on Android).</summary>
        public static void RowAction(string title, string action, int nth = 1)
        {
            Loop.Invoke(() =>
            {
                var (list, index, item) = FindRow(title, nth);
                var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ActivateContent(index, item);
                var menu = cell.ContextActions.FirstOrDefault(m => m.Text == action)
                    ?? throw new InvalidOperationException($"row '{title}' has no '{action}'");
                ((IMenuItemController)menu).Activate();
            });
        }

        public static List<string> Rows()
        {
            return Loop.Invoke(() => AllRows().Select(row => TitleOf(row.item)).ToList());
        }

        /// <summary>The texts on the screen.</summary>
        public static List<string> Texts()
        {
            return Loop.Invoke(() => Screen().Select(e => e is Label l ? l.Text : e is Button b ? "[" + b.Text + "]" : null)
                .Where(t => !string.IsNullOrEmpty(t)).ToList());
        }

        public static string Text(string name)
        {
            return Loop.Invoke(() =>
            {
                var found = Find(name);
                return found is Label label ? label.Text : ((InputView)found).Text;
            });
        }

        public static bool IsShown(string name)
        {
            return Loop.Invoke(() => Screen().Any(e => e.StyleId == name));
        }

        public static void OpenMenu()
        {
            Loop.Invoke(() => Menu.IsPresented = true);
        }

        /// <summary>Waits until the condition, read on the main thread, holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!Loop.Invoke(condition))
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException("waited in vain; the screen shows: " + string.Join(" | ", Texts()));
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>A person's command, as the start program reads them.</summary>
        public static void Command(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            var parts = rest.Split(" | ");
            switch (words[0])
            {
                case "tap": Tap(rest); break;
                case "type": Type(parts[0], parts[1]); break;
                case "slide": Slide(parts[0], double.Parse(parts[1])); break;
                case "row": Row(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
                case "action": RowAction(parts[0], parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 1); break;
                case "answer": Answer(rest); break;
                case "back": Back(); break;
                case "menu": OpenMenu(); break;
                case "airplane": Connectivity.AirplaneMode = rest == "on"; break;
                case "look": Console.WriteLine(string.Join(Environment.NewLine, Texts().Concat(Rows().Select(r => "row: " + r)))); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest))); break;
                case "quit": Loop.Stop(); break;
                case "": break;
                default:
                    Console.WriteLine("commands: tap NAME | type NAME | TEXT | slide NAME | VALUE | row TITLE [| NTH] | action TITLE | ACTION [| NTH] |"
                        + " answer BUTTON | back | menu | airplane on|off | look | wait SECONDS | quit");
                    break;
            }
        }
    }
}
