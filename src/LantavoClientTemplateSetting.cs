using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Represents the settings for the creation of template
    /// </summary>
    [DataContract]
    public class LantavoClientTemplateSetting : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Both fields start at their defaults. Only the jobTypes constructor overrides the type,
        /// so the id stays Guid.Empty until set.
        /// </summary>
        private LantavoTemplateType _newJobTemplateType;
        private Guid _newJobTemplateId;

        /// <summary>
        /// The NewJobTemplateType member string
        /// </summary>
        public static readonly string NewJobTemplateTypePropertyName = LantavoNewToolsPortable.GetMemberName((LantavoClientTemplateSetting x) => x.NewJobTemplateType);


        /// <summary>
        /// The NewJobTemplateId member string
        /// </summary>
        public static readonly string NewJobTemplateIdPropertyName = LantavoNewToolsPortable.GetMemberName((LantavoClientTemplateSetting x) => x.NewJobTemplateId);

        #endregion

        /// <summary>
        /// Gets or sets the template type of a new job.
        /// </summary>
        [DataMember]
        public LantavoTemplateType NewJobTemplateType
        {
            get
            {
                return _newJobTemplateType;
            }
            set
            {
                if(_newJobTemplateType != value)
                {
                    _newJobTemplateType = value;
                    OnPropertyChanged(NewJobTemplateTypePropertyName);
                }
            }
        }


        /// <summary>
        /// Gets the id of the job-template with which template of a new job is created
        /// </summary>
        [DataMember]
        public Guid NewJobTemplateId
        {
            get
            {
                return _newJobTemplateId;
            }
            set
            {
                if (_newJobTemplateId != value)
                {
                    _newJobTemplateId = value;
                    OnPropertyChanged(NewJobTemplateIdPropertyName);
                }
            }
        }


        /// <summary>
        /// Gets the LantavoJobTypes for which this setting shall be used
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobTypes { get; private set; }

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoClientTemplateSetting"/> class.
        /// </summary>
        public LantavoClientTemplateSetting(LantavoJobTypes jobTypes)
        {
            // New settings default to the Template type.
            NewJobTemplateType = LantavoTemplateType.Template;
            JobTypes = jobTypes;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoClientTemplateSetting"/> class based on an existing instance.
        /// </summary>
        /// <param name="other">The other instance of this class for initialization.</param>
        public LantavoClientTemplateSetting(LantavoClientTemplateSetting other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // The copy constructor takes all three values, so ValueEquals on the copy returns
            // true.
            NewJobTemplateType = other.NewJobTemplateType;
            NewJobTemplateId = other.NewJobTemplateId;
            JobTypes = other.JobTypes;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Determines whether the specified instance of <see cref="LantavoClientTemplateSetting"/> is equal to this instance on all members.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if the specified instance of <see cref="LantavoClientTemplateSetting" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool ValueEquals(LantavoClientTemplateSetting other)
        {
            // A null argument throws rather than returning false. Callers comparing lists must not
            // contain null entries.
            if (other == null)
                throw new ArgumentNullException("other");

            return (NewJobTemplateType == other.NewJobTemplateType
                    && NewJobTemplateId == other.NewJobTemplateId
                    && JobTypes == other.JobTypes);
        }
        #endregion

        public void UpdateFrom(LantavoClientTemplateSetting other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Only the two template properties notify. JobTypes is replaced silently.
            NewJobTemplateType = other.NewJobTemplateType;
            NewJobTemplateId = other.NewJobTemplateId;
            JobTypes = other.JobTypes;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when property changed.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        /// <summary>
        /// Called when property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
