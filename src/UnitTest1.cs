using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;

namespace UnitTestProject1
{
    /// <summary>
    /// Summary description for UnitTest1
    /// </summary>
    [TestClass]
    public class UnitTest1
    {
        // local variables
        private string m_strNow;
        private StreamWriter m_sw;
        private string m_Filename;
        private XmlDocument m_XMLDoc;
        private XmlNode m_Node;
        private XPathNavigator m_Navigator;
        private StackFrame m_StackFrame;
        private MethodBase m_MethodBase;

        // test methods
        #region "Methods to start unit test project"
        public void CreateLogFile()
        {
            // The timestamp is taken once per test run, so every line this class writes carries
            // the launch time rather than the time of the step.
            m_strNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


            // Append keeps earlier runs in the same file. If opening for append throws, the file
            // is opened again with Create, which truncates it. FileShare.Read lets other readers
            // open the log while it is held.
            try
            {
                // Select stream which does not prevent other classes from accessing the logfile
                m_sw = new StreamWriter(new FileStream("C:\\EVBEVAN\\Logs\\UnitTestProject1.txt", FileMode.Append, FileAccess.Write, FileShare.Read));


            }

            catch (Exception)
            {

                m_sw = new StreamWriter(new FileStream("C:\\EVBEVAN\\Logs\\UnitTestProject1.txt", FileMode.Create, FileAccess.Write, FileShare.Read));
            }


            // First layer to log file
            m_sw.WriteLine("\n\n\n{0} - =====================================", m_strNow);
            // Each write is flushed straight away so the log still shows the last step reached if
            // the test throws or the process is killed.
            m_sw.WriteLine("\n[{0}] - C# UnitTestProject1 Launched", m_strNow);
            m_sw.Flush();


        }

        // Close the log after each test, so that the next test can open it again
        [TestCleanup]
        public void CloseLogFile()
        {
            m_sw?.Close();
        }
        
