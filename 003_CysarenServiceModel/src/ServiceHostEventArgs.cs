/*
 * Carries event data for a service host: its hosted type, the IsSingeltonHost flag and its
 * endpoint addresses.
 */
using System;
using System.Collections.Generic;

namespace Cysaren.ServiceModel
{
	public class ServiceHostEventArgs : EventArgs
	{
		public Type HostedType { get; set; }
		public bool IsSingeltonHost { get; set; }
		public ICollection<Uri> EndpointAddresses { get; }

		public ServiceHostEventArgs(Type pHostedType, bool pIsSingeltonHost, ICollection<Uri> pEndpointAddresses)
		{
			HostedType          = pHostedType;
			// Get-only, so only set here; the caller's collection is stored as given, not copied.
			EndpointAddresses   = pEndpointAddresses;
			IsSingeltonHost     = pIsSingeltonHost;
		}
	}
}
