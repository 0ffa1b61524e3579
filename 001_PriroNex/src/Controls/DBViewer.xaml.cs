/*
 * Shows the rows returned by a saved SQL query in a grid and keeps the grid's selected row in step
 * with the shared App.DatabaseView. RefreshData reloads the grid from the query text stored in the
 * registry. It runs on the Connected and MainDataChanged events. The SQL and refresh buttons call
 * SetMainDataChanged instead. Picking a row copies each column value into App.ResourceData, stores
 * the index in RowSelected and raises DataSelectionChanged. Incoming selection events apply
 * RowSelected back to the grid. The run combo box writes its index to ForcedRun and to the
 * registry.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MLRuntime;
using PriroNex.Class;

namespace PriroNex.Controls {
    /// <summary>
    /// Vista de los datos de la base de datos tipo Excel
    /// </summary>
    public partial class DBViewer : System.Windows.Controls.UserControl {
        /// <summary>
        /// Table behind the grid. RefreshData replaces it on every load, and the selection handler
        /// reads its columns, so it must match the grid's current view.
        /// </summary>
        private System.Data.DataTable dt = new System.Data.DataTable();
        private string SQLText = string.Empty;

        public DBViewer() {
            InitializeComponent();
            this.DataContext = this;

            SQLText = PriroNexConfig.Instance.GetRegistryValue<string>("SQLRaceString");
            this.comboBoxRun.Items.Add(MultiLang.ml.ml_string(517, "Automatic"));
            // Index 0 is "Automatic" and indices 1 to 999 hold their own number, so the index
            // equals the value shown; for example, index 5 is "5". The saved SQLRaceRun value is
            // used directly as this index.
            for (int i = 1; i < 1000; i++) {
                this.comboBoxRun.Items.Add(i.ToString());
            }
            this.comboBoxRun.SelectedIndex = PriroNex.Class.PriroNexConfig.Instance.GetRegistryValue<int>("SQLRaceRun");

            // These handlers attach to the shared view; only LanguageChanged is detached again, in
            // DBViewer_Closed.
            App.DatabaseView.Connected += new EventHandler(DatabaseView_Connected);
            App.DatabaseView.Disconnected += new EventHandler(DatabaseView_Disconnected);
            MLRuntime.MLRuntime.LanguageChanged += new MLRuntime.MLRuntime.LanguageChangedDelegate(ml_UpdateControls2);

            App.DatabaseView.MainDataChanged += DatabaseView_MainDataChanged;
            App.DatabaseView.DataSelectionChanged += DatabaseView_DataSelectionChanged;
        }

        /// <summary>
        /// Main data arrived from database
        /// </summary>
        private void DatabaseView_MainDataChanged(object sender, EventArgs e) {
            // The event may be raised off the UI thread; the grid can only be touched on its own
            // thread, so the reload is queued on the dispatcher in that case.
            if (!raceDataGrid.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(new Action(() => {
                    this.RefreshData();
                }), null);
            } else {
                this.RefreshData();
            }
        }

        /// <summary>
        /// Selection need to be changed
        /// </summary>
        private void DatabaseView_DataSelectionChanged(object sender, EventArgs e) {
            if (!raceDataGrid.Dispatcher.CheckAccess()) {
                base.Dispatcher.BeginInvoke(new Action(() => {
                    // The index is only set when it differs; the grid's own handler returns early
                    // on equal indices, so the change is not sent back as a new selection event.
                    if (App.DatabaseView.RowSelected != raceDataGrid.SelectedIndex) {
                        raceDataGrid.SelectedIndex = App.DatabaseView.RowSelected;
                    }
                }), null);
            } else {
                if (App.DatabaseView.RowSelected != raceDataGrid.SelectedIndex) {
                    raceDataGrid.SelectedIndex = App.DatabaseView.RowSelected;
                }
            }
        }

        /// <summary>
        /// Database disconnected
        /// </summary>
        void DatabaseView_Disconnected(object sender, EventArgs e) {

        }

        /// <summary>
        /// Database connected
        /// </summary>
        void DatabaseView_Connected(object sender, EventArgs e) {
            this.RefreshData();
        }

        /// <summary>
        /// Set sql text
        /// </summary>
        private void buttonSQL_Click(object sender, RoutedEventArgs e) {
            InputBox sqlInput = new InputBox("", "Insert the SQL string", SQLText, true);
            sqlInput.Owner = System.Windows.Application.Current.MainWindow;
            var result = sqlInput.ShowDialog();
            // Only a true dialog result saves the text and asks for a reload; cancelling keeps the
            // previous query.
            if (result.Value) {
                SQLText = sqlInput.Text;
                PriroNexConfig.Instance.SetRegistryValue<string>("SQLRaceString", SQLText);
                PriroNexConfig.Instance.SaveRegistryValue();
                App.DatabaseView.SetMainDataChanged();
            }
        }

        /// <summary>
        /// Refresh grid from database
        /// </summary>
        private void buttonConnectRefresh_Click(object sender, RoutedEventArgs e) {
            App.DatabaseView.SetMainDataChanged();
        }

        /// <summary>
        /// Refresh grid data from database
        /// </summary>
        private void RefreshData() {
            // The query is re-read from the registry, so the reload always uses the last saved
            // text.
            this.SQLText = PriroNexConfig.Instance.GetRegistryValue<string>("SQLRaceString");
            if (SQLText != string.Empty && App.DatabaseView != null) {
                try {
                    System.Data.IDbCommand dbcommand = null;
                    System.Data.IDataReader datareader = null;
                    // ExecuteReader hands back the command and reader through its ref parameters;
                    // when it returns false, the grid keeps whatever it showed before.
                    if (App.DatabaseView.ExecuteReader(SQLText, ref dbcommand, ref datareader)) {
                        if (datareader != null) {
                            // The old table is disposed and a new one is built, so the grid binds
                            // to fresh rows on each load.
                            dt.Dispose();
                            dt = null;
                            dt = new System.Data.DataTable();
                            try {
                                dt.Load(datareader);
                                raceDataGrid.DataContext = dt.DefaultView;
                                // If a row is still selected after rebinding, its values are
                                // published, and then the selection and RowSelected are reset to
                                // the first row.
                                if (raceDataGrid.SelectedItems.Count != 0) {
                                    System.Data.DataRowView row_selected = ((System.Data.DataRowView)raceDataGrid.SelectedItems[0]);
                                    foreach (System.Data.DataColumn dc in dt.Columns) {
                                        App.ResourceData["@" + dc.ColumnName.ToUpper()] = row_selected[dc.ColumnName];
                                    }
                                    App.DatabaseView.RowSelected = raceDataGrid.SelectedIndex = 0;
                                }
                            } catch {
                                raceDataGrid.DataContext = null;
                            }
                            if (datareader != null) {
                                datareader.Dispose();
                            }
                            if (dbcommand != null) {
                                dbcommand.Dispose();
                            }
                        } else {
                            raceDataGrid.DataContext = null;
                        }
                    }
                } catch {
                    raceDataGrid.DataContext = null;
                }
            } else {
                raceDataGrid.DataContext = null;
            }
        }

        /// <summary>
        /// Selection changed
        /// </summary>
        private void raceDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.raceDataGrid.SelectedItems.Count == 0)
                return;
            // When the shared index already matches, nothing is copied or raised; this ends the
            // round trip started by DatabaseView_DataSelectionChanged.
            if (App.DatabaseView.RowSelected == raceDataGrid.SelectedIndex)
                return;
            System.Data.DataRowView row_selected = ((System.Data.DataRowView)raceDataGrid.SelectedItems[0]);
            foreach (System.Data.DataColumn dc in dt.Columns) {
                // Keys are "@" plus the upper-cased column name; for example, column "Name"
                // becomes "@NAME".
                App.ResourceData["@" + dc.ColumnName.ToUpper()] = row_selected[dc.ColumnName];
            }
            App.DatabaseView.RowSelected = raceDataGrid.SelectedIndex;
            App.DatabaseView.SetDataSelectionChanged();
        }

        private void comboBoxRun_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Index 0 means automatic, and any other index is the run number itself.
            App.DatabaseView.ForcedRun = this.comboBoxRun.SelectedIndex;
            PriroNexConfig.Instance.SetRegistryValue<int>("SQLRaceRun", this.comboBoxRun.SelectedIndex);
            PriroNexConfig.Instance.SaveRegistryValue();
        }

        protected void ml_UpdateControls2() {
            int selected_option = this.comboBoxRun.SelectedIndex;
            // Only the first item's text is replaced. If "Automatic" was selected, the selection
            // is set again so it stays chosen after the swap.
            this.comboBoxRun.Items[0] = MultiLang.ml.ml_string(517, "Automatic");
            if (selected_option == 0) {
                this.comboBoxRun.SelectedIndex = selected_option;
            }
        }

        public void DBViewer_Closed(object sender, EventArgs e) {
            // Only the language subscription is removed here; the database view handlers stay
            // attached.
            MLRuntime.MLRuntime.LanguageChanged -= ml_UpdateControls2;
        }

        private void userControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }
    }
}
