/*
 * Drives the cell of a bike with an electronic lock through a replaceable request handler. Both
 * button texts and their visibility are read from the current handler. Each button click runs one
 * of the handler's two options, and the handler it returns becomes the current one. Update reloads
 * the bike's state from a list refresh and swaps the handler only when its state no longer
 * matches. The handler itself is created lazily by the subclass.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;
using NORTENIX.Model.Bikes.Bike.BC;
using NORTENIX.ViewModel.Bikes.Bike.BluetoothLock;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Bikes.Bike
{
    /// <summary>
    /// A bike with an electronic lock: its request handler gives the two buttons, and what a
    /// button returns replaces it.
    /// </summary>
    public abstract class LockItBikeViewModel : BikeViewModelBase
    {
        private readonly Action<string> m_oOpenUrlInExternalBrowser;
        private readonly Action<BikeViewModelBase> m_oRemove;
        private IRequestHandler m_oRequestHandler;

        protected LockItBikeViewModel(IBikeInfoMutable bike, Action<string> openUrlInExternalBrowser, Action<BikeViewModelBase> remove)
            : base(bike, new LockItTariffDescriptionViewModel(bike.TariffDescription))
        {
            m_oOpenUrlInExternalBrowser = openUrlInExternalBrowser;
            m_oRemove = remove;
        }

        /// <summary>
        /// The handler for the bike's state, made on first use.
        /// </summary>
        public IRequestHandler RequestHandler => m_oRequestHandler ??= CreateRequestHandler();

        protected abstract IRequestHandler CreateRequestHandler();

        public override string ButtonText => RequestHandler.ButtonText;
        public override bool IsButtonVisible => RequestHandler.IsButtonVisible;
        public string LockitButtonText => RequestHandler.LockitButtonText;
        public bool IsLockitButtonVisible => RequestHandler.IsLockitButtonVisible;

        /// <summary>
        /// A new Command is created on every read of the property; each one routes a click through
        /// RunAsync with the chosen option.
        /// </summary>
        public override ICommand OnButtonClicked => new Command(async () => await RunAsync(handler => handler.HandleRequestOption1()));
        public ICommand OnLockitButtonClicked => new Command(async () => await RunAsync(handler => handler.HandleRequestOption2()));

        /// <summary>
        /// Opens the operator's terms.
        /// </summary>
        public ICommand ShowAgbTappedCommand => new Command(() => m_oOpenUrlInExternalBrowser?.Invoke(new Uri(Bike.OperatorUri, "/site/agb.html").AbsoluteUri));

        public async Task RunAsync(Func<IRequestHandler, Task<IRequestHandler>> option)
        {
            // This view model's own busy flag, separate from the list's IsIdle that handlers set.
            IsIdle = false;
            try
            {
                // On success the returned handler replaces the current one; if the option throws,
                // the old handler stays.
                m_oRequestHandler = await option(RequestHandler);
            }
            catch (Exception exception)
            {
                // Failures are only logged here; handlers already show their own alerts for the
                // errors they catch.
                Log.ForContext<LockItBikeViewModel>().Error("Request for bike {Bike} failed. {Exception}", Bike, exception);
            }
            IsIdle = true;
            // Read on whichever handler is current after the request, whether replaced or kept.
            if (RequestHandler.IsRemoveBikeRequired)
            {
                m_oRemove?.Invoke(this);
            }
        }

        /// <summary>
        /// A state changed elsewhere, e.g. an expired reservation, gets its handler.
        /// </summary>
        public override void Update(Model.Bike.BC.BikeInfo bike)
        {
            Bike.State.Load(bike.State);
            // Example: the handler is for Reserved, and a refresh reports Disposable after the
            // reservation expired; the states differ, so a new handler is made for the new state.
            if (RequestHandler.State != Bike.State.Value)
            {
                m_oRequestHandler = CreateRequestHandler();
            }
            Refresh();
        }
    }
}
