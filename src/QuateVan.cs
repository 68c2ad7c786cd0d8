/*
 * Keeps a static, in-process log of numbered messages and provides ways to query, show, export and
 * clear it. Each TORTERIOMessage built with arguments numbers itself from a shared counter, stamps
 * the time and user, and adds itself to a shared 1-based Collection keyed by its ID. IDs therefore
 * match collection positions until clearMessages drops the collection, after which numbering
 * starts again at 1. MessageAdd picks the constructor from the error object's type, then can print
 * the message, forward it to an open log form, or show it. Readers filter by severity, keeping
 * messages whose MsgTypes byte value is >= a minimum, and all of them read the same collection.
 */
namespace TORTERIO.TORTERIOTools
{
    using System.Collections.Generic;
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;

    public partial class QuateVan
    {
        private const byte DebugMaxMsgType = 16;
        /// <summary>
        /// Null until the first numbered message and again after clearMessages. Its 1-based
        /// positions equal message IDs, so readers index it by position.
        /// </summary>
        private static Collection pMsgColl;
        /// <summary>
        /// The last issued ID; while the collection lives it rises by one per numbered message, so
        /// it also matches the collection's Count.
        /// </summary>
        private static int pMsgCounter;
        private static bool pDebugLogON;
        /// <summary>
        /// ID of the most recent IsError_Critical message; clearMessages resets it to 0.
        /// </summary>
        private static long pMsgCounter_LastErrCritical;
        /// <summary>
        /// Separator placed between ParamArr entries in the text export.
        /// </summary>
        public const char pParamArrSplitChar = '#';
        /// <summary>
        /// Null while no log window is open; MessageAdd forwards each new message to it otherwise.
        /// </summary>
        private static F_Log pLogForm = null;
        private static bool pLogFormOnTop = false;
        private static bool pDialogInSeparateThreadOverwrite = false;

        /// <summary>
        /// One log entry. The parameterless constructor leaves the message unnumbered and outside
        /// the shared collection, and XmlSerializer needs such a public constructor. The other
        /// constructors chain down to the ParamArr one, which does the numbering and registration.
        /// </summary>
        [Serializable()]
        public class TORTERIOMessage
        {
            private int pMsgID;
            private string pMsgStr;
            private string pMsgSource;
            private MsgTypes pMsgType;
            private string pMsgDateTime;
            private string pMsgUser;
            private int pErrNumber;
            private string pErrDescription;
            private int pErrLineNumber;
            private string pErrSource;
            private string pErrCallStack;
            private string[] pErrParamArr;

