using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Cysaren.ServiceModel
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class WcfExceptionLoggingBehaviorAttribute : Attribute, IErrorHandler, IServiceBehavior
	{
		public string WcfServiceName { get; set; }

		/// <summary>
		/// Method of IErrorHandler; no fault message is provided
		/// </summary>
		/// <param name="pError">Exception that has occured when invoking service methods</param>
		/// <param name="pVersion">pVersion</param>
		/// <param name="pFault">pFault</param>
		public void ProvideFault(
			Exception pError, MessageVersion pVersion, ref Message pFault
		)
		{
			// This method is intentionally left blank
		}

		/// <summary>
		/// Method of IErrorHandler interface
		/// </summary>
		/// <param name="pError">Exception that has occured when invoking service methods</param>
		/// <returns>false</returns>
		public bool HandleError(Exception pError)
		{
			return false;
		}

		/// <summary>
		/// This method can be used to inspect the service description and endpoints.
		/// </summary>
		/// <param name="pServiceDescription">The service description</param>
		/// <param name="pServiceHostBase">The service host that is currently being constructed.</param>
		public void Validate(ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase)
		{
			// This method is intentionally left blank
		}

		/// <summary>
		/// This method can be used to design service bindings to support certain behaviors. This method can add binding parameters.
		/// </summary>
		/// <param name="pServiceDescription">The service description</param>
		/// <param name="pServiceHostBase">The service host that is currently being constructed.</param>
		/// <param name="pEndpoints">Collection of service endpoints</param>
		/// <param name="pBindingParameters">Additional parameters that may be applied.</param>
		public void AddBindingParameters(
			ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase,
			Collection<ServiceEndpoint> pEndpoints, BindingParameterCollection pBindingParameters
		)
		{
			// This method is intentionally left blank
		}

		/// <summary>
		/// Register the WCF Exception Logging Behavior as error handler on each channel dispatcher
		/// </summary>
		/// <param name="pServiceDescription">The service description</param>
		/// <param name="pServiceHostBase">The service host that is currently being constructed.</param>
		public void ApplyDispatchBehavior(
			ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase
		)
		{
			foreach ( ChannelDispatcherBase cd in pServiceHostBase.ChannelDispatchers )
			{
				if ( !( cd is ChannelDispatcher disp ) )
				{
					continue;
				}

				disp.ErrorHandlers.Add( new WcfExceptionLoggingBehaviorAttribute {WcfServiceName = WcfServiceName} );
			}
		}
	}
}
