// Stand-in for VT_Service.exe, the program under test: its logon, set-service and main forms, with
// the titles and control names that VTService looks up, and a few routes written in.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VT_Service
{
    /// <summary>
    /// Imitates a three-form flow. The logon form is shown before the message loop starts and is
    /// handed to AutomationServer.Start. Log On hides it and opens the route form with the typed
    /// user name. OK or Cancel there closes that form and opens the main form with the chosen route
    /// and service, or with "none". Logout then returns to the emptied logon form. The loop runs
    /// with no main form, so closing a form does not end it; the Exit buttons end it through
    /// Application.Exit.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var logon = new LogonForm();
            logon.Show();
            AutomationServer.Start(logon);
            Application.Run();
        }
    }

    internal sealed class LogonForm : Form
    {
        private readonly TextBox m_Username = new TextBox { Name = "Username", Location = new Point(100, 20) };
        private readonly TextBox m_Password = new TextBox { Name = "Password", Location = new Point(100, 50), PasswordChar = '*' };

        public LogonForm()
        {
            Name = "LogonForm";
            Text = "Enter your Logon Details";
            var logOn = new Button { Name = "LogOn", Text = "Log On", Location = new Point(20, 90) };
            var exit = new Button { Name = "Exit", Text = "Exit", Location = new Point(120, 90) };
            logOn.Click += delegate
            {
                Hide();
                new SetServiceForm(this, m_Username.Text).Show();
            };
            exit.Click += delegate { Application.Exit(); };
            Controls.AddRange(new Control[]
            {
                new Label { Name = "lblUsername", Text = "Username", Location = new Point(20, 23) }, m_Username,
                new Label { Name = "lblPassword", Text = "Password", Location = new Point(20, 53) }, m_Password,
                logOn, exit
            });
        }

        // back from the main form's Logout, emptied
        public void ShowEmptied()
        {
            m_Username.Text = "";
            m_Password.Text = "";
            Show();
        }
    }

    internal sealed class SetServiceForm : Form
    {
        // number, name and services of each route
        private static readonly string[][] _Routes =
        {
            new[] { "101", "Harbour Line", "07:00 Harbour", "12:30 Harbour", "18:45 Harbour" },
            new[] { "202", "Airport Express", "06:10 Airport", "09:40 Airport", "15:20 Airport" },
            new[] { "303", "University Loop", "08:05 University", "13:15 University", "17:55 University" }
        };

        public SetServiceForm(LogonForm logon, string user)
        {
            Name = "SetServiceForm";
            Text = "Set Your Route and Service";
            var listRoute = new ListBox { Name = "listRoute", Location = new Point(20, 20), Size = new Size(80, 80) };
            var cmbRoute = new ComboBox { Name = "cmbRoute", Location = new Point(120, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            var cmbService = new ComboBox { Name = "cmbService", Location = new Point(120, 60), DropDownStyle = ComboBoxStyle.DropDownList };
            var btnOK = new Button { Name = "btnOK", Text = "OK", Location = new Point(20, 120) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(120, 120) };

            listRoute.Items.AddRange(_Routes.Select(r => r[0]).ToArray());
            cmbRoute.Items.AddRange(_Routes.Select(r => r[1]).ToArray());
            listRoute.SelectedIndexChanged += delegate { cmbRoute.SelectedIndex = listRoute.SelectedIndex; };
            cmbRoute.SelectedIndexChanged += delegate
            {
                cmbService.Items.Clear();
                cmbService.Items.AddRange(_Routes[cmbRoute.SelectedIndex].Skip(2).ToArray());
            };
            btnOK.Click += delegate { GoOn(new MainForm(logon, user, cmbRoute.Text, cmbService.Text)); };
            btnCancel.Click += delegate { GoOn(new MainForm(logon, user, "none", "none")); };
            Controls.AddRange(new Control[] { listRoute, cmbRoute, cmbService, btnOK, btnCancel });
        }

        private void GoOn(MainForm main)
        {
            Close();
            main.Show();
        }
    }

    internal sealed class MainForm : Form
    {
        public MainForm(LogonForm logon, string user, string route, string service)
        {
            Name = "MainForm";
            Text = "On-Board Service";
            var lblSettings = new Label
            {
                Name = "lblSettings",
                Text = "User " + user + ", route " + route + ", service " + service,
                Location = new Point(20, 40),
                AutoSize = true,
                Visible = false
            };
            var lblAbout = new Label { Name = "lblAbout", Text = "VT_Service stand-in", Location = new Point(20, 70), AutoSize = true, Visible = false };
            var logout = new Button { Name = "Logout", Text = "Logout", Location = new Point(20, 120) };
            var exit = new Button { Name = "Exit", Text = "Exit", Location = new Point(120, 120) };

            var menu = new MenuStrip { Name = "menuMain" };
            var actions = new ToolStripMenuItem("Actions") { Name = "menuActions" };
            actions.DropDownItems.Add(new ToolStripMenuItem("Show Settings", null, delegate { lblSettings.Visible = !lblSettings.Visible; }) { Name = "menuShowSettings" });
            var help = new ToolStripMenuItem("Help") { Name = "menuHelp" };
            help.DropDownItems.Add(new ToolStripMenuItem("About", null, delegate { lblAbout.Visible = true; }) { Name = "menuAbout" });
            menu.Items.AddRange(new ToolStripItem[] { actions, help });
            MainMenuStrip = menu;

            logout.Click += delegate
            {
                Close();
                logon.ShowEmptied();
            };
            exit.Click += delegate { Application.Exit(); };
            Controls.AddRange(new Control[] { menu, lblSettings, lblAbout, logout, exit });
        }
    }
}
