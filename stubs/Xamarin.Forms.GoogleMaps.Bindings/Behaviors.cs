// Stand-in for Xamarin.Forms.GoogleMaps.Bindings: a map's pins bound to a view model's collection,
// and pin clicks bound to a command.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    /// <summary>A behavior whose bindings resolve against the map's binding context.</summary>
    public abstract class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        protected T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnAssociatedBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnAssociatedBindingContextChanged(object sender, EventArgs e)
            => BindingContext = AssociatedObject?.BindingContext;
    }

    /// <summary>Keeps the map's pins the same as the bound collection.</summary>
    public sealed class BindingPinsBehavior : BehaviorBase<Map>
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(ObservableCollection<Pin>), typeof(BindingPinsBehavior),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((BindingPinsBehavior)bindable).OnValueChanged((ObservableCollection<Pin>)oldValue, (ObservableCollection<Pin>)newValue));

        public ObservableCollection<Pin> Value
        {
            get => (ObservableCollection<Pin>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Unlike the library, where Value is read-only and hands the map's own Pins to the view
        /// model, this stub copies the bound collection into the map on attach and on every change.
        /// </summary>
        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            CopyPins();
        }

        private void OnValueChanged(ObservableCollection<Pin> oldValue, ObservableCollection<Pin> newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += OnCollectionChanged;
            }
            CopyPins();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => CopyPins();

        private void CopyPins()
        {
            var map = AssociatedObject;
            if (map == null)
            {
                return;
            }
            map.Pins.Clear();
            foreach (var pin in Value ?? new ObservableCollection<Pin>())
            {
                map.Pins.Add(pin);
            }
        }
    }

    /// <summary>Runs the command with the PinClickedEventArgs of each pin click.</summary>
    public sealed class PinClickedToCommandBehavior : BehaviorBase<Map>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(PinClickedToCommandBehavior));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PinClicked += OnPinClicked;
        }

        protected override void OnDetachingFrom(Map bindable)
        {
            bindable.PinClicked -= OnPinClicked;
            base.OnDetachingFrom(bindable);
        }

        private void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            if (Command?.CanExecute(e) ?? false)
            {
                Command.Execute(e);
            }
        }
    }
}
