/*
 * Exit codes as named integers; the const one is compiled into callers.
 */
namespace Cysaren.WebAccess.Mvc.CustomSetup.Classes;

public static class MsiExitCodes
{
	public static readonly int cErrorInstallFailure = 1603;
	public const int cApplicationPoolAlreadyExists = 183;
}
