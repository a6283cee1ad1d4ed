/*
 * Bundles three list entry controllers, for single page sizes, page size groups and main groups,
 * and registers the bundle as the page-size provider. Each sub-controller binds its own server
 * fetch call, send call and change key. The page size and group variants add a filter that hides
 * entries not belonging to an active visible group. Every sub-controller finishes by calling
 * FinalizeConstructor with no extra arguments, so only its own update change is registered.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPageSizeController : ILantavoPageSizeController, ILantavoPageSizeProvider
    {
        private LantavoListEntryController<LantavoPageSizeHelper> _pageSizeHelperController;
        private LantavoListEntryController<LantavoPageSizeGroupHelper> _pageSizeGroupHelperController;
        private LantavoListEntryController<LantavoPageSizeMainGroup> _pageSizeMainGroupController;

        /// <summary>
        /// Each sub-controller is exposed twice, as controller and as provider, backed by the same
        /// instance.
        /// </summary>
        public ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController { get { return this._pageSizeHelperController; } }
        public ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController { get { return this._pageSizeGroupHelperController; } }
        public ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController { get { return this._pageSizeMainGroupController; } }

        public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider { get { return this._pageSizeHelperController; } }
        public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider { get { return this._pageSizeGroupHelperController; } }
        public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider { get { return this._pageSizeMainGroupController; } }

        public LantavoPageSizeController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
        {
            // providers is required; it receives this object before any sub-controller is created.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));

            providers.PageSizeProvider = this;

            this._pageSizeHelperController = new LantavoPageSizeSubController(communicationContext, changesManager, connectionController);
            // Groups are checked against the paper tag type here, while the page size
            // sub-controller checks its group with a null tag type.
            this._pageSizeGroupHelperController = new LantavoPageSizeGroupSubController(communicationContext, changesManager, connectionController, LantavoTagType.PaperType);
            this._pageSizeMainGroupController = new LantavoPageSizeMainGroupSubController(communicationContext, changesManager, connectionController);
        }
    }

    public class LantavoPageSizeGroupSubController : LantavoListEntryController<LantavoPageSizeGroupHelper>
    {
        /// <summary>
        /// A group stays visible only when IsActiveVisibleGroup returns true for the given tag
        /// type; otherwise the exclusion filter hides it from the visible and active lists.
        /// </summary>
        public LantavoPageSizeGroupSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, LantavoTagType? tagType)
            : base(
                communicationContext, changesManager, connectionController,
                entry => !entry.IsActiveVisibleGroup(tagType),
                context => context.Execute(service => service.ServiceGetPageSizeGroupHelpers()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeGroupHelper(entries)), LantavoChanges.ListPageSizeGroupUpdated)
        {
            // Ties the refresh worker to ListPageSizeGroupUpdated.
            FinalizeConstructor();
        }
    }

    public class LantavoPageSizeMainGroupSubController : LantavoListEntryController<LantavoPageSizeMainGroup>
    {
        /// <summary>
        /// Uses the constructor without an exclusion filter, so main groups follow only their own
        /// visibility flag.
        /// </summary>
        public LantavoPageSizeMainGroupSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(
                communicationContext, changesManager, connectionController,
                context => context.Execute(service => service.ServiceGetPageSizeMainGroups()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeMainGroup(entries)), LantavoChanges.ListPageSizeMainGroupUpdated)
        {
            FinalizeConstructor();
        }
    }

    public class LantavoPageSizeSubController : LantavoListEntryController<LantavoPageSizeHelper>
    {
        /// <summary>
        /// A page size is hidden when its PageSizeGroupHelper is not an active visible group under
        /// a null tag type, so page sizes follow the visibility of their group.
        /// </summary>
        public LantavoPageSizeSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(
                communicationContext, changesManager, connectionController, 
                entry => !entry.PageSizeGroupHelper.IsActiveVisibleGroup(null),
                context => context.Execute(service => service.ServiceGetPageSizeHelpers()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeHelper(entries)), LantavoChanges.ListPageSizeUpdated)
        {
            // Ties the refresh worker to ListPageSizeUpdated.
            FinalizeConstructor();
        }
    }
}