        /// <summary>
        /// The data file path is relative, so it resolves against the test run's working directory.
        /// If the file is missing or not well-formed XML, the exception goes up to the test method.
        /// </summary>
        private void SetUpTestDataDocument()
        {
            // Look for Test Data XML Document
            m_sw.WriteLine("\n[{0}] - Looking for XML Document ...",m_strNow);
            m_sw.Flush();

            // The only thing that needs to be changed when running unit test
            // is the URL for the Test Test Data XML file.

            m_Filename = "TestData/RawTestData.xml";

            m_sw.WriteLine("\n[{0}] - XML Document: {1}",m_strNow,m_Filename);
            m_sw.Flush();

            // DOM

            m_XMLDoc = new XmlDocument();

            m_sw.WriteLine("\n[{0}] - Document and reader defined",m_strNow);
            m_sw.Flush();

            // Load XML File Raw Data into Document

            XmlReader reader = XmlReader.Create(m_Filename);
            m_sw.WriteLine("\n[{0}] - reader created", m_strNow);
            m_sw.Flush();
            // The reader is closed whether Load returns or throws.
            try
            {
                m_XMLDoc.Load(reader);
            }
            finally
            {
                reader.Close();
            }

            // Only the document's first child is kept here, and each test then looks up its own
            // node by name from the whole document instead.
            m_Node = m_XMLDoc.FirstChild;
            m_sw.WriteLine("\n[{0}] - XML Document opened!",m_strNow);
            m_sw.Flush();
        }
        #endregion
        #region Unit Tests for VT_Service
        /// <summary>
        /// The test data must have an element named exactly like this method, and it must hold one
        /// element per test case. Each case needs a Username child followed by a Password child,
        /// because logging on happens when Password is read.
        /// </summary>
        [TestMethod]
        public void PositiveLogonTest()
        {
            // actual unit test - this is the start
            CreateLogFile();

            // Open Test Data Document
            SetUpTestDataDocument();

            // Retrieved actual test method name and use the name to retrieve
            // corresponding test data node from test data document
            // This will only work if nodes are named the same way as the methods

            m_StackFrame = new StackFrame();
            // A frame built with no arguments describes the method that created it, which here is
            // this test method. Its name becomes the XPath below, for example
            // "//PositiveLogonTest".
            m_MethodBase = m_StackFrame.GetMethod();
            m_sw.WriteLine("\n[{0}] - In Method {1}",m_strNow,m_MethodBase.Name);
            m_sw.Flush();


            // Navigator for Logon section
            String testDataXPath = "//" + m_MethodBase.Name;
            // SelectSingleNode returns the first match in document order, or null if none matches,
            // in which case the next line throws.
            XmlNode testDataNode = m_XMLDoc.SelectSingleNode(testDataXPath);

            // procee with children

            if (testDataNode.HasChildNodes)
            {
                // Create a navigator
                m_Navigator = testDataNode.CreateNavigator();

                // Move to the first test case
                m_Navigator.MoveToFirstChild();
                m_sw.WriteLine("\n[{0}] - Navigator created successfully!",m_strNow);
                m_sw.Flush();
                
            }



            // Process Logon

            if (m_Navigator.HasChildren)
            {
                // Outer loop: one pass per test case element, and each pass starts a new app
                // process.
                do
                {
                    // Moves into the case's first field element. The inner loop then walks that
                    // field and its siblings.
                    m_Navigator.MoveToFirstChild();

                    // Open VT_Service
                    VTService vtservice = new VTService(m_sw);

                    // clear username and password
                    vtservice.Clear();

                    // A branch steps into the field's text node, so MoveToParent at the end of the
                    // loop brings the navigator back to the field before MoveToNext.
                    do
                    {

                        // Field names are matched exactly, including case. Any other element is
                        // only logged.
                        if (m_Navigator.Name == "Username")
                        {

                            // Enter Username
                            m_Navigator.MoveToFirstChild();
                            // A field with no text child leaves MoveToFirstChild false, so the
                            // value is read from the field element itself.
                            vtservice.Username = m_Navigator.Value;

                        }

                        else if (m_Navigator.Name == "Password")
                        {

                            // Enter Password
                            m_Navigator.MoveToFirstChild();
                            vtservice.Password = m_Navigator.Value;


                            // Logon
                            vtservice.GetInvokePattern(vtservice.GetLogOnFrmButton("LogOn")).Invoke();

                            // Launch FormSetServive

                            vtservice.VTSetServiceLaunched();

                            // Cancel VT_SetService
                            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnCancel")).Invoke();

                            // Launch VT_Main
                            vtservice.VTMainLaunched();

                            // Exit VT_Main
                            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Exit")).Invoke();




                        }
                        else
                        {
                            // The navigator stays on the field, so MoveToNext continues with the
                            // next field of the case.
                            m_sw.WriteLine("\n[{0}] - Unknown node",m_strNow);
                            m_sw.Flush();
                        }
                        // Move back to Parent, where the branch stepped into a text node
                        if (m_Navigator.NodeType == XPathNodeType.Text)
                        {
                            m_Navigator.MoveToParent();
                        }

                    } while (m_Navigator.MoveToNext());


                    // Move back to Parent
                    m_Navigator.MoveToParent();


                } while (m_Navigator.MoveToNext());
            }


        }
        #endregion

