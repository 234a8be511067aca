/*
 * Looks up a domain user's groups and returns them as ADGroup records. With recursion it walks
 * breadth-first through the groups' own parent groups using a queue, and skips any group whose SID
 * is already in the result, so nested memberships that loop or meet again end and each group is
 * listed once.
 */
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace Cysaren.ActiveDirectory
{
    public class ADGroup
    {
        public string SamAccountName { get; set; }

        /// <summary>The group's SID in SDDL form.</summary>
        public string SID { get; set; }

        public string Domain { get; set; }
    }

    public static class ADUtils
    {
        /// <summary>
        /// The groups of a domain user; with pRecursive also the groups those groups are members of.
        /// </summary>
        public static List<ADGroup> GetGroupsOfAdUser(string pSamAccountName, string pDomain, bool pRecursive)
        {
            var lResult = new List<ADGroup>();
            using (var lContext = new PrincipalContext(ContextType.Domain, pDomain))
            using (UserPrincipal lUser = UserPrincipal.FindByIdentity(lContext, IdentityType.SamAccountName, pSamAccountName))
            {
                // An unknown account yields an empty list rather than an exception.
                if (lUser == null)
                {
                    return lResult;
                }

                // The queue starts with the user's direct groups; without recursion it only ever
                // holds these.
                var lPending = new Queue<Principal>(lUser.GetGroups());
                while (lPending.Count > 0)
                {
                    Principal lGroup = lPending.Dequeue();
                    // Checking the SID before adding is what stops the walk on a group reached a
                    // second time, e.g. when A and B are both members of C.
                    if (lResult.Any(g => g.SID == lGroup.Sid.Value))
                    {
                        continue;
                    }

                    // Domain is taken from the context, not from the group itself.
                    lResult.Add(new ADGroup { SamAccountName = lGroup.SamAccountName, SID = lGroup.Sid.Value, Domain = lContext.Name });
                    if (pRecursive)
                    {
                        // Parents are queued even if already listed; the SID check above drops
                        // them when dequeued.
                        foreach (Principal lParent in lGroup.GetGroups())
                        {
                            lPending.Enqueue(lParent);
                        }
                    }
                }
            }

            return lResult;
        }
    }
}
