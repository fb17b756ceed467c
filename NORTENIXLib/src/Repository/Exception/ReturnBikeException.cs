/*
 * Signals a failed bike return, keeping the reserved/occupied bikes response with the error
 * message.
 */
using System;
using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    public class ReturnBikeException : ResponseException
    {
        /// <summary>
        /// Hands both response and message unchanged to the ResponseException base constructor.
        /// </summary>
        public ReturnBikeException(BikesReservedOccupiedResponse response, string message)
            : base(response, message)
        {
        }
    }
}
