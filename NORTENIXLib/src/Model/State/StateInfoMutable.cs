using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using NORTENIX.Model.Bikes.Bike.BC;

namespace NORTENIX.Model.State {
    /// <summary>
    /// Mutable state info object.
    /// Inherits all public methods and properties from <see cref="IStateInfo"/>. 
    /// </summary>
    [DataContract]
    public class StateInfoMutable : INotifyPropertyChanged, IStateInfoMutable {

        /// <summary>
        /// The date time now provider. The function providing the current date and time.
        /// </summary>
        private readonly Func<DateTime> m_oDateTimeNowProvider;

        /// <summary>
        /// The internal state info object.
        /// </summary>
        private StateInfo m_oStateInfo;

        /// <summary>
        /// The remaining time for the reservation.
        /// </summary>
        private TimeSpan? m_oRemainingTime;

        /// <summary>
        /// Occurs when some property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Initializes a new instance of the <see cref="StateInfoMutable"/> class.
        /// </summary>
        /// <param name="p_oDateTimeNowProvider">The current date time provider. A function returning the current date and time (not UTC). Use <see cref="DateTime.Now"/> for live code and a specific implementation for unit tests.</param>
        /// <param name="p_oState">The intial state info object.</param>
        public StateInfoMutable(Func<DateTime> p_oDateTimeNowProvider = null, IStateInfo p_oState = null) {
            // Without a provider, local time is used, not UTC.
            m_oDateTimeNowProvider = p_oDateTimeNowProvider ?? (() => DateTime.Now);

            // A null initial state yields a free bike.
            m_oStateInfo = Create(p_oState, m_oDateTimeNowProvider);
        }

