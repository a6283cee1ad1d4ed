/*
 * Keeps the client's lists of media tags and print-mode tags, plus a grouped view of media built
 * from the available printer infos. Two internal list controllers hold the tag lists. Each loads
 * its entries through the communication context, saves added or changed entries back the same way,
 * and is tied to its own change kind. The outer controller exposes those lists and creates custom
 * tags by handing new entries to the matching sub-controller. It sends per-media tag assignments
 * straight to the service, and its own construction finishes only after both sub-controllers have
 * finished theirs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;


namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Acts as the media-tag provider: the constructor stores itself in the providers object passed
	/// in.
	/// </summary>
	public class LantavoMediaTagController : LantavoController, ILantavoMediaTagController, ILantavoMediaTagProvider
	{
		private ILantavoPrinterInfoController _printerInfoController;
		/// <summary>
		/// Owns the media-tag list; MediaTags returns this sub-controller's AllListEntries
		/// collection directly, so changes to that collection show through the property.
		/// </summary>
		private LantavoMediaTagSubController _mediaTagSubController;
		private LantavoPrintModeTagSubController _printModeTagSubController;

		public ObservableCollection<LantavoTag> MediaTags
		{
			get { return _mediaTagSubController.AllListEntries; }
		}

		public ObservableCollection<LantavoPrintModeTag> PrintModeTags
		{
			get { return _printModeTagSubController.AllListEntries; }
		}

		/// <summary>
		/// Built from the printer infos in the constructor; the collection-changed handler only
		/// merges into it and never reassigns it, so bound views keep the same instance.
		/// </summary>
		public ObservableCollection<LantavoMediaGroupDisplayer> MediaGroupDisplayer
		{
			get; private set;
		}

		public LantavoMediaTagController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
									 ILantavoPrinterInfoController printerInfoController, ILantavoProviders providers) : base(communicationContext, changesManager, connectionController)
		{
			// The check runs after the base constructor but before any field of this class is set
			// or the object is registered.
			if (providers == null)
				throw new ArgumentNullException("providers");
			
			_printerInfoController = printerInfoController;

			MediaGroupDisplayer = new ObservableCollection<LantavoMediaGroupDisplayer>();
			// From here on, every change to the printer-info collection re-merges the media
			// groups.
			_printerInfoController.AvailablePrinterInfos.CollectionChanged += AvailablePrinterInfos_CollectionChanged;
			MediaGroupDisplayer = LantavoMediaGroupDisplayer.CreateMediaGroupCollection(_printerInfoController.AvailablePrinterInfos);
			
			// Registration happens before the sub-controllers are created below, so reading
			// MediaTags or PrintModeTags through the provider before the constructor reaches them
			// would dereference a null field.
			providers.MediaTagProvider = this;
			                                                                        
			_mediaTagSubController = new LantavoMediaTagSubController(communicationContext, changesManager, connectionController);
			_printModeTagSubController = new LantavoPrintModeTagSubController(communicationContext, changesManager, connectionController);
			
			// The finalization work awaits the media-tag sub-controller first and then the
			// print-mode one, so it completes only when both lists have finished their own
			// construction; the second argument is null.
			FinalizeConstructor(async () =>	{
														await _mediaTagSubController.ConstructorFinalizationTask;
														await _printModeTagSubController.ConstructorFinalizationTask;
													}, null);
		}

		public void CreateMediaTag(string tagName)
		{
			// A new custom tag is active and visible at once, and no identifier is set on it here.
			var newTag = new LantavoTag();
			newTag.DisplayName = tagName;
			newTag.TagType = LantavoTagType.Custom;
			newTag.IsActive = true;
			newTag.IsVisible = true;

			_mediaTagSubController.AddOrUpdateListEntry(newTag);
		}

		public void CreatePrintModeTag(string tagName)
		{
			// Both modes get the literal text Custom, matching the Custom tag type.
			var newPrintModeTag = new LantavoPrintModeTag { DisplayName = tagName,
														TagType = LantavoTagType.Custom,
														GraphicsMode = "Custom",
														QualityMode = "Custom",
														IsActive = true,
														IsVisible = true };

			_printModeTagSubController.AddOrUpdateListEntry(newPrintModeTag);
		}
		
		public void SetMediaTags(Int64 mediaId, Int64 mediaGroupId, IEnumerable<int> tags)
		{
			// Unlike tag creation, the assignment bypasses the sub-controllers and goes straight
			// to the service; the string is a description of the call passed along with it.
			CommunicationContext.Execute(service => service.ServiceSetUserMediaTags(mediaId, mediaGroupId, tags), "service.ServiceSetUserMediaTags(mediaId, mediaGroupId, tags)");
		}

		public void SetPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<Int32, Int32> printModeForTag)
		{
			CommunicationContext.Execute(service => service.ServiceSetUserPrintModeTags(mediaIdentifier, printModeForTag), "service.ServiceSetUserPrintModeTags(mediaIdentifier, printModeForTag)");
		}
		
		private void AvailablePrinterInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// On every change, whatever its kind, a complete new group collection is built from
			// all current printer infos and merged into the existing one.
			LantavoMediaGroupDisplayer.MergeMediaGroups(MediaGroupDisplayer, LantavoMediaGroupDisplayer.CreateMediaGroupCollection(_printerInfoController.AvailablePrinterInfos));
		}
    }

	
	/// <summary>
	/// List controller for media tags. It is tied to LantavoChanges.MediaTagsChanged.
	/// </summary>
	internal class LantavoMediaTagSubController : LantavoListEntryController<LantavoTag>
	{
		/// <summary>
		/// Loads through ServiceGetMediaTags and saves through ServiceAddUpdateMediaTags, both run
		/// via the communication context.
		/// </summary>
		public LantavoMediaTagSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(communicationContext, 
																																									changesManager,
																																									connectionController, 
																																									context => context.Execute(service => service.ServiceGetMediaTags(), "context.Execute(service => service.ServiceGetMediaTags()"),
																																									(context, entries) => context.Execute(service => service.ServiceAddUpdateMediaTags(entries), "service.ServiceAddUpdateMediaTags(entries)"), 
																																									LantavoChanges.MediaTagsChanged)
		{
			FinalizeConstructor();
		}
	}


	/// <summary>
	/// List controller for print-mode tags. It is tied to LantavoChanges.PrintModeTagsChanged.
	/// </summary>
	internal class LantavoPrintModeTagSubController : LantavoListEntryController<LantavoPrintModeTag>
	{
		/// <summary>
		/// Same shape as the media-tag list, using the print-mode service calls and change kind.
		/// </summary>
		public LantavoPrintModeTagSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(communicationContext, 
																																										changesManager,
																																										connectionController, 
																																										context => context.Execute(service => service.ServiceGetPrintModeTags(), "service.ServiceGetPrintModeTags()"),
																																										(context, entries) => context.Execute(service => service.ServiceAddUpdatePrintModeTags(entries), "service.ServiceAddUpdatePrintModeTags(entries)"), 
																																										LantavoChanges.PrintModeTagsChanged)
		{
			FinalizeConstructor();
		}
	}
}
