using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Pairs a media group id with a display name made from the names of the printers in that
    /// group. Both setters raise PropertyChanged only on a real change, so bindings see no spurious
    /// updates.
    /// </summary>
    public class LantavoMediaGroupDisplayer : INotifyPropertyChanged
    {
        private string _displayName = "";
        /// <summary>
        /// The display name of this media group.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Null becomes an empty string so value.Equals below cannot throw. The constructor
                // assigns the field directly and skips this mapping.
                if (value == null)
                {
                    value = string.Empty;
                }
                // string.Equals(string) compares ordinally, so a change in letter case alone still
                // counts as a change.
                if (!value.Equals(_displayName))
                {
                    _displayName = value;
                    OnPropertyChanged(DisplayNamePropertyName);
                }
            }
        }

        /// <summary>
        /// The name of the DisplayName property. Use this name if you want to listen on this property.
        /// </summary>
        public static readonly string DisplayNamePropertyName = LantavoNewToolsPortable.GetMemberName<LantavoMediaGroupDisplayer, string>((x) => x.DisplayName);

        /// <summary>
        /// Stays -1 when the private parameterless constructor used for serialization creates the
        /// object.
        /// </summary>
        private long _mediaGroupId = -1;
        /// <summary>
        /// The id of this media group.
        /// </summary>
        public long MediaGroupId
        {
            get { return _mediaGroupId; }
            set
            {
                if (value != _mediaGroupId)
                {
                    _mediaGroupId = value;
                    OnPropertyChanged(MediaGroupIdPropertyName);
                }
            }
        }

        /// <summary>
        /// The name of the MediaGroupId property. Use this name if you want to listen on this property.
        /// </summary>
        public static readonly string MediaGroupIdPropertyName = LantavoNewToolsPortable.GetMemberName<LantavoMediaGroupDisplayer, long>((x) => x.MediaGroupId);

        /// <summary>
        /// This is only needed for serialization and MUST not be used otherwise.
        /// </summary>
        private LantavoMediaGroupDisplayer()
        { }
        /// <summary>
        /// Creates a new wrapper for the media group.
        /// </summary>
        /// <param name="mediaGroupId">Id of the MediaGroup.</param>
        /// <param name="displayName">Name of the MediaGroup.</param>
        public LantavoMediaGroupDisplayer(long mediaGroupId, string displayName)
        {
            // Fields are written directly, so construction raises no PropertyChanged.
            _mediaGroupId = mediaGroupId;
            _displayName = displayName;
        }

        /// <summary>
        /// Event if a property of this object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Will call all event handlers of PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        /// <summary>
        /// Will call all event handlers of PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Creates a new set of all available media group for the given list of available printers. The naming convention for the names of
        /// the media groups is to append the names of all available printers that use this media group.
        /// </summary>
        /// <param name="availablePrinterInfos">List of printers which the user can print.</param>
        /// <returns>A collection of all available media groups.</returns>
        public static ObservableCollection<LantavoMediaGroupDisplayer> CreateMediaGroupCollection(ObservableCollection<LantavoPrinterInfo> availablePrinterInfos)
        {
            // An empty list gives an empty collection; only null is rejected.
            if (availablePrinterInfos == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => availablePrinterInfos));
            }

            var result = new ObservableCollection<LantavoMediaGroupDisplayer>();
            foreach (LantavoPrinterInfo printerInfo in availablePrinterInfos)
            {
                // Printers sharing a media group id collapse into one entry, in order of first
                // appearance. Example: A (group 5), B (group 7), C (group 5) give group 5 "A/C"
                // and group 7 "B".
                long mediaGroupId = printerInfo.Template.MediaGroupId;
                string displayName = printerInfo.PrinterDescription.DisplayName;
                // An exception here is traced and only this printer is skipped; the loop goes on
                // with the rest.
                try
                {
                    // SingleOrDefault throws InvalidOperationException on two matches; the catch
                    // below traces it instead of failing the whole list.
                    LantavoMediaGroupDisplayer mediaGroup = result.SingleOrDefault(mg => mg.MediaGroupId == mediaGroupId);
                    if (mediaGroup != null)
                    {
                        // Names are joined with "/" in the order the printers appear in the input.
                        mediaGroup.DisplayName += "/" + displayName;
                    }
                    else
                    {
                        result.Add(new LantavoMediaGroupDisplayer(mediaGroupId, displayName));
                    }
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                }
                catch (InvalidOperationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e,
                                                           "There are more than one MediaGroups with the same Id.");
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Display name of the available printer with the templateId.
        /// </summary>
        /// <param name="templateId">Id of the template.</param>
        /// <param name="availablePrinterInfos">List of all printers.</param>
        private static string GetDisplayNameForAvailablePrinter(long templateId, ObservableCollection<LantavoPrinterInfo> availablePrinterInfos)
        {
            // Returns null unless exactly one printer has this template id; zero or several
            // matches are traced. Count() runs the filter again on each call.
            string displayName = null;
            IEnumerable<LantavoPrinterInfo> availablePrinters = availablePrinterInfos.Where(printerInfo => printerInfo.Template.Id == templateId);
            if (availablePrinters.Count() == 1)
            {
                displayName = availablePrinters.First().PrinterDescription.DisplayName;
            }
            else if (availablePrinters.Count() == 0)
            {
                LantavoTracer.TraceError("There is no available printer with the ID:{0}", templateId);
            }
            else
            {
                LantavoTracer.TraceError("There are more then one available printers with the ID:{0}", templateId);
            }
            return displayName;
        }

        /// <summary>
        /// Merges the oldMediaGroups with the newMediaGroups. To merge, the algorithm removes all values in oldMediaGroups which are not in newMediaGroup,
        /// adds all values to oldMediaGroups that are in newMediaGroups, but not in oldMediaGroups, and the value is in both lists and the DisplayName
        /// for oldMediaGroups is updated with the DisplayName of the value in newMediaGroups.
        ///
        /// It's important to add and remove the objects in the same way this function does, because otherwise the binding on the web page won't work.
        /// </summary>
        /// <param name="oldMediaGroups">Old list for the media groups.</param>
        /// <param name="newMediaGroups">New list for the media groups.</param>
        public static void MergeMediaGroups(ObservableCollection<LantavoMediaGroupDisplayer> oldMediaGroups, ObservableCollection<LantavoMediaGroupDisplayer> newMediaGroups)
        {
            // If either list is null, nothing happens and nothing is reported.
            if (oldMediaGroups != null && newMediaGroups != null)
            {
                // The copy is trimmed instead of oldMediaGroups, so that after this loop it holds
                // exactly the old groups whose id is missing from newMediaGroups.
                var copyOfOldMediaGroups = new ObservableCollection<LantavoMediaGroupDisplayer>(oldMediaGroups);
                foreach (LantavoMediaGroupDisplayer mediaGroup in newMediaGroups)
                {
                    try
                    {
                        LantavoMediaGroupDisplayer oldMediaGroup = copyOfOldMediaGroups.FirstOrDefault(mg => (mg.MediaGroupId == mediaGroup.MediaGroupId));
                        if (oldMediaGroup != null)
                        {
                            copyOfOldMediaGroups.Remove(oldMediaGroup);
                        }
                    }
                    catch (ArgumentNullException e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e);
                    }
                }
                // oldMediaGroups is edited in place, never replaced, so whatever is bound to that
                // instance sees single remove and add notifications.
                foreach (LantavoMediaGroupDisplayer mediaGroupToDelete in copyOfOldMediaGroups)
                {
                    oldMediaGroups.Remove(mediaGroupToDelete);
                }

                foreach (LantavoMediaGroupDisplayer mediaGroup in newMediaGroups)
                {
                    try
                    {
                        // Duplicate ids in oldMediaGroups make SingleOrDefault throw; the catch
                        // below traces it and skips this group.
                        LantavoMediaGroupDisplayer oldMediaGroup = oldMediaGroups.SingleOrDefault(mg => mg.MediaGroupId == mediaGroup.MediaGroupId);
                        if (oldMediaGroup == null)
                        {
                            // The instance from newMediaGroups itself is added, so that object is
                            // then held by both collections.
                            oldMediaGroups.Add(mediaGroup);
                        }
                        else
                        {
                            // The existing object is kept and only its name copied. Example: old
                            // {1:"A", 2:"B"}, new {2:"B/C", 3:"D"} gives {2:"B/C", 3:"D"}: 1
                            // removed, 2 renamed, 3 added.
                            oldMediaGroup.DisplayName = mediaGroup.DisplayName;
                        }
                    }
                    catch (ArgumentNullException e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e);
                    }
                    catch (InvalidOperationException e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e,
                                                               "There are more than one MediaGroups with the same Id.");
                    }
                }
            }
        }
    }
}
