using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel to the application server at net.tcp://{pServidor}/{pServicio}, where
    /// pServidor is the server's host and port and pServicio the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> g_factory;

        public ServiceWrapper(string pServidor, string pServicio)
        {
            g_factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pServidor + "/" + pServicio));
            SerializadorConTipos.Aplicar(g_factory.Endpoint);
        }

        public T Channel
        {
            get { return g_factory.CreateChannel(); }
        }
    }

    /// <summary>
    /// Mono's WCF does not hand an operation's ServiceKnownType types to the serializer of a
    /// synchronous operation, so an object parameter holding an object[] would fail to serialize.
    /// This behaviour passes each operation's own known types to its serializer.
    /// </summary>
    public class SerializadorConTipos : DataContractSerializerOperationBehavior
    {
        private OperationDescription g_operacion;

        public SerializadorConTipos(OperationDescription pOperacion) : base(pOperacion)
        {
            g_operacion = pOperacion;
        }

        public static void Aplicar(ServiceEndpoint pEndpoint)
        {
            foreach (OperationDescription vOperacion in pEndpoint.Contract.Operations)
            {
                vOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                vOperacion.Behaviors.Add(new SerializadorConTipos(vOperacion));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, g_operacion.KnownTypes);
        }
    }
}
