/*
 * Defines an exception type with no members of its own; each constructor passes its arguments
 * unchanged to System.Exception.
 */
using System;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// The full name is needed because inside this namespace a plain Exception would resolve to the
    /// namespace, not the type.
    /// </summary>
    public class CommunicationException : System.Exception
    {
        public CommunicationException()
            : base()
        {
        }

        public CommunicationException(string p_strMessage)
            : base(p_strMessage)
        {
        }

        public CommunicationException(string p_strMessage, System.Exception p_oException)
            : base(p_strMessage, p_oException)
        {
        }
    }
}
