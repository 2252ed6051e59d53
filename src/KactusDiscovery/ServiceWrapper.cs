using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a channel of T to the application server at net.tcp://host:port/.
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            // There is no transport security, so the server's net.tcp binding must also use
            // SecurityMode.None or the connection fails.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