            public TORTERIOMessage()
            {
                pErrCallStack = "";
                pErrParamArr = null;
            }
            /// <summary>
            /// Takes the next counter value as the ID, records time and user, and registers itself
            /// under Key. A null or zero-length ParamArr is stored as null.
            /// </summary>
            public TORTERIOMessage(string[] ParamArr)
            {
                pErrCallStack = "";
                pErrParamArr = null;
                // After clearMessages sets the collection to null, numbering restarts at 1.
                if (pMsgColl == null)
                {
                    pMsgColl = new Collection();
                    pMsgCounter = 1;
                }
                else
                {
                    pMsgCounter += 1;
                }
                if (ParamArr != null && ParamArr.GetLength(0) > 0)
                {
                    pErrParamArr = ParamArr;
                }
                pMsgID = pMsgCounter;
                pMsgDateTime = TORTERIODateTimeCurrent();
                pMsgUser = TORTERIOUserCurrent();
                // Key is built from pMsgID, so pMsgID must be set before this Add. Keys stay
                // unique because the counter only rises while the collection lives, and
                // Collection.Add throws on a duplicate key.
                pMsgColl.Add(this, Key);
            }
            /// <summary>
            /// Sets text, source and type after the chained constructor has numbered the message. A
            /// critical message also becomes the cached last critical ID that MessagesLastID and
            /// MessagesErrOccured read.
            /// </summary>
            public TORTERIOMessage(string MsgStr, string MsgSource, MsgTypes MsgType, string[] ParamArr)
                : this(ParamArr)
            {
                Message = MsgStr;
                Source = MsgSource;
                Type = MsgType;
                if (MsgType == MsgTypes.IsError_Critical)
                {
                    pMsgCounter_LastErrCritical = pMsgID;
                }
            }
            /// <summary>
            /// Details come from the current Information.Err() state, not from ErrObj's members;
            /// ErrObj only has to be non-null. When Err.Number is 0 nothing is copied, pErrNumber
            /// stays 0, and MessageLong leaves out the error block.
            /// </summary>
            public TORTERIOMessage(string MsgStr, string MsgSource, MsgTypes MsgType, ErrObject ErrObj, string[] ParamArr)
                : this(MsgStr, MsgSource, MsgType, ParamArr)
            {
                if (ErrObj != null)
                {
                    if (Information.Err().Number != 0)
                    {
                        pErrNumber = Information.Err().Number;
                        pErrDescription = Information.Err().Description;
                        pErrLineNumber = Information.Err().Erl;
                        pErrSource = Information.Err().Source;
                    }
                }
            }
            public TORTERIOMessage(string MsgStr, string MsgSource, MsgTypes MsgType, Exception ExObj, string[] ParamArr)
                : this(MsgStr, MsgSource, MsgType, ParamArr)
            {
                if (ExObj != null)
                {
                    // Fields are filled only for an exception with a non-empty message. pErrNumber
                    // gets a fixed nonzero value so MessageLong prints the error block, and the
                    // line number is set to -1.
                    if (ExObj.Message != null && ExObj.Message.Length > 0)
                    {
                        pErrNumber = 1023;
                        pErrDescription = ExObj.Message;
                        pErrLineNumber = -1;
                        pErrSource = ExObj.Source;
                        pErrCallStack = ExObj.StackTrace;
                    }
                }
            }

            public int ID
            {
                get
                {
                    return pMsgID;
                }
                set
                {
                    System.Diagnostics.Debug.Print(value.ToString());
                }
            }
            /// <summary>
            /// Decimal text of ID, used as the Collection key. Because it is read-only,
            /// XmlSerializer leaves it out of the detailed export.
            /// </summary>
            public string Key
            {
                get
                {
                    return Conversions.ToString(ID);
                }
            }
            public string Message
            {
                get
                {
                    return pMsgStr;
                }
                set
                {
                    pMsgStr = value;
                }
            }
            /// <summary>
            /// Example for ID 7, text "Save failed" and no error: "Message-ID: 7", a blank line,
            /// "Save failed", a blank line, then "Source: … / Date: … / User: …". When pErrNumber
            /// is nonzero, a block between dashed lines adds number, source, line in parentheses,
            /// description and call stack.
            /// </summary>
            public string MessageLong
            {
                get
                {
                    string functionReturnValue = "";
                    functionReturnValue = functionReturnValue + "Message-ID: " + Conversions.ToString(ID) + "\r\n\r\n";
                    functionReturnValue = functionReturnValue + Message + "\r\n\r\n";
                    if (pErrNumber != 0)
                    {
                        functionReturnValue = functionReturnValue + "----------\r\n";
                        functionReturnValue = functionReturnValue + "ErrNr: " + Conversions.ToString(pErrNumber) + "    " + pErrSource + " (" + Conversions.ToString(pErrLineNumber) + ")\r\n";
                        functionReturnValue = functionReturnValue + pErrDescription + "\r\n";
                        functionReturnValue = functionReturnValue + "----------\r\n";
                        functionReturnValue = functionReturnValue + pErrCallStack + "\r\n";
                    }
                    functionReturnValue = functionReturnValue + "Source: " + Source + " / Date: " + DateTime + " / User: " + User;
                    return functionReturnValue;
                }
                set
                {
                    System.Diagnostics.Debug.Print(value.ToString());
                }
            }
            public string[] ParamArr
            {
                get
                {
                    return pErrParamArr;
                }
                set
                {
                    pErrParamArr = value;
                }
            }
            public string Source
            {
                get
                {
                    return pMsgSource;
                }
                set
                {
                    pMsgSource = value;
                }
            }
            public MsgTypes Type
            {
                get
                {
                    return pMsgType;
                }
                set
                {
                    pMsgType = value;
                }
            }
            public string DateTime
            {
                get
                {
                    return pMsgDateTime;
                }
                set
                {
                    System.Diagnostics.Debug.Print(value.ToString());
                }
            }
            public string User
            {
                get
                {
                    return pMsgUser;
                }
                set
                {
                    System.Diagnostics.Debug.Print(value.ToString());
                }
            }

