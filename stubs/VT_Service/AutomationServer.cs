// Stand-in for what Windows does for UI Automation: serves this program's visible forms and
// controls to stubs/UIAutomation over loopback, one request a connection, and carries out their
// actions on the UI thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace VT_Service
{
    internal sealed class AutomationServer
    {
        // the control whose thread runs the forms
        private readonly Control m_UiThread;

        // ID -> element, and back; ID 0 is the program itself. An item of a list box or combo box,
        // and the List inside a combo box (index -1), is its list control with its index.
        private readonly List<object> _Elements = new List<object> { null };
        private readonly Dictionary<object, int> _Ids = new Dictionary<object, int>();

        private AutomationServer(Control uiThread)
        {
            m_UiThread = uiThread;
        }

        // Listens on a port that the system picks and names it in the folder uia under the temp
        // folder, in a file named after this process, taken away when the program ends.
        public static void Start(Control uiThread)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();

            string folder = Path.Combine(Path.GetTempPath(), "uia");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Process.GetCurrentProcess().Id.ToString());
            File.WriteAllText(file, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Application.ApplicationExit += delegate
            {
                // Stopped, the listener lets the serving thread and so the program end.
                listener.Stop();
                File.Delete(file);
            };

            var server = new AutomationServer(uiThread);
            new Thread(() => server.Serve(listener)) { IsBackground = true }.Start();
        }

        private void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient accepted;
                try
                {
                    accepted = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // stopped as the program ends
                    return;
                }

                using (TcpClient client = accepted)
                {
                    NetworkStream stream = client.GetStream();
                    string request = new StreamReader(stream).ReadLine() ?? "";
                    string answer;
                    try
                    {
                        answer = (string)m_UiThread.Invoke(new Func<string>(() => Answer(request)));
                    }
                    catch (Exception ex)
                    {
                        // Any failure in Answer, such as an unknown ID or a cast in Do to the
                        // wrong kind of control, goes back as an error line, which the client
                        // throws as InvalidOperationException; UI Automation throws its own
                        // exception types, such as ElementNotAvailableException.
                        answer = "error " + Clean(ex.GetBaseException().Message) + "\n";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        // children ID | element ID | do ID ACTION [TEXT]
        private string Answer(string request)
        {
            string[] words = request.Split(new[] { ' ' }, 4);
            object element = _Elements[Convert.ToInt32(words[1])];

            switch (words[0])
            {
                case "children":
                    return string.Concat(Children(element).Select(Line));
                case "element":
                    return Line(element);
                case "do":
                    Do(element, words[2], words.Length > 3 ? words[3] : "");
                    return "ok\n";
                default:
                    throw new InvalidOperationException("Unknown request " + words[0]);
            }
        }

        private static IEnumerable<object> Children(object element)
        {
            if (element == null)
            {
                return Application.OpenForms.Cast<Form>().Where(f => f.Visible);
            }
            if (element is Tuple<ListControl, int> part)
            {
                return part.Item2 < 0 ? Items(part.Item1) : Enumerable.Empty<object>();
            }
            if (element is ListBox listBox)
            {
                return Items(listBox);
            }
            if (element is ComboBox comboBox)
            {
                return new object[] { Tuple.Create<ListControl, int>(comboBox, -1) };
            }
            if (element is MenuStrip menuStrip)
            {
                return menuStrip.Items.OfType<ToolStripMenuItem>();
            }
            if (element is ToolStripMenuItem menuItem)
            {
                return menuItem.DropDownItems.OfType<ToolStripMenuItem>();
            }
            // A control of any kind that Kind can't name is left out, together with everything it
            // holds, so a button inside a panel is never reached; Windows shows all of a form's
            // controls, panels and group boxes among them.
            return ((Control)element).Controls.Cast<Control>().Where(c => c.Visible && Kind(c) != null);
        }

        private static IEnumerable<object> Items(ListControl list)
        {
            return Enumerable.Range(0, ItemList(list).Count).Select(i => Tuple.Create(list, i));
        }

        private static IList ItemList(ListControl list)
        {
            return list is ListBox ? (IList)((ListBox)list).Items : ((ComboBox)list).Items;
        }

        private static string Kind(object element)
        {
            if (element is Tuple<ListControl, int> part)
            {
                return part.Item2 < 0 ? "List" : "ListItem";
            }
            if (element is Form) return "Window";
            if (element is TextBox) return "Edit";
            if (element is Button) return "Button";
            if (element is Label) return "Text";
            if (element is ListBox) return "List";
            if (element is ComboBox) return "ComboBox";
            if (element is MenuStrip) return "MenuBar";
            if (element is ToolStripMenuItem) return "MenuItem";
            return null;
        }

        // ID<TAB>ControlType<TAB>AutomationId<TAB>Name<TAB>Patterns
        private string Line(object element)
        {
            string automationId = "";
            string name;
            string patterns = "";

            if (element is Tuple<ListControl, int> part)
            {
                name = part.Item2 < 0 ? NameOf(part.Item1) : part.Item1.GetItemText(ItemList(part.Item1)[part.Item2]);
                patterns = part.Item2 < 0 ? "" : "SelectionItem";
            }
            else if (element is ToolStripMenuItem menuItem)
            {
                automationId = menuItem.Name;
                name = menuItem.AccessibleName ?? menuItem.Text;
                patterns = menuItem.HasDropDownItems ? "Invoke,ExpandCollapse" : "Invoke";
            }
            else
            {
                var control = (Control)element;
                automationId = control.Name;
                name = NameOf(control);
                // Only text boxes and buttons get a pattern here; Windows also gives a form
                // WindowPattern, a list box Selection, and a combo box ExpandCollapse, none of
                // which can be driven through this server.
                patterns = control is TextBox ? "Value" : control is Button ? "Invoke" : "";
            }
            // Clean turns tabs and line breaks in a name or ID into spaces, so that each element
            // stays on one line; Windows gives the name as it is.
            return string.Join("\t", Id(element), Kind(element), Clean(automationId), Clean(name), patterns) + "\n";
        }

        // an edit box's typed text is its value, never its name
        private static string NameOf(Control control)
        {
            return control.AccessibleName ?? (control is TextBox ? "" : control.Text);
        }

        private int Id(object element)
        {
            int id;
            if (!_Ids.TryGetValue(element, out id))
            {
                id = _Elements.Count;
                _Elements.Add(element);
                _Ids[element] = id;
            }
            return id;
        }

        private void Do(object element, string action, string text)
        {
            switch (action)
            {
                case "SetValue":
                    ((TextBox)element).Text = text;
                    break;
                case "Invoke":
                    var menuItem = element as ToolStripMenuItem;
                    if (menuItem != null && menuItem.HasDropDownItems)
                    {
                        menuItem.ShowDropDown();
                    }
                    else
                    {
                        // answered first, then clicked, so that a handler opening a form can't
                        // hold the caller
                        Action click = menuItem != null ? (Action)menuItem.PerformClick : ((Button)element).PerformClick;
                        m_UiThread.BeginInvoke(click);
                    }
                    break;
                case "AddToSelection":
                    // these lists hold one choice, so another item can't be added to a chosen one
                    var choice = (Tuple<ListControl, int>)element;
                    if (choice.Item1.SelectedIndex >= 0 && choice.Item1.SelectedIndex != choice.Item2)
                    {
                        throw new InvalidOperationException("The list holds one choice only");
                    }
                    goto case "Select";
                case "Select":
                    var part = (Tuple<ListControl, int>)element;
                    part.Item1.SelectedIndex = part.Item2;
                    break;
                case "Collapse":
                    ((ToolStripMenuItem)element).HideDropDown();
                    break;
                default:
                    throw new InvalidOperationException(action + " is not an action");
            }
        }

        private static string Clean(string text)
        {
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
