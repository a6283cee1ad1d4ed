namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Helper class for scan/share/copy/print to mailbox.
    /// </summary>
    public class LantavoMailboxHelper : INotifyPropertyChanged
    {
        #region Constants and Fields

        /// <summary>
        /// The mailbox controller used for the helper.
        /// </summary>
        private readonly ILantavoMailboxController _mailboxController;

        /// <summary>
        /// The mailbox key used for the helper.
        /// </summary>
        private readonly Guid _mailboxKey;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string CurrentDirectoryPropertyName = "CurrentDirectory";

        /// <summary>
        /// Holds information about current directory of current mailbox for this helper class.
        /// </summary>
        private LantavoMailboxObject _currentDirectory;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string ChildrenPropertyName = "Children";

        /// <summary>
        /// Holds information about the children of the current directory for this helper class.
        /// </summary>
        private ObservableCollection<LantavoMailboxObject> _children;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string AuthenticationNeededPropertyName = "AuthenticationNeeded";

        /// <summary>
        /// Flags whether authentication is needed or not in order to login to the mailbox.
        /// </summary>
        private bool _authenticationNeeded;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string AuthenticationUrlPropertyName = "AuthenticationUrl";

        /// <summary>
        /// Holds the authentication url.
        /// </summary>
        private Uri _authenticationUrl;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string ChildrenPendingPropertyName = "ChildrenPending";

        /// <summary>
        /// Holds a value indicating whether children are currently requested.
        /// </summary>
        private bool _childrenPending;

        private string _lastSuggestedUniqueName = string.Empty;

        /// <summary>
        /// Guid.Empty means no authentication request is outstanding. SetAuthenticationNeeded
        /// stores the id, and FinishMailboxAuthenticationNeeded hands it back to the controller.
        /// </summary>
        private Guid _requestIdForFinishAuthentication = Guid.Empty;

        private const char _numberPlaceholderChar = '#';

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string PathAlreadyExistsPropertyName = "PathAlreadyExists";

        /// <summary>
        /// Holds a value indicating whether the path at the server already exists.
        /// </summary>
        private bool? _pathAlreadyExists;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string SuggestedUniqueNamePropertyName = "SuggestedUniqueName";

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        private string _suggestedUniqueName = string.Empty;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string OriginalFilePathPropertyName = "OriginalFilePath";

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        private string _originalFilePath = string.Empty;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string NewNamingSchemaPropertyName = "NewNamingSchema";

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        private string _newNamingSchema = string.Empty;

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string NewCounterPropertyName = "NewCounter";

        /// <summary>
        /// Holds a new counter to increment if the original name already exists.
        /// </summary>
        private int _newCounter;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMailboxHelper"/> class.
        /// </summary>
        /// <param name="mailboxController">
        /// The mailbox controller.
        /// </param>
        /// <param name="mailboxKey">
        /// The mailbox key.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// mailboxController is null
        /// </exception>
        public LantavoMailboxHelper(ILantavoMailboxController mailboxController, Guid mailboxKey)
        {
            if (mailboxController == null)
            {
                throw new ArgumentNullException("mailboxController");
            }

            this._mailboxController = mailboxController;
            this._mailboxKey = mailboxKey;

            // While this handler is attached, the controller's collection keeps this helper
            // reachable.
            this._mailboxController.AvailableMailboxes.CollectionChanged += this.AvailableMailboxes_CollectionChanged;

            // Children is created once. Later updates clear and refill this same collection rather
            // than replace it, so bindings to it stay valid.
            this.Children = new ObservableCollection<LantavoMailboxObject>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The set location.
        /// </summary>
        /// <param name="mailboxInfo">
        /// The mailbox info.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// mailboxInfo is null
        /// </exception>
        public void SetLocation(LantavoMailboxInfo mailboxInfo)
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => mailboxInfo));
            }

            // This only asks the controller to move. CurrentDirectory changes only through
            // SetCurrentLocation or the mailbox-removal handler.
            this._mailboxController.SetCurrentDirectoryToRoot(this._mailboxKey, mailboxInfo);
        }

        /// <summary>
        /// Sets the current location without raising (unnecessary) events about server changes
        /// </summary>
        /// <param name="mailboxObject">
        /// The mailbox Object.
        /// </param>
        public void SetCurrentLocation(LantavoMailboxObject mailboxObject)
        {
            // Null is accepted. An event is raised only if the value differs from the current one.
            this.CurrentDirectory = mailboxObject;
        }

        /// <summary>
        /// The set location.
        /// </summary>
        /// <param name="mailboxObject">
        /// The mailbox object.
        /// </param>
        public void SetLocation(LantavoMailboxObject mailboxObject)
        {
            this._mailboxController.SetCurrentDirectory(this._mailboxKey, mailboxObject);
        }

        /// <summary>
        ///   Finishes the mailbox authentication.
        ///   <param name="canceled"> Flags whether the authentication process was canceled. </param>
        /// </summary>
        /// <remarks>
        ///   Does the internal cleanup and calls the finish method of the mailbox controller for the service.
        /// </remarks>
        public void FinishMailboxAuthenticationNeeded(bool canceled)
        {
            // Local state is cleared first, so listeners already see no pending login while the
            // controller is told.
            this.AuthenticationNeeded = false;
            this.AuthenticationUrl = null;

            // The stored id must be passed before the reset below; swapping the two lines would
            // send Guid.Empty.
            this._mailboxController.FinishMailboxAuthenticationNeeded(this._requestIdForFinishAuthentication, canceled);
            this._requestIdForFinishAuthentication = Guid.Empty;
        }

        /// <summary>
        ///   Sets the mailbox authentication needed.
        /// </summary>
        /// <param name="url"> Holds the authentication url. </param>
        /// <param name="requestIdForFinishAuthentication">
        /// The request id for the authentication step.
        /// </param>
        public void SetAuthenticationNeeded(Uri url, Guid requestIdForFinishAuthentication)
        {
#pragma warning disable 4014
            // The state change is posted to the dispatcher and not awaited. Callers cannot rely on
            // AuthenticationNeeded or the stored id being set right after this returns.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    this.AuthenticationNeeded = true;
                    this.AuthenticationUrl = url;
                    this._requestIdForFinishAuthentication = requestIdForFinishAuthentication;
                }).WaitNot("LantavoMailboxHelper.SetAuthenticationNeeded");
