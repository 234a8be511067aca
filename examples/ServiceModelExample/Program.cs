/*
 * Hosts an echo service on the loopback address, once over net.tcp and once over HTTP. It calls
 * the service through the client channel factory, first built from name, binding, port and host,
 * then from a WcfClientEndpointConfiguration. Each round prints the replies, the fault that Fail
 * raises and the channel state after CloseOrAbort, then closes the host before the next binding.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Cysaren.ServiceModel;
using Cysaren.ServiceModel.Clients;
using Cysaren.ServiceModel.Configuration;

namespace ServiceModelExample
{
    [ServiceContract]
    public interface IEcho
    {
        [OperationContract]
        string Echo(string pText);

        [OperationContract]
        string Fail(string pText);
    }

    [WcfExceptionLoggingBehavior(WcfServiceName = "Echo")]
    public class EchoService : IEcho
    {
        public string Echo(string pText) { return "echo: " + pText; }
        /// <summary>
        /// A FaultException is sent to the client as a SOAP fault and rethrown there, which the
        /// catch in Main receives.
        /// </summary>
        public string Fail(string pText) { throw new FaultException("refused: " + pText); }
    }

    // The service side builds its endpoint URI the same way the client factory does.
    class EchoEndpoint : WcfServiceBase
    {
        /// <summary>
        /// The same name and host are passed to the client factories below, so both sides build the
        /// same URI.
        /// </summary>
        public EchoEndpoint() : base("Example", "127.0.0.1") { }
        public Uri UriFor(Binding pBinding, int pPort) { return CreateEndpointUriForContractType(pBinding, typeof(IEcho), null, pPort); }
    }

    static class Program
    {
        /// <summary>
        /// Port 0 makes the system pick a free port; the listener is stopped so the service host
        /// can bind it.
        /// </summary>
        static int FreePort()
        {
            var lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        static void Main(string[] pArgs)
        {
            // With an argument, the first binding uses that port and the second the next one, so
            // "5000" gives net.tcp on 5000 and HTTP on 5001. A non-number makes int.Parse throw.
            int lFirstPort = pArgs.Length > 0 ? int.Parse(pArgs[0]) : 0;
            Binding[] lBindings = { new NetTcpBinding(SecurityMode.None), new BasicHttpBinding() };
            for (int i = 0; i < lBindings.Length; i++)
            {
                Binding lBinding = lBindings[i];
                int lPort = lFirstPort > 0 ? lFirstPort + i : FreePort();
                Uri lUri = new EchoEndpoint().UriFor(lBinding, lPort);
                var lHost = new ServiceHost(typeof(EchoService));
                lHost.AddServiceEndpoint(typeof(IEcho), lBinding, lUri);
                lHost.Description.Behaviors.Add(new WcfExceptionLoggingBehaviorAttribute { WcfServiceName = "Echo" });
                // Endpoints and behaviors must be added before Open, since the service description
                // is fixed once the host opens.
                lHost.Open();
                Console.WriteLine("{0} service at {1}", lBinding.Scheme, lUri);

                using (var lFactory = new WcfServiceClientChannelFactory<IEcho>("Example", lBinding, lPort, "127.0.0.1"))
                {
                    WcfClientChannel<IEcho> lChannel = lFactory.CreateChannel();
                    Console.WriteLine("  reply: {0}", lChannel.ContractInstance.Echo("hello"));
                    // The printed flags and the proxy's CommunicationState show what CloseOrAbort
                    // left behind.
                    lChannel.CloseOrAbort();
                    Console.WriteLine("  after CloseOrAbort: IsClosed={0}, IsOpen={1}, state={2}", lChannel.IsClosed, lChannel.IsOpen,
                        ((ICommunicationObject)lChannel.ContractInstance).State);
                }

                var lConfiguration = new WcfClientEndpointConfiguration { UriID = "Example", Host = "127.0.0.1", Binding = lBinding, Port = lPort };
                // This factory gets the same values through a configuration object instead of
                // constructor arguments.
                using (var lFactory = new WcfServiceClientChannelFactory<IEcho>(lConfiguration))
                using (WcfClientChannel<IEcho> lChannel = lFactory.CreateChannel())
                {
                    Console.WriteLine("  reply through configuration: {0}", lChannel.ContractInstance.Echo("again"));
                    try
                    {
                        lChannel.ContractInstance.Fail("this call");
                    }
                    catch (FaultException lFault)
                    {
                        Console.WriteLine("  fault: {0}", lFault.Message);
                    }
                    // The channel is closed here and disposed again by the using block.
                    lChannel.CloseOrAbort();
                    Console.WriteLine("  after CloseOrAbort: IsClosed={0}, state={1}", lChannel.IsClosed, ((ICommunicationObject)lChannel.ContractInstance).State);
                }
                // Each binding gets its own host, closed before the loop moves on to the next
                // binding.
                lHost.Close();
            }
        }
    }
}