            /// <summary>
            /// True for null, a zero-length array, or entries that are all blank after Trim; {"", "
            /// "} gives true and {"", "T1"} gives false. The exports append the joined parameters
            /// only when this is false.
            /// </summary>
            public bool ErrParamArrIsEmpty
            {
                get
                {
                    bool functionReturnValue = true;
                    if (pErrParamArr != null)
                    {
                        if (pErrParamArr.Length > 0)
                        {
                            for (int i = 0; i < pErrParamArr.Length; i++)
                            {
                                if (pErrParamArr[i].Trim().Length > 0)
                                {
                                    functionReturnValue = false;
                                    break;
                                }
                            }
                        }
                    }
                    return functionReturnValue;
                }
            }
        }

        /// <summary>
        /// Severities ordered by byte value, so filters keep a message when Type &gt;= the minimum.
        /// For example, a minimum of IsError_NonCritical keeps IsError_NonCritical, IsError_Blue
        /// and IsError_Critical.
        /// </summary>
        public enum MsgTypes : byte
        {
            unknown = 0,
            IsDebugMessage = 1,
            IsMessage = 64,
            IsError_NonCritical = 160,
            IsError_Blue = 192,
            IsError_Critical = 255,
        }

        /// <summary>
        /// When true, MessagesShow always takes its separate-thread branch, whatever
        /// runInSeparateThread says.
        /// </summary>
        public static bool DialogInSeparateThreadOverwrite
        {
            get
            {
                return pDialogInSeparateThreadOverwrite;
            }
            set
            {
                pDialogInSeparateThreadOverwrite = value;
            }
        }

        /// <summary>
        /// Records a message through the constructor that fits ErrObj: an Exception, VB's Err
        /// object, or anything else (null included) as no error.
        /// </summary>
        public static TORTERIOMessage MessageAdd(string MsgStr, string MsgSource, object ErrObj = null, MsgTypes MsgType = MsgTypes.IsError_Critical, bool ShowMessage = false, string[] ParamArr = null)
        {
            TORTERIOMessage functionReturnValue = null;
            if (ErrObj is Exception)
                functionReturnValue = new TORTERIOMessage(MsgStr, MsgSource, MsgType, (Exception)ErrObj, ParamArr);
            else if (ErrObj is ErrObject)
                functionReturnValue = new TORTERIOMessage(MsgStr, MsgSource, MsgType, (ErrObject)ErrObj, ParamArr);
            else
            {
                functionReturnValue = new TORTERIOMessage(MsgStr, MsgSource, MsgType, ParamArr);
            }
            if (pDebugLogON)
                System.Diagnostics.Debug.Print(functionReturnValue.MessageLong);
            // The log form gets every message added through here while it exists, whatever its
            // type.
            if (pLogForm != null)
                pLogForm.AddMessage(functionReturnValue);
            // ID - 1 is passed because MessagesShow starts one past StartID, so the dialog lists
            // this message and any later ones of at least its type.
            if (ShowMessage)
                MessagesShow(functionReturnValue.ID - 1, functionReturnValue.Type);
            return functionReturnValue;
        }

