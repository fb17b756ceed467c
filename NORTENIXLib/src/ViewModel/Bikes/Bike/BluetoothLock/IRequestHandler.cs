using System.Threading.Tasks;
using NORTENIX.Model.State;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock
{
    /// <summary>
    /// What a bike offers in its state: two buttons, each of which runs a request and hands on
    /// the handler for the state that follows.
    /// </summary>
    public interface IRequestHandler
    {
        InUseStateEnum State { get; }
        string ButtonText { get; }
        bool IsButtonVisible { get; }
        string LockitButtonText { get; }
        bool IsLockitButtonVisible { get; }

        /// <summary>
        /// The bike no longer belongs to the rider's list, e.g. after a return.
        /// </summary>
        bool IsRemoveBikeRequired { get; }

        Task<IRequestHandler> HandleRequestOption1();
        Task<IRequestHandler> HandleRequestOption2();
    }
}
