/*
 * Opens a WCF client channel for contract T over net.tcp with transport security and no client
 * credential, at the given host and port, using the contract type's name as the path.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding enlace = new NetTcpBinding(SecurityMode.Transport);
            enlace.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            ChannelFactory<T> fabrica = new ChannelFactory<T>(enlace, new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            Channel = fabrica.CreateChannel();
        }
        public T Channel { get; private set; }
    }
}
