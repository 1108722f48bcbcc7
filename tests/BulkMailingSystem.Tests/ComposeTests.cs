using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MimeKit;
using Xunit;

namespace BulkMailingSystem.Tests
{
    //STARTS THE SMTP STAND-IN OF stubs/ ONCE FOR THE TESTS OF THIS CLASS
    public class SmtpFixture : IDisposable
    {
        public const string Login = "sender@example.com";
        public const string Password = "secret";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public readonly string Maildir = Path.Combine(Path.GetTempPath(), "bms-maildir-" + Guid.NewGuid());
        private readonly Process mObjServer;

        public SmtpFixture()
        {
            ProcessStartInfo lObjInfo = new ProcessStartInfo("/usr/bin/python3",
                "\"" + Root + "/stubs/smtp_server.py\" " + Login + " " + Password + " \"" + Maildir + "\"");
            lObjInfo.UseShellExecute = false;
            lObjInfo.RedirectStandardOutput = true;
            mObjServer = Process.Start(lObjInfo);
            mObjServer.StandardOutput.ReadLine(); //"listening ..."
        }

        private static string FindRoot(string isDir)
        {
            return Directory.Exists(Path.Combine(isDir, "stubs")) ? isDir : FindRoot(Path.GetDirectoryName(isDir.TrimEnd('/')));
        }

        public void Dispose()
        {
            mObjServer.Kill();
        }
    }

    public class ComposeTests : IClassFixture<SmtpFixture>, IDisposable
    {
        private readonly SmtpFixture mSmtp;
        private readonly string gsPath = Path.Combine(Path.GetTempPath(), "bms-" + Guid.NewGuid());
        private readonly List<string> mLstBoxes = new List<string>();
        private readonly Timer mObjBoxTimer = new Timer();

        public ComposeTests(SmtpFixture iSmtp)
        {
            mSmtp = iSmtp;
            Directory.CreateDirectory(gsPath);
            frmlogin.gsInitPath = gsPath;
            foreach (string lsFile in Directory.GetFiles(Path.Combine(mSmtp.Maildir, "new")))
            {
                File.Delete(lsFile);
            }
            //CLOSES EVERY MESSAGE BOX, ON ANY THREAD, AND KEEPS ITS TEXT
            mObjBoxTimer.Interval = 50;
            mObjBoxTimer.Tick += delegate
            {
                foreach (Form lObjBox in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (lObjBox.GetType().Name == "MessageBoxForm" && lObjBox.Visible)
                    {
                        mLstBoxes.Add((string)lObjBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lObjBox));
                        lObjBox.Invoke(new MethodInvoker(lObjBox.Close));
                    }
                }
            };
            mObjBoxTimer.Start();
        }

        public void Dispose()
        {
            mObjBoxTimer.Dispose();
            foreach (Form lObjForm in Application.OpenForms.Cast<Form>().ToArray())
            {
                lObjForm.Dispose();
            }
            Environment.CurrentDirectory = SmtpFixture.Root;
        }

        #region Helpers
        private static T Ctl<T>(Form iObjForm, string isName) where T : Control
        {
            return (T)iObjForm.Controls.Find(isName, true)[0];
        }

        private static frmCompose OpenCompose()
        {
            HomePage lObjHome = new HomePage();
            lObjHome.Show();
            Ctl<Button>(lObjHome, "btnCompose").PerformClick();
            return Application.OpenForms.OfType<frmCompose>().Last();
        }

        //RUNS iAct ON THE DIALOG THAT iObjOpener SHOWS MODALLY
        private static void OnDialog<T>(Button iObjOpener, Action<T> iAct) where T : Form
        {
            Timer lObjTimer = new Timer();
            lObjTimer.Interval = 50;
            lObjTimer.Tick += delegate
            {
                T lObjDialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (lObjDialog != null)
                {
                    lObjTimer.Dispose();
                    iAct(lObjDialog);
                }
            };
            lObjTimer.Start();
            iObjOpener.PerformClick();
        }

        private static void SaveSettings(frmCompose iObjCompose, string isPassword)
        {
            OnDialog<Email_Setting>(Ctl<Button>(iObjCompose, "btnEmailAuthentication"), d =>
            {
                Ctl<TextBox>(d, "txtEmailID").Text = SmtpFixture.Login;
                Ctl<TextBox>(d, "txtPassword").Text = isPassword;
                Ctl<TextBox>(d, "txtSmtpHost").Text = "localhost";
                Ctl<Button>(d, "btnSave").PerformClick();
            });
        }

        private void PumpUntil(Func<bool> iDone)
        {
            Stopwatch lObjWatch = Stopwatch.StartNew();
            while (!iDone())
            {
                Assert.True(lObjWatch.Elapsed.TotalSeconds < 60, "timed out; message boxes: " + string.Join(" | ", mLstBoxes));
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        //SENDS, THEN WAITS FOR THE MESSAGE THAT ENDS THE RUN
        private void Send(frmCompose iObjCompose, string isLastBox = "All mails processed.")
        {
            Ctl<Button>(iObjCompose, "btnSend").PerformClick();
            PumpUntil(() => mLstBoxes.Contains(isLastBox));
        }

        private List<MimeMessage> Received()
        {
            return Directory.GetFiles(Path.Combine(mSmtp.Maildir, "new")).Select(f => MimeMessage.Load(f)).OrderBy(m => m.To.ToString()).ToList();
        }

        private string Log(string isName)
        {
            return File.ReadAllText(Path.Combine(gsPath, isName));
        }
        #endregion //Helpers

        [Fact]
        public void ComposeButtonOpensComposeWindowAndCancelClosesIt()
        {
            frmCompose lObjCompose = OpenCompose();
            Assert.Equal("BMS-Compose Mail", lObjCompose.Text);
            Assert.True(lObjCompose.Visible);
            Ctl<Button>(lObjCompose, "btnCancel").PerformClick();
            Assert.True(lObjCompose.IsDisposed);
        }
    }
}
