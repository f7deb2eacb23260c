/*
 * Runs the built executable under Mono in a fresh temporary folder, used as the working directory,
 * with the registry, APPDATA and ProgramData redirected into it. Each test writes INI files,
 * registry XML or text files there, starts the program, and checks its standard output. That
 * output begins with the mode of the MAPISendMail call and continues with the message fields.
 * Dispose removes the folder with everything the tests wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MAPISendAttachment.Tests
{
    /// <summary>
    /// Starts the built exe under Mono in a folder of its own, with its own INI files, registry,
    /// APPDATA ("user") and ProgramData ("common"), and reads what the MAPI stand-in printed.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random folder; Write
        /// creates it on first use.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates missing parent folders and overwrites an existing file, which the tests use to
        /// change settings between runs.
        /// </summary>
        void Write(string relativePath, string text)
        {
            string path = Path.Combine(dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        string Run()
        {
            // Four levels up from the test output folder, then into the program's Debug build for
            // .NET Framework 4.8.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../src/bin/Debug/net48/MAPISendAttachment.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // MONO_IOMAP=all lets Windows-style paths with backslashes and mixed case resolve on a
            // case-sensitive file system; MONO_REGISTRY_PATH makes Mono's registry read the
            // values.xml files under dir/reg.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = dir + "/reg";
            info.EnvironmentVariables["APPDATA"] = dir + "/user";
            info.EnvironmentVariables["ProgramData"] = dir + "/common";
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe; a non-zero exit fails the test before its output is checked.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void SendEmailDirectChoosesComposeWindowOrSend()
        {
            // Without Send Email Direct the compose window opens; with the value 1 the message is
            // sent directly.
            Write("belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=s\n");
            Assert.StartsWith("MAPISendMail: compose window\n", Run());

            Write("belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=s\nSend Email Direct=1\n");
            Assert.StartsWith("MAPISendMail: send\n", Run());
        }

        [Fact]
        public void MessageKeepsOrderAndStopsAtFirstEmptyKey()
        {
            // Indices 0 and 1 are read and the missing index 2 ends the attachment list, so index
            // 3 never appears; for CC the missing index 1 hides index 2.
            Write("belmebex/res/belmebex.ini", "[Parameters]\n" +
                "Launch=c:\\docs\\main.pdf\n" +
                "Additional Email Attachment 0=/a0.pdf\n" +
                "Additional Email Attachment 1=/a1.pdf\n" +
                "Additional Email Attachment 3=/hidden.pdf\n" +
                "Email Recipient Address=to@example.com\n" +
                "Additional Email Recipient 0=to0@example.com\n" +
                "Additional Email Recipient 1=to1@example.com\n" +
                "Email CC Address=ab\n" +
                "Additional Email CC 0=cc0@example.com\n" +
                "Additional Email CC 2=hidden@example.com\n" +
                "Email BCC Address=bcc@example.com\n" +
                "Additional Email BCC 0=bcc0@example.com\n" +
                "Email Subject=Report\n" +
                "Email Text=See attached.\n");

            // Expected order: additional To entries, additional CC, main then additional BCC, and
            // the main To address last; the main CC value ab is absent. The Launch file is the
            // first attachment, and the body follows a blank line.
            Assert.Equal("MAPISendMail: compose window\n" +
                "To: to0@example.com\nTo: to1@example.com\n" +
                "Cc: cc0@example.com\n" +
                "Bcc: bcc@example.com\nBcc: bcc0@example.com\n" +
                "To: to@example.com\n" +
                "Subject: Report\n" +
                "Attachment: c:\\docs\\main.pdf\nAttachment: /a0.pdf\nAttachment: /a1.pdf\n" +
                "\nSee attached.\n", Run());
        }

        [Fact]
        public void ProfileComesFromRegistryPathOrUserFolder()
        {
            // Under Mono's registry this XML gives the program's LocalMachine key a Path value
            // pointing at dir/machine, so the INI is read from there.
            Write("reg/LocalMachine/software/belmebex/values.xml",
                "<values><value name=\"Path\" type=\"string\">" + dir + "/machine/</value></values>");
            Write("machine/belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=machine\n");
            Write("user/belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=user\n");
            Assert.Contains("Subject: machine\n", Run());

            // User Mode=1 in the machine INI switches to the copy under APPDATA.
            Write("machine/belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=machine\nUser Mode=1\n");
            Assert.Contains("Subject: user\n", Run());

            // User Mode=0 in the user INI switches back, so the user file's setting wins over the
            // machine file's.
            Write("user/belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=user\nUser Mode=0\n");
            Assert.Contains("Subject: machine\n", Run());

            // With no Path value the INI is read relative to the working directory.
            Write("reg/LocalMachine/software/belmebex/values.xml", "<values></values>");
            Write("belmebex/res/belmebex.ini", "[Parameters]\nEmail Subject=default\n");
            Assert.Contains("Subject: default\n", Run());
        }

        [Fact]
        public void EmptyEmailTextTakesEmailTxtFromUserOrDataFolder()
        {
            // Three copies of email.txt let each run show which folder was chosen when Email Text
            // is empty.
            Write("data/belmebex/res/utilities/email.txt", "from data folder");
            Write("common/belmebex/res/utilities/email.txt", "from common folder");
            Write("user/belmebex/res/utilities/email.txt", "from user folder");

            // A Data Folder setting is used ahead of the ProgramData copy.
            Write("belmebex/res/belmebex.ini", "[Parameters]\nData Folder=" + dir + "/data\n");
            Assert.EndsWith("\n\nfrom data folder\n", Run());

            Write("belmebex/res/belmebex.ini", "[Parameters]\n");
            // Without Data Folder or User Mode the ProgramData copy is read.
            Assert.EndsWith("\n\nfrom common folder\n", Run());

            // User Mode=1 moves to the APPDATA copy.
            Write("belmebex/res/belmebex.ini", "[Parameters]\nUser Mode=1\n");
            Assert.EndsWith("\n\nfrom user folder\n", Run());
        }
    }
}
