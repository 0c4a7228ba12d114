// Stand-in for Xamarin.CommunityToolkit's Popup: the package's popup needs a platform renderer,
// so this keeps only the element, its result and a handle for the headless device.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), null, propertyChanged: OnContentChanged);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

        public static readonly BindableProperty IsLightDismissEnabledProperty =
            BindableProperty.Create(nameof(IsLightDismissEnabled), typeof(bool), typeof(Popup), true);

        readonly TaskCompletionSource<object> result = new TaskCompletionSource<object>();

        // The popup on screen, read by the headless device (stubs/AndroidHost) so its views can be touched,
        // standing in for the platform renderer.
        public static Popup Showing { get; internal set; }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Size Size
        {
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool IsLightDismissEnabled
        {
            get => (bool)GetValue(IsLightDismissEnabledProperty);
            set => SetValue(IsLightDismissEnabledProperty, value);
        }

        public Task<object> Result => result.Task;

        public void Dismiss(object result) => this.result.TrySetResult(result);

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (Popup)bindable;
            if (oldValue is View oldView && oldView.Parent == popup)
                oldView.Parent = null;
            if (newValue is View view)
            {
                view.Parent = popup;
                SetInheritedBindingContext(view, popup.BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    using System;
    using Xamarin.CommunityToolkit.UI.Views;

    public static class NavigationExtensions
    {
        /// <summary>
        /// Where the toolkit puts the popup on screen, this only sets Popup.Showing and prints
        /// "[Popup]" with the type name, the line tests look for (such as "[Popup] Pop_Sign"), then
        /// waits for Dismiss.
        /// </summary>
        public static async Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            Popup.Showing = popup;
            Console.WriteLine($"[Popup] {popup.GetType().Name}");
            try
            {
                return await popup.Result;
            }
            finally
            {
                if (Popup.Showing == popup)
                    Popup.Showing = null;
            }
        }
    }
}