        /// <summary>
        /// Same as MessageAdd, with the source filled from the calling method's name and declaring
        /// type through getCurrentMethod.
        /// </summary>
        public static TORTERIOMessage MessageAdd2(string MsgStr, object ErrObj = null, MsgTypes MsgType = MsgTypes.IsError_Critical, bool ShowMessage = false, string[] ParamArr = null)
        {
            return MessageAdd(MsgStr, getCurrentMethod(), ErrObj, MsgType, ShowMessage, ParamArr);
        }
        private static string getCurrentMethod()
        {
            string functionReturnValue = "";
            try
            {
                var t = new StackTrace();
                // Frame 0 is this method and frame 1 is MessageAdd2, so frame 2 is whoever called
                // MessageAdd2. The result fits only when called through MessageAdd2.
                var method = t.GetFrame(2).GetMethod();
                // FullName marks nested types with '+', which becomes '.', giving e.g. "Run
                // (App.Outer.Inner)".
                functionReturnValue = method.Name + " (" + method.ReflectedType.FullName.Replace("+", ".") + ")";
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Any failure yields this fixed text instead of a method name.
                functionReturnValue = "<unknown error position>";
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Returns the ID of the newest message whose type is at least MsgTypeMin, or -1 when none
        /// matches or the collection is null or empty. The critical case reads the cached ID
        /// instead of scanning, and that ID is 0 when no critical message exists since the last
        /// clear.
        /// </summary>
        public static long MessagesLastID(MsgTypes MsgTypeMin = MsgTypes.IsError_Critical)
        {
            long functionReturnValue = -1L;
            if (MsgTypeMin == MsgTypes.IsError_Critical)
            {
                functionReturnValue = pMsgCounter_LastErrCritical;
            }
            else
            {
                if (pMsgColl != null && pMsgColl.Count > 0)
                {
                    // Scans newest to oldest by position, relying on IDs equal to positions. With
                    // types IsMessage, IsError_NonCritical, IsMessage and minimum
                    // IsError_NonCritical, it stops at 2.
                    for (int i = pMsgCounter; i >= 1; i--)
                    {
                        if (((TORTERIOMessage)pMsgColl[i]).Type >= MsgTypeMin)
                        {
                            functionReturnValue = i;
                            break;
                        }
                    }
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Take MessagesLastID() before a step and pass it here afterwards: with 5 taken before and
        /// critical message 7 added during the step, 7 &gt; 5 gives true. A clearMessages in
        /// between resets the cached ID to 0, so this reports false for any non-negative LastErrID.
        /// </summary>
        public static bool MessagesErrOccured(long LastErrID)
        {
            return (MessagesLastID(MsgTypes.IsError_Critical) > LastErrID);
        }

        /// <summary>
        /// Lists messages after StartID whose type is at least MsgTypeMin. It uses either a new STA
        /// thread with its own message loop, while the caller waits for the form to close, or the
        /// calling thread with a modal or modeless form.
        /// </summary>
        public static void MessagesShow(long StartID, MsgTypes MsgTypeMin = MsgTypes.IsError_Critical, F_MessagesMain FormObj = null, bool GroupSameMessages = false, bool runModeless = false, bool runInSeparateThread = false)
        {
            F_MessagesMain frmMain = null;
            var MessageList = new List<TORTERIOMessage>();
            // StartID is the last ID already seen: 3 becomes 4, so display starts at message 4,
            // while 0 or a negative value starts at 1.
            StartID = Conversions.ToInteger(Interaction.IIf(StartID < 1, 1, StartID + 1));
            // Reads by position from StartID to the end; nothing is listed when StartID is past
            // Count.
            if (pMsgColl != null && pMsgColl.Count >= StartID)
            {
                for (long i = StartID; i <= pMsgColl.Count; i++)
                {
                    if (((TORTERIOMessage)pMsgColl[i]).Type >= MsgTypeMin)
                    {
                        MessageList.Add((TORTERIOMessage)pMsgColl[i]);
                    }
                }
            }

            // This branch ignores FormObj and runModeless and always blocks the caller.
            if (runInSeparateThread | DialogInSeparateThreadOverwrite)
            {
                try
                {
                    var frmStateEv = new ManualResetEvent(false);
                    var t = new System.Threading.Thread(() => {
                        frmMain = new F_MessagesMain(MessageList, GroupSameMessages);
                        frmMain.TopMost = true;
                        frmMain.FormClosed += delegate(object sender, FormClosedEventArgs args)
                        {
                            frmStateEv.Set();
                        };
                        Application.Run(frmMain);
                    });
                    // Windows Forms needs a single-threaded apartment, and Application.Run gives
                    // the form its own message loop on the new thread.
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    // Blocks until the FormClosed handler sets the event; the form is created on
                    // the new thread because a form belongs to the thread that creates it.
                    frmStateEv.WaitOne();
                    frmStateEv.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Interaction.MsgBox("Error starting QuateVan Dialog");
                    ProjectData.ClearProjectError();
                }
            }
            else
            {
                try
                {
                    // When a FormObj is supplied it is shown in place of a new form. The filtered
                    // list is built but not passed to it.
                    if (FormObj != null)
                        frmMain = FormObj;
                    else
                    {
                        frmMain = new F_MessagesMain(MessageList, GroupSameMessages);
                    }
                    // A supplied form that is already disposed or being disposed is not shown.
                    if (frmMain != null && !frmMain.Disposing && !frmMain.IsDisposed)
                    {
                        frmMain.TopMost = true;
                        // Show returns at once; ShowDialog blocks until the form closes.
                        if (runModeless)
                            frmMain.Show();
                        else
                        {
                            frmMain.ShowDialog();
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // On failure the form is closed and then disposed, each in its own try so a
                    // throwing Close still leads to Dispose, and every error is discarded.
                    ProjectData.SetProjectError(ex1);
                    if (frmMain != null)
                    {
                        try
                        {
                            frmMain.Close();
                        }
                        catch (Exception ex2)
                        {
                            ProjectData.SetProjectError(ex2);
                            ProjectData.ClearProjectError();
                        }
                        finally
                        {

                            try
                            {
                                frmMain.Dispose();
                            }
                            catch (Exception ex2)
                            {
                                ProjectData.SetProjectError(ex2);
                                ProjectData.ClearProjectError();
                            }

                            frmMain = null;
                        }
                    }
                    ProjectData.ClearProjectError();
                }
            }
        }

        /// <summary>
        /// Exposes the shared collection itself, which is null before the first message and after
        /// clearMessages.
        /// </summary>
        public static Collection MessageColl
        {
            get
            {
                return pMsgColl;
            }
        }
        /// <summary>
        /// Copies into a new list, in ID order, the messages whose type is at least MsgTypeMin;
        /// returns an empty list when the collection is null.
        /// </summary>
        public static List<TORTERIOMessage> getMessages(MsgTypes MsgTypeMin)
        {
            var functionReturnValue = new List<TORTERIOMessage>();
            if (pMsgColl != null)
            {
                foreach (TORTERIOMessage m in pMsgColl)
                {
                    if (m.Type >= MsgTypeMin)
                    {
                        functionReturnValue.Add(m);
                    }
                }
            }
            return functionReturnValue;
        }


        /// <summary>
        /// When true, MessageAdd prints each new message's MessageLong with Debug.Print.
        /// </summary>
        public static bool DebugLogON
        {
            get
            {
                return pDebugLogON;
            }
            set
            {
                pDebugLogON = value;
            }
        }

        /// <summary>
        /// Reads true while a log form exists. Setting true creates the form once, shows it, brings
        /// it forward and applies LogFormOnTop; setting false disposes it and sets the field to
        /// null, so the next true creates a new form.
        /// </summary>
        public static bool LogFormActive
        {
            get
            {
                return (pLogForm != null);
            }
            set
            {
                if (value)
                {
                    if (pLogForm == null)
                        pLogForm = new F_Log();
                    pLogForm.Show();
                    pLogForm.BringToFront();
                    pLogForm.TopMost = pLogFormOnTop;
                }
                else
                {
                    if (pLogForm != null)
                    {
                        pLogForm.Dispose();
                        pLogForm = null;
                    }
                }
            }
        }

        /// <summary>
        /// The value is kept even without a log form and applied when LogFormActive later shows
        /// one.
        /// </summary>
        public static bool LogFormOnTop
        {
            get
            {
                return pLogFormOnTop;
            }
            set
            {
                pLogFormOnTop = value;
                if (pLogForm != null && pLogForm.TopMost != value)
                    pLogForm.TopMost = value;
            }
        }

        /// <summary>
        /// Builds a five-slot array in argument order, each slot trimmed and left "" for a null or
        /// blank argument, so positions stay fixed in the '#'-joined export. For example, (" T1 ",
        /// null, "", "", "") gives {"T1","","","",""}.
        /// </summary>
        public static string[] getOmvParamArr(string TagNum, string SapGuid, string RufName, string HandleHexStr, string DwgName)
        {
            var functionReturnValue = new string[] { "", "", "", "", "" };
            if (TagNum != null && TagNum.Trim().Length > 0)
                functionReturnValue[0] = TagNum.Trim();
            if (SapGuid != null && SapGuid.Trim().Length > 0)
                functionReturnValue[1] = SapGuid.Trim();
            if (RufName != null && RufName.Trim().Length > 0)
                functionReturnValue[2] = RufName.Trim();
            if (HandleHexStr != null && HandleHexStr.Trim().Length > 0)
                functionReturnValue[3] = HandleHexStr.Trim();
            if (DwgName != null && DwgName.Trim().Length > 0)
                functionReturnValue[4] = DwgName.Trim();
            return functionReturnValue;
        }

        /// <summary>
        /// Writes messages with type at least MsgTypeMin to FileName, replacing any existing file
        /// and creating its folder: XML of the whole filtered list when DetailedOutput is set, text
        /// lines otherwise. Returns whether the file exists afterwards. It returns false, with an
        /// optional message box, when the folder is missing, and false after logging a critical
        /// entry when anything throws.
        /// </summary>
        public static bool exportMessages(string FileName, MsgTypes MsgTypeMin, bool ShowMsgBox_OnError, bool DetailedOutput, long StartMsgID = -1L)
        {
            bool functionReturnValue = false;
            System.IO.FileStream fsOut = null;
            List<TORTERIOMessage> MsgList = getMessages(MsgTypeMin);
            try
            {
                // Deleting first lets the existence check below decide whether the old file could
                // be removed.
                if (My.MyProject.Computer.FileSystem.FileExists(FileName))
                {
                    My.MyProject.Computer.FileSystem.DeleteFile(FileName);
                }
                if (!My.MyProject.Computer.FileSystem.FileExists(FileName))
                {
                    string ExportDir = My.MyProject.Computer.FileSystem.GetParentPath(FileName);
                    if (!My.MyProject.Computer.FileSystem.DirectoryExists(ExportDir))
                        My.MyProject.Computer.FileSystem.CreateDirectory(ExportDir);
                    if (My.MyProject.Computer.FileSystem.DirectoryExists(ExportDir))
                    {
                        if (DetailedOutput)
                        {
                            // Serializes every listed message through its public read/write
                            // properties; StartMsgID does not apply to this branch.
                            var mySerializer = new System.Xml.Serialization.XmlSerializer(MsgList.GetType());
                            // CreateNew throws if the file reappeared after the delete; that
                            // exception ends up in the catch below, which closes the stream.
                            fsOut = new System.IO.FileStream(FileName, System.IO.FileMode.CreateNew);

                            mySerializer.Serialize(fsOut, MsgList);
                            fsOut.Close();

                            // Only the XML branch stores the export folder in the settings and
                            // saves them.
                            My.MySettingsProperty.Settings.XmlExportDirectory = ExportDir;
                            My.MySettingsProperty.Settings.Save();
                        }
                        else
                        {
                            string GlobalMsgsStr = "";
                            foreach (TORTERIOMessage msg in MsgList)
                            {
                                // StartMsgID is inclusive, and the default -1 keeps every listed
                                // message.
                                if (msg.ID >= StartMsgID)
                                {
                                    // Each entry starts with a line break, so the text begins with
                                    // an empty line. A line reads like "<yyyyMMddHHmm>:
                                    // TORTERIOMsg_Error: text (source) T1####".
                                    GlobalMsgsStr = GlobalMsgsStr + "\r\n" + msg.DateTime + ": ";
                                    // Every listed message already has Type >= MsgTypeMin, so each
                                    // case's check holds and writes its label. IsDebugMessage and
                                    // IsError_Blue have no case and get no label.
                                    switch (msg.Type)
                                    {
                                        case MsgTypes.unknown:
                                            {
                                                if (MsgTypeMin == MsgTypes.unknown)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_unknown: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsMessage:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsMessage)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Message: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsError_NonCritical:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsError_NonCritical)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Warning: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsError_Critical:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsError_Critical)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Error: ";
                                                }
                                                break;
                                            }
                                    }
                                    GlobalMsgsStr = GlobalMsgsStr + msg.Message + " (" + msg.Source + ")";
                                    if (!msg.ErrParamArrIsEmpty)
                                        GlobalMsgsStr = GlobalMsgsStr + " " + Strings.Join(msg.ParamArr, pParamArrSplitChar.ToString());
                                }
                            }
                            // The whole text is written in one call, replacing any earlier
                            // content.
                            My.MyProject.Computer.FileSystem.WriteAllText(FileName, GlobalMsgsStr, append: false);
                        }
                        functionReturnValue = My.MyProject.Computer.FileSystem.FileExists(FileName);
                    }
                    else
                    {
                        if (ShowMsgBox_OnError)
                            Interaction.MsgBox("Directory '" + ExportDir + "' does not exist or could not be created, FUNCTION CANCELLED");
                    }
                }
                else
                {
                    if (ShowMsgBox_OnError)
                        Interaction.MsgBox("File allready exists and could not be overridden, FUNCTION CANCELLED");
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                if (fsOut != null)
                    fsOut.Close();
                // This entry joins the collection after MsgList was built, so it is not part of
                // this export.
                MessageAdd("Error during XML-Export", "TORTERIO.TORTERIOTools.QuateVan.exportMessages", ex, MsgTypes.IsError_Critical, false, null);
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Same flow as the other overload, with two text-mode differences: RemoveCrLf flattens
        /// each message to one line, and the parameters are set off by a leading '#' unless the
        /// message already contains one. It also skips creating a folder when FileName has no
        /// parent path.
        /// </summary>
        public static bool exportMessages(string FileName, MsgTypes MsgTypeMin, bool ShowMsgBox_OnError, bool DetailedOutput, bool RemoveCrLf, long StartMsgID = -1L)
        {
            bool functionReturnValue = false;
            System.IO.FileStream fsOut = null;
            List<TORTERIOMessage> MsgList = getMessages(MsgTypeMin);
            try
            {
                if (My.MyProject.Computer.FileSystem.FileExists(FileName))
                {
                    My.MyProject.Computer.FileSystem.DeleteFile(FileName);
                }
                if (!My.MyProject.Computer.FileSystem.FileExists(FileName))
                {
                    string ExportDir = My.MyProject.Computer.FileSystem.GetParentPath(FileName);
                    // A bare file name has an empty parent path; no directory is created then, and
                    // the export goes on only if DirectoryExists accepts it.
                    if (!My.MyProject.Computer.FileSystem.DirectoryExists(ExportDir) && ExportDir.Trim().Length > 0)
                        My.MyProject.Computer.FileSystem.CreateDirectory(ExportDir);
                    if (My.MyProject.Computer.FileSystem.DirectoryExists(ExportDir))
                    {
                        if (DetailedOutput)
                        {
                            var mySerializer = new System.Xml.Serialization.XmlSerializer(MsgList.GetType());
                            fsOut = new System.IO.FileStream(FileName, System.IO.FileMode.CreateNew);
                            mySerializer.Serialize(fsOut, MsgList);
                            fsOut.Close();

                            My.MySettingsProperty.Settings.XmlExportDirectory = ExportDir;
                            My.MySettingsProperty.Settings.Save();
                        }
                        else
                        {
                            string GlobalMsgsStr = "";
                            foreach (TORTERIOMessage msg in MsgList)
                            {
                                if (msg.ID >= StartMsgID)
                                {
                                    GlobalMsgsStr = GlobalMsgsStr + "\r\n" + msg.DateTime + ": ";
                                    switch (msg.Type)
                                    {
                                        case MsgTypes.unknown:
                                            {
                                                if (MsgTypeMin == MsgTypes.unknown)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_unknown: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsMessage:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsMessage)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Message: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsError_NonCritical:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsError_NonCritical)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Warning: ";
                                                }
                                                break;
                                            }
                                        case MsgTypes.IsError_Critical:
                                            {
                                                if (MsgTypeMin <= MsgTypes.IsError_Critical)
                                                {
                                                    GlobalMsgsStr += " TORTERIOMsg_Error: ";
                                                }
                                                break;
                                            }
                                    }
                                    // Each CR and each LF becomes '$' on its own, so "a\r\nb"
                                    // turns into "a$$b".
                                    if (RemoveCrLf)
                                        GlobalMsgsStr = GlobalMsgsStr + msg.Message.Replace("\r", "$").Replace("\n", "$") + " (" + msg.Source + ")";
                                    else
                                    {
                                        GlobalMsgsStr = GlobalMsgsStr + msg.Message + " (" + msg.Source + ")";
                                    }

                                    // For message "Tag missing" with {"T1","","","",""} the line
                                    // ends " #T1####"; if the message already contains '#', the
                                    // leading '#' is left out.
                                    if (!msg.ErrParamArrIsEmpty)
                                        if (msg.Message.Contains(pParamArrSplitChar.ToString()))
                                            GlobalMsgsStr = GlobalMsgsStr + " " + Strings.Join(msg.ParamArr, pParamArrSplitChar.ToString());
                                        else
                                        {
                                            GlobalMsgsStr = GlobalMsgsStr + " " + pParamArrSplitChar + Strings.Join(msg.ParamArr, pParamArrSplitChar.ToString());
                                        }
                                }
                            }
                            My.MyProject.Computer.FileSystem.WriteAllText(FileName, GlobalMsgsStr, append: false);
                        }
                        functionReturnValue = My.MyProject.Computer.FileSystem.FileExists(FileName);
                    }
                    else
                    {
                        if (ShowMsgBox_OnError)
                            Interaction.MsgBox("Directory '" + ExportDir + "' does not exist or could not be created, FUNCTION CANCELLED");
                    }
                }
                else
                {
                    if (ShowMsgBox_OnError)
                        Interaction.MsgBox("File allready exists and could not be overridden, FUNCTION CANCELLED");
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                if (fsOut != null)
                    fsOut.Close();
                MessageAdd("Error during XML-Export", "TORTERIO.TORTERIOTools.QuateVan.exportMessages", ex, MsgTypes.IsError_Critical, false, null);
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Always returns true, even if Clear throws. It also resets pMsgCounter_LastErrCritical.
        /// </summary>
        public static bool clearMessages()
        {
            bool functionReturnValue = true;
            try
            {
                if (pMsgColl != null)
                {
                    pMsgColl.Clear();
                    // Setting null rather than only clearing makes the next message constructor
                    // build a new collection and restart IDs at 1.
                    pMsgColl = null;
                }
                pMsgCounter_LastErrCritical = 0;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Minute-precision local time as 12 digits, so messages in the same minute share a stamp
        /// and the strings sort chronologically.
        /// </summary>
        public static string TORTERIODateTimeCurrent()
        {
            return Strings.Format(DateTime.Now, "yyyyMMddHHmm");
        }

        public static string TORTERIOUserCurrent()
        {
            if (!pCacheValid)
            {
                pCachedInfoUser = SystemInformation.UserName + "@" + SystemInformation.ComputerName + "." + SystemInformation.UserDomainName;
                pCacheValid = true;
            }
            return pCachedInfoUser;
        }
        private static string pCachedInfoUser = "";
        private static bool pCacheValid = false;
    }
}