        #region Unit Tests for VT_SetService
        /// <summary>
        /// This test uses the same data layout as the logon test, in the order Username, Password,
        /// Route, Service. Route needs the set-service form that is found after Password, and
        /// Service needs the combo that is found after Route.
        /// </summary>
        [TestMethod]
        public void ChooseServiceTest()
        {

            // start test
            CreateLogFile();
            // Open Test Data Document
            SetUpTestDataDocument();

            // Retrieved actual test method name and use the name to retrieve
            // corresponding test data node from test data document
            // This will only work if nodes are named the same way as the methods

            m_StackFrame = new StackFrame();
            // Because the method name is read at run time, renaming this test also requires
            // renaming its node in the data file.
            m_MethodBase = m_StackFrame.GetMethod();
            m_sw.WriteLine("\n[{0}] - In Method {1}", m_strNow,m_MethodBase.Name);
            m_sw.Flush();


            // Navigator for ChooseService section
            String testDataXPath = "//" + m_MethodBase.Name;
            // The data file must contain a node named after this method. A missing node makes the
            // next line throw.
            XmlNode testDataNode = m_XMLDoc.SelectSingleNode(testDataXPath);

            // procee with children

            if (testDataNode.HasChildNodes)
            {
                // Create a navigator
                m_Navigator = testDataNode.CreateNavigator();

                // Move to the first test case
                m_Navigator.MoveToFirstChild();
                m_sw.WriteLine("\n[{0}] - Navigator created successfully!", m_strNow);
                m_sw.Flush();

            }
            // If the node had no children, this can still use a navigator left over from an
            // earlier test on the same instance, or null.
            if (m_Navigator.HasChildren)
            {
                do
                {
                    // Positions the navigator on the first field of the current case.
                    m_Navigator.MoveToFirstChild();

                    // Open VT_Service
                    VTService vtservice = new VTService(m_sw);

                    // clear username and password
                    vtservice.Clear();

                    // Fields are applied in document order, so their order in the data file
                    // decides the order of the UI steps.
                    do
                    {

                        // Only Username, Password, Route and Service are recognised. Other names
                        // are logged and skipped.
                        if (m_Navigator.Name == "Username")
                        {

                            // Enter Username
                            m_Navigator.MoveToFirstChild();
                            vtservice.Username = m_Navigator.Value;

                        }

                        else if (m_Navigator.Name == "Password")
                        {


                            // Enter Password
                            m_Navigator.MoveToFirstChild();
                            // The stored value is typed into the app as-is.
                            vtservice.Password = m_Navigator.Value;


                            // Logon
                            vtservice.GetInvokePattern(vtservice.GetLogOnFrmButton("LogOn")).Invoke();

                            // Launch FormSetServive

                            vtservice.VTSetServiceLaunched();




                        }

                        else if (m_Navigator.Name == "Route")
                        {

                            // Choose Route
                            m_Navigator.MoveToFirstChild();
                            // Convert.ToInt32 throws on text that is not a number. The number is
                            // used as a zero-based index into the route list, not as a route
                            // label.
                            vtservice.RouteNo = Convert.ToInt32(m_Navigator.Value);


                        }

                        else if (m_Navigator.Name == "Service")
                        {

                            // Choose Service
                            m_Navigator.MoveToFirstChild();
                            // This value is also a zero-based index, into the service combo that
                            // was cached when the route was set.
                            vtservice.ServiceNo = Convert.ToInt32(m_Navigator.Value);


                            // OK VT_SetService
                            vtservice.GetInvokePattern(vtservice.GetSetServiceFrmButton("btnOK")).Invoke();

                            // Launch VT_Main
                            vtservice.VTMainLaunched();




                            // <BEGIN Toggle Settings>

                            // open Actions menu in VT_Main
                            vtservice.OpenMenu(VTService.VTServiceMenu.Actions);

                            // execute Show Settings menu
                            vtservice.ExecuteMenuByName("Show Settings");


                            // Exit VT_Main
                            vtservice.GetInvokePattern(vtservice.GetMainFrmButton("Exit")).Invoke();


                            // <Toggle END Settings>






                        }
                        else
                        {
                            // An unrecognised field causes no UI action, and the next sibling
                            // field is processed.
                            m_sw.WriteLine("\n[{0}] - Unknown node", m_strNow);
                            m_sw.Flush();
                        }
                        // Move back to Parent, where the branch stepped into a text node
                        if (m_Navigator.NodeType == XPathNodeType.Text)
                        {
                            m_Navigator.MoveToParent();
                        }

                    } while (m_Navigator.MoveToNext());


                    // Move back to Parent
                    m_Navigator.MoveToParent();


                } while (m_Navigator.MoveToNext());
            }


        }

        #endregion

    }
}
