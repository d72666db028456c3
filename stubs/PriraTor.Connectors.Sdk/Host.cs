// Stand-in for the host program's own side of the connector SDK, for the example host and the
// tests: a settings store, an actions registry and a context that writes to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Host
{
    public class Setting : ISetting
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public string[] Options { get; set; }
        public string Value { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class Settings : ISettings
    {
        private readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

        /// <summary>
        /// Gives null for an id that was never added.
        /// </summary>
        public ISetting this[string id] => _settings.TryGetValue(id, out var setting) ? setting : null;

        public IReadOnlyCollection<Setting> Items => _settings.Values;

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public void AddTextSetting(string id, string name, string description = "") => Add(id, name, description, "", null);

        public void AddPasswordSetting(string id, string name, string description) => Add(id, name, description, "", null);

        public void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, string[] options)
            => Add(id, name, description, default_value, options);

        public void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons browse_buttons, ConnectorEditModes edit_mode,
            string default_value = "", string file_filter = "", string initial_folder = "")
            => Add(id, name, description, default_value, null);

        /// <summary>
        /// Raises SettingBrowsing for the setting, as the host does when its browse button is
        /// pressed, and returns the event's arguments with the handler's answer.
        /// </summary>
        public SettingBrowsingEventArgs Browse(IContext context, string setting_id)
        {
            var args = new SettingBrowsingEventArgs(context, this, this[setting_id]);
            SettingBrowsing?.Invoke(this, args);
            return args;
        }

        private void Add(string id, string name, string description, string default_value, string[] options)
        {
            _settings[id] = new Setting { Id = id, Name = name, Description = description, DefaultValue = default_value, Options = options, Value = default_value };
        }
    }

    public class ConnectorActions : IConnectorActions
    {
        /// <summary>
        /// Each registered factory, by the type that it creates.
        /// </summary>
        public Dictionary<Type, Func<object>> Factories { get; } = new Dictionary<Type, Func<object>>();

        public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface
        {
            Factories[typeof(TImplementation)] = () => factory();
        }

        /// <summary>
        /// Creates the action whose ActionDescriptor has the id, or gives null.
        /// </summary>
        public object Create(string action_id)
        {
            return Factories.Where(pair => pair.Key.GetCustomAttribute<ActionDescriptorAttribute>()?.Id == action_id)
                .Select(pair => pair.Value()).FirstOrDefault();
        }
    }

    public class ConsoleContext : IContext, IFormTools
    {
        public List<string> UserErrors { get; } = new List<string>();

        public IWin32Window OwnerWindow => null;

        public IFormTools FormTools => this;

        public void LogDebugMessage(LogLevel log_level, string log_message, params object[] args)
        {
            Console.Error.WriteLine($"[{log_level}] " + (args != null && args.Length > 0 ? string.Format(log_message, args) : log_message));
        }

        public void LogException(LogLevel log_level, Exception exception, bool log_inner_exceptions = false)
        {
            LogDebugMessage(log_level, "{0}: {1}", exception.GetType().Name, exception.Message);
            while (log_inner_exceptions && (exception = exception.InnerException) != null)
            {
                LogDebugMessage(log_level, "--> {0}: {1}", exception.GetType().Name, exception.Message);
            }
        }

        public void LogUserErrorMessage(string message)
        {
            UserErrors.Add(message);
            Console.Error.WriteLine("User error: " + message);
        }

        public string ReplacePlaceholders(string text) => Environment.ExpandEnvironmentVariables(text ?? "");

        public int ShowCustomMessageBox(string caption, string text, List<CustomMessageBoxButton> buttons, CustomMessageBoxIcons icon,
            int default_button_index, int cancel_button_index, IWin32Window owner)
        {
            var result = cancel_button_index;
            using (var form = new Form { Text = caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
                layout.Controls.Add(new Label { Text = text, AutoSize = true });
                var button_panel = new FlowLayoutPanel { AutoSize = true };
                for (var i = 0; i < buttons.Count; i++)
                {
                    var index = i;
                    var button = new Button { Name = "Button" + i, Text = buttons[i].Text, Enabled = buttons[i].Enabled, AutoSize = true };
                    button.Click += (sender, e) => { result = index; form.Close(); };
                    button_panel.Controls.Add(button);
                    if (i == default_button_index) form.AcceptButton = button;
                }
                layout.Controls.Add(button_panel);
                form.Controls.Add(layout);
                form.ShowDialog(owner);
            }
            return result;
        }
    }
}
