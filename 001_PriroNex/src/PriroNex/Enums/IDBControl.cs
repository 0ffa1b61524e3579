namespace PriroNex
{
    /// <summary>
    /// Identifica i controlli che contengono un database in esecuzione
    /// </summary>
    interface IDBControl
    {
        /// <summary>
        /// Settato indica che i database devono refreshare tutti gli item collegati each time that the timer stop.
        /// </summary>
        bool RefreshOnTickStopEvent { get; set; }

        /// <summary>
        /// Update DB with interval setting.
        /// </summary>
        /// <param name="forceUpdate">if True force update now</param>
        void UpdateDB(bool forceUpdate);
        /// <summary>
        /// Update DB.
        /// </summary>
        /// <param name="forceUpdate">if True force update now</param>
        void SetUpdateDB(bool forceUpdate);
        void SetTestDB(string text);
    }
}
