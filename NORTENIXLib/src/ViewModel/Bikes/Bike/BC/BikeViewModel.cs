/*
 * Gives a classic bike in the list one button that either reserves a free bike or cancels its
 * reservation. Both actions go through BikeRequests, using the dependencies captured at
 * construction. The button's text, visibility and action all depend on the bike's state at the
 * moment they are read, and the command marks the cell busy while the request runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.Model.Bikes.Bike.BC;
using NORTENIX.Model.Connector;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Bikes.Bike.BC
{
    /// <summary>
    /// A classic bike: reserved and cancelled here; its lock's code shows in the state text.
    /// </summary>
    public class BikeViewModel : BikeViewModelBase
    {
        private readonly Func<Task> m_oReserve;
        private readonly Func<Task> m_oCancel;
        private readonly IUser m_oActiveUser;

        public BikeViewModel(IBikeInfoMutable bike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, Func<IPollingUpdateTaskManager> viewUpdateManager, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(bike, new TariffDescriptionViewModel(bike.TariffDescription))
        {
            m_oActiveUser = activeUser;
            // The requests are stored as closures, so the command needs no other stored
            // dependencies, and each click runs a new request for the same bike.
            m_oReserve = () => BikeRequests.ReserveAsync(bike, isConnectedDelegate, connectorFactory, viewUpdateManager, viewService, bikesViewModel);
            m_oCancel = () => BikeRequests.CancelReservationAsync(bike, isConnectedDelegate, connectorFactory, viewUpdateManager, viewService, bikesViewModel);
        }

        public override string ButtonText => Bike.State.Value == InUseStateEnum.Disposable ? AppResources.ActionRequest : AppResources.ActionCancelRequest;

        /// <summary>
        /// A booked classic bike is returned at the station, not in the app.
        /// </summary>
        public override bool IsButtonVisible => m_oActiveUser.IsLoggedIn && Bike.State.Value != InUseStateEnum.Booked;

        public override ICommand OnButtonClicked => new Command(async () =>
        {
            IsIdle = false;
            // Any state other than Disposable goes to cancel. Booked never comes here through the
            // button because IsButtonVisible hides it then.
            await (Bike.State.Value == InUseStateEnum.Disposable ? m_oReserve() : m_oCancel());
            IsIdle = true;
        });
    }
}
