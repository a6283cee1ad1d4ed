#region Directives

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;

#endregion

// ReSharper disable once CheckNamespace

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Carries one job info for adds and removes; the constructor decides which side it fills.
    /// </summary>
    public class LantavoJobInfoChangedEventArgs : EventArgs
    {
        public LantavoJobInfoChangedAction Action { get; private set; }
        public Guid JobKey { get; private set; }
        public ILantavoClientJobInfoReadOnly OldJobInfo { get; private set; }
        public ILantavoClientJobInfoReadOnly NewJobInfo { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoJobInfoChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="jobKey"></param>
        /// <param name="jobInfo"></param>
        public LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly jobInfo)
        {
            Action = action;
            JobKey = jobKey;
            // Add leaves OldJobInfo null and Remove leaves NewJobInfo null; any other action puts
            // the same instance on both sides.
            OldJobInfo = action == LantavoJobInfoChangedAction.Add ? null : jobInfo;
            NewJobInfo = action == LantavoJobInfoChangedAction.Remove ? null : jobInfo;
        }
    }

    /// <summary>
    /// Add and Remove use the four-argument constructor; Replace needs the five-argument one that
    /// takes both items.
    /// </summary>
    public class LantavoJobItemChangedEventArgs : EventArgs
    {
        public LantavoJobItemChangedAction Action { get; private set; }
        public Guid JobKey { get; private set; }
        public LantavoJobItem OldJobItem { get; private set; }
        public LantavoJobItem NewJobItem { get; private set; }
        public LantavoJobItemResult Result { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoJobItemChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">Can be <see cref="LantavoJobItemChangedAction.Add"/> or <see cref="LantavoJobItemChangedAction.Remove"/>.</param>
        /// <param name="jobKey"></param>
        /// <param name="jobItem"></param>
        /// <exception cref="ArgumentOutOfRangeException"><em>action</em> has an invalid value.</exception>
        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem jobItem, 
                                          LantavoJobItemResult result)
        {
            // Replace is rejected here because a single item cannot fill both the old and the new
            // side.
            if(action != LantavoJobItemChangedAction.Add && action != LantavoJobItemChangedAction.Remove)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => action));
            }
            Action = action;
            JobKey = jobKey;
            // With Add only NewJobItem is set and with Remove only OldJobItem; the item goes to
            // exactly one side.
            OldJobItem = action == LantavoJobItemChangedAction.Add ? null : jobItem;
            NewJobItem = action == LantavoJobItemChangedAction.Remove ? null : jobItem;
            Result = result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoJobItemChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">Has to be <see cref="LantavoJobItemChangedAction.Replace"/>.</param>
        /// <param name="jobKey"></param>
        /// <param name="oldJobItem"></param>
        /// <param name="newJobItem"></param>
        /// <exception cref="ArgumentOutOfRangeException"><em>action</em> is not <see cref="LantavoJobItemChangedAction.Replace"/>.</exception>
        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem oldJobItem,
                                          LantavoJobItem newJobItem, LantavoJobItemResult result)
        {
            // Only Replace is accepted, so the old and new items are never confused with an add or
            // a remove.
            if(action != LantavoJobItemChangedAction.Replace)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => action));
            }
            Action = action;
            JobKey = jobKey;
            // Neither item is checked for null; the caller decides what each side holds.
            OldJobItem = oldJobItem;
            NewJobItem = newJobItem;
            Result = result;
        }
    }

    public class LantavoLogOnSuccessfulEventArgs : EventArgs
    {
        public IEnumerable<LantavoClaim> Claims { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoLogOnSuccessfulEventArgs" /> class.
        /// </summary>
        /// <param name="claims">The claims.</param>
        public LantavoLogOnSuccessfulEventArgs(IEnumerable<LantavoClaim> claims)
        {
            Claims = claims;
        }
    }

    public class LantavoEmailResultEventArgs : EventArgs
    {
        public Guid Id { get; private set; }
        /// <summary>
        /// Holds the integer passed by the caller without checking it; zero or any other value is
        /// stored as given.
        /// </summary>
        public int SmtpResult { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoEmailResultEventArgs"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="result">The result.</param>
        public LantavoEmailResultEventArgs(Guid id, int result)
        {
            Id = id;
            SmtpResult = result;
        }
    }
}
