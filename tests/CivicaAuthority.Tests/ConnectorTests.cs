/*
 * Drives the CivicaAuthority connector end to end through TestHost, which writes a two-row
 * Authority table (parcels 87 and 88) to a temp file named by AUTHDRIX_DATA and joins a Connector
 * and one of its actions to the stub settings, action registry and console context. Each test
 * first changes connection or action settings with Set, then calls ShowBrowseDialog or Browse.
 * Those calls run the action on their own STA thread, while each Step waits until its named form
 * is the newest open form and ready, and then posts its clicks to it. Outcomes are read from the
 * Display and Hidden lists, from the browse event's NewValue and from the user errors that the
 * context collected. Two tests start real processes, and one reaches a private method by
 * reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PriraTor.Connectors.CivicaAuthority;
using PriraTor.Connectors.CivicaAuthority.Client;
using PriraTor.Connectors.CivicaAuthority.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using Xunit;

namespace CivicaAuthority.Tests
{
    public class ConnectorTests
    {
        /// <summary>
        /// One module in the five-part " || " form that LinkModules takes; further modules follow
        /// after " ||| ". The error messages below show that an empty second, third or fourth part
        /// is reported as ProgramAlias, PrefixCode or DataField. Picking parcel 88 with this module
        /// gives the display text "A-88 at 2 Test Road" and the hidden key "MPA-88,", which is the
        /// third part followed by the ASS_NUM value and a comma.
        /// </summary>
        private const string PROPERTY_MODULE = "Property || MP || MP || ASS_NUM || [ASS_NUM] at [ADDRESS]";

        /// <summary>
        /// Acts in the module's record window: makes the first cell of the given row current, then
        /// presses the button. In the tests' expected values, row 0 is parcel 87 and row 1 is
        /// parcel 88.
        /// </summary>
        private static Step PickRecord(int row_index, string button = "OK_Button")
        {
            return new Step("ModuleWindow", form =>
            {
                var grid = form.Find<DataGridView>("Records_DataGridView");
                grid.CurrentCell = grid.Rows[row_index].Cells[0];
                form.Press(button);
            });
        }

        /// <summary>
        /// Waits until the links list holds link_count items before acting, so that a click is not
        /// posted before the list shows the result of the previous dialog.
        /// </summary>
        private static Step LinksForm(Action<Form> act, int link_count)
        {
            return new Step("ChooseLinks_Form", act, form => form.Find<ListView>("Links_ListView").Items.Count == link_count);
        }

        [Fact]
        public void Connector_defines_its_connection_settings_and_registers_its_three_actions()
        {
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                Assert.Equal(10, host.ConnectionSettings.Items.Count);
                Assert.Equal("6.5 and above", host.ConnectionSettings["ConnectionType"].Value);
                Assert.Equal(new[] { "6.5 and above", "6.10 and above" }, host.ConnectionSettings.Items.First(s => s.Id == "ConnectionType").Options);
                Assert.Equal("32-bit", host.ConnectionSettings["SdkBitness"].Value);
                // Create finds each factory by its ActionDescriptor id and gives null for an id
                // that is not registered, so a missing registration fails IsAssignableFrom.
                Assert.Equal(3, host.Actions.Factories.Count);
                Assert.All(new[] { "BrowseModuleEntityLinks", "BrowseNameRegisterLinks", "LookupModuleEntityData" },
                    action_id => Assert.IsAssignableFrom<IKfiBrowse>(host.Actions.Create(action_id)));
                // Load and Unload are called straight on the connector, without any browse first.
                Assert.Equal(ActionResult.Success, host.Connector.Load(host.Context));
                Assert.Equal(ActionResult.Success, host.Connector.Unload(host.Context));
            }
        }

        [Fact]
        public void Lookup_with_the_dotnet_client_fills_each_token_of_the_return_field()
        {
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                // The 6.10 connection type selects the .NET client, and each {NAME} token takes
                // that column of the matched row. Parcel 87 turns "{ASS_NUM} - {ADDRESS}" into
                // "A-87 - 1 Test Road".
                host.Set("ConnectionType", "6.10 and above").Set("LookupQuery", "AUPRPARC.PCL_NUM=87").Set("ReturnField", "{ASS_NUM} - {ADDRESS}");

                Assert.Equal(ActionResult.Continue, host.ShowBrowseDialog());
                Assert.Equal(new[] { "A-87 - 1 Test Road" }, host.Display);
            }
        }

        [Fact]
        public void Lookup_with_the_legacy_client_replaces_placeholders_and_returns_a_plain_field()
        {
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                // The context's ReplacePlaceholders expands %TEST_PARCEL% with
                // ExpandEnvironmentVariables, so the query becomes PCL_NUM='88'. A field name
                // without braces then returns that row's ADDRESS, here under the default 6.5
                // connection type.
                Environment.SetEnvironmentVariable("TEST_PARCEL", "88");
                host.Set("LookupQuery", "AUPRPARC.PCL_NUM='%TEST_PARCEL%'").Set("ReturnField", "ADDRESS");

                Assert.Equal(ActionResult.Continue, host.ShowBrowseDialog());
                Assert.Equal(new[] { "2 Test Road" }, host.Display);
            }
        }

        [Fact]
        public void Choose_module_links_adds_the_picked_record_after_the_existing_links()
        {
            using (var host = new TestHost("BrowseModuleEntityLinks"))
            {
                host.Set("LinkModules", PROPERTY_MODULE);
                // Seeds one existing link. The new pick's text is joined to it with " || ", and
                // its key "MPA-88," is appended to "MPA-1,".
                host.Display.Add("Old link");
                host.Hidden.Add("MPA-1,");

                // The links form opens showing the one seeded link, Add opens the record window,
                // row 1 is picked, and the form must then show two links before OK is pressed.
                var result = host.ShowBrowseDialog(
                    LinksForm(form => form.Press("Add_Button"), 1),
                    PickRecord(1),
                    LinksForm(form => form.Press("OK_Button"), 2));

                Assert.Equal(ActionResult.Continue, result);
                Assert.Equal(new[] { "Old link || A-88 at 2 Test Road" }, host.Display);
                Assert.Equal(new[] { "MPA-1,MPA-88," }, host.Hidden);
                // The action writes its FormPosition action setting during the dialog, so that
                // setting must be non-empty afterwards.
                Assert.NotEmpty(host.ActionSettings["FormPosition"].Value);
            }
        }

        [Fact]
        public void Link_modules_editor_gives_the_entered_rows_as_the_new_value()
        {
            using (var host = new TestHost("BrowseModuleEntityLinks"))
            {
                host.Set("LinkModules", PROPERTY_MODULE);

                // Raises SettingBrowsing as the host's browse button does. The row added to the
                // grid comes back as a second module after the existing one, joined by " ||| ".
                var browse = host.Browse("LinkModules", new Step("ConfigureModules_Form", form =>
                {
                    form.Find<DataGridView>("Modules_DataGridView").Rows.Add("Name", "NRENQ", "NR", "NAR_NUM", "[NAM_FAM]");
                    form.Press("OK_Button");
                }));

                Assert.Equal(PROPERTY_MODULE + " ||| Name || NRENQ || NR || NAR_NUM || [NAM_FAM]", browse.NewValue);
            }
        }

        [Fact]
        public void Location_details_editor_imports_the_configuration_file_on_refresh()
        {
            var config_path = Path.Combine(Path.GetTempPath(), "Locations.xml");
            // The file names NAM_TTL as the location name field and maps Surname to [NAM_FAM].
            File.WriteAllText(config_path, "<Config><NARContact><TRIMLocationNameField>NAM_TTL</TRIMLocationNameField><FieldMappings>"
                + "<FieldMapping><TRIMField>Surname</TRIMField><AuthorityField>[NAM_FAM]</AuthorityField></FieldMapping>"
                + "</FieldMappings></NARContact></Config>");
            using (var host = new TestHost("BrowseNameRegisterLinks"))
            {
                host.Set("NarConfigPath", config_path);

                var browse = host.Browse("NarDetails", new Step("ConfigureLocations_Form", form =>
                {
                    form.Press("ImportConfigSettings_Button");
                    form.Press("OK_Button");
                }));

                // The import adds a TITLE row from the location name field and a SURNAME row from
                // the mapping. They follow an IDNUMBER row that the file does not name.
                Assert.Equal("IDNUMBER || [nar_num] ||| TITLE || [NAM_TTL] ||| SURNAME || [NAM_FAM]", browse.NewValue);
            }
            File.Delete(config_path);
        }

        [Fact]
        public void Client_host_serves_until_its_client_process_ends()
        {
            // The sleep process plays the client, and its id is passed as --ClientProcessId. The
            // client host must still be running after 2 s, and once that process is killed it must
            // exit within 5 s with code 0.
            using (var client_process = Process.Start("sleep", "30"))
            using (var client_host = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Civica.Authority.ClientHost.exe"), "--ClientProcessId=" + client_process.Id) { UseShellExecute = false }))
            {
                Assert.False(client_host.WaitForExit(2000));
                client_process.Kill();
                Assert.True(client_host.WaitForExit(5000));
                Assert.Equal(0, client_host.ExitCode);
            }
        }

        [Fact]
        public void Session_reports_the_client_that_cannot_be_used()
        {
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                // Each case uses a fresh TestHost so that its user errors stay separate, which
                // Single and the exact list below rely on. A 64-bit SDK bitness aborts with its
                // own error.
                host.Set("SdkBitness", "64-bit");
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Contains("Authority client does not support 64-bit", host.Context.UserErrors);
            }
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                // Clearing AUTHDRIX_DATA after the constructor has set it leaves the 6.10 client
                // with no database, so loading the client fails.
                Environment.SetEnvironmentVariable("AUTHDRIX_DATA", null);
                Assert.Equal(ActionResult.Abort, host.Set("ConnectionType", "6.10 and above").ShowBrowseDialog());
                Assert.StartsWith("Load Authority client failed. Error=", host.Context.UserErrors.Single());
            }
            // An empty user in the written database makes the client report that it is not
            // connected.
            using (var host = new TestHost("LookupModuleEntityData", user: ""))
            {
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Equal(new[] { "Authority client is not connected." }, host.Context.UserErrors);
            }
        }

        [Fact]
        public void Session_is_reused_while_authority_runs_only_until_a_connection_setting_changes()
        {
            var authority_path = Path.Combine(Path.GetTempPath(), "AuthDRIX");
            // Copies sleep under the name AuthDRIX, so that a process of that name runs while the
            // session is requested. The test waits up to 5 s until GetProcessesByName sees it.
            File.Copy("/bin/sleep", authority_path, true);
            using (var authority = Process.Start(authority_path, "30"))
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => Process.GetProcessesByName("AuthDRIX").Any(), 5000));
                    // GetOrCreateSession is private. It is invoked with the context, the
                    // connection settings and an empty slot, and args[2] holds the session
                    // afterwards.
                    var get_or_create_session = typeof(Connector).GetMethod("GetOrCreateSession", BindingFlags.NonPublic | BindingFlags.Instance);
                    Func<object> session = () =>
                    {
                        var args = new object[] { host.Context, host.ConnectionSettings, null };
                        Assert.True((bool)get_or_create_session.Invoke(host.Connector, args));
                        return args[2];
                    };
                    host.Set("ApiBaseUrl", "http://localhost/one/");
                    var first = session();
                    // While the settings are unchanged, a second request gives back the very same
                    // session object.
                    Assert.Same(first, session());

                    // A changed ApiBaseUrl must give a session whose WebApiConfig carries the new
                    // URL.
                    host.Set("ApiBaseUrl", "http://localhost/two/");
                    var second = session();
                    Assert.Equal(new Uri("http://localhost/two/"), ((WebApiConfiguration)second.GetType().GetProperty("WebApiConfig").GetValue(second)).ApiBaseUrl);
                }
                finally
                {
                    authority.Kill();
                    File.Delete(authority_path);
                }
            }
        }

        [Fact]
        public void Lookup_aborts_on_a_failed_lookup_or_an_empty_setting()
        {
            using (var host = new TestHost("LookupModuleEntityData"))
            {
                // Parcel 999 has no row in the test table, so the lookup aborts, the earlier
                // Display entry stays, and exactly one error is logged.
                host.Display.Add("Previous value");
                host.Set("LookupQuery", "AUPRPARC.PCL_NUM=999").Set("ReturnField", "{ASS_NUM}");
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Equal(new[] { "Previous value" }, host.Display);
                Assert.StartsWith("Lookup Value failed: ", host.Context.UserErrors.Single());

                // Errors gather in the same host, so from here on only the last one is checked. An
                // empty query and an empty return field each abort with their own message.
                host.Set("LookupQuery", "");
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Equal("Lookup Query parameter must have a value.", host.Context.UserErrors.Last());

                host.Set("LookupQuery", "AUPRPARC.PCL_NUM=87").Set("ReturnField", "");
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Equal("Return Field parameter must have a value.", host.Context.UserErrors.Last());
            }
        }

        [Fact]
        public void Choose_module_links_aborts_on_an_empty_or_invalid_link_modules_setting()
        {
            using (var host = new TestHost("BrowseModuleEntityLinks"))
            {
                // With LinkModules left empty the action aborts. "Property || MP" has only two
                // parts, and the error names the first missing one, PrefixCode, on module #1.
                Assert.Equal(ActionResult.Abort, host.ShowBrowseDialog());
                Assert.Equal("Link Modules parameter must have a value.", host.Context.UserErrors.Last());

                Assert.Equal(ActionResult.Abort, host.Set("LinkModules", "Property || MP").ShowBrowseDialog());
                Assert.Equal("Link Modules parameter is invalid: Module #1 - Parameter is invalid: 'PrefixCode'", host.Context.UserErrors.Last());
            }
        }

        [Fact]
        public void Module_window_cancel_adds_nothing_and_a_missing_placeholder_is_removed()
        {
            using (var host = new TestHost("BrowseModuleEntityLinks"))
            {
                // NO_SUCH_FIELD is not a column in the table. The expected display of just "A-87"
                // shows that the unknown placeholder is dropped from the template.
                host.Set("ConnectionType", "6.10 and above").Set("LinkModules", "Property || MP || MP || ASS_NUM || [ASS_NUM][NO_SUCH_FIELD]");

                // The first record pick is cancelled, so the links form must still be empty. The
                // second pick, of row 0, brings it to one link.
                var result = host.ShowBrowseDialog(
                    LinksForm(form => form.Press("Add_Button"), 0),
                    PickRecord(0, "Cancel_Button"),
                    LinksForm(form => form.Press("Add_Button"), 0),
                    PickRecord(0),
                    LinksForm(form => form.Press("OK_Button"), 1));

                Assert.Equal(ActionResult.Continue, result);
                Assert.Equal(new[] { "A-87" }, host.Display);
                Assert.Equal(new[] { "MPA-87," }, host.Hidden);
            }
        }

        [Fact]
        public void Module_collection_names_the_first_missing_field_and_the_bad_module_and_writes_back_what_it_read()
        {
            // The second module's ProgramAlias is empty. TryParse fails and names module #2, yet
            // modules still holds the first module, which WriteToString gives back unchanged.
            Assert.False(ModuleCollection.TryParse(PROPERTY_MODULE + " ||| Name ||  || NR || NAR_NUM || [NAM_FAM]", out var modules, out var error_message));
            Assert.Equal("Module #2 - Parameter is invalid: 'ProgramAlias'", error_message);
            Assert.Equal(PROPERTY_MODULE, modules.WriteToString());

            var content = PROPERTY_MODULE + " ||| Name || NRENQ || NR || NAR_NUM || [NAM_FAM]";
            // A valid two-module string parses and writes back exactly as it was given.
            Assert.True(ModuleCollection.TryParse(content, out modules, out error_message));
            Assert.Equal(content, modules.WriteToString());
        }

        [Fact]
        public void Link_modules_editor_stays_open_on_a_row_with_an_empty_field()
        {
            using (var host = new TestHost("BrowseModuleEntityLinks"))
            {
                string shown_error = null;
                // No LinkModules value is set, so the added row is module #1. Its empty DataField
                // keeps the form open, and the second step waits until Error_Label shows text.
                var browse = host.Browse("LinkModules",
                    new Step("ConfigureModules_Form", form =>
                    {
                        form.Find<DataGridView>("Modules_DataGridView").Rows.Add("Name", "NRENQ", "NR", "", "[NAM_FAM]");
                        form.Press("OK_Button");
                    }),
                    new Step("ConfigureModules_Form", form =>
                    {
                        shown_error = form.Find<Label>("Error_Label").Text;
                        form.Press("Cancel_Button");
                    }, form => form.Find<Label>("Error_Label").Text != ""));

                Assert.Equal("Module #1 - Parameter is invalid: 'DataField'", shown_error);
                // Leaving through Cancel sets no new value, and the event's Cancel flag stays
                // false.
                Assert.Null(browse.NewValue);
                Assert.False(browse.Cancel);
            }
        }
    }
}
