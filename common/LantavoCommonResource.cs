namespace De.Lantavo.Common
{
    /// <summary>
    /// The shared texts of the common assembly.
    /// </summary>
    public static class LantavoCommonResource
    {
        /// <summary>
        /// {0} is the full name of the type that is not initialized.
        /// </summary>
        public static string SingletonNotInitialized => "The instance of {0} is not initialized.";
    }
}
