/*
 * Settings for one client endpoint; Host starts as localhost and Port as -1, the other members
 * start null.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Cysaren.ServiceModel.Configuration
{
	public class WcfClientEndpointConfiguration
	{
		public string UriID { get; set; }
		public string Host { get; set; } = "localhost";
		public Binding Binding { get; set; }
		public string EndpointUriSuffix { get; set; }
		public int Port { get; set; } = -1;
		public EndpointIdentity EndpointIdentity { get; set; }
	}
}
