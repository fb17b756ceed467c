/*
 * Bundles a command side, a query side and whether they run online, all fixed at construction.
 */
namespace NORTENIX.Model.Connector
{
    public class Connector : IConnector
    {
        public Connector(IConnectorCommand command, IConnectorQuery query, bool isConnected)
        {
            Command = command;
            Query = query;
            IsConnected = isConnected;
        }

        public IConnectorCommand Command { get; }
        public IConnectorQuery Query { get; }
        public bool IsConnected { get; }
    }
}
