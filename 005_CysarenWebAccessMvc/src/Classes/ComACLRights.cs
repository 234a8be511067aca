namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// RIGHTS_EXECUTE:
    /// Gives the right to call methods on an interface pointer. This right is necessary in addition to any permissions opened by IAccessControl.
    /// RIGHTS_EXECUTE_LOCAL:
    /// Gives the right to call methods on an interface by using DCOM on the local machine. By giving only this permission to nonlocal clients, you ensure that remote clients cannot invoke methods on an interface. This right is only necessary for objects hosted by a server process EXE. The systemsupplied objects, Default Impersonation and Default Identity, automatically give LOCAL to local callers.
    /// RIGHTS_EXECUTE_REMOTE:
    /// Gives the right to call methods on an interface by using DCOM on other machines. This permission should be given to all remote users on an interface.
    /// RIGHTS_ACTIVATE_LOCAL:
    /// Gives the right to instantiate objects on the local machine. This permission is useful for giving some users the right to create interfaces, but not instantiate objects. This right is only necessary for objects hosted by a server process EXE. The systemsupplied objects Default Impersonation and Default Identity automatically give LOCAL to local callers. For more information, see the following Note.
    /// RIGHTS_ACTIVATE_REMOTE:
    /// Gives the right to instantiate objects by using DCOM on other machines. This permission should be given to all remote users.
    /// </summary>
    internal static class ComACLRights
    {
        /// <summary>
        /// Each right is one bit, so rights combine with OR, e.g. EXECUTE | EXECUTE_LOCAL |
        /// ACTIVATE_LOCAL = 11 for local-only use.
        /// </summary>
        public const int COM_RIGHTS_EXECUTE = 1;
        public const int COM_RIGHTS_EXECUTE_LOCAL = 2;
        public const int COM_RIGHTS_EXECUTE_REMOTE = 4;
        public const int COM_RIGHTS_ACTIVATE_LOCAL = 8;
        /// <summary>
        /// These values must match the COM rights bits used in the security descriptor.
        /// </summary>
        public const int COM_RIGHTS_ACTIVATE_REMOTE = 16;
    }
}
