/*
 * Shows a list control that takes raw list text, keeps only the newest pending entry, and redraws
 * its rows on the UI thread in paced passes driven by a one-shot thread-pool timer. SetList
 * replaces the pending entry and arms the timer. NextListCallback moves to the dispatcher at idle
 * priority, strips the header data and trims the rows to the FromRow and _maxItemCount window. It
 * then either animates one changed row into a stacked ranking or rebuilds the text panel, and
 * re-arms the timer. Block and unblock, from the panel button, a command or SetBlockUpdate, are
 * pushed down to the child SVPanels. oldString and oldStrings remember the last entry so repeated
 * data is skipped, and RefreshItems clears them to force a redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using SVPropertyGrid;
using PriroNex.BaseClass;

namespace PriroNex
{
    public class SVList : SVListBase
    {
        /// <summary>
        /// Rebuilt on each pass with every field of the current entry, split on both newlines and
        /// tabs.
        /// </summary>
        private List<string> datas = new List<string>();
        /// <summary>
        /// Every Change call passes a period of -1, so each arming fires the callback once, on a
        /// thread-pool thread.
        /// </summary>
        private Timer nextListTimer;
        /// <summary>
        /// True while a pass is scheduled. SetList arms the timer only when this is false, so a new
        /// entry arriving during an animation wait does not cut the wait short. The callback clears
        /// it on entry and sets it again whenever it re-arms the timer.
        /// </summary>
        private bool handleNextList = false;
        private SVListProperty property = null;
        private Button buttonRefresh = null;
        /// <summary>
        /// Checked by the timer callback and by each dispatched lambda, because these can run after
        /// Dispose has released the timer and the lists.
        /// </summary>
        private bool disposed = false;

        public SVList()
        {
            this.Title = MultiLang.ml.ml_string(334, "List");
            this.SetResourceReference(SVUserControl.DataElabProperty, SourceReference);

            // A timer built with only a callback starts disarmed; the first pass is triggered by
            // SetList.
            nextListTimer = new Timer(new TimerCallback(NextListCallback));
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)(Application.Current.FindResource("SVListItemTemplate"));
        }

        public override object GetProperty()
        {
            // Created on first request and then reused; Dispose disposes it and drops the
            // reference.
            if (property == null)
            {
                property = new SVListProperty(this);
            }
            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            // With no presenter, the method returns before base.SetEvents, so nothing is wired at
            // all.
            if (contentPresenter == null)
            {
                return;
            }
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            // Collego il resto dei bottoni
            buttonRefresh = GenericFunctions.FindVisualChild<Button>(contentPresenter, "RefreshButton");
            if (buttonRefresh != null)
            {
                // Weak handlers; Dispose removes them again on the tree item's dispatcher.
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonRefresh, "Click", RefreshItems);
            }

            buttonBlockUpdate = GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");
            if (buttonBlockUpdate != null)
            {
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
            }
        }

        public override void UpdateTree()
        {
            if (disposed)
            {
                return;
            }

            base.UpdateTree();
            // Only a direct SVPanel parent is told to show its block-update control.
            if (SVParent is SVPanel)
            {
                ((SVPanel)SVParent).ShowBlockUpdate();
            }

            // Walks from this control up the SVParent chain, and each SVPanel met registers this
            // list with its label and buttons. Any button that was not found in the template is
            // passed as null.
            DependencyObject parent = this;
            do
            {
                if (parent is SVPanel)
                {
                    (parent as SVPanel).AddControlToGrid(this, labelItemName, null, new List<Button>() { buttonRefresh, buttonClear, buttonNextPage, buttonBlockUpdate, buttonStartScrolling, buttonStopScrolling });
                }
                parent = (parent as SVUserControl).SVParent;
            }
            while (parent != null);
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);

            // Plain lists get the list refresh command, while SVDBList and SVDBRequestList get the
            // database refresh instead. Request lists also get the two numbering commands, and
            // every list gets block and unblock.
            if ((this is SVDBList) == false && (this is SVDBRequestList) == false)
            {
                commands.Add(CommandIndex.SVList_Refresh);
            }
            else
            {
                commands.Add(CommandIndex.SVDatabase_Refresh);
            }

            if (this is SVDBRequestList)
            {
                commands.Add(CommandIndex.SVRequestList_InsertNumber);
            }

            if (this is SVDBRequestList)
            {
                commands.Add(CommandIndex.SVRequestList_UsePreviousNumber);
            }

            commands.Add(CommandIndex.SVList_BlockUpdate);
            commands.Add(CommandIndex.SVList_UnblockUpdate);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            // The base class gets the first chance and a true result from it ends the call.
            // Otherwise only refresh, block and unblock are handled here, and any other command
            // returns false.
            if (base.ExecuteCommand(command, value) == false)
            {
                if (command == CommandIndex.SVList_Refresh)
                {
                    RefreshItems();
                    return true;
                }

                if (command == CommandIndex.SVList_BlockUpdate)
                {
                    BlockUpdate();
                    return true;
                }

                if (command == CommandIndex.SVList_UnblockUpdate)
                {
                    UnblockUpdate();
                    return true;
                }
            }
            else
                return true;

            return false;
        }

        public virtual void RefreshItems(object sender, EventArgs e)
        {
            RecoveryString();
            RefreshItems();
        }

        /// <summary>
        /// Emptying oldString and oldStrings makes the next pass treat the current data as new, so
        /// the duplicate check in NextListCallback cannot skip it.
        /// </summary>
        internal void RefreshItems()
        {
            // Resetto la stringa precedente
            oldStrings.Clear(); // CLEAR PER RICONTROLLARE LA LISTA
            oldString = string.Empty;
            // ResetList is deferred to SystemIdle priority and skipped if the control has been
            // disposed or is not visible by then.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (disposed == true)
                {
                    return;
                }

                if (this.IsVisible == false)
                {
                    return;
                }

                ResetList();
            }), System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        public void SetBlockUpdate(bool block)
        {
            IsBlockUpdate = block;

            // A single space is the placeholder for empty text. On unblock, any text held back
            // while blocked becomes lastText and the holder is reset to the placeholder.
            if (_isBlockUpdate == false && blockedText != " ")
            {
                lastText = blockedText;
                blockedText = " ";
            }

            if (_isBlockUpdate == true)
            {
                testBeforeBlock = lastText;
            }
            else
            {
                testBeforeBlock = " ";
            }

            // Each child SVPanel of the ranking panel is given the same block state.
            for (int i = 0; i < RankPanel.Count; i++)
            {
                if (RankPanel.VirtualChildren[i] is SVPanel)
                {
                    ((SVPanel)RankPanel.VirtualChildren[i]).SetBlockUpdate(_isBlockUpdate);
                }
            }

            // The list is rebuilt only when both the normal and the temporary block are off.
            if (_isBlockUpdate == false && _isBlockUpdateTemp == false)
            {
                ResetList();
            }

            UpdateButtonBlockUpdate();
        }

        /// <summary>
        /// The panel button toggles, whereas the command versions below only move toward one state,
        /// so repeating a command changes nothing.
        /// </summary>
        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!_isBlockUpdate);
        }

        private void BlockUpdate()
        {
            if (_isBlockUpdate == false)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        private void UnblockUpdate()
        {
            if (_isBlockUpdate == true)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Runs on the thread pool and does all its work in a SystemIdle dispatcher action under
        /// the listDatas lock, the same lock SetList and StopTimers take.
        /// </summary>
        private void NextListCallback(object o)
        {
            TimeSpan timeToRedo = TimeSpan.Zero;
            if (disposed == true)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (disposed == true)
                {
                    return;
                }

                lock (listDatas)
                {
                    try
                    {
                        handleNextList = false;
                        if (listDatas.Count == 0)
                        {
                            return;
                        }

                        // While the controls are being rebuilt, the pass is retried one second
                        // later.
                        if (inSetShowPageControls == true || inSetShowControls == true)
                        {
                            handleNextList = true;
                            nextListTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(-1));
                            return;
                        }

                        string text = listDatas[0];
                        string savetext = listDatas[0];
                        // A blank entry is dropped and the next pass is scheduled immediately.
                        if (text.Trim() == string.Empty)
                        {
                            listDatas.RemoveAt(0);
                            handleNextList = true;
                            nextListTimer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(-1));
                            return;
                        }

#pragma warning disable 0219
                        int firstLine;
#pragma warning restore 0219
                        if (ListType == ListTypeEnum.Database || ListType == ListTypeEnum.TextFile || this is SVDBRequestList || this is SVDBList)
                        {
                            firstLine = 0;
                        }
                        else
                        {
                            text = text.Substring(8);   // 8 perchè i dati provenienti dal superreplay hanno un parametro numerico all'inizio (4) e un \t alla fine
                            firstLine = 3; // 3 perchè i dati provenienti dal superreplay hanno 3 righe con dati relativi alla grafica Ranking.grf
                        }
                        listDatas.RemoveAt(0);

                        #region per non ribisognare la rieccozione inutilmente
                        // The comparison uses the raw entry, including the prefix stripped above,
                        // so only byte-identical data is skipped.
                        if (oldString == savetext)
                        {
                            handleNextList = true;
                            nextListTimer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(-1));
                            return;
                        }
                        #endregion per non ribisognare la rieccozione inutilmente

                        // When a stacked ranking row insert is still running, another pass is
                        // scheduled in one second.
                        if (InsertAnimationDuration != 0 && ListDisplayMode == ListDisplayModeEnum.Stack)
                        {
                            if (ListType == ListTypeEnum.Ranking || ListType == ListTypeEnum.RankingLap)
                            {
                                if (rowToAddStackPanelInTransaction != -1)
                                {
                                    handleNextList = true;
                                    nextListTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(-1));
                                    return;
                                }
                            }
                        }

                        oldString = savetext;
                        // SEPARATOR_CHAR is treated as a line break. datas gets all fields, while
                        // data keeps whole lines, header lines included.
                        text = text.Replace(SEPARATOR_CHAR, "\n");

                        datas.Clear();
                        datas.InsertRange(0, text.Split(new char[] { '\n', '\t' }));
                        List<string> data = new List<string>(text.Split(new char[] { '\n' }));
                        // FromRow is one-based and removes FromRow - 1 rows after the header.
                        // Example: firstLine 3, 10 lines (7 rows), FromRow 3 removes indices 3 and
                        // 4, leaving 5 rows. FromRow 9 exceeds the 7 rows, so all rows go and only
                        // the header stays.
                        if ((data.Count > firstLine) && (FromRow > 1))
                        {
                            if (FromRow > (data.Count - firstLine))
                            {
                                data.RemoveRange(firstLine, data.Count - firstLine);
                            }
                            else
                            {
                                data.RemoveRange(firstLine, FromRow - 1);
                            }
                        }

                        // Calcolo quanti elementi ci sono alla fine: togliendo 3 che sono righe in piu' che contengono informazioni relative all'animazione

                        int maxcount = 0;
#pragma warning disable 0219
                        int newItemCount;
#pragma warning restore 0219
                        if (ListType == ListTypeEnum.RankingHeat || ListType == ListTypeEnum.RankingLapHeat || ListType == ListTypeEnum.StartListHeat) // Devo fare questa cosa perchè nel ranking heat se ho 6 ritirati allora data.Count va a 2
                        {
                            maxcount = data.Count;
                        }
                        else
                        {
                            // Non-blank lines are counted, header included, up to _maxItemCount +
                            // firstLine lines. Example: 3 header lines, 5 filled rows,
                            // _maxItemCount 4: the loop stops at index 7, maxcount is 7, so
                            // newItemCount becomes 4.
                            for (int i = 0; i < data.Count; i++)
                            {
                                if (_maxItemCount != 0 && i >= (_maxItemCount + firstLine))
                                {
                                    break;
                                }

                                if (data[i].Replace("\t", "").Trim() != string.Empty)
                                {
                                    maxcount++;
                                }
                            }                                                                                   
                        }

                        // Floors the row count at zero and caps it at _maxItemCount when that is
                        // non-zero.
                        if (maxcount < firstLine)
                        {
                            newItemCount = 0;
                        }
                        else
                        {
                            newItemCount = maxcount - firstLine;
                        }

                        if (_maxItemCount != 0 && newItemCount > _maxItemCount)
                        {
                            newItemCount = _maxItemCount;
                        }

                        if (InsertAnimationDuration != 0 && ListDisplayMode == ListDisplayModeEnum.Stack)
                        {
                            if (ListType == ListTypeEnum.Ranking || ListType == ListTypeEnum.RankingLap)
                            {
                                bool isInserted = false;
                                if (ItemCount != 0)
                                {
                                    // The animated path runs only when items are already shown and
                                    // the count stays the same or grows by one. reducing is true
                                    // when the count is unchanged.
                                    if (newItemCount == ItemCount || newItemCount == (ItemCount + 1)) // + 1 è perchè nella Classifica adesso hanno messo la possibilità di inviare una riga in più che contiene agonisti precedenti in gara. Quindi il numero di elementi della lista può aumentare di 1
                                    {
                                        bool reducing = (newItemCount == ItemCount);
                                        for (int i = firstLine; i < data.Count; i++)
                                        {
                                            if (_maxItemCount != 0 && i >= (_maxItemCount + firstLine))
                                            {
                                                break;
                                            }

                                            if (i >= oldStrings.Count)
                                            {
                                                break;
                                            }

                                            // Only the first line that differs from the previous
                                            // pass is animated. Its row index is shifted back to
                                            // the unfiltered list by adding FromRow - 1, and
                                            // oldString already holds the new raw entry here.
                                            if (data[i] != oldStrings[i])
                                            {
                                                if (isInserted == false)
                                                {
                                                    isInserted = true;
                                                    itemCount = newItemCount;
                                                    bool InsertFifoStackPanelNeedWait = InsertFifoStackPanel(i - firstLine + FromRow - 1, oldString, reducing);
                                                    reducing = false;
                                                    // With no ranking panels, the wait is -1 ms, which
                                                    // leaves the timer disarmed.
                                                    if (RankPanel.Count == 0)
                                                    {
                                                        timeToRedo = TimeSpan.FromMilliseconds(-1);
                                                        break;
                                                    }
                                                    // The next pass waits for the hide animation (only
                                                    // if the insert reported it must wait), plus 100 ms,
                                                    // plus the first panel's show time.
                                                    timeToRedo = (InsertFifoStackPanelNeedWait ? GetMaxChildrenTimeToHide() : TimeSpan.Zero) + TimeSpan.FromMilliseconds(100) + ((SVPanel)RankPanel.VirtualChildren[0]).MaxTimeToShow;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Lines are stored after the comparison, so the next pass compares
                                // against this one.
                                oldStrings.Clear();
                                oldStrings.AddRange(data);

                                if (isInserted == false)
                                {
                                    // When rows were removed without an insert, the next pass
                                    // waits one hide time per removed row. Example: 0.5 s hide, 6
                                    // to 4 items gives 1 s.
                                    if (itemCount > newItemCount)
                                    {
                                        if (RankPanel.Count != 0)
                                        {
                                            timeToRedo = TimeSpan.FromSeconds(GetMaxChildrenTimeToHide().TotalSeconds * (itemCount - newItemCount));
                                        }
                                    }
                                }

                                // After an insert the text panel is not rebuilt; only the next
                                // pass is scheduled.
                                if (isInserted == true)
                                {
                                    handleNextList = true;
                                    nextListTimer.Change(timeToRedo, TimeSpan.FromMilliseconds(-1));
                                    return;
                                }
                            }
                        }

                        // Non-animated path: the count is applied, the text panel is rebuilt, and
                        // the timer is re-armed after timeToRedo, which is zero unless rows were
                        // removed.
                        ItemCount = newItemCount;
                        ResetTextPanel();

                        if (nextListTimer != null)
                        {
                            handleNextList = true;
                            nextListTimer.Change(timeToRedo, TimeSpan.FromMilliseconds(-1));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        /// <summary>
        /// Only the newest entry is kept: the queue is cleared before the text is added.
        /// </summary>
        protected override void SetList(string text)
        {
            // Per la lista Database e TextFile analiziamo la stringa anche se è " " altrimenti se blocco e sblocco il replay non me le cancella
            // Per la lista SVDBRequestList e SVDBList analizzo sempre la stringa, anche se è " "
            if (text != " " || ListType == ListTypeEnum.Database || ListType == ListTypeEnum.TextFile || this is SVDBRequestList || this is SVDBList)
            {
                lock (listDatas)
                {
                    if (text != " ")
                    {
                        listDatas.Clear();
                        listDatas.Add(text);
                        // The timer is armed immediately only when no pass is already pending.
                        if (!handleNextList)
                        {
                            nextListTimer.Change(0, -1);
                        }
                    }
                    else
                    {
                        oldString = string.Empty; // Per ricaricare la lista se faccio lo zero blocco altrimenti non me la staccica e poi ha la stringa uguale
                        StopTimers();
                        ItemCount = 0; // altrimenti quando faccio blocca sblocca mi ricarica la lista nuova e non la toglie
                        ResetTextPanel(); // altrimenti quando faccio blocca sblocca mi ricarica la lista nuova e non la toglie
                    }
                }
            }
        }

        /// <summary>
        /// Runs under the listDatas lock so it cannot interleave with a pass. It clears the pending
        /// flag so the next SetList re-arms the timer.
        /// </summary>
        public override void StopTimers()
        {
            lock (listDatas)
            {
                handleNextList = false;
                nextListTimer.Change(-1, -1);
                base.StopTimers();
            }
        }

        /// <summary>
        /// A second call returns at once. The timer is disarmed before it is disposed, and the
        /// field is nulled after.
        /// </summary>
        public override void Dispose()
        {
            if (disposed == true)
            {
                return;
            }
            disposed = true;

            if (nextListTimer != null)
            {
                handleNextList = true;
                nextListTimer.Change(-1, -1);
                nextListTimer.Dispose();
                nextListTimer = null;
            }

            // Handler removal and button release run on the tree item's dispatcher, queued without
            // waiting for it.
            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonRefresh, "Click", RefreshItems);
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);

                    buttonBlockUpdate = null;
                    buttonRefresh = null;
                }));
            }

            // Both lists are released here, so later callbacks depend on the disposed check above.
            datas = null;
            listDatas = null;

            if (property != null)
            {
                property.Dispose();
            }
            property = null;

            base.Dispose();
        }
    }

    /// <summary>
    /// Property object handed out by SVList.GetProperty; it keeps a back reference to the list.
    /// </summary>
    public class SVListProperty : SVListBaseProperty
    {
        private SVList _SVList = null;

        public SVListProperty(SVList SVList)
            : base(SVList)
        {
            _SVList = SVList;
        }

        /// <summary>
        /// The back reference is dropped before the base cleanup, so the list is not kept alive
        /// through it.
        /// </summary>
        public override void Dispose()
        {
            _SVList = null;
            base.Dispose();
        }
    }
}
