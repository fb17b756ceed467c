using System;
using NORTENIX.MultilingualResources;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// Exception thrown when connecting to the web fails.
    /// </summary>
    public class WebConnectFailureException : CommunicationException
    {
        /// <summary>
        /// Hint in case there is a local problem with internet access
        /// </summary>
        public static string GetHintToPossibleExceptionsReasons { get => AppResources.ExceptionTextWebConnectFailureException; }

        #region [CTOR]

        /// <summary>
        /// Creates a new instance of the WebConnectFailureException class.
        /// </summary>
        /// <param name="p_strMessage">Message which describes the exception or its cause.</param>
        public WebConnectFailureException(string p_strMessage, System.Exception p_oException) : base(p_strMessage, p_oException){}

        #endregion
    }
}
