// Stand-in for the Lantavo server: users, roles, features and accounting, kept in memory. The
// stand-in checks passwords itself and calls back UserAccounting after each change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly List<LantavoUser> Users = new List<LantavoUser>();
        private static readonly List<LantavoRole> Roles = new List<LantavoRole>();
        private static readonly List<LantavoFeature> Features = new List<LantavoFeature>
        {
            new LantavoFeature { Id = 1, DisplayName = "Print" },
            new LantavoFeature { Id = 2, DisplayName = "Copy" },
            new LantavoFeature { Id = 3, DisplayName = "Scan" },
            new LantavoFeature { Id = 4, DisplayName = "Administration" }
        };
        private static readonly List<LantavoAccountingFieldContainer> AccountingFields = new List<LantavoAccountingFieldContainer>
        {
            new LantavoAccountingFieldContainer { TagId = 1, DisplayName = "Cost centre", Restriction = LantavoAccountingFieldRestriction.Nolist },
            new LantavoAccountingFieldContainer { TagId = 2, DisplayName = "Project", Restriction = LantavoAccountingFieldRestriction.NoRestriction }
        };
        private static readonly LantavoUserAccountingSetting AccountingSetting = new LantavoUserAccountingSetting
        {
            ClearAccountingAfterSubmitPrint = false,
            ClearAccountingAfterSubmitCopy = false,
            ClearAccountingAfterSubmitScan = false,
            EnforceSecuredPrint = false,
            IsAnonymousUsageAllowed = true
        };
        private static readonly List<byte[]> SessionSalts = new List<byte[]> { NewSalt() };
        private static readonly Dictionary<Guid, int?> Authentications = new Dictionary<Guid, int?>();

        public Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> ServiceGetAllUsersRolesAndFeatures()
        {
            lock (Sync)
            {
                return Tuple.Create<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(
                    Users.Select(WithoutPassword).ToList(), Roles.ToList(), Features.ToList());
            }
        }

        public IEnumerable<LantavoAccountingFieldContainer> ServiceGetAllAccountingFields()
        {
            lock (Sync)
            {
                return AccountingFields.Select(f => new LantavoAccountingFieldContainer
                {
                    TagId = f.TagId,
                    DisplayName = f.DisplayName,
                    Restriction = f.Restriction,
                    Items = new System.Collections.ObjectModel.ObservableCollection<LantavoAccountingItem>(f.Items.Select(WithoutPassword))
                }).ToList();
            }
        }

        public IEnumerable<byte[]> ServiceGetSessionSalts()
        {
            lock (Sync)
            {
                return SessionSalts.ToList();
            }
        }

        public LantavoUserAccountingSetting ServiceGetUserAccountingSetting()
        {
            lock (Sync)
            {
                return new LantavoUserAccountingSetting
                {
                    ClearAccountingAfterSubmitPrint = AccountingSetting.ClearAccountingAfterSubmitPrint,
                    ClearAccountingAfterSubmitCopy = AccountingSetting.ClearAccountingAfterSubmitCopy,
                    ClearAccountingAfterSubmitScan = AccountingSetting.ClearAccountingAfterSubmitScan,
                    EnforceSecuredPrint = AccountingSetting.EnforceSecuredPrint,
                    IsAnonymousUsageAllowed = AccountingSetting.IsAnonymousUsageAllowed
                };
            }
        }

        public void ServiceUpdateAccountingSetting(LantavoUserAccountingSetting setting)
        {
            lock (Sync)
            {
                AccountingSetting.ClearAccountingAfterSubmitPrint = setting.ClearAccountingAfterSubmitPrint ?? AccountingSetting.ClearAccountingAfterSubmitPrint;
                AccountingSetting.ClearAccountingAfterSubmitCopy = setting.ClearAccountingAfterSubmitCopy ?? AccountingSetting.ClearAccountingAfterSubmitCopy;
                AccountingSetting.ClearAccountingAfterSubmitScan = setting.ClearAccountingAfterSubmitScan ?? AccountingSetting.ClearAccountingAfterSubmitScan;
                AccountingSetting.EnforceSecuredPrint = setting.EnforceSecuredPrint ?? AccountingSetting.EnforceSecuredPrint;
                AccountingSetting.IsAnonymousUsageAllowed = setting.IsAnonymousUsageAllowed ?? AccountingSetting.IsAnonymousUsageAllowed;
            }
            InformChanges(LantavoChanges.UserAccounting);
        }

        public void ServiceSaveUsers(List<LantavoUser> users, bool asynchronously)
        {
            lock (Sync)
            {
                foreach (var user in users)
                {
                    // A user saved without a password keeps the one it has.
                    user.Password = user.Password ?? Users.FirstOrDefault(u => u.Id == user.Id && user.Id != 0)?.Password;
                    Save(Users, user, u => u.Id, (u, id) => u.Id = id);
                }
                Users.RemoveAll(u => u.IsDeleted);
            }
            InformChanges(LantavoChanges.UserAccounting);
        }

        public void ServiceSaveRoles(List<LantavoRole> roles, bool asynchronously)
        {
            lock (Sync)
            {
                roles.ForEach(r => Save(Roles, r, x => x.Id, (x, id) => x.Id = id));
                Roles.RemoveAll(r => r.IsDeleted);
            }
            InformChanges(LantavoChanges.UserAccounting);
        }

        public void ServiceSaveRole(LantavoRole role)
        {
            ServiceSaveRoles(new List<LantavoRole> { role }, false);
        }

        public void ServiceDeleteRole(LantavoRole role)
        {
            role.IsDeleted = true;
            ServiceSaveRoles(new List<LantavoRole> { role }, false);
        }

        public void ServiceSaveAccountingItems(List<LantavoAccountingItem> items, int tagId, bool asynchronously)
        {
            lock (Sync)
            {
                var field = AccountingFields.First(f => f.TagId == tagId);
                var all = field.Items.ToList();
                foreach (var item in items)
                {
                    item.TagId = tagId;
                    var old = all.FirstOrDefault(x => x.Id == item.Id && item.Id != 0);
                    item.Password = item.Password ?? old?.Password;
                    Save(all, item, x => x.Id, (x, id) => x.Id = id);
                }
                all.RemoveAll(x => x.IsDeleted);
                field.Items = new System.Collections.ObjectModel.ObservableCollection<LantavoAccountingItem>(all);
            }
            InformChanges(LantavoChanges.UserAccounting);
        }

        public LantavoAuthenticationContainer ServiceAuthenticateUser(LantavoCredential credential)
        {
            lock (Sync)
            {
                LantavoUser user = null;
                if (!string.IsNullOrEmpty(credential.Identifier))
                {
                    user = Users.FirstOrDefault(u => u.DisplayName == credential.Identifier && u.IsActive && u.Password == credential.Password);
                    if (user == null)
                    {
                        return null;
                    }
                }
                else if (AccountingSetting.IsAnonymousUsageAllowed != true || AccountingSetting.EnforceSecuredPrint == true)
                {
                    return null;
                }
                var token = Guid.NewGuid();
                Authentications[token] = user?.Id;
                return new LantavoAuthenticationContainer { User = user == null ? null : WithoutPassword(user), AuthenticationToken = token };
            }
        }

        public void ServiceDisconnectUser(Guid authenticationToken)
        {
            lock (Sync)
            {
                Authentications.Remove(authenticationToken);
            }
        }

        public LantavoAccountingItem ServiceAuthenticateAccountingItem(LantavoCredential credential)
        {
            lock (Sync)
            {
                var item = AccountingFields.SelectMany(f => f.Items)
                    .FirstOrDefault(x => x.DisplayName == credential.Identifier && x.IsActive && (x.Password == null || x.Password == credential.Password));
                return item == null ? null : WithoutPassword(item);
            }
        }

        /// <summary>
        /// Stores item in list, replacing the one of its id; an item without id gets a new one.
        /// </summary>
        private static void Save<T>(List<T> list, T item, Func<T, int> id, Action<T, int> setId)
        {
            if (id(item) == 0)
            {
                setId(item, list.Select(id).DefaultIfEmpty(0).Max() + 1);
            }
            var index = list.FindIndex(x => id(x) == id(item));
            if (index < 0)
            {
                list.Add(item);
            }
            else
            {
                list[index] = item;
            }
        }

        private static T WithoutPassword<T>(T item) where T : LantavoPasswordAccountingBase, new()
        {
            var copy = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && p.Name != nameof(LantavoPasswordAccountingBase.Password)))
            {
                property.SetValue(copy, property.GetValue(item));
            }
            return copy;
        }

        private static byte[] NewSalt()
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return salt;
        }
    }
}
