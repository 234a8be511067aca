using Microsoft.Win32;
using System.Security.AccessControl;

namespace Cysaren.WebAccessMvc.Classes
{
    public static class COMHelper
    {
        public static void GrantComPermissionsForSoS(string pAccountSid)
        {
            // Registry key: HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole
            // Editor for this key found at 'C:\Windows\dcomcnfg.exe' --> function extends the 'Distributed COM Computer Properties'
            RawSecurityDescriptor lSddl;
            // Registry.GetValue returns null when the value is missing, in which case a
            // descriptor with an empty DACL is built.
            var lCurrentSddlObject = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", "DefaultLaunchPermission", null);
            if (lCurrentSddlObject == null)
            {
                lSddl = new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, new RawAcl(RawAcl.AclRevision, 0));
            }
            else
            {
                // The value is expected to be REG_BINARY; any other type makes the cast null, and
                // the descriptor constructor then fails.
                byte[] lCurrentSddl = lCurrentSddlObject as byte[];
                lSddl = new RawSecurityDescriptor(lCurrentSddl, 0);
            }

            RawAcl lDacl = lSddl.DiscretionaryAcl;
            var lSid = new System.Security.Principal.SecurityIdentifier(pAccountSid);
            // Access mask 11 is used as given; the ACE has no inheritance flags and is not a
            // callback ACE.
            CommonAce lAceToAdd = new CommonAce(
                AceFlags.None
                , AceQualifier.AccessAllowed
                , 11
                , lSid
                , false
                , null
            );
            // Appended at the end of the DACL; calling this again for the same SID adds a
            // duplicate entry.
            lDacl.InsertAce(index: lDacl.Count, ace: lAceToAdd);
            lSddl.DiscretionaryAcl = lDacl;
            byte[] lBinaryForm = new byte[lSddl.BinaryLength];
            lSddl.GetBinaryForm(lBinaryForm, 0);
            // The full descriptor is written back, so running this needs write access to HKLM.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", "DefaultLaunchPermission", lBinaryForm, RegistryValueKind.Binary);
        }
    }
}
