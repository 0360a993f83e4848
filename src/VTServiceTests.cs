using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Automation;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTestProject1
{
    /// <summary>
    /// What PositiveLogonTest and ChooseServiceTest leave out or can't check themselves, each
    /// through VTService and the program that it starts, each ending the program with Exit.
    /// </summary>
    [TestClass]
    public class VTServiceTests
    {
        // VTService logs into memory, so that a test can read back what was written
        private readonly StreamWriter m_sw = new StreamWriter(new MemoryStream());

        [TestMethod]
        public void RouteNoAndServiceNoReadBackTheChosenItems()
        {
            VTService vtservice = LogOn("jsmith");

            // a route chosen before is replaced
            vtservice.RouteNo = 0;
            vtservice.RouteNo = 1;
            vtservice.ServiceNo = 2;

            // the second route of the program and the third service of that route
            Assert.AreEqual("202", vtservice.RouteNo);
            Assert.AreEqual("15:20 Airport", vtservice.ServiceNo);

            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnOK")).Invoke();
            vtservice.VTMainLaunched();
            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Exit")).Invoke();
        }

        [TestMethod]
        public void PositiveLogonTestLogsOnEveryCase()
        {
            var unitTest1 = new UnitTest1();
            unitTest1.PositiveLogonTest();
            unitTest1.CloseLogFile();

            // the first case has a field that the test doesn't know, the second case comes after it
            string log = ReadLog();
            StringAssert.Contains(log.Substring(log.LastIndexOf("] - C# UnitTestProject1 Launched")), "Username value set to mjones");
        }

        [TestMethod]
        public void LogoutBringsBackLogonWhoseExitEndsTheProgram()
        {
            VTService vtservice = LogOn("jsmith");
            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnCancel")).Invoke();
            vtservice.VTMainLaunched();

            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Logout")).Invoke();
            AutomationElement logon = null;
            Assert.IsTrue(WaitUntil(() => (logon = Window("Enter your Logon Details")) != null));

            // Once the program has ended, its windows can't be read at all.
            vtservice.GetInvokePattern(vtservice.GetLogOnFrmButton("Exit")).Invoke();
            Assert.IsTrue(WaitUntil(() => HasEnded(logon)));
        }

        [TestMethod]
        public void MenusOpenCloseAndShowSettings()
        {
            VTService vtservice = LogOn("mjones");
            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnCancel")).Invoke();
            vtservice.VTMainLaunched();

            vtservice.OpenMenu(VTService.VTServiceMenu.Help);
            vtservice.CloseMenu(VTService.VTServiceMenu.Help);
            vtservice.OpenMenu(VTService.VTServiceMenu.Actions);
            vtservice.ExecuteMenuByName("Show Settings");

            // The settings are shown only once Show Settings has been carried out.
            AutomationElement settings = null;
            Assert.IsTrue(WaitUntil(() => (settings = Window("On-Board Service").FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "lblSettings"))) != null));
            StringAssert.Contains(settings.Current.Name, "mjones");

            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Exit")).Invoke();
        }

        [TestMethod]
        public void RefusedInputIsLoggedAndThrown()
        {
            VTService vtservice = LogOn("jsmith");

            Assert.ThrowsExactly<InvalidOperationException>(() => vtservice.GetLogOnFrmButton("Cancel"));
            Assert.ThrowsExactly<InvalidOperationException>(() => vtservice.GetSetServiceFrmButton("OK"));
            // the program has three routes
            Assert.ThrowsExactly<InvalidOperationException>(() => vtservice.RouteNo = 3);

            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnCancel")).Invoke();
            vtservice.VTMainLaunched();
            Assert.ThrowsExactly<InvalidOperationException>(() => vtservice.GetMainFrmButton("btnCancel"));
            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Exit")).Invoke();

            string log = Encoding.UTF8.GetString(((MemoryStream)m_sw.BaseStream).ToArray());
            StringAssert.Contains(log, "Only valid buttons are LogOn and Exit");
            StringAssert.Contains(log, "Only valid buttons are OK and Cancel");
            StringAssert.Contains(log, "setting RouteNo Value in listRoute");
            StringAssert.Contains(log, "Only valid buttons are Logout and Exit");
        }

        [TestMethod]
        public void CreateLogFileAppendsItsHeader()
        {
            var unitTest1 = new UnitTest1();
            unitTest1.CreateLogFile();
            unitTest1.CloseLogFile();
            string before = ReadLog();

            unitTest1.CreateLogFile();
            unitTest1.CloseLogFile();
            string after = ReadLog();

            StringAssert.StartsWith(after, before);
            StringAssert.Contains(after.Substring(before.Length), "] - C# UnitTestProject1 Launched");
        }

        // starts the program and logs on, as far as the set-service form
        private VTService LogOn(string user)
        {
            VTService vtservice = new VTService(m_sw);
            vtservice.Clear();
            vtservice.Username = user;
            vtservice.Password = "secret";
            vtservice.GetInvokePattern(vtservice.GetLogOnFrmButton("LogOn")).Invoke();
            vtservice.VTSetServiceLaunched();
            return vtservice;
        }

        private static AutomationElement Window(string title)
        {
            return AutomationElement.RootElement.FindFirst(TreeScope.Children,
                new PropertyCondition(AutomationElement.NameProperty, title));
        }

        // A program that has ended refuses the connection; one that is ending answers an error.
        private static bool HasEnded(AutomationElement window)
        {
            try
            {
                window.Current.Name.ToString();
            }
            catch (SocketException)
            {
                return true;
            }
            catch (InvalidOperationException)
            {
            }
            return false;
        }

        // polls about 5 s, as VTService waits for a form
        private static bool WaitUntil(Func<bool> done)
        {
            for (var loopNo = 0; loopNo < 50; loopNo++)
            {
                if (done())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        private static string ReadLog()
        {
            // the log file that UnitTest1 writes
            using (var reader = new StreamReader(new FileStream("C:\\EVBEVAN\\Logs\\UnitTestProject1.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
