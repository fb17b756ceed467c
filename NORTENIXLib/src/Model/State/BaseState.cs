/*
 * Serializable records of a bike's state, one subclass per state, each carrying a start time, a
 * mail address and a code. The KnownType attributes let a DataContractSerializer working on a
 * BaseState write and read each concrete subclass, so any new subclass must be listed there too.
 */
using System;
using System.Runtime.Serialization;

namespace NORTENIX.Model.State
{
    /// <summary>
    /// Serializable form of a state.
    /// </summary>
    [DataContract]
    [KnownType(typeof(StateAvailableInfo))]
    [KnownType(typeof(StateRequestedInfo))]
    [KnownType(typeof(StateOccupiedInfo))]
    public abstract class BaseState
    {
        /// <summary>
        /// The private setters let data contract deserialization fill the values while callers
        /// cannot change them.
        /// </summary>
        [DataMember]
        public DateTime From { get; private set; }

        [DataMember]
        public string MailAddress { get; private set; }

        [DataMember]
        public string Code { get; private set; }

        /// <summary>
        /// The default From is DateTime.MinValue, which a free bike keeps; StateInfo reports null
        /// instead for such a state.
        /// </summary>
        protected BaseState(DateTime from = default, string mailAddress = null, string code = null)
        {
            From = from;
            MailAddress = mailAddress;
            Code = code;
        }
    }

    [DataContract]
    public class StateAvailableInfo : BaseState
    {
    }

    /// <summary>
    /// A reservation since From.
    /// </summary>
    [DataContract]
    public class StateRequestedInfo : BaseState
    {
        public StateRequestedInfo(DateTime from, string mailAddress, string code) : base(from, mailAddress, code) { }
    }

    /// <summary>
    /// A booking since From.
    /// </summary>
    [DataContract]
    public class StateOccupiedInfo : BaseState
    {
        public StateOccupiedInfo(DateTime from, string mailAddress, string code) : base(from, mailAddress, code) { }
    }
}
