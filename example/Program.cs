/*
 * Drives the message log the way a caller would. It opens the log window and records an info
 * message, then keeps the last ID from before it provokes a failed file read and a non-critical
 * error that carries parameters. With that ID it asks whether any critical error arrived since. It
 * then exports every message to a text file and an XML file in the given folder, prints them,
 * shows the dialog and switches the log window off again.
 */
namespace TORTERIO.TORTERIOTools.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Uses QuateVan as a caller's program would: records messages, watches them in the log
    /// window, checks for new critical errors, exports them and shows the dialog.
    /// Usage: Example.exe OUTPUT_FOLDER
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Exactly one argument, the output folder, is accepted; anything else prints the usage
            // line and ends with exit code 2.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example.exe OUTPUT_FOLDER");
                return 2;
            }
            QuateVan.LogFormActive = true;
            QuateVan.MessageAdd("Example started", "Program.Main", null, QuateVan.MsgTypes.IsMessage);

            long LastErrID = QuateVan.MessagesLastID();
            try
            {
                File.ReadAllText(Path.Combine(args[0], "missing.txt"));
            }
            catch (Exception ex)
            {
                // MessageAdd2 fills Source from the calling method and class, and puts the
                // exception's details into MessageLong.
                QuateVan.MessageAdd2("Reading missing.txt failed", ex);
            }
            QuateVan.MessageAdd("Tag without drawing", "Program.Main", null, QuateVan.MsgTypes.IsError_NonCritical, false, QuateVan.getOmvParamArr("T-100", "", "Pump", "1A2F", ""));
            Console.WriteLine("New critical errors: " + QuateVan.MessagesErrOccured(LastErrID));

            string TextFile = Path.Combine(args[0], "messages.txt");
            string XmlFile = Path.Combine(args[0], "messages.xml");
            // MsgTypes.unknown selects all messages, and the last flag picks text (false) or XML
            // (true); the printed bool is the export's success.
            Console.WriteLine("Text export to " + TextFile + ": " + QuateVan.exportMessages(TextFile, QuateVan.MsgTypes.unknown, false, false));
            Console.WriteLine("XML export to " + XmlFile + ": " + QuateVan.exportMessages(XmlFile, QuateVan.MsgTypes.unknown, false, true));
            foreach (QuateVan.TORTERIOMessage msg in QuateVan.getMessages(QuateVan.MsgTypes.unknown))
            {
                Console.WriteLine(msg.ID + " " + msg.Type + ": " + msg.Message + " (" + msg.Source + ")");
            }

            Console.WriteLine("Showing the QuateVan dialog; close it to end.");
            QuateVan.MessagesShow(0, QuateVan.MsgTypes.unknown);
            QuateVan.LogFormActive = false;
            return 0;
        }
    }
}
