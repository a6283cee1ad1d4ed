using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An item of the accounting model that is known by its id.
    /// </summary>
    public interface ILantavoAccountingItem
    {
        int Id { get; }
    }

    /// <summary>
    /// Base of users and accounting items: both may carry a password the server checks.
    /// </summary>
    public abstract class LantavoPasswordAccountingBase : LantavoModelBase, ILantavoAccountingItem
    {
        public static IEqualityComparer<LantavoPasswordAccountingBase> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoPasswordAccountingBase, int>(x => x.Id);

        public int Id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Set by the client to change it; the server never sends it.
        /// </summary>
        public string Password { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsDeleted { get; set; }
    }

    public class LantavoUser : LantavoPasswordAccountingBase
    {
        public List<int> RoleIds { get; set; } = new List<int>();

        /// <summary>
        /// The roles of RoleIds, as resolved by UpdateRoleReferences.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<LantavoRole> Roles { get; private set; } = new LantavoRole[0];

        public bool ContentEquals(LantavoUser other, bool considerPassword, bool considerRoleIds)
        {
            return MembersEqual(other, Except(considerPassword, considerRoleIds));
        }

        public void CopyContentFrom(LantavoUser other, bool considerPassword, bool considerRoleIds)
        {
            CopyMembersFrom(other, Except(considerPassword, considerRoleIds));
        }

        public void UpdateRoleReferences(IEnumerable<LantavoRole> roles)
        {
            Roles = roles.Where(r => RoleIds.Contains(r.Id)).ToList();
        }

        private static string[] Except(bool considerPassword, bool considerRoleIds)
        {
            return new[] { considerPassword ? null : nameof(Password), considerRoleIds ? null : nameof(RoleIds) };
        }
    }

    public class LantavoRole : LantavoModelBase, ILantavoAccountingItem
    {
        public static IEqualityComparer<LantavoRole> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoRole, int>(x => x.Id);

        public int Id { get; set; }

        public string DisplayName { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsDeleted { get; set; }

        public List<int> FeatureIds { get; set; } = new List<int>();

        /// <summary>
        /// The features of FeatureIds, as resolved by UpdateFeatureReferences.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<LantavoFeature> Features { get; private set; } = new LantavoFeature[0];

        public bool ContentEquals(LantavoRole other, bool considerFeatureIds)
        {
            return MembersEqual(other, considerFeatureIds ? null : nameof(FeatureIds));
        }

        public void CopyContentFrom(LantavoRole other, bool considerFeatureIds)
        {
            CopyMembersFrom(other, considerFeatureIds ? null : nameof(FeatureIds));
        }

        public void UpdateFeatureReferences(IEnumerable<LantavoFeature> features)
        {
            Features = features.Where(f => FeatureIds.Contains(f.Id)).ToList();
        }
    }

    /// <summary>
    /// A feature of the server that a role grants.
    /// </summary>
    public class LantavoFeature : LantavoModelBase
    {
        public static IEqualityComparer<LantavoFeature> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoFeature, int>(x => x.Id);

        public int Id { get; set; }

        public string DisplayName { get; set; }

        public bool ContentEquals(LantavoFeature other)
        {
            return MembersEqual(other);
        }

        public void CopyContentFrom(LantavoFeature other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// A value of an accounting field, e.g. a cost centre.
    /// </summary>
    public class LantavoAccountingItem : LantavoPasswordAccountingBase
    {
        public int TagId { get; set; }

        internal bool CopyContentFrom(LantavoAccountingItem other)
        {
            return CopyMembersFrom(other);
        }
    }

    public enum LantavoAccountingFieldRestriction
    {
        NoRestriction,
        Notempty,
        NotemptyAndNolist,
        Nolist
    }

    /// <summary>
    /// An accounting field with its items.
    /// </summary>
    public class LantavoAccountingFieldContainer : LantavoModelBase
    {
        public int TagId { get; set; }

        public string DisplayName { get; set; }

        public LantavoAccountingFieldRestriction Restriction { get; set; }

        public ObservableCollection<LantavoAccountingItem> Items { get; set; } = new ObservableCollection<LantavoAccountingItem>();

        /// <summary>
        /// The items that are active and not deleted.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<LantavoAccountingItem> ActiveItems => Items.Where(x => x.IsActive && !x.IsDeleted);

        public event EventHandler<EventArgs> ItemsUpdatedSuccessfully;

        public event EventHandler<EventArgs> ActiveItemsUpdatedSuccessfully;

        /// <summary>
        /// Takes the field values and the items of other, keeping this container's item objects.
        /// </summary>
        public LantavoAccountingFieldContainerMergeResult Merge(LantavoAccountingFieldContainer other)
        {
            var activeBefore = ActiveItems.Select(x => x.Id).ToList();
            var result = new LantavoAccountingFieldContainerMergeResult
            {
                ContainerUpdated = CopyMembersFrom(other, nameof(Items)),
                ItemsUpdated = Items.UpdateFrom(other.Items, LantavoPasswordAccountingBase.IdComparer, (x, y) => x.CopyContentFrom(y))
            };
            result.ActiveItemsUpdated = !activeBefore.SequenceEqual(ActiveItems.Select(x => x.Id));
            return result;
        }

        public void FireItemsUpdatedSuccessfully()
        {
            ItemsUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        public void FireActiveItemsUpdatedSuccessfully()
        {
            ActiveItemsUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }
    }

    public class LantavoAccountingFieldContainerMergeResult
    {
        public bool ContainerUpdated { get; set; }

        public bool ItemsUpdated { get; set; }

        public bool ActiveItemsUpdated { get; set; }
    }

    /// <summary>
    /// Names an accounting field.
    /// </summary>
    public class LantavoAccountingTag
    {
        public int Id { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// What a user or an accounting item presents to be authenticated; without an identifier it
    /// stands for anonymous use.
    /// </summary>
    public class LantavoCredential
    {
        public string Identifier { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// The result of a successful authentication; User is null for anonymous use.
    /// </summary>
    public class LantavoAuthenticationContainer
    {
        public LantavoUser User { get; set; }

        public Guid AuthenticationToken { get; set; }
    }

    /// <summary>
    /// The server's accounting rules; a null value leaves a rule as it is.
    /// </summary>
    public class LantavoUserAccountingSetting
    {
        public bool? ClearAccountingAfterSubmitPrint { get; set; }

        public bool? ClearAccountingAfterSubmitCopy { get; set; }

        public bool? ClearAccountingAfterSubmitScan { get; set; }

        public bool? EnforceSecuredPrint { get; set; }

        public bool? IsAnonymousUsageAllowed { get; set; }
    }

    public enum LantavoSecurePrintingMode
    {
        Undefined,
        AccountInfoAndId,
        AccountInfo,
        AdditionalData,
        Password
    }
}
