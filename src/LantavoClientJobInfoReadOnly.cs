/*
 * String constants holding the PropertyChanged names used for ILantavoClientJobInfoReadOnly
 * members.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public static class LantavoClientJobInfoReadOnly
    {
        /// <summary>
        /// Property names raised by ILantavoClientJobInfoReadOnly implementations.
        /// </summary>
        public const string JobItemPropertyName = "JobItem";

        /// <summary>
        /// Each value equals its interface property's name, so nameof on that member gives the same
        /// string.
        /// </summary>
        public const string IsSubmittablePropertyName = "IsSubmittable";

        public const string ResultPropertyName = "Result";

        public const string TemplateIdPropertyName = "TemplateId";

        public const string WorkingTemplatePropertyName = "WorkingTemplate";
    }
}
