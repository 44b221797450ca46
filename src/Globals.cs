namespace PubAssist_FTP
{
    /// <summary>
    /// Values shared between the program's windows: the selected profile's folders, the chosen
    /// environment and the upload message.
    /// </summary>
    public static class Globals
    {
        public static string newFtpFilename;
        public static string EnvironmentSelected;
        public static string SelectedProfileSourceFolder;
        public static string SelectedProfileStagingFolder;
        public static string SelectedProfileProdFolder;
        public static string UploadingTo;
    }
}
