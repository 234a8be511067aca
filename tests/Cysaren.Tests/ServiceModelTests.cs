/*
 * Tests the service model library's endpoint URI building and its client channel factory, using a
 * greeting contract with a single operation. The nested Endpoint class exposes the protected URI
 * builder with the id "Id" and the suffix "Sfx". The last test hosts Greeter on a free TCP port
 * and calls it through a channel made by the factory from the same host, id, suffix and port. That
 * call runs on a thread of its own.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Cysaren.ServiceModel;
using Cysaren.ServiceModel.Clients;
using Cysaren.ServiceModel.Configuration;
using Xunit;

namespace Cysaren.Tests
{
    [ServiceContract]
    public interface IGreeter
    {
        [OperationContract]
        string Greet(string pName);
    }

    public class Greeter : IGreeter
    {
        /// <summary>
        /// A predictable reply lets the hosted call be checked end to end.
        /// </summary>
        public string Greet(string pName) { return "hello " + pName; }
    }

    public class ServiceModelTests
    {
        class Endpoint : WcfServiceBase
        {
            /// <summary>
            /// The id given here is joined with the suffix into "IdSfx" in the path.
            /// </summary>
            public Endpoint(string pMachine) : base("Id", pMachine) { }
            /// <summary>
            /// Wraps the protected builder with this test's contract and suffix, so each case
            /// varies only the binding and the port.
            /// </summary>
            public Uri For(Binding pBinding, int pPort) { return CreateEndpointUriForContractType(pBinding, typeof(IGreeter), "Sfx", pPort); }
        }

        [Fact]
        public void EndpointUriHasTheSchemeAndFormOfEachBinding()
        {
            var lEndpoint = new Endpoint("host");
            Assert.Equal("net.tcp://host:81/Cysaren.ServiceModel/IdSfx.IGreeter", lEndpoint.For(new NetTcpBinding(), 81).ToString());
            Assert.Equal("http://host:82/Cysaren.ServiceModel/IdSfx.IGreeter", lEndpoint.For(new BasicHttpBinding(), 82).ToString());
            Assert.Equal("http://host:83/Cysaren.ServiceModel/IdSfx.IGreeter", lEndpoint.For(new WSDualHttpBinding(), 83).ToString());
            // Named pipes carry no port, so -1 is accepted here and nothing is written after the
            // host.
            Assert.Equal("net.pipe://host/Cysaren.ServiceModel/IdSfx.IGreeter", lEndpoint.For(new NetNamedPipeBinding(), -1).ToString());
            // An IPv6 host such as ::1 is put in brackets before the port.
            Assert.Equal("net.tcp://[::1]:84/Cysaren.ServiceModel/IdSfx.IGreeter", new Endpoint("::1").For(new NetTcpBinding(), 84).ToString());
        }

        [Fact]
        public void MissingPortAndUnknownBindingAreRefusedWithTheirMessages()
        {
            // A TCP binding needs a port: -1 is refused and the exception names the pPort
            // parameter.
            var lNoPort = Assert.Throws<ArgumentException>(() => new Endpoint("host").For(new NetTcpBinding(), -1));
            Assert.StartsWith("A port number is required", lNoPort.Message);
            Assert.Equal("pPort", lNoPort.ParamName);

            var lConfiguration = new WcfClientEndpointConfiguration { UriID = "Id", Binding = new CustomBinding(), Port = 85 };
            // A binding with no URI format is refused in the factory's constructor, before any
            // channel exists.
            var lUnknown = Assert.Throws<ArgumentOutOfRangeException>(() => new WcfServiceClientChannelFactory<IGreeter>(lConfiguration));
            Assert.Contains("no endpoint URI format for the binding type System.ServiceModel.Channels.CustomBinding", lUnknown.Message);
        }

        // Mono's WCF leaves a completed TransactionScope on the calling thread, which breaks later database
        // connections on it: the call runs on a thread of its own.
        [Fact]
        public void FactoryChannelCallsAHostedServiceAndReportsClosed()
        {
            Exception lFailure = null;
            // Any exception, a failed assertion included, is caught on the worker thread and
            // rethrown on the test thread after Join, wrapped in an AggregateException, so the
            // test fails instead of the exception going unhandled on the worker.
            var lThread = new System.Threading.Thread(() =>
            {
                try
                {
                    CallHostedService();
                }
                catch (Exception lException)
                {
                    lFailure = lException;
                }
            });
            lThread.Start();
            lThread.Join();
            if (lFailure != null)
                throw new AggregateException(lFailure);
        }

        static void CallHostedService()
        {
            // A free port keeps this host from clashing with anything already listening.
            int lPort = TestEnvironment.FreePort();

            // The host and the client share one binding instance with security off, so both sides
            // agree on the transport.
            var lBinding = new NetTcpBinding(SecurityMode.None);
            var lHost = new ServiceHost(typeof(Greeter));
            // The host listens on the URI built from id "Id" and suffix "Sfx"; the client
            // configuration below uses the same id, suffix, host and port, so the factory derives
            // that same URI.
            lHost.AddServiceEndpoint(typeof(IGreeter), lBinding, new Endpoint("127.0.0.1").For(lBinding, lPort));
            lHost.Open();
            try
            {
                var lConfiguration = new WcfClientEndpointConfiguration { UriID = "Id", Host = "127.0.0.1", Binding = lBinding, EndpointUriSuffix = "Sfx", Port = lPort };
                using (var lFactory = new WcfServiceClientChannelFactory<IGreeter>(lConfiguration))
                {
                    var lChannel = lFactory.CreateChannel();
                    bool lClosedEvent = false;
                    lChannel.OnChannelClosed += (s, e) => lClosedEvent = true;
                    // The call goes through the contract instance the channel exposes.
                    Assert.Equal("hello test", lChannel.ContractInstance.Greet("test"));
                    // The closed event must already have fired when CloseOrAbort returns, since
                    // the flag is checked right after it.
                    lChannel.CloseOrAbort();
                    Assert.True(lChannel.IsClosed);
                    Assert.False(lChannel.IsOpen);
                    Assert.True(lClosedEvent);
                }
            }
            finally
            {
                // The host is closed even when an assertion above fails.
                lHost.Close();
            }
        }
    }
}
