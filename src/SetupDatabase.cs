/*
 * Collects a SQL Server instance, an authentication method, credentials and a database name, then
 * on Run checks the server version and whether the database exists. It then creates the database,
 * or adds WeltaZo tables to it, or updates it, and fills it through a CommandExecutor window.
 * After a successful run it may open an admin-user form and can start index maintenance. On Load
 * it builds an Import split button whose menu opens ImportForm dialogs, and it pre-fills the
 * fields from an IIS application's ConnectionStrings.config. runWasClicked, showCreateUserForm and
 * showDbName carry state between the click handlers, the completion callbacks and the closing
 * prompt.
 */
using WeltaZo.Setup.Database.Controls;
using WeltaZo.Setup.Database.Import;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WeltaZo.Setup.Database {

    public partial class SetupDatabase : Form {
        /// <summary>
        /// Set to true by run_Click and by every ShowImportDialog attempt, even one that then
        /// fails. While it is false, SetupDatabase_FormClosing asks the user to confirm closing.
        /// </summary>
        private bool runWasClicked = false;
        /// <summary>
        /// Controls whether ServerList_SelectedIndexChanged reveals the database-name group. The
        /// constructor sets it, but SetInstanceAndCredentials sets it to true again on every Load.
        /// </summary>
        private bool showDbName = false;
        /// <summary>
        /// Worked out in run_Click before the populate command starts, and read later by
        /// cmd_OnCommandCompleted to decide whether to open CreateAdminUserForm.
        /// </summary>
        private bool showCreateUserForm = false;

        /// <summary>
        /// Chains to the main constructor with showDbName false.
        /// </summary>
        public SetupDatabase() : this(false) { }

        /// <summary>
        /// InitializeComponent runs first so the designer controls exist before any field or
        /// handler touches them.
        /// </summary>
        public SetupDatabase(bool showDbName) {
            this.InitializeComponent();
            this.showDbName = showDbName;
        }

        /// <summary>
        /// Fills ServerList from DbHelper.GetSqlServerNames and preselects an entry. Clearing first
        /// keeps repeated calls from stacking duplicates.
        /// </summary>
        private void LoadServerNames() {
            ServerList.Items.Clear();

            List<string> names = DbHelper.GetSqlServerNames();
            // With no names found, the list stays empty, so the next ServerList_DropDown asks to
            // browse again.
            if (names == null || names.Count == 0) {
                return;
            }
            // Example: the names ["SRV2", "ALPHA"] on machine "SRV2" sort to ["ALPHA", "SRV2"].
            // FindStringExact then returns 1, and SRV2 is selected.
            names.Sort();
            ServerList.Items.AddRange(names.ToArray());

            int index = ServerList.FindStringExact(Environment.MachineName);
            // When the local machine name is not among the found servers, the first sorted name is
            // selected instead.
            if (index < 0 && names.Count > 0) {
                index = 0;
            }
            if (index >= 0) {
                ServerList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Runs the setup steps in order: version check, existence check, create or
        /// add-tables/update confirmation, user check, then the populate command in a
        /// CommandExecutor. Any exception in these steps is shown in a message box by the catch
        /// below. Declining a prompt returns early, and the finally block still restores the
        /// cursor.
        /// </summary>
        private void run_Click(object sender, EventArgs e) {
            try {
                // Set before validation, so the close prompt is skipped later even if this run
                // fails or is cancelled.
                this.runWasClicked = true;
                Cursor.Current = Cursors.WaitCursor;

                DbAuthMethod authMethod = this.GetSelectedAuthMethod();
                string loginNameText = this.loginName.Text;
                string passwordText = this.password.Text;

                string serverName = this.ServerList.Text;
                // Only SQL Server Authentication and Active Directory Password need typed
                // credentials. Windows and Active Directory Integrated skip these checks. The
                // thrown message reaches the user through the catch block.
                if (authMethod == DbAuthMethod.SqlAuthentication || authMethod == DbAuthMethod.ActiveDirectoryPassword) {
                    if (loginNameText.Length == 0) {
                        throw new Exception("A login name is required");
                    }
                    if (passwordText.Length == 0) {
                        throw new Exception("A password is required");
                    }
                }

                // Uses DatabaseName only when its group is visible and non-empty, otherwise
                // DEFAULT_DATABASE_NAME.
                string databaseName = this.GetDatabaseName();
                // The version check comes first. If it throws, no database is checked, created or
                // changed.
                DbCommand ver = new VersionSupportedDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText);
                ver.Execute();

                // ExistsDbCommand reports an existing database by throwing
                // DatabaseExistsException. Normal completion means the database is absent, so
                // create stays true.
                DbCommand cmd = new ExistsDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText);
                bool create = true;
                bool updateTables = false;
                try {
                    cmd.Execute();
                } catch (DatabaseExistsException) {
                    create = false;
                }
                // Creating a database needs an explicit Yes. Button2 (No) is the default button,
                // so pressing Enter cancels.
                if (create) {
                    string msg = string.Format("Create new database: {0}{1}{2}Are you sure?",
                        databaseName, Environment.NewLine, Environment.NewLine);
                    if (DialogResult.Yes != MessageBoxLauncher.Show(this, msg,
                        "Create new WeltaZo database",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                        return;
                    }
                    // cmd is reused for the creation step once the existence check is done.
                    cmd = new CreateDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText);
                    cmd.Execute();
                } else {
                    // Check if existing database
                    try {
                        // A database that is not a WeltaZo database is reported by
                        // IsWeltaZoDatabaseException, which leads to the add-tables prompt.
                        new IsWeltaZoDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText).Execute();
                    } catch (IsWeltaZoDatabaseException) {
                        // Reached when the existing database is not a WeltaZo database. Declining
                        // here stops the run before anything is changed.
                        string msg = string.Format("Add WeltaZo tables to database: {0}{1}{2}Are you sure?",
                            databaseName, Environment.NewLine, Environment.NewLine);
                        if (DialogResult.Yes != MessageBoxLauncher.Show(this, msg,
                            "Create new WeltaZo database",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                            return;
                        }
                        // Marks that tables will be added, so the admin-user form is offered after
                        // the run.
                        updateTables = true;
                    }

                    // Every existing database gets this confirmation, including one the user has
                    // just agreed to add tables to, so that path asks twice.
                    string updateMsg = string.Format("Connected to: {0}{1}{2}Apply updates to the WeltaZo database: {3}{4}{5}Are you sure?",
                        serverName, Environment.NewLine, Environment.NewLine, databaseName, Environment.NewLine, Environment.NewLine);
                    if (DialogResult.Yes != MessageBoxLauncher.Show(this, updateMsg,
                        "Update the WeltaZo database",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                        return;
                    }
                }

                // Only show create user form if database was created or add tables.
                this.showCreateUserForm = create || updateTables;

                // Check if there are any users in the database.
                if (!this.showCreateUserForm) {
                    // Only when no database was created and no tables were added:
                    // VerifyUsersDbCommand throws NoActiveUsersException when the database has no
                    // active users. The admin-user form is then offered as well.
                    try {
                        new VerifyUsersDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText).Execute();
                    } catch (NoActiveUsersException) {
                        this.showCreateUserForm = true;
                    }
                }

                // The handler is attached before Execute, so the populate outcome reaches
                // cmd_OnCommandCompleted. The executor window is shown with this form as owner,
                // centred on it.
                CommandExecutor cx = new CommandExecutor(new PopulateDbCommand(serverName, databaseName, authMethod, loginNameText, passwordText));
                cx.OnCommandCompleted += new CommandExecutor.CommandCompleted(this.cmd_OnCommandCompleted);
                cx.StartPosition = FormStartPosition.CenterParent;
                cx.Show(this);
                cx.Execute();
            } catch (Exception ex) {
                // Picks the message to show. For an AggregateException it uses the last inner
                // exception, taking that exception's own inner message if it has one. For other
                // exceptions it adds one level of inner message on a new line. Example: outer "A"
                // with inner "B" gives "A", newline, "B".
                string errMessage = ex.Message;
                if (ex is AggregateException ae) {
                    if (ae.InnerExceptions != null) {
                        Exception finalEx = ae.InnerExceptions.LastOrDefault();
                        if (finalEx != null) {
                            if (finalEx.InnerException != null) {
                                errMessage = finalEx.InnerException.Message;
                            } else {
                                errMessage = finalEx.Message;
                            }
                        }
                    }
                } else if (ex.InnerException != null) {
                    errMessage += Environment.NewLine + ex.InnerException.Message;
                }
                // The caption becomes the window title plus "Setup Error", through MakeCaption.
                MessageBoxLauncher.Show(this, errMessage, MakeCaption("Setup Error"));
            } finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Handles the completion of Run. After a successful run, the admin user form (if flagged)
        /// and the maintenance prompt follow.
        /// </summary>
        private void cmd_OnCommandCompleted(object sender, CommandEventArgs e) {
            // On failure it shows one of three messages, depending on whether Error and LastAction
            // are present, then returns. The admin-user form and the maintenance prompt are shown
            // only after success.
            if (!e.Success) {
                if (e.Error != null) {
                    if (!string.IsNullOrEmpty(e.LastAction)) {
                        string msg = "Command completed with errors " + Environment.NewLine
                            + "Last Action: " + e.LastAction + Environment.NewLine
                            + e.Error.Message;
                        MessageBoxLauncher.Show(this, msg, MakeCaption("Complete"));
                    } else {
                        MessageBoxLauncher.Show(this, string.Format("Command completed with errors {0}{1}",
                            Environment.NewLine,
                            e.Error.Message),
                            MakeCaption("Complete"));
                    }
                } else {
                    MessageBoxLauncher.Show(this, "Command completed with errors",
                        MakeCaption("Complete"));
                }
                return;
            }
            // After success: a confirmation, then the admin-user form if run_Click flagged it,
            // then the maintenance prompt.
            MessageBoxLauncher.Show(this, "Command completed successfully", MakeCaption("Complete"));

            if (this.showCreateUserForm) {
                // CreateAdminUserForm gets its connection string from CurrentConnectionString,
                // which reads and tests the form fields again. A connection failure is shown under
                // the caption "Create admin user".
                this.ShowImportDialog<CreateAdminUserForm>("Create admin user");
            }

            // Prompt to Run DB Maintenance on install/update
            string txt = string.Format("Run DB Maintenance now?{0}{1}Choose 'Yes' to run maintenance (recommended).{2}{3}Choose 'No' to continue without maintenance.",
                Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            // No is the default button. Only an explicit Yes starts maintenance.
            if (DialogResult.Yes == MessageBoxLauncher.Show(this, txt,
                        "Update Complete - DB Maintenance",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                // Maintenance reuses e.ConnectionString from the finished command rather than reading the
                // form fields again.
                CommandExecutor cx = new CommandExecutor(new IndexMaintenanceDbCommand(e.ConnectionString));
                // The completion goes to cmd_OnMaintenanceCompleted, which only reports, so
                // finishing maintenance does not show the admin-user form or the maintenance
                // prompt again.
                cx.OnCommandCompleted += new CommandExecutor.CommandCompleted(this.cmd_OnMaintenanceCompleted);
                cx.StartPosition = FormStartPosition.CenterParent;
                cx.Show(this);
                cx.Execute();
            }
        }

        /// <summary>
        /// Only reports the outcome of index maintenance, whether started after Run or from the
        /// import menu. Unlike cmd_OnCommandCompleted, it starts nothing further.
        /// </summary>
        private void cmd_OnMaintenanceCompleted(object sender, CommandEventArgs e) {
            // Uses the same three-way message choice as cmd_OnCommandCompleted: with LastAction,
            // with Error only, or with neither.
            if (!e.Success) {
                if (e.Error != null) {
                    if (!string.IsNullOrEmpty(e.LastAction)) {
                        string msg = "Command completed with errors " + Environment.NewLine
                            + "Last Action: " + e.LastAction + Environment.NewLine
                            + e.Error.Message;
                        MessageBoxLauncher.Show(this, msg, MakeCaption("Complete"));
                    } else {
                        MessageBoxLauncher.Show(this, string.Format("Command completed with errors {0}{1}",
                            Environment.NewLine,
                            e.Error.Message),
                            MakeCaption("Complete"));
                    }
                } else {
                    MessageBoxLauncher.Show(this, "Command completed with errors",
                        MakeCaption("Complete"));
                }
                return;
            }
            MessageBoxLauncher.Show(this, "Command completed successfully", MakeCaption("Complete"));
        }

        /// <summary>
        /// Greys out the login name, password and their labels for Windows authentication.
        /// </summary>
        private void authWindows_CheckedChanged(object sender, EventArgs e) {
            this.labelLogin.Enabled = false;
            this.loginName.Enabled = false;
            this.label3.Enabled = false;
            this.password.Enabled = false;
        }

        /// <summary>
        /// Re-enables the login name, password and their labels that authWindows_CheckedChanged
        /// disables.
        /// </summary>
        private void authSql_CheckedChanged(object sender, EventArgs e) {
            this.labelLogin.Enabled = true;
            this.loginName.Enabled = true;
            this.label3.Enabled = true;
            this.password.Enabled = true;
        }

        /// <summary>
        /// Close raises SetupDatabase_FormClosing, which may ask for confirmation and cancel the
        /// close.
        /// </summary>
        private void cancel_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Example: Text "WeltaZo Database - 5.5" with caption "Setup Error" gives "WeltaZo
        /// Database - 5.5  Setup Error", with two spaces between.
        /// </summary>
        private string MakeCaption(string caption) {
            return string.Format("{0}  {1}", Text, caption);
        }

        /// <summary>
        /// Example: with the group hidden, or with an empty name box, this returns "rsEngine". With
        /// the group visible and "Shipping" typed in, it returns "Shipping".
        /// </summary>
        private string GetDatabaseName() {
            return (groupBox2.Visible && DatabaseName.Text.Length > 0) ? DatabaseName.Text : DEFAULT_DATABASE_NAME;
        }

        /// <summary>
        /// With neither appSetting present this gives "WeltaZo Database - 5.5".
        /// </summary>
        private string GetTitleAndVersion() {
            return string.Format("{0} - {1}", this.AppTitle, this.AppVersion);
        }

        /// <summary>
        /// Read from appSettings on each access. A missing or empty "Title" falls back to "WeltaZo
        /// Database".
        /// </summary>
        private string AppTitle {
            get {
                string val = ConfigurationManager.AppSettings["Title"];
                return string.IsNullOrEmpty(val) ? "WeltaZo Database" : val;
            }
        }

        /// <summary>
        /// A missing or empty "Version" appSetting falls back to "5.5".
        /// </summary>
        private string AppVersion {
            get {
                string val = ConfigurationManager.AppSettings["Version"];
                return string.IsNullOrEmpty(val) ? "5.5" : val;
            }
        }

        /// <summary>
        /// These four strings must match, character for character, the strings in
        /// SetSelectAuthMethod and GetSelectedAuthMethod. Clearing first prevents duplicates if
        /// this runs again.
        /// </summary>
        private void LoadAuthMethodList() {
            AuthMethodList.Items.Clear();
            AuthMethodList.Items.Add("Windows Authentication");
            AuthMethodList.Items.Add("SQL Server Authentication");
            AuthMethodList.Items.Add("Active Directory Password");
            AuthMethodList.Items.Add("Active Directory Integrated");
        }

        /// <summary>
        /// Selects by item text, so LoadAuthMethodList must have run first. Any value not listed
        /// selects SQL Server Authentication.
        /// </summary>
        private void SetSelectAuthMethod(DbAuthMethod dbAuthMethod) {
            switch (dbAuthMethod) {
                case DbAuthMethod.WindowsAuthentication:
                    AuthMethodList.SelectedItem = "Windows Authentication";
                    break;
                case DbAuthMethod.SqlAuthentication:
                    AuthMethodList.SelectedItem = "SQL Server Authentication";
                    break;
                case DbAuthMethod.ActiveDirectoryPassword:
                    AuthMethodList.SelectedItem = "Active Directory Password";
                    break;
                case DbAuthMethod.ActiveDirectoryIntegrated:
                    AuthMethodList.SelectedItem = "Active Directory Integrated";
                    break;
                default:
                    AuthMethodList.SelectedItem = "SQL Server Authentication";
                    break;
            }
        }

        /// <summary>
        /// AuthMethodList is a DropDownList, so Text is the selected item or empty. Empty, for
        /// example when nothing was pre-filled, falls to the default, SqlAuthentication.
        /// </summary>
        private DbAuthMethod GetSelectedAuthMethod() {
            switch (AuthMethodList.Text) {
                case "Windows Authentication":
                    return DbAuthMethod.WindowsAuthentication;
                case "SQL Server Authentication":
                    return DbAuthMethod.SqlAuthentication;
                case "Active Directory Password":
                    return DbAuthMethod.ActiveDirectoryPassword;
                case "Active Directory Integrated":
                    return DbAuthMethod.ActiveDirectoryIntegrated;
                default:
                    return DbAuthMethod.SqlAuthentication;
            }
        }

        /// <summary>
        /// The order matters: the auth list is filled before SetInstanceAndCredentials, because
        /// that method selects an item by its text.
        /// </summary>
        private void SetupDatabase_Load(object sender, EventArgs e) {
            this.Text = this.GetTitleAndVersion();
            this.LoadAuthMethodList();

            // Import button control on menu of options
            SplitButton importBtn = new SplitButton();
            // The Import button's main part and its split arrow both lead to the context menu
            // built below.
            importBtn.Name = "Import";
            importBtn.Text = "&Import";
            importBtn.Size = new System.Drawing.Size(75, 23);
            importBtn.ShowSplit = true;
            importBtn.ContextMenuStrip = new ContextMenuStrip();

            // Each entry opens an ImportForm through ShowImportDialog, which first needs a working
            // connection from the current fields.
            importBtn.ContextMenuStrip.Items.Add("DHLeC Sort Code Data...", null, new EventHandler(DhlSortClick));
            importBtn.ContextMenuStrip.Items.Add("EAC Data...", null, new EventHandler(EacClick));
            importBtn.ContextMenuStrip.Items.Add("FIM AWB...", null, new EventHandler(this.FimClick));
            importBtn.ContextMenuStrip.Items.Add("PIT Data...", null, new EventHandler(this.PitClick));

            // Adding "-" to a ToolStrip item collection creates a separator, which groups the
            // entries.
            importBtn.ContextMenuStrip.Items.Add("-");
            importBtn.ContextMenuStrip.Items.Add("Standard Format LTL Freight Rates...", null, new EventHandler(FreightRateImportClick));
            importBtn.ContextMenuStrip.Items.Add("Package Rated Generic Carrier Import...", null, new EventHandler(DataTrakPackageRatedGenericCarrierClick));
            importBtn.ContextMenuStrip.Items.Add("Generic Special Service Fees...", null, new EventHandler(GenericSpecialServiceFeesImportClick));
            importBtn.ContextMenuStrip.Items.Add("Generic Special Service Fee Editor...", null, new EventHandler(GenericSpecialServiceFeeEditorClick));

            importBtn.ContextMenuStrip.Items.Add("-");
            importBtn.ContextMenuStrip.Items.Add("Index Maintenance", null, new EventHandler(WeltaZoIndexMaintenanceClick));
            // Shown only when the ShowCreateUserInImportMenu appSetting parses as true.
            if (this.ShowCreateUserInImportMenu) {
                importBtn.ContextMenuStrip.Items.Add("Create DS User...", null, new EventHandler(this.CreateDSUserClick));
            }

            importBtn.ContextMenuStrip.Items.Add("-");
            importBtn.ContextMenuStrip.Items.Add("Bill Of Lading Items...", null, new EventHandler(this.BillOfLadingItemImportClick));
            importBtn.ContextMenuStrip.Items.Add("Hazmat Items...", null, new EventHandler(HazmatItemImportClick));
            importBtn.ContextMenuStrip.Items.Add("Package Commodities...", null, new EventHandler(PackageCommodityItemClick));

            importBtn.ContextMenuStrip.Items.Add("-");
            importBtn.ContextMenuStrip.Items.Add("Transit Days...", null, new EventHandler(TransitDaysClick));

            importBtn.ContextMenuStrip.Items.Add("-");
            importBtn.ContextMenuStrip.Items.Add("WeltaZo Custom...", null, new EventHandler(this.WeltaZoCustomClick));

            // Clicking the main part of the button opens the same menu, through import_Click.
            importBtn.Click += new System.EventHandler(this.import_Click);
            // import_Click expects this button to be the first control in panel1.
            this.panel1.Controls.Add(importBtn);

            // Pre-fills the server, authentication, credentials and database name from the web
            // application's configuration, if one is found.
            this.SetInstanceAndCredentials();

            // Raises and focuses the window once setup of the form is done.
            this.BringToFront();
            this.Activate();
        }

        /// <summary>
        /// Reveals the database-name group and sets showDbName, so GetDatabaseName uses the
        /// DatabaseName text from here on. It then searches "Default Web Site" in IIS for one of
        /// three application paths, in a fixed order, and reads the dsConnection0101 entry from
        /// that application's ConnectionStrings.config. Any exception, such as a missing site or a
        /// missing entry, is swallowed, and the fields keep their designer values.
        /// </summary>
        private void SetInstanceAndCredentials() {
            this.showDbName = true;
            this.groupBox2.Visible = true;

            try {
                using ServerManager mgr = new ServerManager();
                Site site = mgr.Sites.FirstOrDefault(s => s.Name == "Default Web Site");
                Microsoft.Web.Administration.Application app = site.Applications["/WeltaZoEnterprise"];
                if (app == null) {
                    app = site.Applications["/WeltaZo"];
                }
                if (app == null) {
                    app = site.Applications["/WeltaZo.Web"];
                }
                if (app == null) {
                    // not found
                    return;
                }
                // The config file is looked for in the physical folder of the application's first
                // virtual directory.
                string connectionPath = Path.Combine(app.VirtualDirectories[0].PhysicalPath, "ConnectionStrings.config");
                if (File.Exists(connectionPath)) {
                    XElement connectionEntry = XDocument.Load(connectionPath).Element("connectionStrings").Elements("add")
                        .First(x => x.Attribute("name").Value.Equals("dsConnection0101"));

                    if (connectionEntry != null) {
                        // The generic builder does not merge keyword synonyms, so each setting
                        // below is tried under two spellings, such as "server" and then "Data
                        // Source".
                        DbConnectionStringBuilder builder = new DbConnectionStringBuilder() { ConnectionString = connectionEntry.Attribute("connectionString").Value };

                        this.ServerList.Text = GetValue(builder, "server");
                        if (string.IsNullOrEmpty(this.ServerList.Text)) {
                            this.ServerList.Text = GetValue(builder, "Data Source");
                        }
                        // Checks run in order, and the first match wins. Example:
                        // "Trusted_Connection=Yes" selects Windows Authentication before any
                        // Authentication keyword is looked at. A string with none of these
                        // keywords selects SQL Server Authentication.
                        if ("yes".Equals(GetValue(builder, "Trusted_Connection"), StringComparison.InvariantCultureIgnoreCase)) {
                            // Windows authentication
                            this.SetSelectAuthMethod(DbAuthMethod.WindowsAuthentication);
                        }
                        else if ("sspi".Equals(GetValue(builder, "Integrated Security"), StringComparison.InvariantCultureIgnoreCase)) {
                            // Windows authentication
                            this.SetSelectAuthMethod(DbAuthMethod.WindowsAuthentication);
                        }
                        else if ("ActiveDirectoryPassword".Equals(GetValue(builder, "Authentication"), StringComparison.InvariantCultureIgnoreCase)) {
                            this.SetSelectAuthMethod(DbAuthMethod.ActiveDirectoryPassword);
                        }
                        else if ("ActiveDirectoryIntegrated".Equals(GetValue(builder, "Authentication"), StringComparison.InvariantCultureIgnoreCase)) {
                            this.SetSelectAuthMethod(DbAuthMethod.ActiveDirectoryIntegrated);
                        }
                        else if ("SqlPassword".Equals(GetValue(builder, "Authentication"), StringComparison.InvariantCultureIgnoreCase)) {
                            this.SetSelectAuthMethod(DbAuthMethod.SqlAuthentication);
                        }
                        else {
                            // SQL Server authentication
                            this.SetSelectAuthMethod(DbAuthMethod.SqlAuthentication);
                        }
                        // Credentials are copied only when a User Id is present. A missing
                        // Password then comes through GetValue as an empty string.
                        if (!string.IsNullOrEmpty(GetValue(builder, "User Id"))) {
                            this.loginName.Text = GetValue(builder, "User Id");
                            this.password.Text = GetValue(builder, "Password") ?? string.Empty;
                        }

                        // "database" is tried first, then "Initial Catalog", which covers both
                        // spellings of the setting.
                        this.DatabaseName.Text = GetValue(builder, "database");
                        if (string.IsNullOrEmpty(this.DatabaseName.Text)) {
                            this.DatabaseName.Text = GetValue(builder, "Initial Catalog");
                        }
                    }
                }
            } catch {
                // can't do anything here
            }
        }

        /// <summary>
        /// Returns the value's string form, or an empty string when the key is absent. This lets
        /// callers test results with IsNullOrEmpty.
        /// </summary>
        private static string GetValue(DbConnectionStringBuilder b, string property) {
            if (b.TryGetValue(property, out Object value)) {
                return value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Does nothing when panel1's first control is not a SplitButton.
        /// </summary>
        private void import_Click(object sender, EventArgs e) {
            if (this.panel1.Controls[0] is SplitButton btn) {
                btn.ShowContextMenuStrip();
            }
        }

        /// <summary>
        /// This handler and the ones that follow each open their ImportForm subclass through
        /// ShowImportDialog, with the default caption "Import".
        /// </summary>
        public void AddressBookImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<AddressBookItemImport>();
        }

        public void GenericSpecialServiceFeesImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<GenericSpecialServiceFees>();
        }

        public void GenericSpecialServiceFeeEditorClick(object sender, EventArgs e)
        {
            this.ShowImportDialog<GenericSpecialServiceFeeEditor>();
        }

        public void HazmatItemImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<HazmatItemImport>();
        }

        public void PackageCommodityItemClick(object sender, EventArgs e)
        {
            this.ShowImportDialog<PackageCommodityItemImport>();
        }

        public void BillOfLadingItemImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<BillOfLadingItemImport>();
        }

        public void NegotiatedRatesImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<NegotiatedRatesImport>();
        }

        public void FreightRateImportClick(object sender, EventArgs e) {
            this.ShowImportDialog<FreightRateImport>();
        }

        public void EacClick(object sender, EventArgs e) {
            this.ShowImportDialog<EacDataLoader>();
        }

        public void PitClick(object sender, EventArgs e) {
            this.ShowImportDialog<PITDataImporter>();
        }

        public void CalClick(object sender, EventArgs e) {
            this.ShowImportDialog<CalNegotiatedRateImport>();
        }

        public void FimClick(object sender, EventArgs e) {
            this.ShowImportDialog<FimsAirwayBillImport>();
        }

        public void DhlSortClick(object sender, EventArgs e) {
            this.ShowImportDialog<DhlSortDataImporter>();
        }

        public void DataTrakStandardFormatRateClick(object sender, EventArgs e) {
            this.ShowImportDialog<StandardFormatRateImport>();
        }

        public void DataTrakStandardFormatResRateClick(object sender, EventArgs e) {
            this.ShowImportDialog<StandardFormatResRateImport>();
        }
        public void DataTrakPackageRatedGenericCarrierClick(object sender, EventArgs e)
        {
            this.ShowImportDialog<PackageRatedGenericCarrierImport>();
        }

        public void TransitDaysClick(object sender, EventArgs e) {
            this.ShowImportDialog<TransitDaysImport>();
        }

        public void UpsBasicDDUClick(object sender, EventArgs e) {
            this.ShowImportDialog<UpsBasicDDUImport>();
        }

        /// <summary>
        /// Builds and tests the connection string from the current fields, then shows the server,
        /// database, user and local time for confirmation. Maintenance runs only on Yes. A failed
        /// test arrives as an ArgumentException and is shown by the catch below.
        /// </summary>
        public void WeltaZoIndexMaintenanceClick(object sender, EventArgs e) {
            try {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.CurrentConnectionString());
                string txt = string.Format("Perform index maintenance?"
                    + "\r\n\r\n"
                    + "Server: {0}\r\nDatabase: {1}\r\n\r\nUser: " + DbCommand.GetCurrentUser()
                    + "\r\nDate: " + DateTime.Now.ToString("f")
                    + "\r\n\r\n** This activity is best done when not shipping **"
                    + "\r\n\r\nAre you sure?",
                    builder.DataSource, builder.InitialCatalog);

                // Button2 (No) is the default, so an accidental Enter does not start maintenance.
                if (DialogResult.Yes != MessageBoxLauncher.Show(this, txt,
                    "WeltaZo Index Maintenance",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                    return;
                }

                // The builder's string form is the tested connection string, handed unchanged to
                // the maintenance command.
                CommandExecutor cx = new CommandExecutor(new IndexMaintenanceDbCommand(builder.ToString()));
                cx.OnCommandCompleted += new CommandExecutor.CommandCompleted(this.cmd_OnMaintenanceCompleted);
                cx.Show(this);
                cx.Execute();
            } catch (Exception ex) {
                MessageBoxLauncher.Show(this, ex.Message, this.MakeCaption("Setup Error"));
            } finally {
                Cursor.Current = Cursors.Default;
            }
        }

        public void CreateDSUserClick(object sender, EventArgs e) {
            this.ShowImportDialog<CreateAdminUserForm>();
        }

        public void WeltaZoCustomClick(object sender, EventArgs e) {
            this.ShowImportDialog<Custom>();
        }

        public void WeltaZoStandardFormatCorpRateClick(object sender, EventArgs e) {
            this.ShowImportDialog<StandardFormatCorpRateImport>();
        }

        public void WeltaZoStandardFormatCorpFeeClick(object sender, EventArgs e) {
            this.ShowImportDialog<StandardFormatCorpFeeImport>();
        }

        public void WeltaZoStandardFormatCorpResRateClick(object sender, EventArgs e) {
            this.ShowImportDialog<StandardFormatCorpResRateImport>();
        }

        /// <summary>
        /// Shared by every menu entry: it marks the form as used, then builds T with the tested
        /// connection string as its only constructor argument and shows it modally. The using block
        /// disposes the dialog once it closes. Only ArgumentException, which includes a failed
        /// connection test from CurrentConnectionString, is caught and shown under the given
        /// caption.
        /// </summary>
        private void ShowImportDialog<T>(string caption) where T : ImportForm {
            try {
                this.runWasClicked = true;
                using (Form f = (Form)Activator.CreateInstance(typeof(T), this.CurrentConnectionString())) {
                    f.ShowDialog(this);
                }
            } catch (ArgumentException ex) {
                MessageBoxLauncher.Show(this, ex.Message, MakeCaption(caption));
            }
        }

        /// <summary>
        /// Uses "Import" as the caption for connection errors.
        /// </summary>
        private void ShowImportDialog<T>() where T : ImportForm {
            this.ShowImportDialog<T>("Import");
        }

        /// <summary>
        /// A missing or unparsable appSetting gives false. bool.TryParse accepts "true" in any
        /// letter case.
        /// </summary>
        private bool ShowCreateUserInImportMenu {
            get {
                if (bool.TryParse(ConfigurationManager.AppSettings["ShowCreateUserInImportMenu"], out bool val)) {
                    return val;
                }
                return false;
            }
        }

        /// <summary>
        /// Applies the same credential rules as run_Click but throws ArgumentException, which
        /// ShowImportDialog catches. It then runs TestConnectionDbCommand, and any failure becomes
        /// ArgumentException "Database Connection Failed" with the cause as its inner exception.
        /// The command's ToString() is returned, and callers use it as a connection string.
        /// </summary>
        private string CurrentConnectionString() {
            DbAuthMethod authMethod = this.GetSelectedAuthMethod();
            string loginNameText = this.loginName.Text;
            string passwordText = this.password.Text;
            string serverName = this.ServerList.Text;
            if (authMethod == DbAuthMethod.SqlAuthentication || authMethod == DbAuthMethod.ActiveDirectoryPassword) {
                if (loginNameText.Length == 0) {
                    throw new ArgumentException("A login name is required");
                }
                if (passwordText.Length == 0) {
                    throw new ArgumentException("A password is required");
                }
            }

            string databaseName = this.GetDatabaseName();
            TestConnectionDbCommand cmd = new TestConnectionDbCommand(serverName, databaseName,
                authMethod, loginNameText, passwordText);
            try {
                cmd.Execute();
            } catch (Exception ex) {
                throw new ArgumentException("Database Connection Failed", ex);
            }
            return cmd.ToString();
        }

        /// <summary>
        /// Offers a network browse only while the list is empty. A server name typed in, or
        /// pre-filled from config, adds no items, so the prompt still appears. After a successful
        /// load, the prompt stops.
        /// </summary>
        private void ServerList_DropDown(object sender, EventArgs e) {
            if (this.ServerList.Items.Count > 0) {
                return;
            }

            string msg = "Browse for local network SQL Server instances?" + Environment.NewLine
                + "This action may take a few moments";
            if (DialogResult.Yes == MessageBoxLauncher.Show(this, msg,
                "Browse for Local Servers",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                try {
                    Cursor.Current = Cursors.WaitCursor;
                    this.LoadServerNames();
                } finally {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Clearing PasswordChar shows the text in plain form. Nothing here masks it again, and the
        /// designer keeps this button hidden.
        /// </summary>
        private void ShowPassword_Click(object sender, EventArgs e) {
            this.password.PasswordChar = '\0';
        }

        /// <summary>
        /// Shows the database-name group when a server is picked, but only when showDbName is set.
        /// </summary>
        private void ServerList_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.showDbName) {
                this.groupBox2.Visible = true;
            }
        }

        /// <summary>
        /// Asks only until Run or an import has been tried. Any answer but Yes cancels the close,
        /// and this also covers the Close button.
        /// </summary>
        private void SetupDatabase_FormClosing(object sender, FormClosingEventArgs e) {
            if (!this.runWasClicked) {
                string msg = string.Format("Close without applying changes?{0}{1}Choose 'Yes' to close this form.{2}{3}Choose 'No' and click 'Run' to apply changes.",
                    Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
                if (DialogResult.Yes != MessageBoxLauncher.Show(this, msg,
                    "Close WeltaZo Database Setup",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                    e.Cancel = true;
                }
            }
        }
    }
}
