/*
 * Presents a printer's media as list-entry presets by translating between LantavoMediaPreset
 * objects and the media info controller. RetrieveListEntries builds presets from the media subsets
 * of the current printer. AddOrUpdateListEntries maps edited presets back onto create, clone,
 * change or delete calls. UpdatePrinterAsync switches the target printer, and it must run before
 * any of this has data, since every path needs a printer. The media templates list carries slot
 * suffixes for host printers. _syncLock guards the printer, the slot list and the templates.
 */
using System;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    public sealed class LantavoMediaPresetController : LantavoListEntryPseudoController<LantavoMediaPreset>
    {
        private readonly ILantavoMediaInfoController _mediaInfoController;
        /// <summary>
        /// A copy of the current printer's available media type slots. It is used only to label
        /// templates with their slot.
        /// </summary>
        private readonly Collection<LantavoMediaTypeSlot> _mediaTypeSlots = new Collection<LantavoMediaTypeSlot>();
        private readonly object _syncLock = new object();
        private readonly ObservableCollection<LantavoMediaInfoSubset> _mediaTemplates = new ObservableCollection<LantavoMediaInfoSubset>();
        private LantavoInstalledPrinter _installedPrinter;
        /// <summary>
        /// The task helper runs template refreshes under a fixed name, with
        /// UpdateMediaTemplatesViaExecutionHelperAsync as its worker.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateMediaTemplates;

        public ObservableCollection<LantavoMediaInfoSubset> MediaTemplates
        {
            get { return _mediaTemplates; }
        }

        public LantavoMediaPresetController(ILantavoMediaInfoController mediaInfoController)
        {
            if (mediaInfoController == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => mediaInfoController));
            }

            _mediaInfoController = mediaInfoController;
            // This subscription holds the instance until Cleanup removes it.
            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

            _executorUpdateMediaTemplates =
                new LantavoTaskExecutionHelper("MediaPresetController-UpdateMediaTemplates").SetWorker(
                    UpdateMediaTemplatesViaExecutionHelperAsync);
        }

        public void Cleanup()
        {
            _mediaInfoController.MediaInfoSubsetsForTargetChanged -= MediaInfoController_MediaInfoSubsetsForTargetChanged;
        }

        public async Task UpdatePrinterAsync(LantavoInstalledPrinter installedPrinter)
        {
            // The printer swap, the base Reset and the slot refresh happen together under the
            // lock. The awaits below sit outside it because C# does not allow await inside a lock.
            lock (_syncLock)
            {
                _installedPrinter = installedPrinter;
                Reset();
                UpdateMediaTypeSlots();
            }

            // Templates are refreshed before the preset collections, and both use the printer that
            // was just set.
            await UpdateMediaTemplatesAsync();
            await UpdateCollectionsAsync();
        }

        public override void AddOrUpdateListEntries(IEnumerable<LantavoMediaPreset> entries)
        {
            // Without a printer, nothing is written. The warning below is traced both when the
            // entries are null and when no printer is set.
            if (entries != null && _installedPrinter != null)
            {
                foreach (var entry in entries)
                {
                    var mediaInfoSubset = entry.MediaInfoSubset;

                    // An Id of zero or below marks a preset that does not exist yet as a medium.
                    if (entry.Id <= 0)
                    {
                        LantavoTracer.TraceInfo("AddOrUpdateListEntries: new - {0}", entry.Trace());

                        // With no source medium, or a MediaId of 0, a new medium is created from
                        // the template chosen by the preset's media type and subtype parameters.
                        if (mediaInfoSubset == null || mediaInfoSubset.Identifier.MediaId == 0)
                        {
                            _mediaInfoController.CreateMediaByCloningTemplate(_installedPrinter.Id,
                                                                              entry.MediaTypeParameter,
                                                                              entry.MediaSubTypeParameter,
                                                                              entry.DisplayName,
                                                                              entry.IsActive);
                        }
                        else
                        {
                            // Otherwise, the source medium is looked up again among the printer's
                            // current subsets, and that medium is cloned under the preset's name.
                            var sourceMediaSubset =
                                _mediaInfoController.GetAllMediaInfoSubsetsForTarget(_installedPrinter.Id)
                                                    .FirstOrDefault(
                                                        q => q.Identifier.MediaId == mediaInfoSubset.Identifier.MediaId);

                            // If the source medium has disappeared from the printer's subsets, the
                            // clone is skipped with a warning.
                            if (sourceMediaSubset != null)
                            {
                                _mediaInfoController.CreateMediaByCloningMedia(sourceMediaSubset.Identifier.MediaId,
                                                                               sourceMediaSubset.Identifier.MediaGroupId,
                                                                               entry.DisplayName,
                                                                               null,
                                                                               entry.IsActive,
                                                                               entry.Order);
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Clone medium not possible!");
                            }
                        }
                    }
                    else if (mediaInfoSubset != null)
                    {
                        // For existing presets, IsVisible chooses the action: true renames or
                        // reorders the medium and sets its active flag, while false deletes it. An
                        // existing preset with no MediaInfoSubset is skipped.
                        if (entry.IsVisible)
                        {
                            LantavoTracer.TraceInfo("AddOrUpdateListEntries: update - {0}", entry.Trace());
                            _mediaInfoController.ChangeMedia(mediaInfoSubset.Identifier.MediaId,
                                                             mediaInfoSubset.Identifier.MediaGroupId,
                                                             entry.DisplayName,
                                                             entry.IsActive,
                                                             entry.Order);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("AddOrUpdateListEntries: delete - {0}", entry.Trace());
                            _mediaInfoController.DeleteMedia(mediaInfoSubset.Identifier.MediaId,
                                                             mediaInfoSubset.Identifier.MediaGroupId);
                        }
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("AddOrUpdateListEntries: entries are null!");
            }
        }

        public override IEnumerable<LantavoMediaPreset> RetrieveListEntries()
        {
            var listEntries = new List<LantavoMediaPreset>();

            // The lock keeps the printer and its subsets consistent while a printer switch may be
            // running.
            lock (_syncLock)
            {
                if (_installedPrinter != null)
                {
                    var mediaSubsetsForPrinter = _mediaInfoController.GetAllMediaInfoSubsetsForTarget(_installedPrinter.Id);
                    foreach (var mediaInfoSubset in mediaSubsetsForPrinter)
                    {
                        // Each medium becomes one visible preset. IsActive mirrors the favorite
                        // flag, user-created media are tagged User and all other media Common, and
                        // the subset is kept so that later edits can find the medium again.
                        var mediaPreset = new LantavoMediaPreset
                        {
                            Id = mediaInfoSubset.Identifier.MediaId.GetHashCode(),
                            DisplayName = mediaInfoSubset.DisplayName,
                            LocalizationKey = mediaInfoSubset.LocalizationKey,
                            IsVisible = true,
                            IsActive = mediaInfoSubset.IsFavorite,
                            Order = mediaInfoSubset.Order,
                            TagType = mediaInfoSubset.Creator == LantavoMediaCreator.User ? LantavoTagType.User : LantavoTagType.Common,
                            MediaInfoSubset = mediaInfoSubset,
                            MediaTypeParameter = mediaInfoSubset.MediaType.MediaTypeParameter,
                            MediaSubTypeParameter = mediaInfoSubset.MediaType.MediaSubTypeParameter
                        };

                        listEntries.Add(mediaPreset);
                    }
                }
            }

            return listEntries;
        }

        /// <summary>
        /// This is an async void event handler, so any exception has to be caught here.
        /// TaskCanceledException is passed as the type argument of the trace call.
        /// </summary>
        private async void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
        {
            try
            {
                await UpdateCollectionsAsync();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionOrCaughtWarning<TaskCanceledException>(ex);
            }
        }

        private Task UpdateMediaTemplatesAsync()
        {
            return _executorUpdateMediaTemplates.RunAsync();
        }

        private Task UpdateMediaTemplatesViaExecutionHelperAsync()
        {
            // The templates are read under the lock, but the collection itself is changed in a
            // separate dispatched step. With no printer, the result is null, which clears the
            // list.
            IEnumerable<LantavoMediaInfoSubset> mediaTemplateSubsets;
            lock (_syncLock)
            {
                if (_installedPrinter != null)
                {
                    mediaTemplateSubsets = _mediaInfoController.GetMediaTemplateSubsetsByTargetId(_installedPrinter.Id);
                }
                else
                {
                    mediaTemplateSubsets = null;
                }
            }

            // The returned task ends when the dispatched update ends, so awaiting
            // UpdatePrinterAsync covers the template refresh.
            return LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateMediaInfoTemplates(mediaTemplateSubsets));
        }

        private void UpdateMediaInfoTemplates(IEnumerable<LantavoMediaInfoSubset> mediaTemplateSubsets)
        {
            lock (_syncLock)
            {
                // The list is rebuilt from scratch on every refresh, under the lock again, because
                // this step runs apart from the read above.
                _mediaTemplates.Clear();

                if (mediaTemplateSubsets != null)
                {
                    foreach (var mediaTemplateSubset in mediaTemplateSubsets)
                    {
                        // The suffix is reset first because the template objects are changed in
                        // place. Without the reset, a suffix from an earlier host printer would
                        // remain after switching to a non-host printer.
                        mediaTemplateSubset.DisplayExtension = string.Empty;

                        // Slot suffixes are added only for host printers. A missing parameter, a
                        // non-numeric parameter or an unknown media type only logs a warning, and
                        // the template is still added without a suffix.
                        if (_installedPrinter?.IsHostPrinter == true)
                        {
                            var mediaTypeParameter = mediaTemplateSubset.MediaType.MediaTypeParameter;

                            if (mediaTypeParameter != null)
                            {
                                int mediaTypeParameterInt;
                                if (int.TryParse(mediaTypeParameter, out mediaTypeParameterInt))
                                {
                                    var mediaTypeSlot =
                                        _mediaTypeSlots.FirstOrDefault(x => x.MediaType == mediaTypeParameterInt);
                                    if (mediaTypeSlot != null)
                                    {
                                        // Example: a template with media type parameter "3" and a
                                        // slot whose MediaType is 3 and whose Slot is 2 displays
                                        // with the suffix " (2)".
                                        mediaTemplateSubset.DisplayExtension = " (" + mediaTypeSlot.Slot + ")";
                                        LantavoTracer.TraceInfo("Media type slot \"{0} ({1})\" found for media type value {2}.", mediaTypeSlot.DisplayName, mediaTypeSlot.Slot, mediaTypeParameterInt);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceWarning("Could not find media type slot for media type value {0}.", mediaTypeParameterInt);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("The media type parameter {0} of {1} could not be parsed to int.", mediaTypeParameter, mediaTemplateSubset.DisplayName);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("The media {0} does not contain a media type parameter.", mediaTemplateSubset.DisplayName);
                            }
                        }

                        _mediaTemplates.Add(mediaTemplateSubset);
                    }
                }
            }
        }

        private void UpdateMediaTypeSlots()
        {
            LantavoTracer.TraceInfo("UpdateMediaTypeSlots ENTER");

            // This method is called only from UpdatePrinterAsync while the lock is held. A null
            // printer or null slot list leaves the slot list empty.
            _mediaTypeSlots.Clear();

            if (_installedPrinter != null && _installedPrinter.AvailableMediaTypeSlots != null)
            {
                foreach (var availableMediaTypeSlot in _installedPrinter.AvailableMediaTypeSlots)
                {
                    _mediaTypeSlots.Add(availableMediaTypeSlot);
                }
            }

            LantavoTracer.TraceInfo("UpdateMediaTypeSlots LEAVE: {0} entries found.", _mediaTypeSlots.Count);
        }
    }
}
