/*
 * DRIVES THE REAL FORMS FROM END TO END. EACH TEST OPENS frmCompose THROUGH THE HOME PAGE BUTTON,
 * FILLS CONTROLS FOUND BY NAME AND CLICKS BUTTONS. IT THEN CHECKS THE MAIL FILES THAT A LOCAL SMTP
 * SERVER PROCESS WROTE, THE LOG FILES AND THE FORM'S COUNTERS. SmtpFixture STARTS THAT SERVER ONCE
 * FOR THE CLASS. EACH ComposeTests INSTANCE POINTS frmlogin.gsInitPath AT A FRESH TEMP FOLDER AND
 * EMPTIES THE MAIL FOLDER. MODAL DIALOGS AND MESSAGE BOXES BLOCK THE CLICK THAT OPENS THEM, SO
 * TIMERS ON THE MESSAGE LOOP ACT ON THEM WHILE THAT CLICK WAITS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;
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
            // THE SERVER GETS THE LOGIN, THE PASSWORD AND THE MAIL FOLDER AS ARGUMENTS. THE PATHS
            // ARE QUOTED SO THAT SPACES IN THEM SURVIVE.
            ProcessStartInfo lObjInfo = new ProcessStartInfo("/usr/bin/python3",
                "\"" + Root + "/stubs/smtp_server.py\" " + Login + " " + Password + " \"" + Maildir + "\"");
            lObjInfo.UseShellExecute = false;
            lObjInfo.RedirectStandardOutput = true;
            mObjServer = Process.Start(lObjInfo);
            // BLOCKS UNTIL THE SERVER PRINTS ITS FIRST LINE, SO NO TEST CONNECTS BEFORE THAT.
            mObjServer.StandardOutput.ReadLine(); //"listening ..."
        }

        private static string FindRoot(string isDir)
        {
            // WALKS UP FROM THE TEST BINARIES' FOLDER TO THE FIRST FOLDER THAT CONTAINS stubs.
            return Directory.Exists(Path.Combine(isDir, "stubs")) ? isDir : FindRoot(Path.GetDirectoryName(isDir.TrimEnd('/')));
        }

        public void Dispose()
        {
            mObjServer.Kill();
        }
    }

    public class ComposeTests : IClassFixture<SmtpFixture>, IDisposable
    {
        private static readonly string Data = Path.Combine(SmtpFixture.Root, "tests/BulkMailingSystem.Tests/data");
        private readonly SmtpFixture mSmtp;
        private readonly string gsPath = Path.Combine(Path.GetTempPath(), "bms-" + Guid.NewGuid());
        private readonly List<string> mLstBoxes = new List<string>();
        private readonly Timer mObjBoxTimer = new Timer();

        public ComposeTests(SmtpFixture iSmtp)
        {
            mSmtp = iSmtp;
            Directory.CreateDirectory(gsPath);
            frmlogin.gsInitPath = gsPath;
            // Received READS THIS FOLDER. THE SERVER IS SHARED BY ALL THE TESTS, SO CLEARING THE
            // FOLDER KEEPS OUT MAILS FROM EARLIER TESTS.
            foreach (string lsFile in Directory.GetFiles(Path.Combine(mSmtp.Maildir, "new")))
            {
                File.Delete(lsFile);
            }
            //CLOSES EVERY MESSAGE BOX, ON ANY THREAD, AND KEEPS ITS TEXT
            mObjBoxTimer.Interval = 50;
            // A WinForms Timer TICKS ON THIS THREAD'S MESSAGE LOOP, SO IT ALSO FIRES WHILE A
            // MESSAGE BOX RUNS ITS OWN LOOP. THE TYPE NAME AND THE FIELD msgbox_text ARE LOOKED UP
            // BY NAME. IF THEY DO NOT MATCH, NO BOX IS RECORDED AND Send FAILS ITS TIMEOUT.
            mObjBoxTimer.Tick += delegate
            {
                // ToArray TAKES A COPY FIRST, BECAUSE CLOSING A BOX CHANGES OpenForms.
                foreach (Form lObjBox in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (lObjBox.GetType().Name == "MessageBoxForm" && lObjBox.Visible)
                    {
                        mLstBoxes.Add((string)lObjBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lObjBox));
                        // Invoke RUNS Close ON THE THREAD THAT OWNS THE BOX, WHICH CAN BE THE
                        // SENDING THREAD.
                        lObjBox.Invoke(new MethodInvoker(lObjBox.Close));
                    }
                }
            };
            mObjBoxTimer.Start();
        }

        public void Dispose()
        {
            mObjBoxTimer.Dispose();
            // DISPOSES EVERY FORM STILL OPEN, SO THE NEXT TEST'S OpenForms LOOKUPS FIND ONLY ITS
            // OWN FORMS.
            foreach (Form lObjForm in Application.OpenForms.Cast<Form>().ToArray())
            {
                lObjForm.Dispose();
            }
        }

        #region Helpers
        private static T Ctl<T>(Form iObjForm, string isName) where T : Control
        {
            // SEARCHES NESTED CONTROLS TOO. AN UNKNOWN NAME THROWS IndexOutOfRangeException, AND A
            // WRONG T THROWS InvalidCastException.
            return (T)iObjForm.Controls.Find(isName, true)[0];
        }

        private static frmCompose OpenCompose()
        {
            HomePage lObjHome = new HomePage();
            lObjHome.Show();
            Ctl<Button>(lObjHome, "btnCompose").PerformClick();
            // Last PICKS THE NEWEST WINDOW WHEN AN OLDER ONE IS STILL OPEN.
            return Application.OpenForms.OfType<frmCompose>().Last();
        }

        //RUNS iAct ON THE DIALOG THAT iObjOpener SHOWS MODALLY
        private static void OnDialog<T>(Button iObjOpener, Action<T> iAct) where T : Form
        {
            // THE TIMER STARTS BEFORE THE CLICK BECAUSE THE CLICK DOES NOT RETURN UNTIL iAct
            // CLOSES THE DIALOG. THE TIMER DISPOSES ITSELF BEFORE CALLING iAct, SO iAct RUNS ONLY
            // ONCE.
            Timer lObjTimer = new Timer();
            lObjTimer.Interval = 50;
            lObjTimer.Tick += delegate
            {
                // THE Visible TEST SKIPS A FORM OF TYPE T THAT EXISTS BUT IS NOT SHOWN.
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
            // A SUCCESSFUL SAVE CLOSES THE DIALOG, AND THAT LETS THE OPENING CLICK RETURN.
            OnDialog<Email_Setting>(Ctl<Button>(iObjCompose, "btnEmailAuthentication"), d =>
            {
                Ctl<TextBox>(d, "txtEmailID").Text = SmtpFixture.Login;
                Ctl<TextBox>(d, "txtPassword").Text = isPassword;
                Ctl<TextBox>(d, "txtSmtpHost").Text = "localhost";
                Ctl<Button>(d, "btnSave").PerformClick();
            });
        }

        //SENDS, THEN WAITS FOR THE MESSAGE THAT ENDS THE RUN
        private void Send(frmCompose iObjCompose, string isLastBox = "All mails processed.")
        {
            // CLEARED FIRST, SO THE CLOSING MESSAGE OF AN EARLIER RUN CANNOT END THIS WAIT.
            mLstBoxes.Clear();
            Ctl<Button>(iObjCompose, "btnSend").PerformClick();
            Stopwatch lObjWatch = Stopwatch.StartNew();
            // ONLY A BOX WITH EXACTLY isLastBox ENDS THE WAIT. OTHER BOXES STAY IN mLstBoxes FOR
            // THE ASSERTS, AND THE WAIT FAILS AFTER 60 SECONDS.
            while (!mLstBoxes.Contains(isLastBox))
            {
                Assert.True(lObjWatch.Elapsed.TotalSeconds < 60, "timed out; message boxes: " + string.Join(" | ", mLstBoxes));
                Application.DoEvents(); //THE SENDING THREAD INVOKES ONTO THIS ONE
                System.Threading.Thread.Sleep(10);
            }
        }

        private List<MimeMessage> Received()
        {
            // SORTED BY THE To HEADER SO THE ORDER DOES NOT DEPEND ON ARRIVAL. INDEX 0 IS THE
            // ALPHABETICALLY FIRST RECIPIENT, AND THE WORKBOOK TESTS PAIR MAILS WITH ROWS BY THIS
            // ORDER.
            return Directory.GetFiles(Path.Combine(mSmtp.Maildir, "new")).Select(f => MimeMessage.Load(f)).OrderBy(m => m.To.ToString()).ToList();
        }

        private static string Text(MimePart iObjPart)
        {
            MemoryStream lObjMS = new MemoryStream();
            // DecodeTo UNDOES THE TRANSFER ENCODING, SO THE RESULT IS THE FILE'S OWN TEXT.
            iObjPart.Content.DecodeTo(lObjMS);
            return Encoding.ASCII.GetString(lObjMS.ToArray());
        }

        //SELECT: LOADS THE TEST WORKBOOK, PICKS ITS SHEET "Mails", THEN iAct CHOOSES THE COLUMNS
        private static void SelectSheet(frmCompose iObjCompose, Action<frmselSheet> iAct)
        {
            Environment.CurrentDirectory = Data; //THE ATTACHMENT CELLS NAME FILES BESIDE THE WORKBOOK
            OnDialog<frmselSheet>(Ctl<Button>(iObjCompose, "btnSelect"), d =>
            {
                // LoadWorkbook IS PRIVATE, SO REFLECTION CALLS IT AND THE FILE DIALOG OF btnBrowse
                // IS SKIPPED.
                typeof(frmselSheet).GetMethod("LoadWorkbook", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { Path.Combine(Data, "recipients.xlsx") });
                // SETTING SelectedItem RAISES SelectedIndexChanged, WHICH FILLS THE COLUMN PICKERS
                // THAT iAct USES.
                Ctl<ComboBox>(d, "cmbSheet").SelectedItem = "Mails";
                iAct(d);
            });
        }

        private static void PickColumns(frmselSheet iObjSel, params string[] iArrCmbColumn)
        {
            // THE ARGUMENTS COME IN PAIRS OF COMBO NAME AND HEADER TEXT. E.G. "cmbEmail", "Email"
            // SELECTS THE Email HEADER IN cmbEmail.
            for (int n = 0; n < iArrCmbColumn.Length; n += 2)
            {
                Ctl<ComboBox>(iObjSel, iArrCmbColumn[n]).SelectedItem = iArrCmbColumn[n + 1];
            }
            CheckedListBox lObjMoreAtt = Ctl<CheckedListBox>(iObjSel, "chkLstMoreAtt");
            // EVERY CALL ALSO CHECKS THE Attachment2 COLUMN, SO EACH WORKBOOK TEST SENDS A SECOND
            // ATTACHMENT TO EACH RECIPIENT.
            lObjMoreAtt.SetItemChecked(lObjMoreAtt.Items.IndexOf("Attachment2"), true);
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

        [Fact]
        public void SendsToTypedRecipientsWithTheSavedSettings()
        {
            frmCompose lObjCompose = OpenCompose();
            SaveSettings(lObjCompose, SmtpFixture.Password);
            Ctl<TextBox>(lObjCompose, "txtDestEmailID").Text = "ann@example.com,bob@example.com";
            Ctl<TextBox>(lObjCompose, "txtSubject").Text = "Hello";
            Ctl<TextBox>(lObjCompose, "txtBody").Text = "Body text";
            Send(lObjCompose);
            List<MimeMessage> lLstMails = Received();
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, lLstMails.Select(m => m.To.Mailboxes.Single().Address));
            Assert.All(lLstMails, m => Assert.Equal(SmtpFixture.Login + "|Hello|Body text", m.From.Mailboxes.Single().Address + "|" + m.Subject + "|" + m.TextBody.Trim()));
            Assert.Equal("2", Ctl<TextBox>(lObjCompose, "txtSuccess").Text);
            Assert.Equal("2", Ctl<TextBox>(lObjCompose, "txtMailCount").Text);
            Assert.Contains("to the E-Mail ID - bob@example.com", Log("BMSysSuccessLog.txt"));
            ProgressBar lObjPrgBar = Ctl<ProgressBar>(lObjCompose, "PrgBarStuCnt"); //STILL ON THE FORM, READY FOR THE NEXT RUN
            Assert.Equal(lObjPrgBar.Minimum, lObjPrgBar.Value);
        }

        [Fact]
        public void EveryFileInAttachmentGoesWithEveryMail()
        {
            frmCompose lObjCompose = OpenCompose();
            SaveSettings(lObjCompose, SmtpFixture.Password);
            Ctl<TextBox>(lObjCompose, "txtDestEmailID").Text = "ann@example.com,bob@example.com";
            Ctl<TextBox>(lObjCompose, "txtAttachment").Text = Path.Combine(Data, "a1.txt") + "," + Path.Combine(Data, "b2.txt");
            Ctl<TextBox>(lObjCompose, "txtBody").Text = "Body text"; //MONO'S SmtpClient REFUSES A MAIL WITH NO BODY
            Send(lObjCompose);
            Assert.Equal(2, Received().Count);
            // THE ATTACHMENT TEXTS OF EACH MAIL MUST MATCH BOTH FILES IN ORDER, SO BOTH PATHS IN
            // THE COMMA LIST GO TO EVERY RECIPIENT.
            Assert.All(Received(), m => Assert.Equal("file a1\nfile b2\n", string.Concat(m.Attachments.OfType<MimePart>().Select(Text))));
        }

        [Fact]
        public void SendErrorPaths()
        {
            frmCompose lObjCompose = OpenCompose();
            TextBox lObjTo = Ctl<TextBox>(lObjCompose, "txtDestEmailID");
            Ctl<TextBox>(lObjCompose, "txtBody").Text = "Body text";
            lObjTo.Text = "ann@example.com";
            Send(lObjCompose); //NO SETTINGS FILE: ITS OWN MESSAGE, AND THE PROGRAM LIVES ON
            Assert.Contains("You haven't created your e-mail settings", mLstBoxes);

            lObjTo.Text = "";
            // AN EMPTY RECIPIENT BOX ENDS THE RUN WITH ITS OWN MESSAGE INSTEAD OF THE USUAL
            // CLOSING MESSAGE.
            Send(lObjCompose, "Please enter Destination Email Id");

            SaveSettings(lObjCompose, SmtpFixture.Password);
            lObjTo.Text = "not-an-address,bob@example.com";
            Send(lObjCompose);
            Assert.Contains("You have entered incorrect email-id.", mLstBoxes);
            Assert.Contains("not-an-address is faulty", Log("BMSysErrorLog.txt"));
            Assert.Equal("bob@example.com", Received().Single().To.Mailboxes.Single().Address);

            lObjTo.Text = "ann@example.com,bob@example.com";
            TextBox lObjAttachment = Ctl<TextBox>(lObjCompose, "txtAttachment");
            lObjAttachment.Text = Path.Combine(Data, "missing.txt");
            Send(lObjCompose); //A MISSING ATTACHMENT: EACH MAIL FAILS AND IS LOGGED, AND THE PROGRAM LIVES ON
            Assert.Equal("2", Ctl<TextBox>(lObjCompose, "txtFail").Text);
            Assert.Contains("FileNotFoundException", Log("BMSysErrorLog.txt"));
            // THE ONE MAIL COUNTED HERE COMES FROM THE STEP WITH THE FAULTY ADDRESS. THE MAIL
            // FOLDER IS CLEARED ONLY ONCE PER TEST, AND NEITHER FAILED MAIL ADDED A FILE.
            Assert.Single(Received());
            lObjAttachment.Text = "";

            // THE SAVED SETTINGS NOW HOLD A PASSWORD THAT DIFFERS FROM THE ONE THE SERVER WAS
            // STARTED WITH.
            SaveSettings(lObjCompose, "wrong-password");
            lObjTo.Text = "ann@example.com";
            Send(lObjCompose);
            Assert.Equal("1", Ctl<TextBox>(lObjCompose, "txtFail").Text);
            Assert.Contains("SmtpException", Log("BMSysErrorLog.txt"));
            Assert.Single(Received());
        }

        [Fact]
        public void BulkMailFromWorkbookGivesEachRecipientHisOwnMail()
        {
            frmCompose lObjCompose = OpenCompose();
            SaveSettings(lObjCompose, SmtpFixture.Password);
            SelectSheet(lObjCompose, d =>
            {
                PickColumns(d, "cmbEmail", "Email", "cmbSubject", "Subject", "cmbBody", "Body", "cmbAttachment", "Attachment");
                Ctl<Button>(d, "btnOK").PerformClick();
            });
            // THE SHEET'S ADDRESSES, JOINED BY COMMAS, END UP IN THE RECIPIENT BOX.
            Assert.Equal("ann@example.com,bob@example.com", Ctl<TextBox>(lObjCompose, "txtDestEmailID").Text);
            Send(lObjCompose);
            List<MimeMessage> lLstMails = Received();
            // EACH MAIL CARRIES ITS OWN ROW'S SUBJECT AND BODY, THEN THE FILES FROM ITS Attachment
            // AND Attachment2 CELLS, IN THAT ORDER.
            Assert.Equal(new[] { "Subject Ann|Body Ann|file a1\nfile a2\n", "Subject Bob|Body Bob|file b1\nfile b2\n" },
                lLstMails.Select(m => m.Subject + "|" + m.TextBody.Trim() + "|" + string.Concat(m.Attachments.OfType<MimePart>().Select(Text))));
        }

        [Fact]
        public void ZippedAttachmentsOpenOnlyWithTheRecipientsPassword()
        {
            frmCompose lObjCompose = OpenCompose();
            SaveSettings(lObjCompose, SmtpFixture.Password);
            SelectSheet(lObjCompose, d =>
            {
                PickColumns(d, "cmbEmail", "Email", "cmbBody", "Body", "cmbAttachment", "Attachment", "cmbPassword", "Password", "cmbPwdType", "PasswordType");
                // btnZip RUNS BEFORE btnOK, SO OK KEEPS THE ZIPS INSTEAD OF RUNNING FillData
                // AGAIN.
                Ctl<Button>(d, "btnZip").PerformClick();
                Ctl<Button>(d, "btnOK").PerformClick();
            });
            Send(lObjCompose);
            List<MimeMessage> lLstMails = Received();
            string[] lArrPassword = { "pwAnn", "pwBob" };
            // THE PASSWORD TYPE CELL FOLLOWS THE BODY DIRECTLY, WITH NO SEPARATOR.
            Assert.EndsWith("Body AnnYour password is your first name.", lLstMails[0].TextBody.Trim());
            Assert.EndsWith("Body BobYour password is your pet's name.", lLstMails[1].TextBody.Trim());
            for (int r = 0; r < 2; r++)
            {
                List<MimePart> lLstParts = lLstMails[r].Attachments.OfType<MimePart>().ToList();
                Assert.Equal(2, lLstParts.Count);
                foreach (MimePart lObjPart in lLstParts)
                {
                    // THE NAME IS THE SOURCE FILE NAME, AN UNDERSCORE AND A STAMP OF FOUR DIGITS,
                    // THREE WORD CHARACTERS, TWO DIGITS AND SIX DIGITS, WHICH FILLS THE {0} THAT
                    // btnZip LEFT. "ab"[r] IS THE FIRST LETTER EXPECTED FOR RECIPIENT r.
                    Assert.Matches("^" + "ab"[r] + "[12]_\\d{4}-\\w{3}-\\d{2}-\\d{6}\\.zip$", lObjPart.FileName);
                    MemoryStream lObjZipMS = new MemoryStream();
                    lObjPart.Content.DecodeTo(lObjZipMS);
                    lObjZipMS.Position = 0;
                    ZipEntry lObjEntry = ZipFile.Read(lObjZipMS)[0];
                    //ZipCrypto LETS 1 WRONG PASSWORD IN 256 PAST ITS CHECK BYTE; THEN INFLATE OR THE CRC FAILS INSTEAD
                    Exception lObjWrongPwdEx = Record.Exception(() => lObjEntry.ExtractWithPassword(new MemoryStream(), lArrPassword[1 - r]));
                    // IF NO EXCEPTION IS THROWN, ?. GIVES NULL, WHICH IS NOT IN THE LIST, SO A
                    // WRONG PASSWORD THAT EXTRACTS WITHOUT ERROR STILL FAILS THE TEST.
                    Assert.Contains(lObjWrongPwdEx?.GetType(), new[] { typeof(BadPasswordException), typeof(BadCrcException), typeof(Ionic.Zlib.ZlibException) });
                    MemoryStream lObjFileMS = new MemoryStream();
                    lObjEntry.ExtractWithPassword(lObjFileMS, lArrPassword[r]);
                    // btnZip PUT THE ENTRY AT THE ZIP ROOT, SO ITS NAME IS THE BARE FILE NAME AND
                    // MAPS STRAIGHT BACK TO THE DATA FOLDER.
                    Assert.Equal(File.ReadAllText(Path.Combine(Data, lObjEntry.FileName)), Encoding.ASCII.GetString(lObjFileMS.ToArray()));
                }
            }
        }

        [Fact]
        public void OkWithoutEmailColumnGivesItsMessageAndTheDialogStays()
        {
            frmCompose lObjCompose = OpenCompose();
            bool lbStayed = false;
            SelectSheet(lObjCompose, d =>
            {
                Ctl<Button>(d, "btnOK").PerformClick();
                // NO E-MAIL COLUMN IS PICKED, SO ValidSelection FAILS AND THE DIALOG STAYS.
                // d.Close THEN ENDS THE MODAL WAIT.
                lbStayed = d.Visible;
                d.Close();
            });
            Assert.True(lbStayed);
            Assert.Contains("Please select an Excel file, its sheet and its E-mail column", mLstBoxes);
        }
    }
}
