// Stand-in for Xamarin.CommunityToolkit: a popup over the current page. It has no renderer; the
// phone's screen (the Android stand-in) shows the open popups, listed in BasePopup.OpenPopups, and
// taps their buttons.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public abstract class BasePopup : VisualElement
    {
        private static readonly List<BasePopup> openPopups = new List<BasePopup>();

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(BasePopup), propertyChanged: OnContentChanged);

        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size), typeof(Size), typeof(BasePopup), default(Size));

        public static readonly BindableProperty IsLightDismissEnabledProperty = BindableProperty.Create(
            nameof(IsLightDismissEnabled), typeof(bool), typeof(BasePopup), true);

        /// <summary>The popups shown now, the last one on top (the screen reads this).</summary>
        public static IReadOnlyList<BasePopup> OpenPopups
        {
            get { lock (openPopups) return openPopups.ToArray(); }
        }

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

        /// <summary>Whether a tap outside the popup (or the back key) closes it.</summary>
        public bool IsLightDismissEnabled
        {
            get => (bool)GetValue(IsLightDismissEnabledProperty);
            set => SetValue(IsLightDismissEnabledProperty, value);
        }

        public event EventHandler<PopupDismissedEventArgs> Dismissed;

        /// <summary>Closes the popup as a tap outside it would.</summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
            {
                OnLightDismissed();
            }
        }

        protected abstract void OnLightDismissed();

        internal void Open(Element parent)
        {
            Parent = parent;
            lock (openPopups) openPopups.Add(this);
        }

        protected void OnDismissed(object result)
        {
            lock (openPopups) openPopups.Remove(this);
            Dismissed?.Invoke(this, new PopupDismissedEventArgs(result));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
            {
                SetInheritedBindingContext(Content, BindingContext);
            }
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (BasePopup)bindable;
            if (oldValue is View oldView)
            {
                oldView.Parent = null;
            }
            if (newValue is View view)
            {
                view.Parent = popup;
                SetInheritedBindingContext(view, popup.BindingContext);
            }
        }
    }

    /// <summary>A popup that hands back a result of type T when it closes.</summary>
    public class Popup<T> : BasePopup
    {
        private readonly TaskCompletionSource<T> result = new TaskCompletionSource<T>();

        public Task<T> Result => result.Task;

        public void Dismiss(T result)
        {
            if (this.result.TrySetResult(result))
            {
                OnDismissed(result);
            }
        }

        /// <summary>What a tap outside the popup hands back.</summary>
        protected virtual T GetLightDismissResult() => default;

        protected override void OnLightDismissed() => Dismiss(GetLightDismissResult());
    }

    public class Popup : Popup<object>
    {
    }

    public sealed class PopupDismissedEventArgs : EventArgs
    {
        public PopupDismissedEventArgs(object result) => Result = result;

        public object Result { get; }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    using Xamarin.CommunityToolkit.UI.Views;

    public static class NavigationExtensions
    {
        /// <summary>Shows the popup over the current page; completes when it is dismissed.</summary>
        public static Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup<T> popup)
        {
            popup.Open(Application.Current?.MainPage);
            return popup.Result;
        }

        public static void ShowPopup(this INavigation navigation, BasePopup popup)
            => popup.Open(Application.Current?.MainPage);
    }
}
