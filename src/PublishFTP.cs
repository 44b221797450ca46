/*
 * Uploads a profile's local source folder over SSL FTP to its staging or production remote folder,
 * then renames remote files that begin with "FtpTrial-" and signals completion. The Load handler
 * lists the local files and starts a worker thread, which connects, creates the remote folder if
 * needed, uploads, and logs timings. The worker then calls CorrectFilenames and
 * PlayCompletionSound. Log and Ftp_Progress carry updates from that thread to the UI thread
 * through BeginInvoke. The code shares the environment, the folders, the destination message and
 * the stripped filename through Globals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;
using Limilabs.FTP.Client;

namespace PubAssist_FTP
{
    /// <summary>
    /// Form that runs one publish each time it loads and shows progress in listBox1 and
    /// progressBar1.
    /// </summary>
    public class PublishFTP : Form
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private ListBox listBox1;
        private ProgressBar progressBar1;
        private Button button1;
        private ListBox listSourceFiles;
        private Label lblSourceFolder;

        public PublishFTP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "FtpTrial-" is nine characters, so "FtpTrial-index.html" becomes "index.html". The
        /// result is stored in Globals.newFtpFilename, where CorrectFilenames reads it, and is also
        /// returned.
        /// </summary>
        public static string StripStartString(string item)
        {

            if (item.Trim().StartsWith("FtpTrial-"))
            {
                //Check the beginning of the current malformed filename
                //and remove the first 9 characters.
                Globals.newFtpFilename = item.Remove(0, 9);

            }
            return Globals.newFtpFilename;
        }

        public void Abort()
        {
        }

        /// <summary>
        /// Settings.Default.Sound picks one of four embedded sounds, numbered 0 to 3.
        /// SoundPlayer.Play does not block the calling thread.
        /// </summary>
        public void PlayCompletionSound()
        {
            Stream soundFile = null;
            if (Properties.Settings.Default.Sound == 0)
            {
                soundFile = Properties.Resources.snd_ding;
            }
            if (Properties.Settings.Default.Sound == 1)
            {
                soundFile = Properties.Resources.snd_done;
            }
            if (Properties.Settings.Default.Sound == 2)
            {
                soundFile = Properties.Resources.snd_musicbox;
            }
            if (Properties.Settings.Default.Sound == 3)
            {
                soundFile = Properties.Resources.snd_twotone;
            }
            System.Media.SoundPlayer player = new System.Media.SoundPlayer(soundFile);
            player.Play();

        }

        /// <summary>
        /// //NOT USED - For testing only.
        /// </summary>
        static void DirSearch(string sDir)
        {
            // Prints the files of each subfolder at every depth, but not the files directly in
            // sDir. An exception anywhere ends the walk at that level and prints only its message.
            try
            {
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    foreach (string f in Directory.GetFiles(d))
                    {
                        Console.WriteLine(f);
                    }
                    DirSearch(d);
                }

            }
            catch (System.Exception excpt)
            {
                Console.WriteLine(excpt.Message);
            }
        }

        /// <summary>
        /// Both captions close the form. The Load handler sets the caption to "Close".
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {

            if (button1.Text == "Cancel")
            {
                Close();
            }

            if (button1.Text == "Close")
            {
                Close();
            }
        }

        /// <summary>
        /// Opens a second connection of its own and runs after the upload connection has closed.
        /// For a match it strips the prefix, then renames in place; e.g. remotePath
        /// "/site/css/FtpTrial-a.css" with name "FtpTrial-a.css" (14 characters) keeps "/site/css/"
        /// and renames the file to "/site/css/a.css".
        /// </summary>
        private void CorrectFilenames()
        {

            Log("Correcting filenames...");

            using (Ftp ftp = new Ftp())
            {
                ftp.ConnectSSL("cmsftp.example");
                ftp.Login("<PRODUCTION_USER>", "<PRODUCTION_PASSWORD>");
                // If EnvironmentSelected is neither value, the search runs in the folder the login
                // lands in.
                if (Globals.EnvironmentSelected == "staging")
                {
                    ftp.ChangeFolder(Globals.SelectedProfileStagingFolder);
                }
                if (Globals.EnvironmentSelected == "production")
                {
                    ftp.ChangeFolder(Globals.SelectedProfileProdFolder);
                }

                var searchOptions = new RemoteSearchOptions();

                foreach (var item in ftp.Search(searchOptions))
                {
                    string remotePath = item.GetRemotePath(); //Get path & filename
                    string name = item.FtpItem.Name; //Item Name (without path)

                    if (name.StartsWith("FtpTrial-"))
                    {
                        StripStartString(name);
                        // Rename reads the stripped name from Globals.newFtpFilename, so
                        // StripStartString must run first; its return value is not used here.
                        // The item may lie in a subfolder, so both names keep its path.
                        ftp.Rename(remotePath, remotePath.Remove(remotePath.Length - name.Length) + Globals.newFtpFilename);
                    }
                }
                ftp.Close();
                // This runs on the upload thread, so the message box has no owner form.
                MessageBox.Show("Filenames have been corrected.", "PubAssist FTP", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// ProgressEventArgs.Percentage is truncated to int, so 99.7 shows as 99.
        /// </summary>
        private void Ftp_Progress(object sender, ProgressEventArgs e)
        {
            // Progress is raised on the upload thread, and controls may only be touched on the UI
            // thread, so the update is queued with BeginInvoke. Once the form is closed,
            // BeginInvoke throws; the update is dropped so the upload goes on.
            try
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = (int)e.Percentage;
                }));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Log(string entry)
        {
            // BeginInvoke lets the upload thread log without blocking. Entries are queued and
            // appear in the order they were posted. Once the form is closed, BeginInvoke throws;
            // the entry is dropped so the upload goes on.
            try
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    listBox1.Items.Add(entry);
                }));
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Fills the local file list and sets up the form on the UI thread, then hands every
        /// network step to a worker thread so the window stays responsive.
        /// </summary>
        private void PublishFTP_Load(object sender, EventArgs e)
        {

            lblSourceFolder.Text = Globals.SelectedProfileSourceFolder;

            // Lists files at every depth. GetFiles throws if the folder is missing, and in that
            // case no upload starts.
            string[] files = System.IO.Directory.GetFiles(Globals.SelectedProfileSourceFolder, "*", System.IO.SearchOption.AllDirectories);
            foreach (string item in files)
            {
                listSourceFiles.Items.Add(item);
            }
            // Turns on the FTP library's own logging.
            Limilabs.FTP.Log.Enabled = true;
            Text = "Publish to FTP";
            Icon = Properties.Resources.PubAssistFTP_icon;
            BackColor = Color.LightSteelBlue;
            CenterToParent();

            button1.Text = "Close";

            //Do a count of the total number of files
            int fCount = System.IO.Directory.GetFiles(Globals.SelectedProfileSourceFolder, "*", System.IO.SearchOption.AllDirectories).Length;


            //Set the upload destination message for the Staging or Prod folder
            if (Globals.EnvironmentSelected == "staging")
            {
                Globals.UploadingTo = "Uploading files to: " + Globals.SelectedProfileStagingFolder;
            }

            if (Globals.EnvironmentSelected == "production")
            {
                Globals.UploadingTo = "Uploading files to: " + Globals.SelectedProfileProdFolder;
            }

            // A Thread is a foreground thread by default, so it keeps the process running after
            // the form closes until the upload ends.
            var uploadThread = new System.Threading.Thread(() =>
            {
                try
                {
                    using (Ftp ftp = new Ftp())
                    {

                        Log(Globals.UploadingTo + Environment.NewLine);
                        Log("");
                        Log("Number of files to process: " + fCount.ToString());
                        Log("");

                        if (Globals.EnvironmentSelected == "staging")
                        {
                            // The handler is attached before connecting, so every transfer in
                            // UploadFiles reports progress.
                            ftp.Progress += new EventHandler<ProgressEventArgs>(Ftp_Progress);
                            ftp.ConnectSSL("cmsftp.example");
                            Log("Connected. Logging in...");
                            ftp.Login("<STAGING_USER>", "<STAGING_PASSWORD>");

                            //Get starting time of process
                            DateTime startTime = System.DateTime.Now;
                            Log("Process started: " + startTime);

                            //Setup LocalSearchOptions
                            var searchOptions = new LocalSearchOptions("*.*", true);

                            //Create folder on FTP, unless an earlier publish made it
                            if (!ftp.FolderExists(Globals.SelectedProfileStagingFolder))
                            {
                                ftp.CreateFolder(Globals.SelectedProfileStagingFolder);
                            }

                            //Do upload
                            ftp.UploadFiles(Globals.SelectedProfileStagingFolder, Globals.SelectedProfileSourceFolder, searchOptions);

                            //Get ending time of process
                            DateTime endTime = System.DateTime.Now;
                            Log("Process complete: " + endTime);

                            //Calculate elapsed time
                            TimeSpan diff = endTime.Subtract(startTime);
                            // Minutes counts whole minutes, hours included. Seconds are not
                            // padded, so 65 seconds logs as "1:5".
                            Log("Time for completion (min:sec): " + (int)diff.TotalMinutes + ":" + diff.Seconds);

                        }
                        //PROD
                        else if (Globals.EnvironmentSelected == "production")
                        {
                            // Same steps as the staging branch, but with the production folder and
                            // login.
                            ftp.Progress += new EventHandler<ProgressEventArgs>(Ftp_Progress);
                            ftp.ConnectSSL("cmsftp.example");
                            Log("Connected. Logging in...");
                            ftp.Login("<PRODUCTION_USER>", "<PRODUCTION_PASSWORD>");

                            //Get starting time of process
                            DateTime startTime = System.DateTime.Now;
                            Log("Process started: " + startTime);

                            //Setup LocalSearchOptions
                            var searchOptions = new LocalSearchOptions("*.*", true);

                            //Create folder on FTP, unless an earlier publish made it
                            if (!ftp.FolderExists(Globals.SelectedProfileProdFolder))
                            {
                                ftp.CreateFolder(Globals.SelectedProfileProdFolder);
                            }

                            //Do upload
                            ftp.UploadFiles(Globals.SelectedProfileProdFolder, Globals.SelectedProfileSourceFolder, searchOptions);

                            //Get ending time of process
                            DateTime endTime = System.DateTime.Now;
                            Log("Process complete: " + endTime);

                            //Calculate elapsed time
                            TimeSpan diff = endTime.Subtract(startTime);
                            Log("Time for completion (min:sec): " + (int)diff.TotalMinutes + ":" + diff.Seconds);

                        }

                        // The upload session is closed before CorrectFilenames opens its own. The
                        // sound and the final message come only after the renames finish.
                        ftp.Close();
                        CorrectFilenames();
                        PlayCompletionSound();

                        MessageBox.Show("Your files have been published.", "PubAssist FTP", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    }
                }
                catch (Exception ex)
                {
                    // Any failure in connecting, uploading or renaming ends the thread here with
                    // the full exception text. The sound and the success message are then skipped.
                    MessageBox.Show(ex.ToString());
                }

            });
            // Starts the worker and returns at once, so Load finishes before any upload begins.
            uploadThread.Start();
        }

        /// <summary>
        /// components stays null in InitializeComponent here, so only base.Dispose does the work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ClientSize is 435 wide, so listSourceFiles (x = 482) and lblSourceFolder (x = 479) lie
        /// beyond the visible area unless the form is widened. pictureBox1 starts at -10, -10, so
        /// its top and left edges are clipped.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.listSourceFiles = new System.Windows.Forms.ListBox();
            this.lblSourceFolder = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PubAssist_FTP.Properties.Resources.PubAssistFTP_icon_128;
            this.pictureBox1.Location = new System.Drawing.Point(-10, -10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new System.Drawing.Point(69, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(352, 121);
            this.listBox1.TabIndex = 1;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(69, 145);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(271, 25);
            this.progressBar1.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(346, 145);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 25);
            this.button1.TabIndex = 3;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // listSourceFiles
            // 
            this.listSourceFiles.FormattingEnabled = true;
            this.listSourceFiles.Location = new System.Drawing.Point(482, 40);
            this.listSourceFiles.Name = "listSourceFiles";
            this.listSourceFiles.Size = new System.Drawing.Size(429, 212);
            this.listSourceFiles.TabIndex = 5;
            // 
            // lblSourceFolder
            // 
            this.lblSourceFolder.AutoSize = true;
            this.lblSourceFolder.Location = new System.Drawing.Point(479, 13);
            this.lblSourceFolder.Name = "lblSourceFolder";
            this.lblSourceFolder.Size = new System.Drawing.Size(35, 13);
            this.lblSourceFolder.TabIndex = 6;
            this.lblSourceFolder.Text = "label1";
            // 
            // PublishFTP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 187);
            this.Controls.Add(this.lblSourceFolder);
            this.Controls.Add(this.listSourceFiles);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "PublishFTP";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PublishFTP";
            this.Load += new System.EventHandler(this.PublishFTP_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
