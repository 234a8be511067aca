namespace Cysaren.ServiceModel
{
	/// <summary>
	/// Marks a WCF contract that a duplex client channel factory may produce; it adds no members.
	/// </summary>
	public interface ITestChannel
	{
	}
}