        /// <summary>
        /// Loads the specified state info..
        /// </summary>
        /// <param name="p_oState">The state info to load. Must not be null.</param>
        /// <exception cref="System.ArgumentException">Can not load state info, object must not be null.</exception>
        public void Load(IStateInfo p_oState) {
            if (p_oState == null) {
                throw new ArgumentException("Can not load state info, object must not be null.");
            }

            // Both values are captured before the state is replaced, so the change check below
            // compares old against new.
            var prevState = Value;
            var prevRemainingTime = m_oRemainingTime;

            m_oStateInfo = Create(p_oState, m_oDateTimeNowProvider);

            m_oStateInfo.GetIsStillReserved(out m_oRemainingTime);

            //Only inform about remaining time change, if no state change occured
            if(prevState == m_oStateInfo.Value) {
                if(prevRemainingTime == m_oRemainingTime) {
                    return;
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
        }

        /// <summary>
        /// Creates the an object of the invariant state information.
        /// </summary>
        /// <param name="p_oState">The state information to be used.</param>
        /// <param name="p_oDateTimeNowProvider">The current time provider.</param>
        /// <returns>A new state info object.</returns>
        /// <exception cref="System.Exception">Can not create new state info object. Unknown state {0} detected.</exception>
        private static StateInfo Create(IStateInfo p_oState, Func<DateTime> p_oDateTimeNowProvider) {
            // A null state is treated as free.
            switch (p_oState?.Value ?? InUseStateEnum.Disposable) {
                case InUseStateEnum.Disposable:
                    return new StateInfo();
                case InUseStateEnum.Reserved:
                    // A reservation gets the clock so it can work out its expiry. A booking does
                    // not need one. In both cases From must be set, or reading Value throws
                    // InvalidOperationException.
                    return new StateInfo(p_oDateTimeNowProvider, p_oState.From.Value, p_oState.MailAddress, p_oState.Code);
                case InUseStateEnum.Booked:
                    return new StateInfo(p_oState.From.Value, p_oState.MailAddress, p_oState.Code);
                default:
                    throw new Exception(string.Format("Can not create new state info object. Unknown state {0} detected.", p_oState.Value));
            }
        }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>The current in use state.</value>
        public InUseStateEnum Value { 
            get { 
                return m_oStateInfo.Value; 
            } 
        }

        /// <summary>
        /// Gets or sets the state info object.
        /// </summary>
        /// <value>The state info object.</value>
        [DataMember]
        private BaseState StateInfoObject {
            get {
                return m_oStateInfo.StateInfoObject;
            }
            set {
                // The serializer hands back the concrete state type, which decides how the state
                // is rebuilt. A requested state becomes a reservation using the clock. Null or any
                // other type becomes free.
                if (value is StateOccupiedInfo oStateOccupiedInfo) {
                    m_oStateInfo = new StateInfo(oStateOccupiedInfo.From, oStateOccupiedInfo.MailAddress, oStateOccupiedInfo.Code);
                } else if (value is StateRequestedInfo oStateRequestedInfo) {
                    m_oStateInfo = new StateInfo(m_oDateTimeNowProvider, oStateRequestedInfo.From, oStateRequestedInfo.MailAddress, oStateRequestedInfo.Code);
                } else {
                    m_oStateInfo = new StateInfo();
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return m_oStateInfo.ToString();
        }

        /// <summary>
        /// Updates the remaining reservation time and resets the state
        /// if the reservation has expired.
        /// Please remind, that it might be never called.
        /// </summary>
        public void UpdateOnTimeElapsed() {
            var cur = m_oStateInfo.Value;
            // Free and rented bikes have no countdown, so there is nothing to update.
            if (cur == InUseStateEnum.Disposable || cur == InUseStateEnum.Booked) {
                return;
            }

            // Only a reservation can expire. Once it has, the bike falls back to free and only
            // "State" is raised, not "RemainingTime".
            if (!m_oStateInfo.GetIsStillReserved(out m_oRemainingTime)) {
                // The reservation has been expired.
                m_oStateInfo = new StateInfo();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));

                return;
            }

            // The reservation is still running, so listeners are told only about the new remaining
            // time.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RemainingTime"));
        }

        /// <summary>
        /// Loads the specified current in use state.
        /// </summary>
        /// <param name="p_oState">The state to be used.</param>
        /// <param name="p_oFrom">The date time now. This is usally <see cref="DateTime.Now"/>.</param>
        /// <param name="p_strMailAddress">The mail address. The mail address is only used then <param name="p_oState"> is <see cref="InUseStateEnum.Reserved"/> or <see cref="InUseStateEnum.Booked"/>.
        /// For <see cref="InUseStateEnum.Disposable"/> this parameter is ignored.</param>
        /// <param name="p_strCode">The code is only used then <param name="p_oState"> is <see cref="InUseStateEnum.Reserved"/> or <see cref="InUseStateEnum.Booked"/>.
        /// For <see cref="InUseStateEnum.Disposable"/> this parameter is ignored.</param>
        /// <param name="notifyLevel">Sets the PropertyChanged notify level. If called by the GD this is usually a all notification.</param>
        public void Load(InUseStateEnum p_oState, DateTime? p_oFrom = null, string p_strMailAddress = null, string p_strCode = null, NotifyPropertyChangedLevel notifyLevel = NotifyPropertyChangedLevel.All) {
            var prev = m_oStateInfo.Value;

            // A value not listed here leaves the current state untouched.
            switch (p_oState) {
                case InUseStateEnum.Disposable:
                    m_oStateInfo = new StateInfo();
                    // The remaining time is cleared in every branch so that the RemainingTime
                    // getter recomputes it from the new state on its next read.
                    m_oRemainingTime = null;
                    break;
                case InUseStateEnum.Reserved:
                    // For Reserved and Booked, p_oFrom must be set, or reading Value throws
                    // InvalidOperationException.
                    m_oStateInfo = new StateInfo(m_oDateTimeNowProvider, p_oFrom.Value, p_strMailAddress, p_strCode);
                    m_oRemainingTime = null;
                    break;
                case InUseStateEnum.Booked:
                    m_oStateInfo = new StateInfo(p_oFrom.Value, p_strMailAddress, p_strCode);
                    m_oRemainingTime = null;
                    break;
            }

            // An event is raised only when the state value itself changes and the level is All. A
            // new start time, mail address or code under the same state raises nothing.
            if (prev != m_oStateInfo.Value && notifyLevel == NotifyPropertyChangedLevel.All) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
            }
        }

        /// <summary>
        /// Gets the remaining time of the state, if the current state is <see cref="InUseStateEnum.Disposable"/> this value shall be <c>null</c>.
        /// Please note that the value may be null in case the state has not changed. This otherwise can cause problems in code.
        /// </summary>
        /// <value>The remaining time.</value>
        public TimeSpan? RemainingTime {
            get {
                var cur = m_oStateInfo.Value;
                if (cur == InUseStateEnum.Disposable || cur == InUseStateEnum.Booked) {
                    return null;
                }
                // The value is computed once and cached, so it stays the same between reads. It
                // only moves on when UpdateOnTimeElapsed or a Load recomputes or clears it.
                if(!m_oRemainingTime.HasValue) {
                    m_oStateInfo.GetIsStillReserved(out m_oRemainingTime);
                }
                return m_oRemainingTime;
            }
        }

        /// <summary>
        /// Gets the date where the state started.
        /// </summary>
        /// <value>The date, null in case of <see cref="InUseStateEnum.Disposable"/>.</value>
        public DateTime? From {
            get {
                return m_oStateInfo.From;
            }
        }

        public string MailAddress {
            get {
                return m_oStateInfo.MailAddress;
            }
        }

        public string Code {
            get {
                return m_oStateInfo.Code;
            }
        }

    }
}
