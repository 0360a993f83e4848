// Stand-in for Windows UI Automation (System.Windows.Automation): the link to the programs whose
// windows it reaches. Windows hands every program's windows over by itself; here each program
// serves its own, and says on which loopback port in a file of the folder uia under the temp folder.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace System.Windows.Automation
{
    internal static class ProgramLink
    {
        // The lines of "children 0" of every program that serves its windows, each with its port
        internal static List<KeyValuePair<int, string>> TopLevelWindows()
        {
            var windows = new List<KeyValuePair<int, string>>();
            string folder = Path.Combine(Path.GetTempPath(), "uia");

            if (!Directory.Exists(folder))
            {
                return windows;
            }

            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    int port = Convert.ToInt32(File.ReadAllText(file).Trim());
                    foreach (string line in Ask(port, "children 0"))
                    {
                        windows.Add(new KeyValuePair<int, string>(port, line));
                    }
                }
                catch (SocketException)
                {
                    // The program has ended without taking its file away.
                    File.Delete(file);
                }
                catch (InvalidOperationException)
                {
                    // A program that is ending has no windows left to give.
                }
                catch (Exception ex) when (ex is IOException || ex is FormatException)
                {
                    // The file comes or goes with its program while it is read.
                }
            }
            return windows;
        }

        // One connection per request: one line sent, the program's lines read back
        internal static List<string> Ask(int port, string request)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                var writer = new StreamWriter(stream);
                writer.Write(request + "\n");
                writer.Flush();

                var lines = new List<string>();
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                // An error that the program answers is the caller's to see.
                if (lines.Count > 0 && lines[0].StartsWith("error "))
                {
                    throw new InvalidOperationException(lines[0].Substring(6));
                }
                return lines;
            }
        }
    }
}
