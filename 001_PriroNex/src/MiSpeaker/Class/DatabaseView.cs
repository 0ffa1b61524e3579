/*
 * Holds one database connection and keeps a shared list of controls refreshed from it. Connect
 * opens the provider, refreshes every control once, starts a one-second timer and, depending on
 * the database type, also watches the database file or subscribes to table-change notifications;
 * any of these triggers calls UpdateDB on the controls. The timer tick and RefreshDB share lockObj
 * and the last-poll timestamps, so a manual refresh restarts the polling intervals. Race state
 * such as run, bib numbers and ranks is also stored here, and changes raise events through the
 * calling thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using DataAccess;
using System.Data;
using PriroNex.BaseClass;
using System.Security.Cryptography;
using System.Text;

namespace PriroNex.Class
{
	public class DatabaseView
	{
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler MainDataChanged;
		public event EventHandler DataSelectionChanged;
		public event EventHandler BibNumberChanged;
		public event EventHandler BibNumberBlueChanged;
		public event EventHandler RankChanged;
		public event EventHandler RankBlueChanged;
		public event EventHandler RunChanged;

		/// <summary>
		/// Windows Forms timer, so Tick runs on the UI thread; it only decides, once per second,
		/// which controls are due for a refresh.
		/// </summary>
		private Timer pollingTimer = new Timer();
		private FileSystemWatcher watcher;
		private DataAccessProvider dap;
		/// <summary>
		/// Controls register here to be refreshed; loops that hand work to other threads iterate a
		/// ToList snapshot, so controls added or removed meanwhile are not seen in that pass.
		/// </summary>
		public SynchronizedCollection<SVUserControl> ControlList = new SynchronizedCollection<SVUserControl>();
		/// <summary>
		/// Zero means no override; any other value replaces _run in the Run getter.
		/// </summary>
		private int _forcedRun = 0;
		private int _run = 1;
		private string _idRace = "";
		private int _bibNumber = 0;
		private int _bibNumberBlue = 0;
		private int _rank = 0;
		private int _rankBlue = 0;
		
		public DatabaseView()
		{
			pollingTimer.Interval = 1000;
			pollingTimer.Tick += PollingTimer_Tick;

			this.minimumPollingTimer = PriroNexConfig.Instance.GetRegistryValue<int>("MinimumPollingTimer");
			this._globalPollingTimer = PriroNexConfig.Instance.GetRegistryValue<int>("GlobalPollingTimer");
		}

		/// <summary>
		/// Starts at MinValue so the first tick in global mode refreshes at once.
		/// </summary>
		DateTime lastPollingEvent = DateTime.MinValue;
		private int minimumPollingTimer;
		private int _globalPollingTimer;
		private int _rowSelected = -1;

		/// <summary>
		/// Example with a global time of 5: a poll at 10:00:00 is skipped at 10:00:04 and runs at
		/// 10:00:05. Per-control mode needs both the control's own interval and minimumPollingTimer
		/// to have passed, so a control with 3 seconds and a minimum of 5 is polled every 5
		/// seconds.
		/// </summary>
		private void PollingTimer_Tick(object sender, EventArgs e)
		{
			DateTime now;
			lock (lockObj)
			{
				now = DateTime.Now;
				// Check whether we use global polling time or personal polling time of controls
				if (_globalPollingTimer != 0)
				{
					// if the time is elapsed
					if (now >= lastPollingEvent.Add(TimeSpan.FromSeconds(_globalPollingTimer)))
					{
						lastPollingEvent = now;
						// check all subscribed controls
						Parallel.ForEach(ControlList.ToList(), svUserControl =>
						{
							if (svUserControl is IDBControl x)
								x.UpdateDB(false);
						});
					}
				}
				else
				{
					// foreach subscribed controls
					Parallel.ForEach(ControlList.ToList(), svUserControl =>
					{
						// if polling time is different than 0
						if (svUserControl.GetPollingTime() != 0)
						{
							// check if we can poll it.
							if (now >= svUserControl.LastPollingEvent.Add(TimeSpan.FromSeconds(svUserControl.GetPollingTime())))
							{
								// if minimumPollingTimer is 0, there is no restriction
								// OR minimumPollingTimer is not 0 and the time is expired
								if (minimumPollingTimer == 0 || now >= svUserControl.LastPollingEvent.Add(TimeSpan.FromSeconds(minimumPollingTimer)))
								{
									svUserControl.LastPollingEvent = now;
									if (svUserControl is IDBControl x)
										x.UpdateDB(false);
								}
							}
						}
					});
				}
			}
		}

		/// <summary>
		/// Resets the global and every per-control timestamp to now, so the next timed poll comes a
		/// full interval later; controls are refreshed only when forceRefresh is set or they ask
		/// for RefreshOnTickStopEvent.
		/// </summary>
		public void RefreshDB(bool forceRefresh = false)
		{
			// Send priority on the current thread's dispatcher runs the delegate synchronously
			// before this method returns.
			Dispatcher.CurrentDispatcher.Invoke(() =>
			{
				lock (lockObj)
				{
					DateTime now = DateTime.Now;
					lastPollingEvent = now;
					// get controls
					Parallel.ForEach(ControlList.ToList(), svUserControl =>
					{
						svUserControl.LastPollingEvent = now;
						// if it's db control
						if (svUserControl is IDBControl)
						{
							// check whether it's time to refresh
							if (forceRefresh || (svUserControl as IDBControl).RefreshOnTickStopEvent)
							{
								// refresh
								(svUserControl as IDBControl).UpdateDB(false);
							}
						}
					});
				}
			}, DispatcherPriority.Send);
		}

		public void SetTestDB(string text) 
		{
			foreach (SVUserControl svUserControl in ControlList.ToList()) 
			{
				if (svUserControl is IDBControl) 
				{
					(svUserControl as IDBControl).SetTestDB(text); 
				}
			}
		}

		/// <summary>
		/// Raises Disconnected before tearing down the timer, the file watcher and every
		/// table-change subscription, then closes the provider connection.
		/// </summary>
		public void Disconnect()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnDisconnected), DispatcherPriority.Send, EventArgs.Empty);
			pollingTimer.Stop();
			if (watcher != null)
			{
				watcher.Changed -= OnChanged;
				watcher.Dispose();
			}
			while (sqlDependencyList.Count != 0) 
			{
				sqlDependencyList[0].TableChanged -= SqlDependency_TableChanged;
				sqlDependencyList[0].Dispose();
				sqlDependencyList.RemoveAt(0);
			}
			if (dap != null)
			{
				dap.CloseConnection();
			}
			watcher = null;
		}

		List<SqlDependencyEx> sqlDependencyList = new List<SqlDependencyEx>();
		object lockObj = new object();

		/// <summary>
		/// Returns true when the provider connects, even if the later broker or subscription setup
		/// fails and shows a message; returns false when the provider does not connect or a watched
		/// database file does not exist.
		/// </summary>
		public bool Connect(string connectionString, DatabaseType databaseType, List<string> dbTables)
		{
			_rowSelected = -1;
			DateTime start = DateTime.Now;
			// MultipleActiveResultSets=True required for timetable control
			if (databaseType == DatabaseType.SQLserver && !connectionString.Contains("MultipleActiveResultSets"))
				connectionString += ";MultipleActiveResultSets = true";

			// Detaches the handler from the previous provider before it is replaced.
			if (dap != null)
				dap.StateChange -= new System.Data.StateChangeEventHandler(dap_StateChange);

			try
			{
				// If this throws, dap keeps its previous value and the check below judges that
				// provider.
				dap = new DataAccessProvider(connectionString, databaseType);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			if (dap == null || !dap.IsConnected)
			{
				dap = null;
				Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnDisconnected), DispatcherPriority.Send, EventArgs.Empty);
				return false;
			}
			else
			{
				dap.StateChange += new System.Data.StateChangeEventHandler(dap_StateChange);

				foreach (SVUserControl svUserControl in ControlList)
				{
					svUserControl.UpdateDB(false);
					// Uses the time taken at method entry, so per-control intervals count from the
					// start of the connect.
					svUserControl.LastPollingEvent = start;
				}
				pollingTimer.Start();
				Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnConnected), DispatcherPriority.Send, EventArgs.Empty);
			}
			if (dap != null && dap.FileName != string.Empty && databaseType == DatabaseType.MSAccess)
			{
				if (watcher == null)
					watcher = new FileSystemWatcher();

				// A missing file returns false, though the connection, the polling timer and the
				// Connected event set up above stay in place.
				if (!File.Exists(dap.FileName))
				{
					watcher.EnableRaisingEvents = false;
					return false;
				}

				try
				{
					watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
					// The watcher takes a directory plus a file-name filter, so the full path is
					// split into both.
					watcher.Path = Path.GetDirectoryName(dap.FileName);
					watcher.Filter = Path.GetFileName(dap.FileName);
					watcher.Changed += new System.IO.FileSystemEventHandler(OnChanged);
					watcher.EnableRaisingEvents = true;
				}
				catch
				{
					watcher.EnableRaisingEvents = false;
				}
			}
			if (dap != null && dap.FileName != string.Empty && databaseType == DatabaseType.SQLite)
			{
				if (watcher == null)
					watcher = new FileSystemWatcher();

				if (!File.Exists(dap.FileName))
				{
					watcher.EnableRaisingEvents = false;
					return false;
				}

				try
				{
					watcher.NotifyFilter = NotifyFilters.LastWrite;
					watcher.Path = Path.GetDirectoryName(dap.FileName);
					watcher.Filter = Path.GetFileName(dap.FileName);
					watcher.Changed += new System.IO.FileSystemEventHandler(OnChanged);
					watcher.EnableRaisingEvents = true;
				}
				catch
				{
					watcher.EnableRaisingEvents = false;
				}
			}
			// Previous subscriptions are stopped and removed first, so reconnecting does not leave
			// duplicate notifications.
			if (databaseType == DatabaseType.SQLserver)
			{
				// stopping all sqldependy
				while (sqlDependencyList.Count != 0)
				{
					sqlDependencyList[0].Stop();
					sqlDependencyList[0].TableChanged -= SqlDependency_TableChanged;
					sqlDependencyList[0].Dispose();
					sqlDependencyList.RemoveAt(0);
				}
				if (dbTables.Count > 0)
				{
					// enable service broker if it's not enabled
					try
					{
						// Notifications need Service Broker, so its state is read for this
						// database and switched on when it is off.
						using (IDbCommand cmdBroker = dap.CreateCommand("SELECT is_broker_enabled FROM sys.databases WHERE name = @name"))
						{
							IDbDataParameter nameParameter = cmdBroker.CreateParameter();
							nameParameter.ParameterName = "@name";
							nameParameter.Value = dap.DatabaseName;
							cmdBroker.Parameters.Add(nameParameter);
							if (!(bool)cmdBroker.ExecuteScalar())
							{
								// The name goes into brackets with any ] doubled, so a name like
								// a]b becomes [a]]b].
								using (IDbCommand cmdAlterBroker = dap.CreateCommand(string.Format("ALTER DATABASE [{0}] SET ENABLE_BROKER", dap.DatabaseName.Replace("]", "]]"))))
								{
									cmdAlterBroker.ExecuteNonQuery();
								}
							}
						}
						// An exception on one table ends the loop, leaving later tables without a
						// subscription.
						foreach (string tableName in dbTables)
						{
							int instanceId;
							using (var sha256 = SHA256.Create())
							{
								// The first four bytes of a SHA-256 over machine name, database
								// and table make a stable id, so the same machine, database and
								// table always yield the same instance id.
								instanceId = Math.Abs(BitConverter.ToInt32(sha256.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + dap.DatabaseName + tableName))));
							}
							SqlDependencyEx sqlDependency = new SqlDependencyEx(connectionString, dap.DatabaseName, tableName, "dbo",
								SqlDependencyEx.NotificationTypes.Update, true, instanceId);
							sqlDependency.TableChanged += SqlDependency_TableChanged;
							sqlDependency.Start();
							sqlDependencyList.Add(sqlDependency);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs on the notifier's thread and enumerates ControlList directly, without lockObj or a
		/// snapshot.
		/// </summary>
		private void SqlDependency_TableChanged(object sender, SqlDependencyEx.TableChangedEventArgs e)
		{
			foreach (SVUserControl svUserControl in ControlList)
			{
				if (svUserControl is IDBControl)
				{
					(svUserControl as IDBControl).UpdateDB(false);
				}
			}

		}

		private void dap_StateChange(object sender, System.Data.StateChangeEventArgs e)
		{
		}

		/// <summary>
		/// Called by the file watcher on its own thread; refreshes every database control
		/// regardless of which change was reported.
		/// </summary>
		private void OnChanged(object source, FileSystemEventArgs e)
		{
			foreach (SVUserControl svUserControl in ControlList)
			{
				if (svUserControl is IDBControl)
				{
					(svUserControl as IDBControl).UpdateDB(false);
				}
			}
		}

		/// <summary>
		/// Returns false without running anything when not connected, when the statement contains
		/// an @ or when the provider throws; results come back through the ref parameters.
		/// </summary>
		public bool ExecuteReader(string SQLString, ref IDbCommand command, ref IDataReader reader)
		{
			try
			{
				if (!IsConnected() || SQLString.Contains('@'))
				{
					return false;
				}
				return dap.ExecuteReader(SQLString, ref command, ref reader);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Null covers not connected, a statement containing @, a provider exception and a query
		/// whose result is null.
		/// </summary>
		public object ExecuteScalar(string SQLString)
		{
			try
			{
				if (!IsConnected() || SQLString.Contains('@'))
				{
					return null;
				}
				return dap.ExecuteScalar(SQLString);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike the two methods above, applies no @ check, so commands meant to take parameters
		/// are built here.
		/// </summary>
		public IDbCommand GetSQLCommand(string SQLString)
		{
			try
			{
				if (!IsConnected())
				{
					return null;
				}
				return dap.CreateCommand(SQLString);
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// True only when a provider exists and reports itself connected.
		/// </summary>
		public bool IsConnected()
		{
			if (dap == null || (dap != null && !dap.IsConnected))
			{
				return false;
			}
			return true;
		}

		public int RowSelected
		{
			get { return _rowSelected; }
			set
			{
				_rowSelected = value;
			}
		}
		public DatabaseType DatabaseType
		{
			get
			{
				if (dap == null)
					return DatabaseType.Undefined;
				return dap.Database;
			}
		}
		public string ConnectionString
		{
			get
			{
				if (dap == null)
					return String.Empty;
				return dap.ConnectionString;
			}
		}
		public string DatabaseName
		{
			get
			{
				if (dap == null)
					return String.Empty;
				return dap.DatabaseName;
			}
		}
		public IDbConnection DBConnection
		{
			get
			{
				if (dap == null)
					return null;
				return dap.DBConnection;
			}
		}
		/// <summary>
		/// Persisted to the registry only when the value changes; a value of zero switches the tick
		/// to per-control polling.
		/// </summary>
		public int GlobalPollingTime
		{
			get
			{
				return _globalPollingTimer;
			}
			set
			{
				if (_globalPollingTimer != value)
				{
					_globalPollingTimer = value;
					PriroNexConfig.Instance.SetRegistryValue<int>("GlobalPollingTimer", _globalPollingTimer);
					PriroNexConfig.Instance.SaveRegistryValue();
				}
			}
		}
		/// <summary>
		/// Example: with _run 2 and ForcedRun 0 this returns 2; ForcedRun 3 makes it 3; ForcedRun
		/// back to 0 returns 2 again. Setting Run while a forced run is active still raises
		/// RunChanged though the returned value stays the same.
		/// </summary>
		public int Run
		{
			get
			{
				if (_forcedRun != 0)
					return _forcedRun;
				return _run;
			}
			set
			{
				if (_run != value)
				{
					_run = value;
					SetRunChanged();
				}
			}
		}
		public int ForcedRun
		{
			get
			{
				return _forcedRun;
			}
			set
			{
				if (_forcedRun != value)
				{
					_forcedRun = value;
					SetRunChanged();
				}
			}
		}
		/// <summary>
		/// Unlike the other race values, a change here raises no event.
		/// </summary>
		public string IdRace
		{
			get
			{
				return _idRace;
			}
			set
			{
				if (_idRace != value)
				{
					_idRace = value;
				}
			}
		}
		public int Number
		{
			get
			{
				return _bibNumber;
			}
			set
			{
				if (_bibNumber != value)
				{
					_bibNumber = value;
					SetBibNumberChanged();
				}
			}
		}
		public int NumberBlue
		{
			get
			{
				return _bibNumberBlue;
			}
			set
			{
				if (_bibNumberBlue != value)
				{
					_bibNumberBlue = value;
					SetBibNumberBlueChanged();
				}
			}
		}
		/// <summary>
		/// A change to zero is stored without raising RankChanged.
		/// </summary>
		public int Rank
		{
			get
			{
				return _rank;
			}
			set
			{
				if (_rank != value)
				{
					_rank = value;
					if (value != 0) SetRankChanged();
				}
			}
		}
		/// <summary>
		/// As with Rank, a change to zero raises no event.
		/// </summary>
		public int RankBlue
		{
			get
			{
				return _rankBlue;
			}
			set
			{
				if (_rankBlue != value)
				{
					_rankBlue = value;
					if (_rankBlue != 0) SetRankBlueChanged();
				}
			}
		}
		/// <summary>
		/// Public so callers can raise these events themselves; each runs handlers synchronously on
		/// the current thread's dispatcher.
		/// </summary>
		public void SetMainDataChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnMainDataChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetDataSelectionChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnDataSelectionChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetBibNumberChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnBibNumberChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetBibNumberBlueChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnBibNumberBlueChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetRunChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnRunChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetRankChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnRankChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		public void SetRankBlueChanged()
		{
			Dispatcher.CurrentDispatcher.Invoke(new EventRaiser(OnRankBlueChanged), DispatcherPriority.Send, EventArgs.Empty);
		}
		private static void OnRenamed(object source, RenamedEventArgs e)
		{
		}

		#region EventRaise
		/// <summary>
		/// Matches the single EventArgs argument passed to Dispatcher.Invoke, so every On method
		/// can be queued through it.
		/// </summary>
		private delegate void EventRaiser(EventArgs e);

		private void OnConnected(EventArgs e)
		{
			Connected?.Invoke(this, e);
		}

		private void OnDisconnected(EventArgs e)
		{
			Disconnected?.Invoke(this, e);
		}

		private void OnMainDataChanged(EventArgs e)
		{
			MainDataChanged?.Invoke(this, e);
		}

		private void OnDataSelectionChanged(EventArgs e)
		{
			DataSelectionChanged?.Invoke(this, e);
		}

		private void OnBibNumberChanged(EventArgs e)
		{
			BibNumberChanged?.Invoke(this, e);
		}
		
		private void OnBibNumberBlueChanged(EventArgs e)
		{
			BibNumberBlueChanged?.Invoke(this, e);
		}
		
		private void OnRankChanged(EventArgs e)
		{
			RankChanged?.Invoke(this, e);
		}
		
		private void OnRankBlueChanged(EventArgs e)
		{
			RankBlueChanged?.Invoke(this, e);
		}

		private void OnRunChanged(EventArgs e)
		{
			RunChanged?.Invoke(this, e);
		}
		#endregion
	}
}
