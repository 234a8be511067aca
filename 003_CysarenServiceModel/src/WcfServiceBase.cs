using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Cysaren.ServiceModel
{
	public abstract class WcfServiceBase
	{
		protected string WcfConnectionId { get; private set; }

		private const string c_tcpEndpointFormat		= "{0}://{1}:{2}/Cysaren.ServiceModel/{3}{4}.{5}";
		private const string c_pipeEndpointFormat = "{0}://{1}/Cysaren.ServiceModel/{2}{3}.{4}";

		private readonly string m_serviceMachine;

		protected WcfServiceBase(string pWcfConnectionId, string pServiceMachine = "localhost")
		{
			WcfConnectionId = pWcfConnectionId;
			m_serviceMachine = pServiceMachine;
		}

		protected Uri CreateEndpointUriForContractType(
			Binding pBinding, MemberInfo pContractType, string pEndpointUriSuffix = null, int pPort = -1
		)
		{
			string networkAddress = default;

			NetNamedPipeBinding namedPipes = pBinding as NetNamedPipeBinding;
			string endpointUriSuffix = pEndpointUriSuffix;
			if ( pEndpointUriSuffix == null )
			{
				endpointUriSuffix = string.Empty;
			}

			networkAddress = _NormalizeMachineForUri( m_serviceMachine );

			if ( namedPipes == null && pPort == -1 )
			{
				throw new ArgumentException( Properties.Resources.SSMEC0015_PortNumberRequired, nameof(pPort) );
			}

			if ( pBinding is BasicHttpBinding )
			{
				return new Uri( string.Format(
						 CultureInfo.InvariantCulture, c_tcpEndpointFormat, "http", networkAddress, pPort,
						 WcfConnectionId, endpointUriSuffix, pContractType.Name
					 )
				 );
			}

			if ( pBinding is NetTcpBinding )
			{
				return new Uri( string.Format( 
					CultureInfo.InvariantCulture, c_tcpEndpointFormat, "net.tcp", networkAddress, pPort,
					WcfConnectionId, endpointUriSuffix, pContractType.Name
				 )
				 );
			}

			if ( namedPipes != null )
			{
				return new Uri( string.Format(
						 CultureInfo.InvariantCulture, c_pipeEndpointFormat, "net.pipe", networkAddress,
						 WcfConnectionId, endpointUriSuffix, pContractType.Name
					 )
				 );
			}

			if ( pBinding is WSDualHttpBinding )
			{
				return new Uri( string.Format( 
					CultureInfo.InvariantCulture, c_tcpEndpointFormat, "http", networkAddress, pPort,
					WcfConnectionId, endpointUriSuffix, pContractType.Name
				 )
				 );
			}

			throw new ArgumentOutOfRangeException( nameof(pBinding), string.Format(
				CultureInfo.CurrentCulture, Properties.Resources.SSMWW0015_NoEndpointUriFormatForBindingType,
				pBinding.GetType()
			 )
			 );
		}

		private string _NormalizeMachineForUri(string pMachinename)
		{
			if ( IPAddress.TryParse( pMachinename, out IPAddress address )
			     && address.AddressFamily == AddressFamily.InterNetworkV6 )
			{
				/* 
				 * Prevent an invalid WSDL that causes .NET REST client applications to create a 
				 * bad HTTP request. 
				 * 
				 * The only way to place a literal IPv6 address in a URL is to enclose the address 
				 * in square brackets. The more common dotted IPv4 address is an exception. The 
				 * HTTP/1.1 specification, which defines the syntax of the URL, does not allow 
				 * square brackets around an IPv4 address and the WCF code is doing what it is 
				 * supposed to do when it does not enclose the IP address in square brackets. 
				 */
				return '[' + m_serviceMachine + ']';
			}

			return pMachinename;
		}
	}
}
