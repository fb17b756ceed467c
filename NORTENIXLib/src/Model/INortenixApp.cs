/*
 * Declares what the pages read from and set on the app's model root. This covers connection state,
 * server URIs, a filtered connector for either connection state, stations and resource paths, the
 * active user, the selected station and the report level.
 */
using System.Collections.Generic;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Services.CopriApi.ServerUris;

namespace NORTENIX.Model
{
    /// <summary>
    /// The app's model root as the pages see it.
    /// </summary>
    public interface INortenixApp
    {
        bool GetIsConnected();
        bool CenterMapToCurrentLocation { get; }
        CopriServerUriList Uris { get; }
        IFilteredConnector GetConnector(bool isConnected);
        IEnumerable<Station.IStation> Stations { get; set; }
        IResourceUrls ResourceUrls { get; set; }
        User.User ActiveUser { get; }
        Station.IStation SelectedStation { get; set; }
        bool IsReportLevelVerbose { get; }
    }
}
