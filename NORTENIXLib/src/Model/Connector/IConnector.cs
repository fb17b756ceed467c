namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// The backend as the app uses it: commands that change something, and queries.
    /// </summary>
    public interface IConnector
    {
        IConnectorCommand Command { get; }
        IConnectorQuery Query { get; }

        /// <summary>
        /// Whether the connector talks to the backend or answers from the cache.
        /// </summary>
        bool IsConnected { get; }
    }

    /// <summary>
    /// A connector whose queries show only the bikes and stations of some groups.
    /// </summary>
    public interface IFilteredConnector : IConnector
    {
        IConnector Connector { get; }
    }
}
