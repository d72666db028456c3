using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PriraTor.Connectors.CivicaAuthority;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using Xunit;

// The tests share AUTHDRIX_DATA and the open forms, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CivicaAuthority.Tests
{
    /// <summary>
    /// Joins a real Connector and one of its actions as the host does, over an Authority database
    /// that the test writes.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        private const string DATABASE = @"<authority user=""{0}"" server=""TESTSRV"">
  <table name=""AUPRPARC"" module=""MP"">
    <row><PCL_NUM>87</PCL_NUM><ASS_NUM>A-87</ASS_NUM><ADDRESS>1 Test Road</ADDRESS></row>
    <row><PCL_NUM>88</PCL_NUM><ASS_NUM>A-88</ASS_NUM><ADDRESS>2 Test Road</ADDRESS></row>
  </table>
</authority>";

        private readonly string _dataPath = Path.GetTempFileName();

        public TestHost(string action_id, string user = "tester")
        {
            File.WriteAllText(_dataPath, string.Format(DATABASE, user));
            Environment.SetEnvironmentVariable("AUTHDRIX_DATA", _dataPath);

            Connector.SettingDefinitions(Context, ConnectionSettings);
            Connector.RegisterActions(Context, Actions);
            Action = (IKfiBrowse)Actions.Create(action_id);
            Action.SettingDefinitions(Context, ActionSettings);
        }

        public ConsoleContext Context { get; } = new ConsoleContext();
        public Connector Connector { get; } = new Connector();
        public ConnectorActions Actions { get; } = new ConnectorActions();
        public Settings ConnectionSettings { get; } = new Settings();
        public Settings ActionSettings { get; } = new Settings();
        public IKfiBrowse Action { get; }
        public List<string> Display { get; } = new List<string>();
        public List<string> Hidden { get; } = new List<string>();

        public TestHost Set(string id, string value)
        {
            (ConnectionSettings[id] ?? ActionSettings[id]).Value = value;
            return this;
        }

        public ActionResult ShowBrowseDialog(params Step[] steps)
        {
            return Dialogs.Run(() => Action.ShowBrowseDialog(Context, ConnectionSettings, ActionSettings, Display, Hidden), steps);
        }

        public SettingBrowsingEventArgs Browse(string setting_id, params Step[] steps)
        {
            return Dialogs.Run(() => ActionSettings.Browse(Context, setting_id), steps);
        }

        public void Dispose()
        {
            File.Delete(_dataPath);
        }
    }

    /// <summary>
    /// What a user does in one dialog, once the dialog is the newest open form and ready.
    /// </summary>
    internal class Step
    {
        public Step(string form_type, Action<Form> act, Func<Form, bool> ready = null)
        {
            FormType = form_type;
            Act = act;
            Ready = ready ?? (form => true);
        }

        public string FormType { get; }
        public Action<Form> Act { get; }
        public Func<Form, bool> Ready { get; }
    }

    internal static class Dialogs
    {
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Runs the call on its own STA thread, as the host's UI thread, and does each step there.
        /// </summary>
        public static T Run<T>(Func<T> call, Step[] steps)
        {
            var result = default(T);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { result = call(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            foreach (var step in steps)
            {
                var form = WaitForForm(step);
                // Posted, not sent, since a click may open a modal dialog of its own.
                form.BeginInvoke(step.Act, form);
            }
            Assert.True(thread.Join(TIMEOUT), "The call did not end");
            Assert.Null(error);
            return result;
        }

        public static T Find<T>(this Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Press(this Form form, string button_name)
        {
            form.Find<Button>(button_name).PerformClick();
        }

        private static Form WaitForForm(Step step)
        {
            var deadline = DateTime.Now + TIMEOUT;
            while (DateTime.Now < deadline)
            {
                try
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (form != null && form.GetType().Name == step.FormType && form.Visible && (bool)form.Invoke(step.Ready, form))
                        return form;
                }
                catch (InvalidOperationException)
                {
                    // The open forms changed while they were read, or the form is closing.
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No ready " + step.FormType);
        }
    }
}
