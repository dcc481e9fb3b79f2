namespace SharedLibs.SoftwareUpdater.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SharedLibs.SoftwareUpdater.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string CantDownloadUpdateMessage => ResourceManager.GetString("CantDownloadUpdateMessage");
        
        internal static string CantExtractMessage => ResourceManager.GetString("CantExtractMessage");
        
        internal static string CantFindMSIFileMessage => ResourceManager.GetString("CantFindMSIFileMessage");
        
        internal static string CantOpenLinkMeessage => ResourceManager.GetString("CantOpenLinkMeessage");
        
        internal static string DownloadCompletedMessage => ResourceManager.GetString("DownloadCompletedMessage");
        
        internal static string DownloadFailureMessage => ResourceManager.GetString("DownloadFailureMessage");
        
        internal static string DownloadProgressMessage => ResourceManager.GetString("DownloadProgressMessage");
        
        /// <summary>
        ///   Looks up a localized string similar to {0} %. {0} is the percentage downloaded.
        /// </summary>
        internal static string DownloadProgressPercentage => ResourceManager.GetString("DownloadProgressPercentage");
        
        internal static string ProgramName => ResourceManager.GetString("ProgramName");
        
        internal static string UpdateCancelledByUserMessage => ResourceManager.GetString("UpdateCancelledByUserMessage");
        
        internal static string UpdateCompleteMessage => ResourceManager.GetString("UpdateCompleteMessage");
        
        /// <summary>
        ///   Looks up a localized string similar to The update failed with code {0}. {0} is the installer's exit code.
        /// </summary>
        internal static string UpdateFailedMessage => ResourceManager.GetString("UpdateFailedMessage");
    }
}
