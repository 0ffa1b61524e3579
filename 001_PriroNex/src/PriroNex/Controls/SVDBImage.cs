/*
 * Loads an image from the first column of the first row of a SQL query and shows it as the
 * control's background. SetUpdateDB runs the query through App.DatabaseView.ExecuteReader and
 * reads the column as a stream. SqlDataReader and SqliteDataReader have their own stream paths;
 * any other reader is copied chunk by chunk, and a byte-array cast is tried if a path throws. The
 * result is decoded with GetSKImage and assigned on the UI thread. Controls with neither condition
 * nor data link join App.DatabaseView.ControlList while shown. A block flag, toggled by a button
 * or commands, freezes the current image.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SkiaSharp;
using SkiaSharp.Views.WPF;

namespace PriroNex
{
    /// <summary>
    /// Database-backed image: its content comes from SQLString and its visibility can follow
    /// whether the query returned an image.
    /// </summary>
    public class SVDBImage : SVImage, IDBControl
    {
        /// <summary>
        /// Created on first GetProperty call and disposed together with the control.
        /// </summary>
        SVDBImageProperty property = null;

        /// <summary>
        /// Makes Dispose run its body only once.
        /// </summary>
        bool disposed = false;

        // Costruttore dell'oggetto
        public SVDBImage()
        {
            // Localized title, with "DB Image" as the fallback text for entry 521.
            Title = MultiLang.ml.ml_string(521, "DB Image");
        }

        // Imposta l'immagine letta dal database (se c'è)
        public override void SetUpdateDB(bool forceUpdate)
        {
            // Set to false only after an image has been decoded; if it is still true at the end,
            // the image and background are cleared.
            bool error = true;

            // While blocked, nothing changes: the current image and the visibility state are kept
            // as they are.
            if (_isBlockUpdate)
            {
                return;
            }
            // Se non è forzato l'update, verifica se ricalcolarlo
            if (!forceUpdate)
            {
                // An unforced update is skipped when the parent is not shown.
                if (!IsParentShown())
                {
                    return;
                }

                // A hidden control with neither condition nor data link does not need data to
                // decide its visibility, so its query is postponed until it is shown or forced.
                if (_visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)
                {
                    return;
                }
            }

            // An empty SQL string skips the query and falls through to the error path, which
            // clears the image.
            string sql = GetSQLString();
            if (sql != string.Empty)
            {
                if (App.DatabaseView != null)
                {
                    IDbCommand dbCommand = null;
                    IDataReader reader = null;

                    // ExecuteReader fills dbCommand and reader by reference; both are disposed
                    // further down in this block.
                    if (App.DatabaseView.ExecuteReader(sql, ref dbCommand, ref reader))
                    {
                        if (reader != null)
                        {
                            // Verifica se ci sono record
                            if (reader.Read())
                            {

                                try
                                {
                                    // The provider's own reader gives column 0 as a stream.
                                    if (reader is SqlDataReader)
                                    {
                                        using (Stream stream = (reader as SqlDataReader).GetStream(0))
                                        {
                                            // Decoded inside the using block, because the stream
                                            // is closed when the block ends.
                                            dataControlImage = GetSKImage(stream, true);
                                            error = false;
                                            // Trasforma in background l'immagine letta dal DB
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    // Both the current and the default background get
                                                    // the same decoded image.
                                                    defaultBackground = Background = dataControlImage;
                                                }));
                                            }
                                            else
                                            {
                                                defaultBackground = Background = dataControlImage;
                                            }
                                        }
                                    }
                                    else if (reader is SqliteDataReader)
                                    {
                                        using (Stream stream = (reader as SqliteDataReader).GetStream(0))
                                        {
                                            dataControlImage = GetSKImage(stream, true);
                                            error = false;
                                            // Trasforma in background l'immagine letta dal DB
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    defaultBackground = Background = dataControlImage;
                                                }));
                                            }
                                            else
                                            {
                                                defaultBackground = Background = dataControlImage;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Readers with no stream support are copied into memory in
                                        // 1024-byte chunks with GetBytes.
                                        using (var stream = new MemoryStream())
                                        {
                                            const int ChunkSize = 1024;
                                            var buffer = new byte[ChunkSize];
                                            long bytesRead;
                                            long fieldOffset = 0;
                                            // For a 2500-byte value, GetBytes returns 1024, 1024,
                                            // 452 and then 0, which ends the loop; fieldOffset
                                            // goes 0, 1024, 2048, 2500.
                                            while ((bytesRead = reader.GetBytes(0, fieldOffset, buffer, 0, ChunkSize)) > 0)
                                            {
                                                stream.Write(buffer, 0, (int)bytesRead);
                                                fieldOffset += bytesRead;
                                            }
                                            // Rewound so that decoding starts at the first byte.
                                            stream.Position = 0;

                                            dataControlImage = GetSKImage(stream, true);
                                            error = false;
                                            // Trasforma in background l'immagine letta dal DB
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    defaultBackground = Background = dataControlImage;
                                                }));
                                            }
                                            else
                                            {
                                                defaultBackground = Background = dataControlImage;
                                            }
                                        }
                                    }

                                }
                                catch
                                {
                                    // Fallback for when a stream path throws: column 0 is cast
                                    // directly to byte[]. If the cast or the decode fails, the
                                    // inner catch drops the error and error stays true.
                                    try
                                    {
                                        byte[] imageData = (byte[])reader[0]; // Ottieni l'immagine dalla colonna 0
                                        using (var ms = new MemoryStream(imageData, 0, imageData.Length))
                                        {
                                            ms.Write(imageData, 0, imageData.Length);
                                            // Rewound to the start before the image is decoded.
                                            ms.Position = 0;

                                            dataControlImage = GetSKImage(ms, true);
                                            error = false;
                                            // Trasforma in background l'immagine letta dal DB
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    defaultBackground = Background = dataControlImage;
                                                }));
                                            }
                                            else
                                            {
                                                defaultBackground = Background = dataControlImage;
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                            // The reader is disposed whether or not a row was read; the command
                            // follows.
                            reader.Dispose();
                        }

                        if (dbCommand != null) dbCommand.Dispose();
                    }
                }
            }

            // Also reached when App.DatabaseView is null or ExecuteReader returns false: the image
            // and both backgrounds are cleared.
            if (error)
            {
                // Se non c'è la stringa o è nulla, restituisce immagine nulla
                dataControlImage = null;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        defaultBackground = Background = null;
                    }));
                }
                else
                {
                    defaultBackground = Background = null;
                }
            }

            // With data linked to visibility, a missing image hides the control and a decoded one
            // shows it, both with zero delay. While firstTimeSetEvents is true, only _isEmpty is
            // updated.
            if (_linkDataToVisibility)
            {
                if (dataControlImage == null)
                {
                    _isEmpty = true;
                    if (!firstTimeSetEvents)
                    {
                        Hide(TimeSpan.Zero, GetTime(), false);
                    }
                }
                else
                {
                    _isEmpty = false;
                    if (!firstTimeSetEvents)
                    {
                        Show(TimeSpan.Zero, GetTime());
                    }
                }
            }
        }

        /// <summary>
        /// Design-time preview: any non-empty text shows the bundled Resources/test.png, and empty
        /// text clears the image. The rest follows the same background and visibility steps as
        /// SetUpdateDB.
        /// </summary>
        public override void SetTestDB(string text)
        {
            if (text != string.Empty)
            {
                // The WPF BitmapImage is converted to an SKBitmap and then wrapped as an SKImage.
                dataControlImage = SKImage.FromBitmap(
                    (new BitmapImage(new Uri("Resources/test.png", UriKind.Relative))).ToSKBitmap());
            }
            else
            {
                dataControlImage = null;
            }
            // Trasforma in background l'immagine letta dal DB
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    defaultBackground = Background = dataControlImage;
                }));
            }
            else
            {
                defaultBackground = Background = dataControlImage;
            }

            if (_linkDataToVisibility)
            {
                if (dataControlImage == null)
                {
                    _isEmpty = true;
                    if (!firstTimeSetEvents)
                    {
                        Hide(TimeSpan.Zero, GetTime(), false);
                    }
                }
                else
                {
                    _isEmpty = false;
                    if (!firstTimeSetEvents)
                    {
                        Show(TimeSpan.Zero, GetTime());
                    }
                }
            }
        }

        /// <summary>
        /// Controls with neither condition nor data link are added to App.DatabaseView.ControlList
        /// only while they are shown; the early return stops a second Add.
        /// </summary>
        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
            {
                return;
            }

            if (_condition == string.Empty && !_linkDataToVisibility)
            {
                App.DatabaseView.ControlList.Add(this);
            }
            base.SetShow(delay, showTime);
        }

        /// <summary>
        /// Mirrors SetShow: the control is removed from ControlList before the base hide runs,
        /// unless it is already hidden.
        /// </summary>
        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
            {
                return;
            }

            if (_condition == string.Empty && !_linkDataToVisibility)
            {
                App.DatabaseView.ControlList.Remove(this);
            }
            base.SetHide(delay, hideTime, force, hideImmediatly);
        }

        /// <summary>
        /// Requests a forced database refresh before the base update runs.
        /// </summary>
        public override void Update(object sender, EventArgs e)
        {
            UpdateDB(true);
            base.Update(sender, e);
        }

        // Restituisce il template associato alle caratteristiche di questo tipo
        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            // Looked up by resource key; FindResource throws if no resource has that key.
            return (HierarchicalDataTemplate)System.Windows.Application.Current.FindResource("SVDBImageItemTemplate");
        }

        // Restituisce l'oggetto proprietà associato alle caratteristiche di questo tipo
        public override object GetProperty()
        {
            // Created lazily, so every caller gets the same instance until Dispose.
            if (property == null)
            {
                property = new SVDBImageProperty(this);
            }
            return property;
        }

        /// <summary>
        /// With no content presenter, nothing is wired and the base SetEvents is not called.
        /// Otherwise the BlockUpdateButton is found and its Click is tied, through a weak handler,
        /// to the toggling BlockUpdate overload.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem,
            Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
            {
                return;
            }

            buttonBlockUpdate = GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
        }

        /// <summary>
        /// Adds the refresh, block and unblock database commands after the base class's commands.
        /// </summary>
        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVDatabase_Refresh);
            commands.Add(CommandIndex.SVDatabase_BlockUpdate);
            commands.Add(CommandIndex.SVDatabase_UnblockUpdate);
        }

        // Esegue un comando predefinito
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVDatabase_Refresh)
                {
                    UpdateDB(false);
                }
                else if (command == CommandIndex.SVDatabase_BlockUpdate)
                {
                    BlockUpdate();
                    return true;
                }
                else if (command == CommandIndex.SVDatabase_UnblockUpdate)
                {
                    UnblockUpdate();
                    return true;
                }
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Click handler: every click flips the blocked state.
        /// </summary>
        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!_isBlockUpdate);
        }

        /// <summary>
        /// Command form: blocks only if not already blocked, so repeating it changes nothing.
        /// </summary>
        private void BlockUpdate()
        {
            if (!_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Command form: unblocks only if blocked.
        /// </summary>
        private void UnblockUpdate()
        {
            if (_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Stores the state through IsBlockUpdate, then refreshes the button so it matches.
        /// </summary>
        public void SetBlockUpdate(bool block)
        {
            IsBlockUpdate = block;
            UpdateButtonBlockUpdate();
        }

        /// <summary>
        /// The Click handler is removed on the tree view item's dispatcher, because the button
        /// belongs to the UI thread. The field is cleared in that same queued action. When
        /// _treeViewItem is null, this method removes no handler.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
                    buttonBlockUpdate = null;
                }));
            }

            if (property != null) property.Dispose();
            property = null;
            base.Dispose();
        }
    }
}
