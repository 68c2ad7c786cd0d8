/*
 * Tests that drive the static QuateVan message store through its public calls. Each test starts
 * from a cleared store and its own temporary folder. Dispose switches the static flags back off,
 * disposes any dialogs left open and deletes the folder. Because the store is shared, parallel
 * runs are turned off. The helpers fetch the newest dialog and read a column, and one of them
 * closes a blocking dialog from a worker thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Xunit;
using static TORTERIO.TORTERIOTools.QuateVan;

// The messages are static state, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORTERIO.TORTERIOTools.Tests
{
    public class QuateVanTests : IDisposable
    {
        /// <summary>
        /// A new GUID for every instance, so no two tests share files.
        /// </summary>
        private readonly string pDir = Path.Combine(Path.GetTempPath(), "quatevan-tests-" + Guid.NewGuid().ToString("N"));

        public QuateVanTests()
        {
            // Clearing first makes IDs start at 1 and MessageColl null, which the ID and null
            // assertions below rely on.
            clearMessages();
            Directory.CreateDirectory(pDir);
        }

        public void Dispose()
        {
            LogFormActive = false;
            DebugLogON = false;
            DialogInSeparateThreadOverwrite = false;
            // ToList copies the forms first, because disposing a form removes it from OpenForms
            // while the loop runs.
            foreach (Form f in Application.OpenForms.OfType<F_MessagesMain>().ToList())
                f.Dispose();
            Directory.Delete(pDir, true);
        }

        private static F_MessagesMain OpenDialog()
        {
            // Earlier dialogs from the same test may still be open, so the last one is the one
            // just shown.
            return Application.OpenForms.OfType<F_MessagesMain>().Last();
        }

        private static string[] Column(F_MessagesMain Dialog, int Index)
        {
            return Dialog.lvMessages.Items.Cast<ListViewItem>().Select(i => i.SubItems[Index].Text).ToArray();
        }

        // Waits on another thread for the dialog that a blocking MessagesShow opens, reads its IDs
        // and closes it.
        private static Task<string[]> CloseDialogWhenOpen()
        {
            return Task.Run(() =>
            {
                F_MessagesMain f = null;
                // Polls up to 200 times every 50 ms, about ten seconds; if nothing shows, f stays
                // null and Invoke throws, so the awaited task fails instead of waiting forever.
                for (int i = 0; i < 200 && f == null; i++)
                {
                    Thread.Sleep(50);
                    f = Application.OpenForms.OfType<F_MessagesMain>().FirstOrDefault(x => x.Visible);
                }
                // The dialog runs on the blocked call's thread, so its rows are read and it is
                // closed through Invoke on that thread.
                return (string[])f.Invoke(new Func<string[]>(() =>
                {
                    string[] ids = Column(f, 0);
                    f.Close();
                    return ids;
                }));
            });
        }

        [Fact]
        public void MessageAdd_RegistersNextIdDateAndUser()
        {
            TORTERIOMessage first = MessageAdd("first", "src", null, MsgTypes.IsMessage);
            TORTERIOMessage second = MessageAdd("second", "src");

            // After clearing, IDs count from 1, and MessageColl[2] returns the very object
            // MessageAdd gave back.
            Assert.Equal(new[] { 1, 2 }, new[] { first.ID, second.ID });
            Assert.Same(second, MessageColl[2]);
            // With only text and source, MessageAdd records a critical error.
            Assert.Equal(MsgTypes.IsError_Critical, second.Type);
            Assert.Matches("^[0-9]{12}$", first.DateTime);
            Assert.Equal(TORTERIOUserCurrent(), first.User);
            Assert.Contains("@", first.User);
            // MessageLong ends with source, date and user, and without an error object it has no
            // ErrNr block.
            Assert.EndsWith("Source: src / Date: " + first.DateTime + " / User: " + first.User, first.MessageLong);
            Assert.DoesNotContain("ErrNr", first.MessageLong);
        }

        [Fact]
        public void MessageAdd2_SourceIsCallerAndExceptionFillsErrorBlock()
        {
            Exception ex;
            try
            {
                throw new InvalidOperationException("disk gone");
            }
            catch (Exception e)
            {
                ex = e;
            }

            TORTERIOMessage msg = MessageAdd2("x", ex);

            // Source is built as "method (namespace.class)" of the caller.
            Assert.Equal("MessageAdd2_SourceIsCallerAndExceptionFillsErrorBlock (TORTERIO.TORTERIOTools.Tests.QuateVanTests)", msg.Source);
            Assert.Contains("ErrNr: 1023", msg.MessageLong);
            Assert.Contains("disk gone", msg.MessageLong);
            Assert.Contains("(-1)", msg.MessageLong);
        }

        [Fact]
        public void MessageAdd_ErrObjectFillsErrorBlockOnlyWhileErrIsSet()
        {
            // SetProjectError makes Err() report a nonzero number; after ClearProjectError the
            // same Err() adds no ErrNr block.
            ProjectData.SetProjectError(new InvalidOperationException("err boom"));
            int number = Information.Err().Number;
            TORTERIOMessage withErr = MessageAdd("y", "src", Information.Err(), MsgTypes.IsError_NonCritical);
            ProjectData.ClearProjectError();
            TORTERIOMessage cleared = MessageAdd("z", "src", Information.Err(), MsgTypes.IsError_NonCritical);

            Assert.NotEqual(0, number);
            Assert.Contains("ErrNr: " + number, withErr.MessageLong);
            Assert.Contains("err boom", withErr.MessageLong);
            Assert.DoesNotContain("ErrNr", cleared.MessageLong);
        }

        [Fact]
        public void MessagesErrOccured_SeesOnlyNewCriticalErrors()
        {
            // With an empty store the result is -1. Traced: warning ID 1 moves the IsMessage
            // variant to 1 but is not critical; failure ID 2 moves the default variant to 2; note
            // ID 3 moves only the IsMessage variant to 3.
            Assert.Equal(-1, MessagesLastID(MsgTypes.IsMessage));
            long last = MessagesLastID();
            MessageAdd("warning", "src", null, MsgTypes.IsError_NonCritical);
            Assert.False(MessagesErrOccured(last));
            Assert.Equal(1, MessagesLastID(MsgTypes.IsMessage));

            MessageAdd("failure", "src");
            MessageAdd("note", "src", null, MsgTypes.IsMessage);

            Assert.True(MessagesErrOccured(last));
            Assert.Equal(2, MessagesLastID());
            Assert.Equal(3, MessagesLastID(MsgTypes.IsMessage));
            Assert.False(MessagesErrOccured(MessagesLastID()));
        }

        [Fact]
        public void ClearMessages_RestartsNumberingAndForgetsLastCritical()
        {
            for (int i = 0; i < 4; i++)
                MessageAdd("note", "src", null, MsgTypes.IsMessage);
            MessageAdd("failure", "src");

            // Before clearing, the last critical was ID 5. If that were kept, last would be 5 and
            // the new failure with ID 1 would not count as new.
            clearMessages();
            Assert.Null(MessageColl);
            long last = MessagesLastID();
            TORTERIOMessage again = MessageAdd("failure again", "src");

            Assert.Equal(1, again.ID);
            Assert.True(MessagesErrOccured(last));
        }

        [Fact]
        public void GetMessages_FiltersByMinimumSeverity()
        {
            Assert.Empty(getMessages(MsgTypes.unknown));
            MessageAdd("debug", "src", null, MsgTypes.IsDebugMessage);
            MessageAdd("warning", "src", null, MsgTypes.IsError_NonCritical);
            MessageAdd("blue", "src", null, MsgTypes.IsError_Blue);
            MessageAdd("note", "src", null, MsgTypes.IsMessage);

            // Keeps the warning and IsError_Blue entries in recorded order and drops the debug and
            // info messages, while unknown returns all four and the store keeps all four.
            Assert.Equal(new[] { "warning", "blue" }, getMessages(MsgTypes.IsError_NonCritical).Select(m => m.Message));
            Assert.Equal(4, getMessages(MsgTypes.unknown).Count);
            Assert.Equal(4, MessageColl.Count);
        }

        [Fact]
        public void MessagesShow_ListsFiltersAndGroupsMessages()
        {
            for (int i = 0; i < 3; i++)
                MessageAdd("same", "src", null, MsgTypes.IsMessage);
            MessageAdd("failure", "src");

            // With this fifth argument true the call returns while the dialog stays open, so the
            // test can inspect it.
            MessagesShow(0, MsgTypes.unknown, null, false, true);
            F_MessagesMain all = OpenDialog();
            Assert.True(all.Visible);
            Assert.Equal("QuateVan", all.Text);
            Assert.Equal(new[] { "1", "2", "3", "4" }, Column(all, 0));
            all.lvMessages.Items[3].Selected = true;
            Assert.Equal(((TORTERIOMessage)MessageColl[4]).MessageLong, all.txtDetail.Text);
            all.btnOK.PerformClick();
            Assert.False(all.Visible);

            MessagesShow(0, MsgTypes.unknown, null, true, true);
            // Grouped, the three "same" messages fold into one row counting 3, and the failure
            // counts 1.
            Assert.Equal(new[] { "3", "1" }, Column(OpenDialog(), 5));

            MessagesShow(2, MsgTypes.IsError_Critical, null, false, true);
            Assert.Equal(new[] { "4" }, Column(OpenDialog(), 0));
        }

        [Fact]
        public void MessagesShow_ShowsCallersForm()
        {
            // A form passed in by the caller is shown and made TopMost instead of a new one being
            // built.
            var own = new F_MessagesMain(getMessages(MsgTypes.unknown), false);

            MessagesShow(0, MsgTypes.unknown, own, false, true);

            Assert.True(own.Visible);
            Assert.True(own.TopMost);
        }

        [Fact]
        public async Task MessagesShow_InSeparateThreadReturnsOnceClosed()
        {
            MessageAdd("failure", "src");
            Task<string[]> closer = CloseDialogWhenOpen();

            // With the last argument true, the call blocks until the dialog closes, which the
            // helper task does.
            MessagesShow(0, MsgTypes.unknown, null, false, false, true);

            Assert.Equal(new[] { "1" }, await closer);
        }

        [Fact]
        public async Task MessageAdd_ShowMessageShowsJustThatMessage()
        {
            MessageAdd("earlier", "src");
            // With the overwrite switch on, MessageAdd with its show flag opens a dialog that
            // lists only the new message, not "earlier", and returns once it is closed.
            DialogInSeparateThreadOverwrite = true;
            Task<string[]> closer = CloseDialogWhenOpen();

            TORTERIOMessage shown = MessageAdd("shown", "src", null, MsgTypes.IsError_NonCritical, true);

            Assert.Equal(new[] { shown.ID.ToString() }, await closer);
        }

        [Fact]
        public void LogForm_ShowsMessagesRecordedWhileOpen()
        {
            MessageAdd("before", "src");
            // Turning it on opens exactly one F_Log; only messages recorded while it is open
            // appear, one line each as "DateTime Type: Message (Source)".
            LogFormActive = true;
            F_Log log = Application.OpenForms.OfType<F_Log>().Single();
            TORTERIOMessage one = MessageAdd("one", "src1", null, MsgTypes.IsMessage);
            MessageAdd("two", "src2");

            Assert.True(LogFormActive);
            Assert.Equal("QuateVan Log", log.Text);
            Assert.Equal(new[] { one.DateTime + " IsMessage: one (src1)", one.DateTime + " IsError_Critical: two (src2)" }, log.txtLog.Lines);
            LogFormOnTop = true;
            Assert.True(log.TopMost);

            // Turning it off disposes the window; turning it on again creates a new, empty one
            // that still takes the LogFormOnTop setting.
            LogFormActive = false;
            Assert.False(LogFormActive);
            Assert.True(log.IsDisposed);
            LogFormActive = true;
            F_Log fresh = Application.OpenForms.OfType<F_Log>().Single();
            Assert.NotSame(log, fresh);
            Assert.Equal("", fresh.txtLog.Text);
            Assert.True(fresh.TopMost);
        }

        [Fact]
        public void ExportMessages_WritesTextLinesWithLabelsAndParameters()
        {
            TORTERIOMessage debug = MessageAdd("debug", "d", null, MsgTypes.IsDebugMessage);
            MessageAdd("note", "n", null, MsgTypes.IsMessage, false, new[] { "a", "b" });
            MessageAdd("line1\r\nline2", "e", null, MsgTypes.IsError_Critical, false, getOmvParamArr(null, " ", "", null, ""));
            string file = Path.Combine(pDir, "sub", "log.txt");
            string d = debug.DateTime;

            // With 2L the debug message, ID 1, is left out. Output starts with CRLF, and each line
            // is "date:  label: text (source)" plus the parameters joined by #; the all-blank
            // parameter array adds nothing. All three messages are taken to share the debug
            // message's DateTime.
            Assert.True(exportMessages(file, MsgTypes.unknown, false, false, 2L));
            Assert.Equal("\r\n" + d + ":  TORTERIOMsg_Message: note (n) a#b\r\n" + d + ":  TORTERIOMsg_Error: line1\r\nline2 (e)", File.ReadAllText(file));

            // Overwrites the file. The IsMessage filter drops the debug message, and the true flag
            // puts a leading # before the parameters and turns the CRLF inside a message into
            // "$$".
            Assert.True(exportMessages(file, MsgTypes.IsMessage, false, false, true));
            Assert.Equal("\r\n" + d + ":  TORTERIOMsg_Message: note (n) #a#b\r\n" + d + ":  TORTERIOMsg_Error: line1$$line2 (e)", File.ReadAllText(file));
        }

        [Fact]
        public void ExportMessages_BareFileNameFailsWithoutMessage()
        {
            // A bare file name with no folder fails, and no message is recorded.
            Assert.False(exportMessages("bare-" + Guid.NewGuid().ToString("N") + ".txt", MsgTypes.unknown, false, false, false));
            Assert.Null(MessageColl);
        }

        [Fact]
        public void ExportMessages_XmlSerializesAndRemembersFolder()
        {
            // The padded " T1 " is written to the XML trimmed, as "T1".
            MessageAdd("note", "n", null, MsgTypes.IsMessage, false, getOmvParamArr(" T1 ", "G", "R", "H", "D"));
            string dir = Path.Combine(pDir, "xml");

            Assert.True(exportMessages(Path.Combine(dir, "log.xml"), MsgTypes.unknown, false, true));

            string xml = File.ReadAllText(Path.Combine(dir, "log.xml"));
            Assert.Contains("<Message>note</Message>", xml);
            Assert.Contains("<string>T1</string>", xml);
            // A successful XML export stores its folder in Settings.Default, and a new Settings
            // instance reads it back.
            Assert.Equal(dir, Settings.Default.XmlExportDirectory);
            Assert.Equal(dir, new Settings().XmlExportDirectory);
        }

        [Fact]
        public void ExportMessages_UncreatableFolderRecordsCriticalError()
        {
            // A plain file used as a parent folder makes creating the folder fail, so the export
            // returns false and records one critical message that MessagesErrOccured sees.
            string plainFile = Path.Combine(pDir, "plain");
            File.WriteAllText(plainFile, "");
            long last = MessagesLastID();

            Assert.False(exportMessages(Path.Combine(plainFile, "sub", "log.xml"), MsgTypes.unknown, false, true));

            TORTERIOMessage failure = getMessages(MsgTypes.unknown).Single();
            Assert.Equal("Error during XML-Export", failure.Message);
            Assert.Contains("ErrNr: 1023", failure.MessageLong);
            Assert.True(MessagesErrOccured(last));
        }

        [Fact]
        public void GetOmvParamArr_TrimsAndBlanksFiveEntries()
        {
            // Each of the five entries is trimmed, and null or whitespace entries become "".
            Assert.Equal(new[] { "T1", "", "", "H", "D.dwg" }, getOmvParamArr(" T1 ", null, "  ", "H", "D.dwg "));
            Assert.True(MessageAdd("m", "s", null, MsgTypes.IsMessage, false, getOmvParamArr(null, " ", "", null, "")).ErrParamArrIsEmpty);
            Assert.False(MessageAdd("m", "s", null, MsgTypes.IsMessage, false, getOmvParamArr(null, null, null, null, "D")).ErrParamArrIsEmpty);
            // An empty parameter array is stored as a null ParamArr.
            Assert.Null(MessageAdd("m", "s", null, MsgTypes.IsMessage, false, new string[0]).ParamArr);
        }

        [Fact]
        public void DebugLogON_WritesNewMessagesToDebugOutput()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            // Debug output reaches Trace listeners, so a StringWriter captures it; only messages
            // added after DebugLogON is set are written.
            Trace.Listeners.Add(listener);
            try
            {
                MessageAdd("quiet", "src");
                DebugLogON = true;
                TORTERIOMessage logged = MessageAdd("logged", "src");
                // Flush moves the listener's buffered text into the StringWriter before it is
                // read.
                listener.Flush();

                Assert.Contains(logged.MessageLong, output.ToString());
                Assert.DoesNotContain("quiet", output.ToString());
            }
            finally
            {
                // Removed so that later tests do not write into this listener.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
