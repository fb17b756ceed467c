using System;

namespace NORTENIX.Model.Services.CopriApi.ServerUris
{
    public class CopriServerUriList
    {
        public CopriServerUriList(Uri activeUri)
        {
            ActiveUri = activeUri ?? throw new ArgumentException("Can not create server uri list. No active uri available.");
        }

        /// <summary>
        /// The backend the app talks to.
        /// </summary>
        public Uri ActiveUri { get; }
    }
}
