/*
 * Builds a connector that matches the connection state. Offline, it pairs an offline command with
 * a query that has no HTTPS client. Online, one HTTPS client is shared by the command and the
 * query.
 */
using System;
using MonkeyCache.FileStore;
using NORTENIX.Repository;

namespace NORTENIX.Model.Connector
{
    public static class ConnectorFactory
    {
        /// <summary>
        /// Connected, the backend at activeUri with the cache beside it; else the cache alone.
        /// </summary>
        public static IConnector Create(bool isConnected, Uri activeUri, AppContextInfo appContextInfo, string sessionCookie, string mail, TimeSpan expiresAfter)
        {
            if (!isConnected)
            {
                return new Connector(new CopriCommandOffline(sessionCookie), new CopriQuery(null, activeUri, sessionCookie, expiresAfter), false);
            }

            var copri = new CopriCallsHttps(activeUri, appContextInfo, sessionCookie);
            return new Connector(
                new CopriCommand(copri, appContextInfo, () => Barrel.Current.Empty(CopriQuery.GetCacheKeys(activeUri, sessionCookie)), CopriQuery.GetCacheKey(activeUri, sessionCookie, CopriQuery.MiniSurveyRequest)),
                new CopriQuery(copri, activeUri, sessionCookie, expiresAfter),
                true);
        }
    }
}
