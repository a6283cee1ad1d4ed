using System;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The result of a test e-mail: 0 when it was sent, else the SMTP status code of the failure.
    /// </summary>
    public class LantavoEmailResultEventArgs : EventArgs
    {
        public LantavoEmailResultEventArgs(Guid id, int smtpResult)
        {
            Id = id;
            SmtpResult = smtpResult;
        }

        public Guid Id { get; }

        public int SmtpResult { get; }
    }
}
