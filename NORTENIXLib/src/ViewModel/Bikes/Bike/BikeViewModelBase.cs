/*
 * Holds a bike for one list cell and derives its name, state text and colour from the bike's state
 * on each read. The button's text, visibility and action are left to subclasses. Changes reach the
 * cell through Refresh, which raises PropertyChanged with an empty property name so that every
 * binding is read again. Refresh runs whenever IsIdle is set and after Update loads a state
 * reported by the backend.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using NORTENIX.Model.Bikes.Bike.BC;
using NORTENIX.Model.State;
using NORTENIX.MultilingualResources;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Bikes.Bike
{
    /// <summary>
    /// A bike in a list: its name, state and tariff, and what the rider can do with it.
    /// </summary>
    public abstract class BikeViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true because a new cell has no request running.
        /// </summary>
        private bool isIdle = true;

        protected BikeViewModelBase(IBikeInfoMutable bike, TariffDescriptionViewModel tariffDescription)
        {
            Bike = bike;
            TariffDescription = tariffDescription;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBikeInfoMutable Bike { get; }
        public string Id => Bike.Id;
        /// <summary>
        /// A bike with no description, null or empty, gets a fixed name instead.
        /// </summary>
        public string Name => string.IsNullOrEmpty(Bike.Description) ? "Rad" : Bike.Description;
        public string DisplayId => Bike.Id;
        public TariffDescriptionViewModel TariffDescription { get; }

        public string StateText
        {
            get
            {
                // Lets the state account for elapsed time before its value, code and remaining
                // time are read below.
                Bike.State.UpdateOnTimeElapsed();
                string code = Bike.State.Code;
                // Remaining time is rounded up to whole minutes, and a missing time counts as 0.
                // For example, 4 minutes 10 seconds shows as 5, and exactly 4 minutes shows as 4.
                int minutes = (int)Math.Ceiling(Bike.State.RemainingTime?.TotalMinutes ?? 0);
                switch (Bike.State.Value)
                {
                    // When there is a lock code it is shown as well; a null or empty code falls
                    // back to the format without it.
                    case InUseStateEnum.Reserved:
                        return string.IsNullOrEmpty(code)
                            ? string.Format(AppResources.StatusTextReservationExpiredRemaining, minutes)
                            : string.Format(AppResources.StatusTextReservationExpiredCodeRemaining, code, minutes);
                    case InUseStateEnum.Booked:
                        return string.IsNullOrEmpty(code)
                            ? string.Format(AppResources.StatusTextBookedSince, Bike.State.From)
                            : string.Format(AppResources.StatusTextBookedCodeSince, code, Bike.State.From);
                    // Any other state, Disposable included, reads as available.
                    default:
                        return AppResources.StatusTextAvailable;
                }
            }
        }

        /// <summary>
        /// Reserved is orange, Booked is green, and any other state gets the default colour.
        /// </summary>
        public Color StateColor => Bike.State.Value == InUseStateEnum.Reserved ? Color.Orange : Bike.State.Value == InUseStateEnum.Booked ? Color.Green : Color.Default;

        /// <summary>
        /// False while a request for this bike runs.
        /// </summary>
        public bool IsIdle
        {
            get => isIdle;
            // Every set raises a refresh, even when the value is unchanged, so the cell re-reads
            // its button and state each time.
            protected set
            {
                isIdle = value;
                Refresh();
            }
        }

        public abstract string ButtonText { get; }
        public abstract bool IsButtonVisible { get; }
        public abstract ICommand OnButtonClicked { get; }

        /// <summary>
        /// Takes the state the backend reports.
        /// </summary>
        public virtual void Update(Model.Bike.BC.BikeInfo bike)
        {
            // Only the reported state is loaded. Refresh must follow so the cell re-reads its text
            // and colour.
            Bike.State.Load(bike.State);
            Refresh();
        }

        /// <summary>
        /// Tells the cell that everything may have changed.
        /// </summary>
        protected void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
