using System;
using System.Collections.Generic;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// One kind of preset as the example works it, whatever its entry type.
    /// </summary>
    public interface ILantavoExamplePresetKind
    {
        LantavoController Controller { get; }

        IEnumerable<ILantavoListEntry> AllListEntries { get; }

        IEnumerable<ILantavoListEntry> VisibleListEntries { get; }

        IEnumerable<ILantavoListEntry> ActiveListEntries { get; }

        /// <summary>
        /// The active presets that the kind's provider shows the authenticated user; null for a kind without provider.
        /// </summary>
        IEnumerable<ILantavoListEntry> ProvidedListEntries { get; }

        string Describe(ILantavoListEntry entry);

        /// <summary>
        /// Adds a preset (id 0) or edits the one with the id: its name, whether it is active, and
        /// the user it is private to (0: public).
        /// </summary>
        void AddOrUpdate(int id, string name, bool isActive, int userId);
    }

    /// <summary>
    /// A kind of preset: its controller, the provider that filters it for the user where the kind
    /// has one, how a new preset starts and what the example shows of a preset beside its name.
    /// </summary>
    public sealed class LantavoExamplePresetKind<T> : ILantavoExamplePresetKind where T : LantavoListEntry, new()
    {
        private readonly Func<string, T> _create;
        private readonly Func<T, string> _describe;

        public LantavoExamplePresetKind(LantavoListEntryController<T> controller, ILantavoListEntryProvider<T> provider = null, Func<string, T> create = null, Func<T, string> describe = null)
        {
            ListController = controller;
            Provider = provider;
            _create = create ?? (name => new T());
            _describe = describe ?? (x => string.Empty);
        }

        public LantavoListEntryController<T> ListController { get; }

        public ILantavoListEntryProvider<T> Provider { get; }

        public LantavoController Controller => ListController;

        public IEnumerable<ILantavoListEntry> AllListEntries => ListController.AllListEntries;

        public IEnumerable<ILantavoListEntry> VisibleListEntries => ListController.VisibleListEntries;

        public IEnumerable<ILantavoListEntry> ActiveListEntries => ListController.ActiveListEntries;

        public IEnumerable<ILantavoListEntry> ProvidedListEntries => Provider?.ActiveListEntries;

        public string Describe(ILantavoListEntry entry) => _describe((T)entry);

        public void AddOrUpdate(int id, string name, bool isActive, int userId)
        {
            var entry = _create(name);
            entry.CopyContentFrom(ListController.FindAllListEntryById(id), true);
            entry.Id = id;
            entry.DisplayName = name;
            entry.IsActive = isActive;
            entry.IsPrivate = userId != 0;
            entry.UserId = userId;
            ListController.AddOrUpdateListEntry(entry);
        }
    }
}
