/*
 * Models an access role whose permissions are stored as a PermissionsEnum flags value and exposed
 * as a list of Permission objects for editing. Reading Role.Permissions builds the permissions
 * from the enum, leaving out None and All, and marks each one enabled when its flag is set.
 * Writing the list ORs the ids of the enabled entries back into AssignedPermissions. A Permission
 * resolves its localized display name and description from its id when it is built with the id
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;

namespace Cysaren.WebAccessMvc.Models
{
    public class Role : IRole
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsBuildInAdminRole { get; set; }

        /// <summary>
        /// This is the stored form of the role's permissions; the Permissions property is a view
        /// computed from it.
        /// </summary>
        public PermissionsEnum AssignedPermissions { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter is necessary to convert the collection of Permissions into the enum values.")]
        public IList<Permission> Permissions
        {
            // Each read builds a new list of new Permission objects. Changing IsEnabled on the
            // returned items has no effect on the role until the list is assigned back.
            get
            {
                // Check the relevant permissions.
                var allPossiblePermissions = Permission.GetDefaultPermissions();
                foreach (var permission in allPossiblePermissions)
                {
                    // HasFlag checks that all bits of the permission's id are present in
                    // AssignedPermissions; for example, with ShowAllData | StartScans assigned,
                    // the ShowAllData entry comes out enabled.
                    permission.IsEnabled = AssignedPermissions.HasFlag((PermissionsEnum)permission.Id);
                }
                return allPossiblePermissions;
            }
            set
            {
                // Starting from None makes the assignment a full replacement, so any permission
                // that is disabled or missing from the list ends up cleared. A null list throws in
                // the foreach.
                AssignedPermissions = PermissionsEnum.None;
                foreach (var permission in value)
                {
                    if (permission.IsEnabled)
                    {
                        // OR is idempotent, so a permission listed twice gives the same flags as
                        // one listed once.
                        AssignedPermissions |= (PermissionsEnum)permission.Id;
                    }
                }
            }
        }

        /// <summary>
        /// The list reference is fixed and starts empty; callers add accounts to this same list.
        /// </summary>
        public IList<AdAccount> AdAccounts { get; } = new List<AdAccount>();
    }

    /// <summary>
    /// DisplayName and Description stay null unless the id constructor has resolved them.
    /// </summary>
    public class Permission : IPermission
    {
        private string m_DisplayName;
        private string m_Description;
        public int Id { get; set; }

        public string Name { get; set; }

        public string DisplayName => m_DisplayName;

        public string Description => m_Description;

        /// <summary>
        /// Fills both cached texts together, and only while m_DisplayName is still null. An id with
        /// no matching case throws InvalidArgumentException, which makes the id constructor throw
        /// for such ids.
        /// </summary>
        private string SetDisplayName()
        {
            if (m_DisplayName == null)
            {
                switch ((PermissionsEnum)Id)
                {
                case PermissionsEnum.None:
                    m_DisplayName = Resources.Site.NoPermissions;
                    m_Description = Resources.Site.NoPermissionsDescription;
                    break;
                case PermissionsEnum.HasAccessToAdminPage:
                    m_DisplayName = Resources.Site.HasAccessToAdminPage;
                    m_Description = Resources.Site.HasAccessToAdminPageDescription;
                    break;
                case PermissionsEnum.ShowAllData:
                    m_DisplayName = Resources.Site.ShowAllData;
                    m_Description = Resources.Site.ShowAllDataDescription;
                    break;
                case PermissionsEnum.ShowTabUsers:
                    m_DisplayName = Resources.Site.ShowTabUsers;
                    m_Description = Resources.Site.ShowTabUsersDescription;
                    break;
                case PermissionsEnum.ShowTreeViewCheckBoxes:
                    m_DisplayName = Resources.Site.ShowTreeViewCheckBoxes;
                    m_Description = Resources.Site.ShowTreeViewCheckBoxesDescription;
                    break;
                case PermissionsEnum.StartScans:
                    m_DisplayName = Resources.Site.PermissionTriggerScans;
                    m_Description = Resources.Site.PermissionTriggerScansDescription;
                    break;
                case PermissionsEnum.All:
                    m_DisplayName = Resources.Site.AllPermissions;
                    m_Description = Resources.Site.AllPermissionsDescription;
                    break;
                default:
                    throw new InvalidArgumentException(
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                            "Cannot resolve the Display Name for the passed Enum Value: {0}", 
                            Id));
                }
            }
            return m_DisplayName;
        }

        public bool IsEnabled { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "When this class will be serialized by json the a recursion occurs for a property.")]
        public static IList<Permission> GetDefaultPermissions()
        {
            var result = new List<Permission>();
            // Maps each enum member name to its integer value. None and All are then removed, so
            // the result holds only the individual permissions.
            var enumValuesDict = Enum.GetValues(typeof(PermissionsEnum))
                                     .Cast<PermissionsEnum>()
                                     .ToDictionary(e => e.ToString(), 
                                         e => Convert.ToInt32(e, System.Globalization.CultureInfo.InvariantCulture));
            enumValuesDict.Remove("All");
            enumValuesDict.Remove("None");

            foreach (var permission in enumValuesDict)
            {
                result.Add(new Permission(permission.Value));
            }

            return result;
        }

        /// <summary>
        /// Name becomes the enum member name for pId, and SetDisplayName then loads the localized
        /// texts, throwing if pId has no case.
        /// </summary>
        public Permission(int pId)
        {
            Id = pId;
            Name = ((PermissionsEnum)pId).ToString();
            SetDisplayName();
        }

        /// <summary>
        /// Leaves Id at zero and DisplayName and Description null, because SetDisplayName is not
        /// called.
        /// </summary>
        public Permission() { }

    }
}
