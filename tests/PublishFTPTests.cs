/*
 * Exercises PublishFTP three ways: prefix stripping, the completion sound chosen by the Sound
 * setting, and whole publish runs against a local Python server on port 990. Each run launches the
 * built program under mono and polls the server's folder. Finally blocks kill every process, so a
 * failed assertion leaves nothing running. Helpers poll for about a minute and drive the window
 * with xdotool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PubAssist_FTP;
using PubAssist_FTP.Properties;
using Xunit;

public class PublishFTPTests
{
    [Fact]
    public void StripStartStringDropsThePrefixOrReturnsTheEarlierName()
    {
        Assert.Equal("index.html", PublishFTP.StripStartString("FtpTrial-index.html"));
        // Without the prefix the call gives back the previous call's result, index.html, not its
        // own argument.
        Assert.Equal("index.html", PublishFTP.StripStartString("about.html"));
    }

    [Fact]
    public void PlayCompletionSoundPlaysTheSoundThatTheSettingChooses()
    {
        // ALSA's file plugin writes what is played to a file once the player's device is
        // finalized. The player lives in its own domain, whose unloading finalizes it: a garbage
        // collection may not, as the thread pool's stack can still point at it. Mono plays whole
        // periods of 1000 bytes here, and each sound's data is a multiple of that of its own length.
        string dir = NewFolder(), played = Path.Combine(dir, "played.raw");
        // Routes the default ALSA device to a null sink and records the raw played bytes into
        // played, which the assertion measures.
        File.WriteAllText(Path.Combine(dir, "asound.conf"),
            "pcm.!default { type file; slave.pcm { type null }; file \"" + played + "\"; format raw }");
        Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", Path.Combine(dir, "asound.conf"));
        Stream[] sounds = { Resources.snd_ding, Resources.snd_done, Resources.snd_musicbox, Resources.snd_twotone };
        for (int sound = 0; sound < sounds.Length; sound++)
        {
            AppDomain domain = AppDomain.CreateDomain("sound", null, AppDomain.CurrentDomain.SetupInformation);
            // Domain data carries the sound index, since DoCallBack takes a method with no
            // arguments.
            domain.SetData("sound", sound);
            domain.DoCallBack(PlayCompletionSoundInThisDomain);
            AppDomain.Unload(domain);
            // Expects the resource's length less 44 bytes; when nothing played, the missing file
            // counts as 0 bytes.
            Assert.Equal(sounds[sound].Length - 44, File.Exists(played) ? new FileInfo(played).Length : 0);
            File.Delete(played);
        }
    }

    private static void PlayCompletionSoundInThisDomain()
    {
        Settings.Default.Sound = (int)AppDomain.CurrentDomain.GetData("sound");
        new PublishFTP().PlayCompletionSound();
        // Keeps the domain alive for a second before the caller unloads it.
        Thread.Sleep(1000);
    }

    [Fact]
    public void PublishPutsTheSourceFolderUnderTheChosenFolderOnlyWithCorrectedNames()
    {
        string root = NewFolder(), source = NewFolder();
        File.WriteAllText(Path.Combine(source, "FtpTrial-index.html"), "home");
        File.WriteAllText(Path.Combine(source, "about.html"), "about");
        Directory.CreateDirectory(Path.Combine(source, "css"));
        File.WriteAllText(Path.Combine(source, "css", "FtpTrial-site.css"), "body {}");
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the test binaries' folder to the first ancestor holding a stubs folder,
        // where the server script lives.
        while (!Directory.Exists(Path.Combine(repo, "stubs")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        Process server = Process.Start("/usr/bin/python3", '"' + Path.Combine(repo, "stubs", "cmsftp_server.py") + "\" \"" + root + '"');
        try
        {
            // Polls every 200 ms, up to 300 times, until the server accepts a connection on port
            // 990.
            Assert.True(WaitFor(() => { try { new TcpClient("127.0.0.1", 990).Close(); return true; } catch (SocketException) { return false; } }, 200));
            // The third run publishes into an existing folder, and closes the window while its
            // 100 more files upload.
            foreach (string[] run in new[] { new[] { "staging", "stage1", "prod1" }, new[] { "production", "stage2", "prod2" }, new[] { "staging", "stage1", "prod3" } })
            {
                bool third = run[2] == "prod3";
                File.WriteAllText(Path.Combine(source, "about.html"), "about " + run[2]);
                for (int i = 0; third && i < 100; i++)
                {
                    File.WriteAllText(Path.Combine(source, "FtpTrial-" + i + ".txt"), i.ToString());
                }
                // The production run, for example, gives chosen root/prod2 and other root/stage2.
                string chosen = Path.Combine(root, run[0] == "staging" ? run[1] : run[2]);
                string other = Path.Combine(root, run[0] == "staging" ? run[2] : run[1]);
                // Arguments follow Main's order: environment, source folder, staging folder,
                // production folder.
                Process app = Process.Start("mono", '"' + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PubAssist_FTP.exe") + "\" " + run[0] + " \"" + source + "\" " + run[1] + " " + run[2]);
                try
                {
                    if (third)
                    {
                        // The window's Close button lies at 450,168 in it.
                        Assert.Equal(0, XDoTool("search --sync --onlyvisible --name \"Publish to FTP\" sleep 0.5 mousemove --window %1 450 168 sleep 0.5"));
                        Assert.Equal(0, XDoTool("click 1"));
                        // xdotool search exits with 1 once no visible window carries the title, so
                        // this waits for the window to close.
                        Assert.True(WaitFor(() => XDoTool("search --onlyvisible --name \"Publish to FTP\"") == 1, 200));
                    }
                    // Polls every 500 ms, up to 120 times; no prefixed name may remain, and the
                    // third run also needs the last extra file.
                    Assert.True(WaitFor(() => Read(chosen, "index.html") == "home" && Read(chosen, "about.html") == "about " + run[2]
                        && Read(chosen, "css/site.css") == "body {}" && !File.Exists(Path.Combine(chosen, "FtpTrial-index.html"))
                        && (!third || Read(chosen, "99.txt") == "99" && Directory.GetFiles(chosen, "FtpTrial-*").Length == 0), 500), run[0]);
                    Assert.False(Directory.Exists(other), run[0]);
                }
                finally
                {
                    // Runs even when an assertion fails; WaitForExit keeps the next run from
                    // overlapping this one.
                    app.Kill();
                    app.WaitForExit();
                }
            }
        }
        finally
        {
            server.Kill();
        }
    }

    private static int XDoTool(string arguments)
    {
        Process xdotool = Process.Start("xdotool", arguments);
        xdotool.WaitForExit();
        return xdotool.ExitCode;
    }

    private static string Read(string folder, string name)
    {
        string path = Path.Combine(folder, name);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    private static bool WaitFor(Func<bool> condition, int pauseMilliseconds)
    {
        // Pauses before each check and spends at most about sixty seconds: 60000 / 200 gives 300
        // tries.
        for (int tries = 0; tries < 60000 / pauseMilliseconds; tries++)
        {
            Thread.Sleep(pauseMilliseconds);
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    private static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }
}
