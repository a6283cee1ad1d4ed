namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;

    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;

    /// <summary>
    /// The base for all client controllers (sessions).
    /// </summary>
    public abstract class LantavoControllerBase : ILantavoControllerBase, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        #region Constants and Fields

        /// <summary>
        /// Name used in notify property changed events.
        /// </summary>
        public const string IsInitializedPropertyName = "IsInitialized";

        #endregion

        #region Public Events

        /// <summary>
        /// Fires if a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the constructor finalization task.
        /// </summary>
        public Task ConstructorFinalizationTask
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoControllerBase"/> class.
        /// </summary>
        /// <param name="finalizeConstructor"> The finalize constructor. </param>
        protected LantavoControllerBase(bool finalizeConstructor)
        {
            // When true, the controller counts as initialized at once and FinalizeConstructor
            // later returns false without running anything. When false, the task stays null until
            // FinalizeConstructor is called.
            if (finalizeConstructor)
            {
                ConstructorFinalizationTask = LantavoTaskExtensions.CreateCompletedTask();
                IsInitialized = true;
            }
            else
            {
                ConstructorFinalizationTask = null;
                IsInitialized = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Notifies property changed.
        /// </summary>
        /// <param name="e">
        /// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged.Raise(this, e);
        }

        /// <summary>
        /// We use this rather than the CallerMemberName attribute, since we want to maintain compat with
        ///     the Compact Framework.</summary>
        /// <param name="propertyName">
        /// The name of the affected property.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Implemented Interfaces

        #region ILantavoControllerBase

        /// <inheritdoc/>
        protected virtual bool FinalizeConstructor(Func<Task> finalizeAsync)
        {
            // The null task marks that finalization has not started. Only the first call starts
            // it; later calls return false and their delegate is ignored.
            if (ConstructorFinalizationTask == null)
            {
                ConstructorFinalizationTask = Task.Run(async () =>
                    {
                        // A null delegate is allowed; the flag is then set with no extra work.
                        if (finalizeAsync != null)
                        {
                            await finalizeAsync();
                        }

                        // Set visibility flag etc.
                        this.IsInitialized = true;

                        // Raising this complicated event is done by a background task to avoid sync issues
                        // because of reentrant constructors...
                        Task.Run(() =>
                            {
                                // This task is not awaited, so ConstructorFinalizationTask can
                                // complete before handlers hear of the change. IsInitialized is
                                // already true when they run.
                                this.OnPropertyChanged(LantavoControllerBase.IsInitializedPropertyName);
                            }).WaitNot("RaiseIsInitializedPropertyChanged of " + this.GetType().Name);
                    });
                return true;
            }

            return false;
        }

        #endregion

        #region ILantavoDownloadAcceptor

        /// <inheritdoc/>
        public virtual Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            // By default a download is passed to the unhandled path for its category; overrides
            // take it instead.
            return this.GetDownloadPathUnhandled(interactionCategory);
        }

        /// <inheritdoc/>
        public virtual bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            return this.InformDownloadFinishedUnhandled(interactionCategory);
        }
        #endregion

        #endregion
    }
}
