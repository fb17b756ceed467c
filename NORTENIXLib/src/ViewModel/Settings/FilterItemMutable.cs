using System.ComponentModel;
using NORTENIX.Model;

namespace NORTENIX.ViewModel.Settings
{
    /// <summary>
    /// One group of the settings page's filter list: a switch that shows or hides the group's
    /// bikes and stations.
    /// </summary>
    public class FilterItemMutable : INotifyPropertyChanged
    {
        private bool isActivated;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="key">The group.</param>
        /// <param name="state">Whether the group is shown.</param>
        /// <param name="isEnabled">Whether the rider's groups allow switching it.</param>
        /// <param name="text">The name shown.</param>
        public FilterItemMutable(string key, FilterState state, bool isEnabled, string text)
        {
            Key = key;
            isActivated = state == FilterState.On;
            IsEnabled = isEnabled;
            Text = text;
        }

        public string Key { get; }

        public string Text { get; }

        public bool IsEnabled { get; }

        /// <summary>
        /// The switch, bound two way.
        /// </summary>
        public bool IsActivated
        {
            get => isActivated;
            set
            {
                if (isActivated == value)
                    return;

                isActivated = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivated)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
            }
        }

        public FilterState State => IsActivated ? FilterState.On : FilterState.Off;
    }
}
