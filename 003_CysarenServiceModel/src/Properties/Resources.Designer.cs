namespace Cysaren.ServiceModel.Properties
{
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Resources;
	using System.Runtime.CompilerServices;

	[CompilerGenerated]
	[DebuggerNonUserCode]
	[GeneratedCode( "System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0" )]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[DebuggerNonUserCode]
		[CompilerGenerated]
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if ( resourceMan == null )
				{
					ResourceManager resourceManager = new ResourceManager( "Cysaren.ServiceModel.Properties.Resources", typeof( Resources ).Assembly );
					resourceMan = resourceManager;
				}

				return resourceMan;
			}
		}

		[CompilerGenerated]
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		[DebuggerNonUserCode]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Advanced )]
		[CompilerGenerated]
		[DebuggerNonUserCode]
		internal static string SSMEC0015_PortNumberRequired
		{
			get
			{
				return ResourceManager.GetString( "SSMEC0015_PortNumberRequired", resourceCulture );
			}
		}

		[DebuggerNonUserCode]
		[CompilerGenerated]
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		internal static string SSMWW0015_NoEndpointUriFormatForBindingType
		{
			get
			{
				return ResourceManager.GetString( "SSMWW0015_NoEndpointUriFormatForBindingType", resourceCulture );
			}
		}
	}
}
