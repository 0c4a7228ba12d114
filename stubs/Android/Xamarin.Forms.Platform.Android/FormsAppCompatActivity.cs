// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its renderers: LoadApplication
// shows the app on a headless screen. A page that is shown is platform-enabled and told it appears, the one it
// covers that it disappears; focus goes to one Entry at a time; alerts wait for the device (stubs/AndroidHost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application) => HeadlessScreen.Load(application);
    }

    public static class HeadlessScreen
    {
        static readonly object alertSubscriber = new object();
        static readonly List<Page> modals = new List<Page>();
        static readonly HashSet<VisualElement> hooked = new HashSet<VisualElement>();
        static Page root;
        static VisualElement focused;

        // The page on screen (the innermost one: a NavigationPage shows its current page).
        public static Page Shown { get; private set; }

        // Alerts shown and not yet answered, oldest first.
        public static Queue<AlertArguments> Alerts { get; } = new Queue<AlertArguments>();

        internal static void Load(Application application)
        {
            modals.Clear();
            Alerts.Clear();
            hooked.Clear();
            root = null;
            focused = null;
            application.NavigationProxy.Inner = new ModalNavigation();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            // Alerts are queued and printed instead of shown as dialogs, and they stay pending
            // until the host answers them.
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Enqueue(alert);
                Console.WriteLine($"[Alert] {alert.Title} | {OneLine(alert.Message)} | {alert.Accept} | {alert.Cancel}");
            });
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && sender == Application.Current)
                    SetRoot(application.MainPage);
            };
            SetRoot(application.MainPage);
        }

        public static string OneLine(string text) => text?.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');

        // The page and the views under it, as the renderers would walk them.
        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        // The hardware back key: the top page handles it, else a modal page is closed.
        public static void Back()
        {
            var top = Top();
            // When the top page does not handle the key and no modal is open, nothing happens
            // here, whereas FormsAppCompatActivity passes the key on to Android, which closes the
            // activity.
            if (top != null && !top.SendBackButtonPressed() && modals.Count > 0)
                Application.Current.NavigationProxy.PopModalAsync();
        }

        static Page Top() => modals.Count > 0 ? modals[modals.Count - 1] : root;

        static void SetRoot(Page page)
        {
            if (page == root)
                return;
            Top()?.SendDisappearing();
            modals.Clear();
            root = page;
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    if (navigation != Top())
                        return;
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Present(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    if (navigation != Top())
                        return;
                    e.Page.SendDisappearing();
                    Present(navigation.CurrentPage);
                };
            }
            if (page != null)
                Present(page);
        }

        static void Present(Page page)
        {
            var visible = page;
            page.IsPlatformEnabled = true;
            while (visible is IPageContainer<Page> container && container.CurrentPage != null)
            {
                visible = container.CurrentPage;
                visible.IsPlatformEnabled = true;
            }
            if (focused != null)
            {
                focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                focused = null;
            }
            Hook(visible);
            Shown = visible;
            Console.WriteLine("[Page] " + visible.GetType().Name);
            page.SendAppearing();
        }

        static void Hook(Element element)
        {
            if (element is VisualElement view && hooked.Add(view))
            {
                view.FocusChangeRequested += OnFocusChangeRequested;
                if (element is Page)
                    element.DescendantAdded += (sender, e) => Hook(e.Element);
            }
            foreach (var descendant in Descendants(element))
                Hook(descendant);
        }

        // As on a touch screen, only a text entry takes focus.
        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (!(sender is Entry entry))
                return;
            if (e.Focus)
            {
                if (focused != null && focused != entry)
                    focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                focused = entry;
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            else
            {
                if (focused == entry)
                    focused = null;
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            e.Result = true;
        }

        // The application's own navigation: modal pages over the main page.
        class ModalNavigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack => modals;
            public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// animated is ignored and the page appears at once, while Xamarin.Forms on Android
            /// animates the push when it is true; PopModalAsync ignores it the same way.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                Top()?.SendDisappearing();
                modals.Add(page);
                Present(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = modals[modals.Count - 1];
                modals.RemoveAt(modals.Count - 1);
                page.SendDisappearing();
                Present(Top());
                return Task.FromResult(page);
            }

            static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
            public Task<Page> PopAsync() => throw NotGlobal();
            public Task<Page> PopAsync(bool animated) => throw NotGlobal();
            public Task PopToRootAsync() => throw NotGlobal();
            public Task PopToRootAsync(bool animated) => throw NotGlobal();
            public Task PushAsync(Page page) => throw NotGlobal();
            public Task PushAsync(Page page, bool animated) => throw NotGlobal();
            public void RemovePage(Page page) => throw NotGlobal();
        }
    }
}
