/*
 * Shows quarantined files fetched through RemediationProxy in a filterable grid and sends
 * quarantine, delete, import, restore and permanent-delete requests for them. Refresh starts
 * FetchQuarantineList on a worker thread, which reads every id, loads the records for the chosen
 * client into _quarantineDB and binds that table to the grid through Invoke. Each submitted
 * request is stored in _requests under the id the proxy returns, so RemCallbackHandler can match
 * later status callbacks to a path and type, report them in the status strip and refresh after
 * success or a reboot prompt. _locker guards _requests, _listLocker serializes list loading
 * against selection handling, and _logLocker serializes log writes. RemMgr_Load must finish first,
 * since it creates the table, the proxy and the request map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RemediationProxyLib;
using System.Threading;
using EPNetUtils.Helper;
using RemediationServiceContractLib;
using Microsoft.Win32;
using RemediationManagerUI.Properties;
namespace RemediationManagerUI {
    public partial class RemMgr : Form {
        /// <summary>
        /// Registry subkey and value read by ShowHiddenButtons through RegistryHelper; the value is
        /// a string of letters, each of which makes one hidden button visible.
        /// </summary>
        public const string DisplayHiddenButtonsRegistryPath = @"CheckPoint\Endpoint Security\Remediation";
        public const string DisplayHiddenButtonsRegistryName = @"DisplayHiddenButtons";

        /// <summary>
        /// The log file sits in the application base directory and is named after the AppDomain
        /// friendly name plus ".log", so an app domain named "RemUI.exe" writes "RemUI.exe.log".
        /// </summary>
        private static readonly string LogName = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName + ".log";
        /// <summary>
        /// Stays false until RemMgr_Load succeeds, so the SelectedIndexChanged raised while the
        /// combo is being bound does not start a refresh before the proxy and request map exist.
        /// </summary>
        private Boolean _loaded;
        /// <summary>
        /// Maps the request id returned by the proxy to the local path and action, so callbacks can
        /// be matched; reads and writes happen under _locker.
        /// </summary>
        private Dictionary<Int64, InternalRequest> _requests;
        /// <summary>
        /// Holds one string column per SerializedQuarantine property; FetchQuarantineList clears
        /// and refills it in place, and its DefaultView carries the column filters.
        /// </summary>
        private DataTable _quarantineDB;
        private RemediationProxy _proxy;
        /// <summary>
        /// At most one filter per column name; the whole set is turned back into a RowFilter
        /// expression whenever one entry changes.
        /// </summary>
        private Dictionary<string, FilterValue> _filters;
        private RestoreSelector _restoreSelector;
        /// <summary>
        /// Client chosen in the combo; the fetch worker reads it to decide which records to keep.
        /// </summary>
        private ClientIdentifier _lstClientsSelectedItem;
        /// <summary>
        /// Time of the latest combo change and whether a debounce thread is already waiting;
        /// together they collapse quick successive changes into one refresh.
        /// </summary>
        private DateTime _selectedIndexChangeTime;
        private bool _waitingForSelectedIndexChanged;
        private btnRefreshClicked _btnRefreshClick;
        /// <summary>
        /// True while the fetch worker rebuilds the table, so grid SelectionChanged events raised
        /// by rebinding are ignored.
        /// </summary>
        private bool isListLoading = false;
        /// <summary>
        /// Delegate instances created once in the constructor and passed to Invoke, so worker and
        /// callback threads can touch controls on the UI thread.
        /// </summary>
        private updateButtonVisibility _updateButtonVisibility;
        private updateGridDS _dlgUpdateDS;
        private upd _dlgUpdateStatus;

        /// <summary>
        /// _locker guards _requests and thread start, _listLocker is held for a whole list fetch,
        /// and _logLocker serializes appends to the log file.
        /// </summary>
        private object _locker = new object();
        private object _listLocker = new object();
        private object _logLocker = new object();

        /// <summary>
        /// Immutable pair of filter kind and text remembered for one column, used to prefill the
        /// Filter dialog the next time that header is right-clicked.
        /// </summary>
        private class FilterValue {
            public Filter.FilterTypes FilterType { get; private set; }
            public string Value { get; private set; }
            public FilterValue(Filter.FilterTypes filterType, string value) {
                this.FilterType = filterType;
                this.Value = value;
            }
        }

        /// <summary>
        /// The restore button only opens the selector; actual restore requests are sent from the
        /// selector's RestoreFile event, wired here.
        /// </summary>
        public RemMgr() {
            InitializeComponent();
            _dlgUpdateStatus = new upd(HostUpdateStatus);
            _dlgUpdateDS = new updateGridDS(this.HostUpdateGridDS);
            this._updateButtonVisibility = new updateButtonVisibility(UpdateButtonVisibility);
            _btnRefreshClick = new btnRefreshClicked(this.btnRefresh_Click);
            this._filters = new Dictionary<string, FilterValue>();
            this._restoreSelector = new RestoreSelector();
            this._restoreSelector.RestoreFile += new EventHandler<TextArgs>(this._restoreSelector_RestoreFileInSpecificDirectory);
        }

        /// <summary>
        /// Order matters: the table and combo must be ready before the proxy starts delivering
        /// callbacks, and _loaded is set only once _requests exists.
        /// </summary>
        private void RemMgr_Load(object sender, EventArgs e) {
            try {
                // Options stays hidden regardless of the registry letters, since ShowHiddenButtons
                // never touches it.
                this.btnOptions.Visible = false; //options button will be hidden until functionality is implemented

                UpdateStatus("Initializing...");
                this._quarantineDB = new DataTable("Quarantine DB");

                //add quarantine columns
                foreach (var q in typeof(SerializedQuarantine).GetProperties()) {
                    this._quarantineDB.Columns.Add(q.Name);
                }
                // "All" means no client filtering in FetchQuarantineList; every other key keeps
                // only records whose ClientId equals it.
                var items = new Dictionary<ClientIdentifier, string>{
                                {ClientIdentifier.All,"All"},
                                {ClientIdentifier.TEST,      "Management UI"},
                                {ClientIdentifier.AntibotSP,      "Anti Bot"},
                                {ClientIdentifier.AntimalwareSP,   "Anti Malware"},
                                {ClientIdentifier.ForensicsSP,     "Forensics"},
                                {ClientIdentifier.SandBlastSP,     "Threat Emulation"},
                                {ClientIdentifier.RemediationSvc,  "Internal"}};

                // A BindingSource over the dictionary exposes KeyValuePair items, which is why
                // lstClients_SelectedIndexChanged casts SelectedItem to that type.
                this.lstClients.DataSource = new BindingSource(items, null);

                this.lstClients.DisplayMember = "Value";
                this.lstClients.ValueMember = "Key";

                // Grid data errors are swallowed so bad cell values do not raise the grid's
                // default error dialog.
                this.grdQuarantineFiles.DataError += this.grdQuarantineFiles_DataError;
                
                //Prepare for remediation callbacks
                RemediationProxy.Initialize(ClientIdentifier.TEST, this.RemCallbackHandler, this.LogCallbackHandler);

                //Create remediation proxy
                _proxy = new RemediationProxy();

                //Ok to enter from now on
                this._requests = new Dictionary<long, InternalRequest>();
                this._loaded = true;

                //Initial load
                UpdateStatus("Ready");
                //start fetching quarantine
                this.btnRefresh_Click(this.btnRefresh, e);
            } catch (Exception ex) {

                // Any failure while loading, including proxy creation, is reported once and ends
                // the application.
                MessageBox.Show("Failed to load:\r\n" + ex.Message, "Error loading REMUI", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void grdQuarantineFiles_DataError(object sender, DataGridViewDataErrorEventArgs e) {
            //do nothing
        }

        /// <summary>
        /// Debounces the combo: each change stamps the time, and only the first change starts a
        /// thread that spins until 500 ms pass with no further change, then refreshes on the UI
        /// thread. Changes at 0, 200 and 400 ms give a single refresh at about 900 ms, using the
        /// client picked last.
        /// </summary>
        private void lstClients_SelectedIndexChanged(object sender, EventArgs e) {
            this._selectedIndexChangeTime = DateTime.Now;
            if (this._loaded) {
                var item = (KeyValuePair<ClientIdentifier, string>)lstClients.SelectedItem;
                this._lstClientsSelectedItem = item.Key;
                if (!this._waitingForSelectedIndexChanged) {
                    this._waitingForSelectedIndexChanged = true;
                    new Thread(new ThreadStart(() => {
                        do {
                        } while ((DateTime.Now - this._selectedIndexChangeTime) < new TimeSpan(0, 0, 0, 0, 500));
                        try {
                            // An InvalidOperationException from Invoke is ignored, and the waiting
                            // flag is cleared either way so later changes can start a new wait.
                            this.Invoke(this._btnRefreshClick, this.btnRefresh, new EventArgs());
                        } catch (InvalidOperationException) {
                        }
                        this._waitingForSelectedIndexChanged = false;
                    })).Start();
                }
            }
        }

        /// <summary>
        /// Called from the UI thread and from callback threads; both paths work because
        /// ShowHiddenButtons uses Invoke and the fetch runs on its own thread, where _listLocker
        /// makes overlapping refreshes run one after another.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e) {
            ShowHiddenButtons();
            lock(this._locker) {
                new Thread(new ThreadStart(this.FetchQuarantineList)).Start();
            }
        }


        /// <summary>
        /// Letters in the upper-cased value toggle buttons: D Delete, Q Quarantine, I Import, P
        /// Permanent Delete, R Restore. A value of "rq" shows Restore and Quarantine and hides the
        /// other three; when the value is missing, visibility is left unchanged.
        /// </summary>
        private void ShowHiddenButtons() {
            var str = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), DisplayHiddenButtonsRegistryPath, DisplayHiddenButtonsRegistryName);
            if (str != null) {
                str = str.ToUpper();
                this.Invoke(this._updateButtonVisibility, this.btnDelete, str.IndexOf('D') >= 0);
                this.Invoke(this._updateButtonVisibility, this.btnQuarantine, str.IndexOf('Q') >= 0);
                this.Invoke(this._updateButtonVisibility, this.btnImport, str.IndexOf('I') >= 0);
                this.Invoke(this._updateButtonVisibility, this.btnPermDelete, str.IndexOf('P') >= 0);
                this.Invoke(this._updateButtonVisibility, this.btnRestore, str.IndexOf('R') >= 0);
            }
        }

        private void UpdateButtonVisibility(Button button, bool isVisible) {
            button.Visible = isVisible;
        }
        private delegate void updateButtonVisibility(Button button, bool isVisible);
        delegate void btnRefreshClicked(object sender, EventArgs e);

        /// <summary>
        /// Runs on the UI thread through _dlgUpdateDS; passing null unbinds the grid.
        /// </summary>
        private void HostUpdateGridDS(object datasource) {
            this.grdQuarantineFiles.DataSource = datasource;

        }
        private delegate void updateGridDS(object datasource);

        /// <summary>
        /// No is the default button, so pressing Enter does not reboot.
        /// </summary>
        private void btnRestart_Click(object sender, EventArgs e) {
            if (MessageBox.Show("Are you sure you want to reboot?\r\nIf you choose YES, your computer will restart immediately!", "Warning! Restart requested", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                try {
                    _proxy.ForceReboot();
                } catch {
                    MessageBox.Show("Failed to force reboot");
                }
            }
        }

        /// <summary>
        /// Each chosen file is sent separately and its returned id recorded; a failure is shown for
        /// that file and the loop moves on. Holding _locker across the send and the Add makes a
        /// callback on another thread wait until the id is recorded.
        /// </summary>
        private void btnQuarantine_Click(object sender, EventArgs e) {
            using (FileSelectorAction fa = new FileSelectorAction(FileSelectorAction.FSA_Actions.Quarantine)) {
                fa.ShowDialog();
                if (fa.Files.Length > 0) {
                    lock (this._locker) {
                        foreach (var f in fa.Files) {
                            //remediation for internal state
                            var internalRequest = new InternalRequest(f, RequestType.Quarantine);
                            try {
                                _requests.Add(_proxy.RemediateFile(internalRequest.Path, RemediationType.Quarantine, fa.ActionTAG, fa.IgnoreReputation, this.RemCallbackHandler), internalRequest);
                            } catch (Exception ex) {
                                MessageBox.Show(
                                    String.Format("Failed to Quarantine File {0}, error: {1}", internalRequest.Path, ex.Message));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as quarantine, with the Delete remediation type and request type.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e) {
            using (FileSelectorAction fa = new FileSelectorAction(FileSelectorAction.FSA_Actions.Delete)) {
                fa.ShowDialog();
                if (fa.Files.Length > 0) {
                    lock (this._locker) {
                        foreach (var f in fa.Files) {
                            //remediation for internal state
                            var internalRequest = new InternalRequest(f, RequestType.Delete);
                            try {
                                _requests.Add(_proxy.RemediateFile(internalRequest.Path, RemediationType.Delete, fa.ActionTAG, fa.IgnoreReputation, this.RemCallbackHandler), internalRequest);
                            } catch (Exception ex) {
                                MessageBox.Show(
                                    String.Format("Failed to Delete File {0}, error: {1}", internalRequest.Path, ex.Message));
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Raised by the restore selector; only selected rows whose Status is Quarantined are
        /// restored. Empty text restores to the original full path; otherwise the original file
        /// name goes into the chosen folder, so "D:\Restored" with "C:\a\x.exe" yields
        /// "D:\Restored\x.exe". Both ways remove the entry from quarantine.
        /// </summary>
        private void _restoreSelector_RestoreFileInSpecificDirectory(object sender, TextArgs e) {
            foreach (DataGridViewRow row in this.grdQuarantineFiles.SelectedRows) {
                var drv = (DataRowView)row.DataBoundItem;
                if (drv["Status"].ToString() == SerializedQuarantine.SerializedQuarantineStatus.Quarantined.ToString()) {
                    var internalRequest = new InternalRequest(
                        drv["OriginalPath"].ToString(), RequestType.Restore);
                    try {
                        lock (this._locker) {
                        if (String.IsNullOrWhiteSpace(e.Text)) {
                            _requests.Add(
                            _proxy.RestoreFileFromQuarantine(
                                long.Parse(drv["Id"].ToString()),
                                FileRestoreFlags.FullPath | FileRestoreFlags.RemoveFromQuarantine,
                                this.RemCallbackHandler), internalRequest);
                        } else {
                            var path = Path.Combine(e.Text, new FileInfo(drv["OriginalPath"].ToString()).Name);
                            _requests.Add(
                            _proxy.RestoreFileFromQuarantineToPath(
                                long.Parse(drv["Id"].ToString()), path,
                                FileRestoreFlags.FullPath | FileRestoreFlags.RemoveFromQuarantine,
                                this.RemCallbackHandler), internalRequest);
                        }
                        }
                    } catch {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Opens the folder choice dialog; the requests are sent afterwards from its RestoreFile
        /// event handler.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e) {
            this._restoreSelector.ShowDialog();

        }

        /// <summary>
        /// Sends one permanent-delete request per selected Quarantined row, keyed by the row's Id;
        /// rows in other states are skipped.
        /// </summary>
        private void btnPermDelete_Click(object sender, EventArgs e) {
            foreach (DataGridViewRow row in this.grdQuarantineFiles.SelectedRows) {
                var drv = (DataRowView)row.DataBoundItem;
                if (drv["Status"].ToString() == SerializedQuarantine.SerializedQuarantineStatus.Quarantined.ToString()) {
                    var internalRequest = new InternalRequest(drv["OriginalPath"].ToString(), RequestType.PermanentDelete);
                    try {
                        lock (this._locker) {
                            _requests.Add(
                            _proxy.DeleteQuarantinedFileById(
                                long.Parse(drv["Id"].ToString()), this.RemCallbackHandler), internalRequest);
                        }
                    } catch (Exception ex) {
                        MessageBox.Show(
                            String.Format("Failed to Delete File {0}, error: {1}", internalRequest.Path, ex.Message));
                    }
                }
            }
        }

        private void btnOptions_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Enables restore and permanent delete, on both buttons and context menu, when at least
        /// one selected row is Quarantined. TryEnter does not wait, so while the fetch worker holds
        /// _listLocker the UI thread returns at once instead of blocking.
        /// </summary>
        private void grdQuarantineFiles_SelectionChanged(object sender, EventArgs e) {
            if (this.isListLoading) {
                return;
            }
            if (!Monitor.TryEnter(this._listLocker)) {
                return;
            }
            try {
                var isRestoreEnabled = false;
                foreach (DataGridViewRow row in this.grdQuarantineFiles.SelectedRows) {
                    // Rows can have no bound item during rebinding, hence the null check.
                    var drv = (DataRowView)row.DataBoundItem;

                    if (drv != null && drv["Status"].ToString() == SerializedQuarantine.SerializedQuarantineStatus.Quarantined.ToString()) {
                        isRestoreEnabled = true;
                        break;
                    }
                }
                this.btnPermDelete.Enabled = isRestoreEnabled;
                this.btnRestore.Enabled = isRestoreEnabled;

                this.deletePermanentlyToolStripMenuItem.Enabled = isRestoreEnabled;
                this.restoreToolStripMenuItem.Enabled = isRestoreEnabled;
            } finally {
                Monitor.Exit(this._listLocker);
            }
        }

        /// <summary>
        /// Imports each chosen file into quarantine and records it as a Quarantine request under
        /// the new id, then refreshes once at the end. The wait cursor is shown and DoEvents lets
        /// it paint before the blocking loop.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e) {
            using (FileSelectorAction fa = new FileSelectorAction(FileSelectorAction.FSA_Actions.Import)) {
                fa.ShowDialog(this);
                if (fa.Files.Length > 0) {
                    this.UseWaitCursor = true;
                    Application.DoEvents();
                    lock (this._locker) {
                        var n = 1;
                        foreach (var f in fa.Files) {
                            try {
                                // Progress is taken before each file, so 4 files show 0, 25, 50
                                // and 75 percent.
                                UpdateStatus(
                                    String.Format("Importing... {0}/{1} ({2})", n, fa.Files.Length, Path.GetFileName(f)),
                                    true,
                                    ((n - 1) * 100 / (fa.Files.Length))
                                );
                                n++;

                                // The imported record is read back to learn its original path,
                                // which RemCallbackHandler uses to name the file in status
                                // messages.
                                var tmpId = _proxy.QuarantineImport(f);

                                Quarantine q = new Quarantine();
                                _proxy.GetQuarantineById(tmpId, out q);
                                this._requests.Add(tmpId, new InternalRequest(q.OriginalPath, RequestType.Quarantine));
                            } catch (Exception ex) {
                                MessageBox.Show(this, "Failed to import \"" + f + "\"" + Environment.NewLine + "Error: " + ex.Message, "Import quarantined file");
                            }
                        }
                    }
                    this.UseWaitCursor = false;
                    Application.DoEvents();
                    this.btnRefresh_Click(this.btnRefresh, EventArgs.Empty);
                }
            }
        }
        delegate void upd(string status, bool showPct, int pct);
        /// <summary>
        /// Must run on the UI thread; the percentage is clamped to 0..100 before it reaches the
        /// progress bar, so 130 shows 100 and -5 shows 0.
        /// </summary>
        private void HostUpdateStatus(string status, Boolean showPct, int pct) {
            lblStatus.Text = status;
            lblProgressPct.Visible = showPct;
            barProgress.Visible = showPct;
            //Normalize pct
            var npct = pct < 0 ? 0 : pct > 100 ? 100 : pct;
            //Show pct
            lblProgressPct.Text = npct.ToString() + "%";
            barProgress.Value = npct;
        }

        /// <summary>
        /// Safe to call from any thread because it goes through Invoke; an
        /// InvalidOperationException from Invoke is ignored.
        /// </summary>
        private void UpdateStatus(string status, Boolean showPct, int pct) {
            try {
                this.Invoke(this._dlgUpdateStatus, status, showPct, pct);
            } catch (InvalidOperationException) {
            }
        }

        private void UpdateStatus(string status) {
            UpdateStatus(status, false, 0);
        }

        /// <summary>
        /// Runs on a worker thread and holds _listLocker for the whole fetch. If reading the id
        /// list fails, the status and log say so and the table and grid are left as they were.
        /// </summary>
        private void FetchQuarantineList() {
            lock (this._listLocker) {
                long[] ids;
                try {
                    _proxy.GetQuarantineList(out ids);
                } catch (Exception ex) {
                    UpdateStatus("Fetching failed");
                    LogMsg(ex.ToString());
                    return;
                }
                this.isListLoading = true;
                UpdateStatus("Fetching");
                try {
                    // The grid is unbound before the table is cleared and refilled on this thread,
                    // so it does not react to each change.
                    this.Invoke(this._dlgUpdateDS, new object[] { null });
                } catch (InvalidOperationException) {
                }
                this._quarantineDB.Clear();
                var count = ids.Length;
                if (count > 0) {
                    var n = 0;
                    // Progress counts only records that were read: with 3 ids it shows 33, 66 and
                    // 100 percent. A record whose read fails is logged, skipped and not counted.
                    UpdateStatus("Fetching " + n + " / " + count, true, n * 100 / count);
                    Quarantine q = default(Quarantine);
                    foreach (var id in ids) {
                        try {
                            _proxy.GetQuarantineById(id, out q);
                            n++;
                            UpdateStatus("Fetching " + n + " / " + count, true, n * 100 / count);
                            if (this._lstClientsSelectedItem == ClientIdentifier.All || q.ClientId == this._lstClientsSelectedItem) {
                                this._quarantineDB.LoadDataRow(new SerializedQuarantine(q).GetPropArray(), false);
                            }
                        } catch (Exception ex) {
                            LogMsg(ex.ToString());
                        }
                    }
                }
                try {
                    // Binding null and then the table makes the grid rebuild from the refilled
                    // table; the DefaultView RowFilter is kept, so active filters still apply.
                    this.Invoke(this._dlgUpdateDS, new object[] { null });
                    this.Invoke(this._dlgUpdateDS, this._quarantineDB);
                } catch (InvalidOperationException) {
                }
                UpdateStatus("Ready");
                this.isListLoading = false;
            }
        }

        /// <summary>
        /// Receives status updates from the proxy on its threads. Callbacks from other clients are
        /// dropped, as are ids not in _requests. The file name is the text after the last
        /// backslash, so "C:\q\x.dll" gives "x.dll", and a path with no backslash is used whole.
        /// </summary>
        private void RemCallbackHandler(RequestInfo request) {
            if (request.ClientId != ClientIdentifier.TEST && request.ClientId != ClientIdentifier.RemediationSvc && request.ClientId != ClientIdentifier.All)
                return;
            InternalRequest request2;
            lock (this._locker) {
                if (!_requests.ContainsKey(request.RequestId))
                    return;
                request2 = _requests[request.RequestId];
            }
            {
                request2.CurrentServiceSideInfo = request;
                var fileName = request2.Path.Substring(request2.Path.LastIndexOf("\\") + 1);

                switch (request.Status) {
                    case RequestStatus.Cancelled:
                        UpdateStatus("Cancelled: " + fileName);
                        break;

                    case RequestStatus.Failed:
                        UpdateStatus("Failed: " + fileName);
                        // For a failed restore the user may pick a folder; the dialog is shown on
                        // the UI thread, and its RestoreFile event sends new requests for the
                        // currently selected grid rows.
                        if (request2.Type == RequestType.Restore) {
                            if (MessageBox.Show(
                                String.Format("Failed to restore file '{0}'\nDo you want to restore the file in a specific folder?", fileName),
                                "Failed to restore file", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                                this._restoreSelector.SetCustomRestore();
                                this.Invoke(new MethodInvoker(() => {
                                    this._restoreSelector.ShowDialog();
                                }));
                            }
                        }
                        break;

                    case RequestStatus.FalsePositive:
                        UpdateStatus("False Positive: " + fileName);
                        break;

                    case RequestStatus.FileNotFound:
                        UpdateStatus("File not found: " + fileName);
                        break;

                    case RequestStatus.InProgress:
                        // The request value is treated as a percentage; HostUpdateStatus clamps
                        // it.
                        UpdateStatus("Working on: " + fileName, true, (int)request.Value);
                        break;

                    case RequestStatus.Pending:
                        UpdateStatus("Pending: " + fileName, true, 0);
                        break;

                    case RequestStatus.RebootRequired:
                        // The restart button becomes visible and stays so; the list is refreshed
                        // whether or not the user reboots.
                        var rebootMsg = string.Format("A reboot is required in order to complete the {0} operation on the file\r\n{1}\r\n\r\nWould you like to reboot now?", request2.Type.ToString(), request2.Path);

                        this.Invoke(this._updateButtonVisibility, this.btnRestart, true);

                        if (MessageBox.Show(rebootMsg, "Warning! Restart requested", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                            btnRestart_Click(this.btnRestart, new EventArgs());
                        }
                        this.btnRefresh_Click(this.btnRefresh, new EventArgs());
                        break;

                    case RequestStatus.Success:
                        // A finished request refreshes the list so the grid shows the new
                        // quarantine state.
                        UpdateStatus("Done: " + fileName, true, 100);
                        //Refresh screen
                        this.btnRefresh_Click(this.btnRefresh, new EventArgs());

                        break;

                    default:
                        break;
                }
            }
        }

        private void LogCallbackHandler(string log) {
            LogMsg("SvcLog:" + log);
        }

        /// <summary>
        /// Each line reads "yyyy-MM-dd,HH:mm:ss,0x&lt;thread id in hex&gt;,message", so thread 12
        /// appears as 0xc. The lock keeps appends from worker and callback threads from
        /// interleaving.
        /// </summary>
        private void LogMsg(string log) {
            lock (this._logLocker) {
                File.AppendAllText(LogName, string.Format("{0},0x{1},{2}{3}", DateTime.Now.ToString("yyyy-MM-dd,HH:mm:ss"), Thread.CurrentThread.ManagedThreadId.ToString("x"), log, Environment.NewLine));
            }
        }

        /// <summary>
        /// Escapes text for a DataView LIKE pattern: *, %, [ and ] are wrapped in brackets so they
        /// match literally, and a single quote is doubled. "50%a'b" becomes "50[%]a''b"; null
        /// becomes empty, which makes a Contains filter match every value.
        /// </summary>
        private static string EscapeLikeValue(string value) {
            if (value == null) {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (var ch in value) {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']') {
                    sb.Append('[').Append(ch).Append(']');
                } else if (ch == '\'') {
                    sb.Append("''");
                } else {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Right-click on a header edits that column's filter; middle-click shows all active
        /// filters. The dialog is prefilled from _filters, or with an empty Contains filter when
        /// the column has none.
        /// </summary>
        private void grdQuarantineFiles_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                var f = new FilterValue(Filter.FilterTypes.Contains, "");
                var colName = this._quarantineDB.Columns[e.ColumnIndex].ColumnName;
                if (this._filters.ContainsKey(colName)) {
                    f = this._filters[colName];
                }
                var csf = new Filter(colName, f.FilterType, f.Value);
                
                if (csf.ShowDialog() == DialogResult.OK) {

                    f = new FilterValue(csf.FilterType, csf.FilterValue);
                    this._filters[colName] = f;

                    //remove empty filters
                    if (csf.FilterType == Filter.FilterTypes.Contains && csf.FilterValue.Length == 0) {
                        this._filters.Remove(colName);
                    }
                    
                    // All filters are joined with AND; OriginalPath containing "tmp" plus Status
                    // having a value gives "OriginalPath LIKE '%tmp%' AND Status<>''".
                    var filterStr = new StringBuilder();
                    var isFirst = true;
                    foreach (string cn in _filters.Keys) {
                        f = this._filters[cn];
                        if (isFirst) {
                            isFirst = false;
                        } else {
                            filterStr.Append(" AND ");
                        }
                        switch (f.FilterType) {
                            case Filter.FilterTypes.Contains:
                                filterStr.Append(cn + " LIKE '%" + EscapeLikeValue(f.Value) + "%'");
                                break;

                            case Filter.FilterTypes.Empty:
                                // Empty matches both empty strings and nulls, since rows may hold
                                // either.
                                filterStr.Append("(" + cn + "='' OR " + cn + " IS NULL)");
                                break;

                            case Filter.FilterTypes.HasValue:
                                filterStr.Append(cn + "<>''");
                                break;
                        }
                    }
                    // The grid shows the table's DefaultView, so the new RowFilter takes effect at
                    // once.
                    this._quarantineDB.DefaultView.RowFilter = filterStr.ToString();
                }
            } else if (e.Button == MouseButtons.Middle) {
                //view current filter
                var sb = new StringBuilder();
                foreach (string cn in _filters.Keys) {
                    var f = this._filters[cn];
                    switch (f.FilterType) {
                        case Filter.FilterTypes.Contains:
                            sb.Append(cn + " contains \"" + f.Value + "\"\r\n");
                            break;

                        case Filter.FilterTypes.Empty:
                            sb.Append(cn + " is empty\r\n");
                            break;

                        case Filter.FilterTypes.HasValue:
                            sb.Append(cn + " has a value\r\n");
                            break;
                    }
                }
                var str = sb.ToString();

                MessageBox.Show("Active Filter:\r\n\r\n" + str, "Table Filters", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Clears both the stored filters and the view's RowFilter, so the next right-click starts
        /// from an empty Contains filter.
        /// </summary>
        private void btnClearFilters_Click(object sender, EventArgs e) {
            this._filters.Clear();
            this._quarantineDB.DefaultView.RowFilter = "";
        }

        /// <summary>
        /// Each selected row becomes one line of [Column] = "value" pairs joined by ", ", with rows
        /// separated by CRLF; rows without a bound item are skipped.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            var sb = new StringBuilder();
            var isFirstRow = true;
            foreach (DataGridViewRow row in this.grdQuarantineFiles.SelectedRows) {
                var drv = (DataRowView)row.DataBoundItem;
                if (drv != null) {
                    if (isFirstRow) {
                        isFirstRow = false;
                    } else {
                        sb.Append("\r\n");
                    }
                    var dt = drv.DataView.Table;
                    var isFirstCol = true;
                    foreach (DataColumn dc in dt.Columns) {
                        if (isFirstCol) {
                            isFirstCol = false;
                        } else {
                            sb.Append(", ");
                        }
                        sb.Append(String.Format("[{0}] = \"{1}\"", dc.ColumnName, drv[dc.ColumnName].ToString()));
                    }
                }
            }
            Clipboard.SetText(sb.ToString());
            MessageBox.Show("Data copied to the Clipboard", "Copy data", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Acts only when SelectionChanged has enabled the button, that is when a selected row is
        /// Quarantined.
        /// </summary>
        private void restoreToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.btnRestore.Enabled)
                this.btnRestore_Click(this.btnRestore, new EventArgs());
        }

        /// <summary>
        /// Like the restore item, this defers to the button and its enabled state.
        /// </summary>
        private void deletePermanentlyToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.btnPermDelete.Enabled)
                this.btnPermDelete_Click(this.btnPermDelete, new EventArgs());
        }
    }
}
