/*
 * Runs an interactive loop against the controller. The command line arguments fill DclBase's
 * shared address and client id, which have to be set before CreateCmdServer connects. Each input
 * line is then split into words and sent as a Set or a Get, and a Get answer is printed and broken
 * into items by ListItems. A GeneralException from one line is printed and the loop goes on; only
 * a failed connection ends the program early, with exit code 1.
 */
using System;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Example
{
    /// <summary>
    /// Freetext command console: sends each Set or Get line of standard input through CmdServer
    /// </summary>
    internal class CmdConsole
    {
        private const string Usage = "Usage: Set <Url> <Property> <Arg> | Get <Url> <Property> [<Arg>]";

        /// <param name="args">Controller address, then the client id if given</param>
        private static int Main(string[] args)
        {
            // With no argument the address is empty; any connect failure is reported below and
            // ends the run with code 1.
            DclBase.ControllerUrl = args.Length > 0 ? args[0] : string.Empty;
            if (args.Length > 1)
            {
                // A non-numeric or out-of-range id makes uint.Parse throw here, before the try
                // below.
                DclBase.ClientID = uint.Parse(args[1]);
            }

            CmdServer cmdServer;
            try
            {
                cmdServer = CmdServer.CreateCmdServer();
            }
            catch (GeneralException e)
            {
                Console.WriteLine("[Dcl.Example] Connect failed: {0}", e.Message);
                return 1;
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line splits into at most four words and the fourth keeps the rest of the
                // line, so 'Set robot/io Text a b' gives the argument 'a b'.
                string[] words = line.Trim().Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length == 4 && words[0] == "Set")
                    {
                        string previous;
                        cmdServer.Set(words[1], words[2], words[3], out previous);
                        Console.WriteLine("Set: previous value '{0}'", previous);
                    }
                    else if ((words.Length == 3 || words.Length == 4) && words[0] == "Get")
                    {
                        string value;
                        // A Get without an argument passes an empty string.
                        int code = cmdServer.Get(words[1], words[2], words.Length == 4 ? words[3] : string.Empty, out value);
                        Console.WriteLine("Get: code {0} value '{1}'", code, value);
                        ListItems(value);
                    }
                    else
                    {
                        Console.WriteLine(Usage);
                    }
                }
                catch (GeneralException e)
                {
                    // One failed command is reported, and the next input line is still read.
                    Console.WriteLine("[Dcl.Example] {0} failed: {1}", e.Method, e.Message);
                }
            }

            ((IDisposable)cmdServer).Dispose();
            // Reached when standard input ends, after the CmdServer has been disposed.
            return 0;
        }

        /// <summary>
        /// Lists a Get answer item by item, expecting as many properties per item as the first item has
        /// </summary>
        private static void ListItems(string value)
        {
            int noItems;
            // The first item sets the expected property count: for 'a.b.c;d.e.f' the first item
            // 'a.b.c' gives 3, and an empty answer gives 1.
            CmdServerEnumParser parser = new CmdServerEnumParser(value.Split(';')[0].Split('.').Length, '.', ';');
            parser.ItemFound = (state, properties) =>
                Console.WriteLine("  item: {0}", string.Join(" ", properties).Trim());
            parser.Parse(value, null, out noItems);
            Console.WriteLine("  {0} item(s)", noItems);
        }
    }
}
