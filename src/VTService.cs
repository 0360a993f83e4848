/*
 * Drives the VT_Service desktop application through UI Automation: it starts the executable, waits
 * for each of its windows by title, finds controls by AutomationId and fills, selects or invokes
 * them. Calls must follow the application's own flow. The constructor finds the logon window and
 * text boxes, VTSetServiceLaunched finds the route controls after LogOn is invoked, RouteNo
 * locates the service list that ServiceNo needs, and VTMainLaunched must run before the
 * main-window buttons and menus are used. Each window element is kept in a field that later
 * methods read, so calling out of order leaves those fields null. Progress and failures go to the
 * StreamWriter passed in, and lookup failures are logged, then thrown as
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Windows.Automation;

namespace UnitTestProject1
{
    /// <summary>
    /// Each instance starts its own copy of the application, so the tests create a new instance for
    /// every test case they read.
    /// </summary>
    public class VTService : IDisposable
    {
        // access automation elements in VT_Service and VT_Main
        private AutomationElement _VTServiceAutomationElement;
        /// <summary>
        /// Handle returned by Process.Start; Dispose uses it to close the main window and release
        /// the handle.
        /// </summary>
        private Process _VTServiceProcess;
        private AutomationElement _usernameTextBoxAutomationElement;
        private AutomationElement _passwordTextBoxAutomationElement;
        private AutomationElement _VTSetServiceAutomationElement;
        private AutomationElement _RouteNoListBoxAutomationElement;
        /// <summary>
        /// Snapshot of the route list's ListItem children, taken when VTSetServiceLaunched runs;
        /// RouteNo picks from it by position.
        /// </summary>
        private AutomationElementCollection _RouteNoListBoxItems;
        private AutomationElement _ItemToSelectInRouteNoListBox;
        /// <summary>
        /// Holds the List child of the cmbRoute control, with its children's names cached, not the
        /// combo element itself; see CachePropertiesWithScope.
        /// </summary>
        private AutomationElement _RouteNameComboAutomationElement;
        /// <summary>
        /// Filled only by the RouteNo setter, which is why ServiceNo can only be set after RouteNo.
        /// </summary>
        private AutomationElement _ServiceComboAutomationElement;
        private AutomationElement _VTMainAutomationElement;

        //logger
        private StreamWriter m_sw;

        /// <summary>
        /// Starts the executable named by the VT_SERVICE_EXE environment variable, or a fixed
        /// default path when it is unset. It then waits for the logon window and finds both text
        /// boxes, and any failed lookup closes the process before throwing.
        /// </summary>
        public VTService(StreamWriter arg_sw)
        {
            // assign sw instance passed as argument
            m_sw = arg_sw;

            // Run the app
            _VTServiceProcess = Process.Start(Environment.GetEnvironmentVariable("VT_SERVICE_EXE") ?? @"C:\EVBEVAN\Training - C#\ArticleUIAutomation\DemoApp\bin\VT_Service.exe");

            // Wait for UI to initialise

            var loopNo = 0;

            // Polls the desktop's top-level windows for the logon title up to 50 times, sleeping
            // 100 ms after each try, so it gives up after about 5 seconds of sleep; the sleep also
            // runs once after a successful find.
            do
            {

                _VTServiceAutomationElement = AutomationElement.RootElement.FindFirst(TreeScope.Children,
                    new PropertyCondition(AutomationElement.NameProperty, "Enter your Logon Details"));
                loopNo++;
                Thread.Sleep(100);
            } while (_VTServiceAutomationElement == null && loopNo < 50);

            // Check to make sure the application was found.
            if (_VTServiceAutomationElement == null)
            {
                LogEntry("VT_Service must be running");
                // Closes the process that was just started, so a failed lookup does not leave the
                // application open.
                Dispose();
                throw new InvalidOperationException("VT_Service must be running");
            }

            // find username background text control in UI automation       

            _usernameTextBoxAutomationElement = _VTServiceAutomationElement.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "Username"));

            // Controls are matched by AutomationId among all descendants of the logon window, and
            // the first match is used.
            if (_usernameTextBoxAutomationElement == null)
            {
                LogEntry("Could not find username box");
                Dispose();
                throw new InvalidOperationException("Could not find username box");
            }

            // find password background text control in UI automation

            _passwordTextBoxAutomationElement = _VTServiceAutomationElement.FindFirst(TreeScope.Descendants,
            new PropertyCondition(AutomationElement.AutomationIdProperty, "Password"));

            if (_passwordTextBoxAutomationElement == null)
            {
                LogEntry("Could not find password box");
                Dispose();
                throw new InvalidOperationException("Could not find password box");
            }


        }

        // launch VT_SetService
        public void VTSetServiceLaunched()
        {
            // loop until SetService form is created

            var loopNo = 0;

            // Uses the same 50-try, 100 ms polling as the constructor, but failures here throw
            // without closing the process.
            do
            {

                _VTSetServiceAutomationElement = AutomationElement.RootElement.FindFirst(TreeScope.Children,
                    new PropertyCondition(AutomationElement.NameProperty, "Set Your Route and Service"));
                loopNo++;
                Thread.Sleep(100);
            } while (_VTSetServiceAutomationElement == null && loopNo < 50);

            // Check to make sure the application was found.
            if (_VTSetServiceAutomationElement == null)
            {
                LogEntry("VTSetService failed to launch");
                throw new InvalidOperationException("VTSetService failed to launch");
            }


            // locate route AutomationElement

            // find route list in VT_SetService
            _RouteNoListBoxAutomationElement = _VTSetServiceAutomationElement.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "listRoute"));

            if (_RouteNoListBoxAutomationElement == null)
            {
                LogEntry("Could not find route list box");
                throw new InvalidOperationException("Could not find route list box");
            }

            // The ListItem children are read once here, so items added to the list later are not
            // in this collection.
            _RouteNoListBoxItems =
               _RouteNoListBoxAutomationElement.FindAll(
               TreeScope.Children,
               new PropertyCondition(AutomationElement.ControlTypeProperty,
               ControlType.ListItem));


            // cache route name combo so that code can set name when route no is set
            _RouteNameComboAutomationElement = CachePropertiesWithScope(_VTSetServiceAutomationElement.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "cmbRoute")));


            // CachePropertiesWithScope returns null when cmbRoute has no List child, which this
            // check turns into an exception.
            if (_RouteNameComboAutomationElement == null)
            {
                LogEntry("Could not find route name combo box");
                throw new InvalidOperationException("Could not find route name combo box");
            }





        }

        // launch VT_Main
        public void VTMainLaunched()
        {
            // loop until Main form is created

            var loopNo = 0;

            // Only the window is stored here; its buttons and menus are searched for later, each
            // time they are used.
            do
            {

                _VTMainAutomationElement = AutomationElement.RootElement.FindFirst(TreeScope.Children,
                    new PropertyCondition(AutomationElement.NameProperty, "On-Board Service"));
                loopNo++;
                Thread.Sleep(100);
            } while (_VTMainAutomationElement == null && loopNo < 50);

            // Check to make sure the application was found.
            if (_VTMainAutomationElement == null)
            {
                LogEntry("VTMain failed to launch");
                throw new InvalidOperationException("VTMain failed to launch");
            }


        }


        // get UserName value
        public object Username
        {
            get
            {
                // Returns the box's Name property, not the text typed into it; the setter writes
                // through ValuePattern instead.
                return _usernameTextBoxAutomationElement.GetCurrentPropertyValue(AutomationElement.NameProperty);
            }
            // set Username value
            set
            {
                // With a null text box the setter does nothing, but the constructor throws before
                // an instance can exist in that state.
                if (_usernameTextBoxAutomationElement != null)
                {
                    try
                    {
                        // Any failure here, including a null pattern, is logged and rethrown as
                        // InvalidOperationException with the original message; the original
                        // exception is not kept as inner exception.
                        var valuePattern = _usernameTextBoxAutomationElement.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
                        valuePattern.SetValue(value.ToString());
                        LogEntry("Username value set to " + value.ToString());

                    }
                    catch (Exception ex)
                    {
                        LogEntry("Error " + ex.Message + " setting Username Value in " + _usernameTextBoxAutomationElement.Current.AutomationId.ToString());
                        throw new InvalidOperationException("Error " + ex.Message + " setting Username Value in " + _usernameTextBoxAutomationElement.Current.AutomationId.ToString());
                    }
                }
            }
        }

        // get Password value
        public object Password
        {
            get
            {
                return _passwordTextBoxAutomationElement.GetCurrentPropertyValue(AutomationElement.NameProperty);
            }
            // set Password value
            set
            {
                if (_passwordTextBoxAutomationElement != null)
                {
                    try
                    {
                        var valuePattern = _passwordTextBoxAutomationElement.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
                        valuePattern.SetValue(value.ToString());
                        // Unlike Username, this log line records only that the value was set, not
                        // the value itself.
                        LogEntry("password value set");

                    }
                    catch (Exception ex)
                    {
                        LogEntry("Error " + ex.Message + " setting password Value in " + _passwordTextBoxAutomationElement.Current.AutomationId.ToString());
                        throw new InvalidOperationException("Error " + ex.Message + " setting password Value in " + _passwordTextBoxAutomationElement.Current.AutomationId.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Goes through both setters, so each one writes a log entry and either one can throw.
        /// </summary>
        public void Clear()
        {
            Username = "";
            Password = "";
        }

        // get invoke  button

        public InvokePattern GetInvokePattern(AutomationElement element)
        {
            // GetCurrentPattern throws InvalidOperationException when the element lacks
            // InvokePattern, and callers chain Invoke() directly onto the result.
            return element.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;


        }

        // To access Logon form, LogOn and Exit buttons
        public AutomationElement GetLogOnFrmButton(string argBtnName)
        {
            AutomationElement button;

            // Only LogOn and Exit pass, compared case-sensitively; the same string is the
            // AutomationId searched for below.
            if (argBtnName != "LogOn" && argBtnName != "Exit")
            {
                LogEntry("Only valid buttons are LogOn and Exit");
                throw new InvalidOperationException("Only valid buttons are LogOn and Exit");
            }


            button = _VTServiceAutomationElement.FindFirst(TreeScope.Descendants,
                      new PropertyCondition(AutomationElement.AutomationIdProperty,
                      argBtnName));
            if (button == null)
            {
                LogEntry("Could not find button corresponding to " + argBtnName);
                throw new InvalidOperationException("Could not find button corresponding to " + argBtnName);
            }
            return button;

        }

        // Get RouteNo value

        public object RouteNo
        {
            get
            {
                return _RouteNoListBoxAutomationElement.GetCurrentPropertyValue(AutomationElement.NameProperty);
            }
            // set Route No value
            set
            {
                // Does nothing when VTSetServiceLaunched has not run, because the list box field
                // is still null.
                if (_RouteNoListBoxAutomationElement != null)
                {
                    try
                    {
                        AutomationElement comboItem;
                        // value is a zero-based position, so RouteNo = 2 picks the third ListItem
                        // in the snapshot; an index out of range throws and is rethrown by the
                        // catch below.
                        _ItemToSelectInRouteNoListBox = _RouteNoListBoxItems[Convert.ToInt32(value.ToString())];

                        object controlPattern = null;
                        // An item without SelectionItemPattern is skipped without notice, and the
                        // route-name combo below is still updated.
                        if (_ItemToSelectInRouteNoListBox.TryGetCurrentPattern(SelectionItemPattern.Pattern, out controlPattern))
                        {
                            (controlPattern as SelectionItemPattern).Select();
                            (controlPattern as SelectionItemPattern).AddToSelection();
                        }

                        LogEntry("RouteNo value set to " + value.ToString());
                        // Cache the cached element in the cache property of route name combo
                        comboItem = _RouteNameComboAutomationElement.CachedChildren[Convert.ToInt32(value)];
                        LogEntry("Route name set to " + comboItem.Cached.Name);
                        Select(comboItem);
                        // cache service name combo so that we can set service
                        _ServiceComboAutomationElement = CachePropertiesWithScope(_VTSetServiceAutomationElement.FindFirst(TreeScope.Descendants,
                                      new PropertyCondition(AutomationElement.AutomationIdProperty, "cmbService")));

                        // This throw is inside the try, so it reaches the caller wrapped a second
                        // time by the catch below.
                        if (_ServiceComboAutomationElement == null)
                        {
                            LogEntry("Could not find service combo box");
                            throw new InvalidOperationException("Could not find service combo box");
                        }

                    }
                    catch (Exception ex)
                    {
                        LogEntry("Error " + ex.Message + " setting RouteNo Value in " + _RouteNoListBoxAutomationElement.Current.AutomationId.ToString());
                        throw new InvalidOperationException("Error " + ex.Message + " setting RouteNo Value in " + _RouteNoListBoxAutomationElement.Current.AutomationId.ToString());
                    }
                }
            }




        }

        // Get Service No value

        public object ServiceNo
        {
            get
            {
                return _ServiceComboAutomationElement.GetCurrentPropertyValue(AutomationElement.NameProperty);
            }
            // set Service No value
            set
            {

                // There is no null check or try here, so if RouteNo was never set this line throws
                // NullReferenceException. value is a zero-based index into the cached service
                // list, and 0 selects its first entry.
                AutomationElement comboItem = _ServiceComboAutomationElement.CachedChildren[Convert.ToInt32(value.ToString())];
                LogEntry("Service name set to " + comboItem.Cached.Name);
                Select(comboItem);



            }




        }

        // To access SetService form, OK and Cancel buttons
        public AutomationElement GetSetServiceFrmButton(string argBtnName)
        {
            AutomationElement button;

            // The accepted strings are the AutomationIds btnOK and btnCancel, while the message
            // uses the display words OK and Cancel.
            if (argBtnName != "btnOK" && argBtnName != "btnCancel")
            {
                LogEntry("Only valid buttons are OK and Cancel");
                throw new InvalidOperationException("Only valid buttons are OK and Cancel");
            }


            button = _VTSetServiceAutomationElement.FindFirst(TreeScope.Descendants,
                      new PropertyCondition(AutomationElement.AutomationIdProperty,
                      argBtnName));
            if (button == null)
            {
                LogEntry("Could not find button corresponding to " + argBtnName);
                throw new InvalidOperationException("Could not find button corresponding to " + argBtnName);
            }
            return button;

        }
        // To access Main form, Logout and Exit buttons
        public AutomationElement GetMainFrmButton(string argBtnName)
        {
            AutomationElement button;

            if (argBtnName != "Logout" && argBtnName != "Exit")
            {
                LogEntry("Only valid buttons are Logout and Exit");
                throw new InvalidOperationException("Only valid buttons are Logout and Exit");
            }


            // Relies on VTMainLaunched having stored the main window; before that the field is
            // null and this call throws NullReferenceException.
            button = _VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                      new PropertyCondition(AutomationElement.AutomationIdProperty,
                      argBtnName));
            if (button == null)
            {
                LogEntry("Could not find button corresponding to " + argBtnName);
                throw new InvalidOperationException("Could not find button corresponding to " + argBtnName);
            }
            return button;

        }






        // open a parent menu in VT_Main
        public void OpenMenu(VTServiceMenu menu)
        {
            // Opens the top-level item through InvokePattern, while CloseMenu uses
            // ExpandCollapsePattern on the same element.
            var invokeMenu = this.GetInvokeMenuPattern(menu);

            invokeMenu.Invoke();
        }

        // close the menu
        public void CloseMenu(VTServiceMenu menu)
        {
            var expandMenu = this.FindMenu(menu);
            expandMenu.Collapse();
        }

        // Choose action within the parent menu item.
        public void ExecuteMenuByName(string menuName)
        {
            // Takes the first element in the main window whose display name matches; when nothing
            // matches, the method returns without logging or throwing.
            AutomationElement menu = this._VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.NameProperty, menuName));
            if (menu != null)
            {
                var invokeMenuAction = menu.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                if (invokeMenuAction != null)
                {
                    invokeMenuAction.Invoke();
                }
            }
        }

        #region IDisposable members
        /// <summary>
        /// CloseMainWindow only asks the main window to close and does not wait; Process.Dispose
        /// then frees the handle but does not end the process.
        /// </summary>
        public void Dispose()
        {
            // Dispose is called only by the constructor when it fails, because VTService is never
            // put in a using block.
            _VTServiceProcess.CloseMainWindow();
            _VTServiceProcess.Dispose();
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// The member names double as the menu items' Name property through ToString, so Actions
        /// searches for an element named "Actions".
        /// </summary>
        public enum VTServiceMenu
        {
            Actions,
            Help
        }
        #endregion

        /// <summary>
        /// A menu name that is not found makes parentMenu null, so the code throws inside the try.
        /// The catch then searches again, gets null, and puts an empty element into the message.
        /// </summary>
        private ExpandCollapsePattern FindMenu(VTServiceMenu menu)
        {
            try
            {
                AutomationElement parentMenu = this._VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                 new PropertyCondition(AutomationElement.NameProperty, menu.ToString()));
                LogEntry("Menu Element " + parentMenu.ToString());
                // CloseMenu calls Collapse on the pattern returned here.
                return parentMenu.GetCurrentPattern(ExpandCollapsePattern.Pattern) as ExpandCollapsePattern;
            }
            catch (Exception ex)
            {
                LogEntry("Error " + ex.Message + " expanding menu in " + _VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                 new PropertyCondition(AutomationElement.NameProperty, menu.ToString())));
                throw new InvalidOperationException("Error " + ex.Message + " expanding menu in " + _VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                 new PropertyCondition(AutomationElement.NameProperty, menu.ToString())));
            }
        }

        // open parent menuitem in VT_Main
        public InvokePattern GetInvokeMenuPattern(VTServiceMenu menu)
        {
            // parent menu
            AutomationElement parentMenu = this._VTMainAutomationElement.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.NameProperty, menu.ToString()));
            // parentMenu is null when no element has the menu's name, and then this line throws
            // NullReferenceException.
            LogEntry("Menu Element " + parentMenu.ToString());
            return parentMenu.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
        }

        // cache a control containing a list to interrogate it efficiently
        private AutomationElement CachePropertiesWithScope(AutomationElement elementMain)
        {
            // Request name property. 
            var cacheRequest = new CacheRequest();
            // Only Name is cached, and that is the property RouteNo and ServiceNo read through
            // Cached.Name.
            cacheRequest.Add(AutomationElement.NameProperty);

            // Request only the element and its children. 
            cacheRequest.TreeScope = TreeScope.Element | TreeScope.Children;
            AutomationElement combo;
            // Obtain cached elements. 
            using (cacheRequest.Activate())
            {
                // The cache request applies only inside the using block, so the List child found
                // there carries cached names for itself and each of its items.
                Condition condition = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.List);
                combo = elementMain.FindFirst(TreeScope.Children, condition);

            }
            if (combo == null)
                return null;
            // Logs every cached item name in order, so the log shows which name sits at each index
            // that RouteNo and ServiceNo use.
            foreach (AutomationElement comboItem in combo.CachedChildren)
            {

                LogEntry("Caching:" + comboItem.Cached.Name);

            }
            // A list with no items makes this index throw.
            AutomationElement comboChild = combo.CachedChildren[0];
            LogEntry("Caching child:" + comboChild.CachedParent.Cached.Name);
            return combo;
        }

        // for selecting
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/7417f522-8fd8-4e9c-b27b-529ce88c6b7e/scrolling-to-specific-point-of-a-treeview-using-ui-automation?forum=winformsdesigner
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/e099e269-9a1d-4cc8-b99d-961701b9daf8/text-verification-using-ui-automation?forum=windowsautomationdev
        protected void Select(AutomationElement element)
        {
            // GetCurrentPattern throws when the element lacks SelectionItemPattern; Select
            // replaces any current selection with this item.
            SelectionItemPattern item = (SelectionItemPattern)element.GetCurrentPattern(SelectionItemPattern.Pattern);
            item.Select();
        }

        // LogEntry
        public void LogEntry(string arg_LogStr)
        {
            string strNow;
            strNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Each entry gets the current time. The writer belongs to the caller and is not closed
            // here, and flushing keeps the file current for other readers.
            m_sw.WriteLine("[{0}] - {1}", strNow, arg_LogStr);
            m_sw.Flush();
        }
    }

}