#pragma warning restore 4014
        }

        /// <summary>
        /// Updates the children property of this helper class.
        /// </summary>
        /// <param name="newChildren">
        /// The new children.
        /// </param>
        public void UpdateChildren(System.Collections.Generic.IEnumerable<LantavoMailboxObject> newChildren)
        {
            // Observers see a reset followed by one add per item. A null newChildren throws on
            // enumeration after the old items were already cleared, and ChildrenPending then stays
            // unchanged.
            this.Children.Clear();
            foreach (var item in newChildren)
            {
                this.Children.Add(item);
            }

            // Pending goes false only after every item has been added.
            this.ChildrenPending = false;
        }

        /// <summary>
        /// clears the server children property of this helper class and indicates, that children are requested now.
        /// </summary>
        public void ClearChildren()
        {
            // ChildrenPending stays true until the next UpdateChildren call.
            this.Children.Clear();
            this.ChildrenPending = true;
        }

        /// <summary>
        /// Sets a new result when testing the destination path on the server.
        /// </summary>
        /// <param name="pathAlreadyExists">
        /// if set to <c>true</c> [path already exists].
        /// </param>
        /// <param name="suggestedUniqueName">
        /// Name of the suggested unique.
        /// </param>
        /// <param name="originalFilePath">
        /// The original file path.
        /// </param>
        /// <param name="newNamingSchema">
        /// The new naming schema.
        /// </param>
        /// <param name="newCounter">
        /// The new counter.
        /// </param>
        public void SetPathTestResult(bool pathAlreadyExists, string suggestedUniqueName, string originalFilePath, string newNamingSchema, int newCounter)
        {
            // PathAlreadyExists is set last. Listeners reacting to it then see the name, path,
            // schema and counter already updated.
            this.SuggestedUniqueName = suggestedUniqueName;
            this._lastSuggestedUniqueName = suggestedUniqueName;
            this.OriginalFilePath = originalFilePath;
            this.NewNamingSchema = newNamingSchema;
            this.NewCounter = newCounter;
            this.PathAlreadyExists = pathAlreadyExists;
        }

        /// <summary>
        /// Tests the scan to folder destination file path.
        /// </summary>
        /// <param name="mailboxKey">
        /// The mailbox key.
        /// </param>
        /// <param name="scanSetting">
        /// The scan setting.
        /// </param>
        /// <param name="currentNamingSchema">
        /// The current naming schema.
        /// </param>
        /// <param name="namingSchemaCounter">
        /// The naming schema counter.
        /// </param>
        public void TestScanToFileDestinationPath(
            Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter)
        {
            // Every result is reset before the test starts. PathAlreadyExists null means "not
            // tested yet", distinct from true and false, until SetPathTestResult supplies an
            // answer.
            this.SuggestedUniqueName = string.Empty;
            this._lastSuggestedUniqueName = this.SuggestedUniqueName;
            this.OriginalFilePath = string.Empty;
            this.NewNamingSchema = string.Empty;
            this.NewCounter = 0;
            this.PathAlreadyExists = null;

            // Guid.Empty, since actually not needed in controller anyways
            this._mailboxController.TestScanToFileDestinationPath(
                Guid.Empty, scanSetting, currentNamingSchema, namingSchemaCounter);
        }

        #endregion

        /// <summary>
        /// Resets the current working directory (and its children) when the available mailboxes collection change.
        /// </summary>
        /// <remarks>
        /// This should normally not happen, since we don't support removing mailboxes; could e.g. happen
        /// if user switch from an account using DMS to an account only using MCS (CommFailed anyone?).
        /// </remarks>
        private void AvailableMailboxes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // With no current directory there is nothing to reset.
            if (this.CurrentDirectory != null)
            {
                // Reset Mailbox CurrentDirectory when the item has been removed,
                if (this._mailboxController.AvailableMailboxes.FirstOrDefault(x => x.Id == this.CurrentDirectory.MailboxId) == null)
                {
                    // The directory and its listing are dropped together, so entries from a
                    // mailbox that is gone are not left showing.
                    this.CurrentDirectory = null;
                    this.Children.Clear();
                }
            }
        }

        /// <summary>
        /// Holds information about current directory of current mailbox for this helper class.
        /// </summary>
        public LantavoMailboxObject CurrentDirectory
        {
            get
            {
                return this._currentDirectory;
            }

            private set
            {
                // Setting an equal value raises no event. This holds for every setter below.
                if (this._currentDirectory == value)
                {
                    return;
                }

                this._currentDirectory = value;
                this.OnPropertyChanged(CurrentDirectoryPropertyName);
            }
        }

        /// <summary>
        /// Holds information about the children of the current directory for this helper class.
        /// </summary>
        public ObservableCollection<LantavoMailboxObject> Children
        {
            get
            {
                return this._children;
            }

            private set
            {
                if (this._children == value)
                {
                    return;
                }

                this._children = value;
                this.OnPropertyChanged(ChildrenPropertyName);
            }
        }

        /// <summary>
        /// Flags whether authentication is needed or not in order to login to the mailbox.
        /// </summary>
        public bool AuthenticationNeeded
        {
            get
            {
                return this._authenticationNeeded;
            }

            private set
            {
                if (this._authenticationNeeded == value)
                {
                    return;
                }

                this._authenticationNeeded = value;
                this.OnPropertyChanged(AuthenticationNeededPropertyName);
            }
        }

        /// <summary>
        /// Holds the authentication url.
        /// </summary>
        public Uri AuthenticationUrl
        {
            get
            {
                return this._authenticationUrl;
            }

            set
            {
                if (this._authenticationUrl == value)
                {
                    return;
                }

                this._authenticationUrl = value;
                this.OnPropertyChanged(AuthenticationUrlPropertyName);
            }
        }

        /// <summary>
        /// Holds a value indicating whether children are currently requested.
        /// </summary>
        public bool ChildrenPending
        {
            get
            {
                return this._childrenPending;
            }

            private set
            {
                if (this._childrenPending == value)
                {
                    return;
                }

                this._childrenPending = value;
                this.OnPropertyChanged(ChildrenPendingPropertyName);
            }
        }

        /// <summary>
        /// Holds a value indicating whether the path at the server already exists.
        /// </summary>
        public bool? PathAlreadyExists
        {
            get
            {
                return this._pathAlreadyExists;
            }

            set
            {
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                if (this._pathAlreadyExists == value)
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
                {
                    return;
                }

                // Null, false and true are three states. Going from false to null raises an event,
                // because the lifted == treats null as unequal to false.
                this._pathAlreadyExists = value;
                this.OnPropertyChanged(PathAlreadyExistsPropertyName);
            }
        }

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        public string SuggestedUniqueName
        {
            get
            {
                return this._suggestedUniqueName;
            }

            private set
            {
                // String == compares text, so assigning the same text again raises nothing.
                if (this._suggestedUniqueName == value)
                {
                    return;
                }

                this._suggestedUniqueName = value;
                this.OnPropertyChanged(SuggestedUniqueNamePropertyName);
            }
        }

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        public string OriginalFilePath
        {
            get
            {
                return this._originalFilePath;
            }

            private set
            {
                if (this._originalFilePath == value)
                {
                    return;
                }

                this._originalFilePath = value;
                this.OnPropertyChanged(OriginalFilePathPropertyName);
            }
        }

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        public string NewNamingSchema
        {
            get
            {
                return this._newNamingSchema;
            }

            private set
            {
                if (this._newNamingSchema == value)
                {
                    return;
                }

                this._newNamingSchema = value;
                this.OnPropertyChanged(NewNamingSchemaPropertyName);
            }
        }

        /// <summary>
        /// Holds a new unique name if the original does already exists.
        /// </summary>
        public int NewCounter
        {
            get
            {
                return this._newCounter;
            }

            set
            {
                if (this._newCounter == value)
                {
                    return;
                }

                this._newCounter = value;
                this.OnPropertyChanged(NewCounterPropertyName);
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged.Raise(this, e);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the affected property.
        /// </param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Expands the naming schema to the next string if something changes.
        /// </summary>
        /// <param name="mailboxInfo">
        /// The mailbox info.
        /// </param>
        /// <param name="currentSchema">
        /// The naming schema to expand.
        /// </param>
        /// <param name="incrementCounter">
        /// If set to <c>true</c> and the naming schema should be expanded, the counter for the naming schema of the mailboxInfo will be increased (the mailboxInfo itself will be updated automatically at the server if any change has been done).
        /// </param>
        /// <returns>
        /// The expanded naming schema.
        /// </returns>
        public string ExpandNamingSchema(
            LantavoMailboxInfo mailboxInfo, string currentSchema, bool incrementCounter = true)
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => mailboxInfo));
            }

            // A null, empty or whitespace-only schema is rejected.
            if (string.IsNullOrWhiteSpace(currentSchema))
            {
                throw new ArgumentException("Invalid schema");
            }

            // The mailbox's current counter is used for this expansion. Only the expanded string
            // of the returned pair is used here.
            var newNamingSchemaForPath = LantavoMailboxInfo.ExpandNamingSchema(currentSchema, mailboxInfo.NamingSchemaCounter).Item1;

            // See if something changed...
            if (string.Equals(newNamingSchemaForPath, currentSchema, StringComparison.OrdinalIgnoreCase))
            {
                // Case is ignored, so an expansion that differs only in letter case counts as
                // unchanged and the counter is not touched.
                return currentSchema;
            }

            // With incrementCounter false, the expanded name is returned but the counter and
            // stored entry stay as they are. The next call then expands with the same counter.
            if (incrementCounter)
            {
                // It did...
                mailboxInfo.NamingSchemaCounter++;
                // The change is written back right after the increment. For example, counter 4
                // feeds this expansion, and the saved entry holds 5 for the next one.
                this._mailboxController.AddOrUpdateListEntry(mailboxInfo);
            }

            return newNamingSchemaForPath;
        }
    }
}
