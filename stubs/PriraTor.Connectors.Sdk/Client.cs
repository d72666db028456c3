// Stand-in for the host program's connector SDK: the connector, context, settings and action
// types that the connector calls. The host hands these to the connector.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult { Success, Continue, Cancel, Abort, Fail }

    public enum ConnectorEditModes { AllowManualEntry, DropDownList, ReadOnly, Required }

    public enum ConnectorBrowseButtons { None, Browse, OpenFile }

    public interface IConnector
    {
        string Id { get; }
        string DisplayName { get; }
        string Description { get; }
        string DocumentationPath { get; }
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        void RegisterActions(IContext context, IConnectorActions actions);
        ActionResult Load(IContext context);
        ActionResult Heartbeat(IContext context);
        ActionResult Unload(IContext context);
    }

    public interface IContext : ILogger
    {
        IWin32Window OwnerWindow { get; }
        IFormTools FormTools { get; }
        void LogUserErrorMessage(string message);
        string ReplacePlaceholders(string text);
    }

    public interface ISetting
    {
        string Id { get; }
        string Value { get; set; }
        bool Visible { get; set; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;
        void AddTextSetting(string id, string name, string description = "");
        void AddPasswordSetting(string id, string name, string description);
        void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, string[] options);
        void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons browse_buttons, ConnectorEditModes edit_mode,
            string default_value = "", string file_filter = "", string initial_folder = "");
    }

    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public SettingBrowsingEventArgs(IContext context, ISettings action_settings, ISetting current_setting)
        {
            Context = context;
            ActionSettings = action_settings;
            CurrentSetting = current_setting;
        }

        public IContext Context { get; }
        public ISettings ActionSettings { get; }
        public ISetting CurrentSetting { get; }
        public string NewValue { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public enum KfiFieldTypes { Text, Memo }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public interface IKfiBrowse
    {
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);
        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);
        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Tools
{
    public enum CustomMessageBoxIcons { None, Question }

    public class CustomMessageBoxButton
    {
        public CustomMessageBoxButton(string text, string tool_tip, bool enabled)
        {
            Text = text;
            ToolTip = tool_tip;
            Enabled = enabled;
        }

        public string Text { get; }
        public string ToolTip { get; }
        public bool Enabled { get; }
    }

    public interface IFormTools
    {
        /// <summary>
        /// Returns the index of the clicked button, or cancel_button_index when the box is closed.
        /// </summary>
        int ShowCustomMessageBox(string caption, string text, List<CustomMessageBoxButton> buttons, CustomMessageBoxIcons icon,
            int default_button_index, int cancel_button_index, IWin32Window owner);
    }
}
