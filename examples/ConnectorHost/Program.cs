/*
 * Runs one browse-style connector action from the command line and prints its results. Main loads
 * the connector, defines the connection settings, registers the actions, picks the action named by
 * the first argument, and then defines that action's own settings. The remaining arguments either
 * set setting values or choose a mode. With --browse, it runs the settings browser for one action
 * setting; otherwise it queries the field type and shows the action's browse dialog with the
 * collected display and hidden values.
 */
using System;
using System.Collections.Generic;
using PriraTor.Connectors.CivicaAuthority;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;

namespace ConnectorHost
{
    /// <summary>
    /// Example host: does the host program's part for one action of the connector.
    /// ConnectorHost ActionId [Id=Value ...] [--browse SettingId] [--display TEXT] [--hidden TEXT]
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Exit code 1 means a cancelled browse, or a dialog result other than Success or Continue;
        /// 2 means an unknown action or setting; 0 means success.
        /// </summary>
        private const int EXIT_FAILED = 1;
        private const int EXIT_UNKNOWN = 2;

        /// <summary>
        /// Makes the main thread a single-threaded apartment, which Windows Forms dialogs shown by
        /// the action need.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var context = new ConsoleContext();
            var connector = new Connector();
            connector.Load(context);

            // Both settings sets must be defined before the argument loop, because each Id=Value
            // argument is looked up in them.
            var connection_settings = new Settings();
            connector.SettingDefinitions(context, connection_settings);
            var actions = new ConnectorActions();
            connector.RegisterActions(context, actions);

            // An action is run only if it implements IKfiBrowse; a missing or different action
            // name ends with exit code 2.
            if (args.Length == 0 || !(actions.Create(args[0]) is IKfiBrowse action))
            {
                Console.WriteLine("Unknown action: " + (args.Length == 0 ? "(none)" : args[0]));
                return EXIT_UNKNOWN;
            }
            var action_settings = new Settings();
            action.SettingDefinitions(context, action_settings);

            string browse_setting_id = null;
            var display_values = new List<string>();
            var hidden_values = new List<string>();
            for (var i = 1; i < args.Length; i++)
            {
                // A flag with no following argument falls through to the Id=Value branch and is
                // reported as an unknown setting; a repeated --browse keeps the last id.
                if (args[i] == "--browse" && i + 1 < args.Length) browse_setting_id = args[++i];
                else if (args[i] == "--display" && i + 1 < args.Length) display_values.Add(args[++i]);
                else if (args[i] == "--hidden" && i + 1 < args.Length) hidden_values.Add(args[++i]);
                else
                {
                    var separator = args[i].IndexOf('=');
                    var setting_id = separator < 0 ? null : args[i].Substring(0, separator);
                    // Connection settings are searched first, so an id defined in both sets goes
                    // to the connection setting; an argument without '=' gives a null id and is
                    // reported as unknown.
                    var setting = setting_id == null ? null : connection_settings[setting_id] ?? action_settings[setting_id];
                    if (setting == null)
                    {
                        Console.WriteLine("Unknown setting: " + args[i]);
                        return EXIT_UNKNOWN;
                    }
                    // Takes everything after the first '=', so "Path=a=b" sets "a=b" and "Path="
                    // sets an empty string.
                    setting.Value = args[i].Substring(separator + 1);
                }
            }

            var exit_code = 0;
            if (browse_setting_id != null)
            {
                if (action_settings[browse_setting_id] == null)
                {
                    Console.WriteLine("Unknown setting: " + browse_setting_id);
                    return EXIT_UNKNOWN;
                }
                var browse = action_settings.Browse(context, browse_setting_id);
                // A cancel flag or a null new value both count as cancelled.
                var cancelled = browse.Cancel || browse.NewValue == null;
                Console.WriteLine(cancelled ? "Browse cancelled" : browse.NewValue);
                if (cancelled) exit_code = EXIT_FAILED;
            }
            else
            {
                action.FieldReturnsHiddenData(context, connection_settings, action_settings, out var returns_hidden_data);
                action.GetKfiFieldType(context, connection_settings, action_settings, out var field_type);
                Console.WriteLine($"Field type: {field_type}; returns hidden data: {returns_hidden_data}");

                // The lists are printed after this call, so the output shows what they hold once
                // the action returns.
                var result = action.ShowBrowseDialog(context, connection_settings, action_settings, display_values, hidden_values);
                Console.WriteLine(result);
                display_values.ForEach(value => Console.WriteLine("Display: " + value));
                hidden_values.ForEach(value => Console.WriteLine("Hidden: " + value));
                if (result != ActionResult.Success && result != ActionResult.Continue) exit_code = EXIT_FAILED;
            }

            // Only paths that reach this point unload the connector; the unknown-action and
            // unknown-setting returns leave earlier.
            connector.Unload(context);
            return exit_code;
        }
    }
}
