/*
 * Copies the four command-line arguments into the shared Globals fields, then runs the PublishFTP
 * window until it closes.
 */
using System;
using System.Windows.Forms;

namespace PubAssist_FTP
{
    static class Program
    {
        /// <summary>
        /// Arguments: &lt;staging|production&gt; &lt;source folder&gt; &lt;staging folder&gt; &lt;production folder&gt;
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With fewer than four arguments one of these reads throws, before any window opens.
            Globals.EnvironmentSelected = args[0];
            Globals.SelectedProfileSourceFolder = args[1];
            Globals.SelectedProfileStagingFolder = args[2];
            Globals.SelectedProfileProdFolder = args[3];
            Application.Run(new PublishFTP());
        }
    }
}
