using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal de sesion hacia el Appserver en net.tcp://{valueA}:{valueB}/{nombre del contrato}
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        ///<param name="valueA">Ip o nombre del Appserver</param>
        ///<param name="valueB">Puerto del Appserver</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            // The contract requires a session, which NetTcpBinding carries; no Windows security.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
