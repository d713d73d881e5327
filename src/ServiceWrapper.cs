using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal de sesion hacia el Appserver en net.tcp://{pStIp}:{pStPuerto}/{nombre del contrato}
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        ///<param name="pStIp">Ip o nombre del Appserver</param>
        ///<param name="pStPuerto">Puerto del Appserver</param>
        public ServiceWrapper(string pStIp, string pStPuerto)
        {
            // The contract requires a session, which NetTcpBinding carries; no Windows security.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStIp + ":" + pStPuerto + "/" + typeof(T).Name));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
