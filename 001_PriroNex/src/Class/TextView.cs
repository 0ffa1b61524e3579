/*
 * Keeps the Text of the "TextFileCell" DataElabItem in App.ResourceData in step with one file on
 * disk. Connect points a FileSystemWatcher at the file's folder, attaches handlers and starts a
 * thread for a first read. After that, Changed, Created and Deleted events call ReadFile again,
 * and Disconnect detaches and disposes the watcher. ReadFile turns an .xls/.xlsx, .xml or any
 * other file into one string of tab-separated cells with rows joined by SEPARATOR_CHAR. The
 * lastRead stamp is shared by that thread and the watcher callbacks.
 */
using LinqToExcel;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace PriroNex.Class
{
    class TextView
    {
        /// <summary>
        /// Stays null until the first Connect, and is reset to null by Disconnect.
        /// </summary>
        FileSystemWatcher watcher = null;

        String _textFile;
        // Add separator
        String SEPARATOR_CHAR = "#$#";
        /// <summary>
        /// Starting at MinValue lets the first ReadFile pass the two-second check.
        /// </summary>
        DateTime lastRead = DateTime.MinValue;

        /// <summary>
        /// Disconnect from textfile. Remove all watches.
        /// </summary>
        public void Disconnect()
        {
            // Calling Disconnect before Connect, or twice, ends here.
            if (watcher == null)
                return;
            watcher.Changed -= OnChanged;
            watcher.Created -= OnChanged;
            watcher.Deleted -= OnChanged; 
            watcher.Renamed -= OnRenamed;
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            watcher = null;

            // GetTotalMemory(true) below also forces a full collection.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var totalMemory = GC.GetTotalMemory(true);
        }

        /// <summary>
        /// Returns weather we are connected to file
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // A watcher left behind by a failed Connect has events off, so it counts as not
            // connected.
            if (watcher == null)
                return false;
            else if (!watcher.EnableRaisingEvents)
                return false;
            return true;
        }

        /// <summary>
        /// Open text file and watch it
        /// </summary>
        /// <returns>True if we opened a file</returns>
        public bool Connect(String textFile)
        {
            if (watcher == null)
                watcher = new FileSystemWatcher();

            _textFile = textFile;

            // For a missing file, _textFile has already been replaced and events are switched off,
            // so IsConnected reports false.
            if (!File.Exists(_textFile))
            {
                watcher.EnableRaisingEvents = false;
                return false;
            }

            try
            {
                // Set the properties
                watcher.NotifyFilter = NotifyFilters.DirectoryName |
                                 NotifyFilters.Size |
                                  NotifyFilters.LastWrite |
                                   NotifyFilters.LastAccess;
                // The watcher covers the whole folder. For Excel files the filter is the bare name
                // plus "*.*", so "data.xlsx" gives "data*.*" and matches any file in that folder
                // whose name starts with "data".
                watcher.Path = Path.GetDirectoryName(textFile);
                // Only watch defined remote file
                if (Path.GetExtension(textFile) == ".xls" || Path.GetExtension(textFile) == ".xlsx")
                    watcher.Filter = Path.GetFileNameWithoutExtension(textFile) + "*.*";
                else
                    watcher.Filter = Path.GetFileName(textFile);

                watcher.Changed += OnChanged;
                watcher.Created += OnChanged;
                watcher.Deleted += OnChanged;
                watcher.Renamed += OnRenamed;
                watcher.EnableRaisingEvents = true;

                // The first read runs off the calling thread, so Connect returns without waiting
                // for the file to be parsed.
                Thread thread = new Thread(() =>
                {
                    ReadFile();
                });
                thread.Start();

            }
            catch
            {
                // Any failure during setup, such as an invalid path, switches events off and
                // reports false.
                watcher.EnableRaisingEvents = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles Changed, Created and Deleted alike. FileSystemWatcher raises these on
        /// thread-pool threads.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            ReadFile();
        }

        private void ReadFile()
        {
            // READ ONLY ONCE - EVERY 2 SECONDS
            if (lastRead.AddSeconds(2) >= DateTime.Now)
                return;

            // The stamp is set before reading, so a read at 10:00:00 drops every event until just
            // after 10:00:02. A change that falls only inside that window is not picked up until a
            // later event arrives.
            lastRead = DateTime.Now;

            // Every exception below is caught and ignored, so on failure the target Text keeps its
            // previous value.
            try
            {
                String extension = Path.GetExtension(_textFile);

                // At most ten tries. Each try that throws waits 100 ms, so this waits about a
                // second at most, and the read goes ahead even if no try succeeded.
                for (int i = 0; i < 10; i++)
                {
                    if (CheckFileHasCopied(_textFile))
                        break;
                }

                // Excel rows become tab-joined cells. For example, rows [A,B,""] and [C,D] give
                // "A\tB#$#C\tD", because the trailing tab is trimmed before the next row is added.
                if (extension == ".xls" || extension == ".xlsx")
                {
                    using (var excel = new ExcelQueryFactory(_textFile))
                    {
                        // Get first tabsheet
                        var worksheetName = excel.GetWorksheetNames().First();
                        // Read whole sheet no matter if we have headers
                        var cellEntries = from a in excel.WorksheetNoHeader(worksheetName) select a;
                        String cellAll = String.Empty;
                        // For each row
                        foreach (var cellEntry in cellEntries)
                        {
                            // Add separator
                            if (cellAll != String.Empty)
                                cellAll += SEPARATOR_CHAR;
                            // Add tabs
                            cellAll += String.Join("\t", cellEntry.Select(p => p.ToString()).ToArray());
                            // Trim away double tabs
                            if (cellAll.EndsWith("\t"))
                                cellAll = cellAll.TrimEnd('\t');
                        }
                        ((DataElabItem)App.ResourceData["TextFileCell"]).Text = cellAll;
                    }
                }
                else if (extension == ".xml")
                {
                    // Only the first table that DataSet infers from the XML is used. With no
                    // tables, Text becomes an empty string.
                    using (System.Xml.XmlReader xmlFile = System.Xml.XmlReader.Create(_textFile))
                    {
                        using (var ds = new DataSet())
                        {
                            ds.ReadXml(xmlFile);
                            String cellAll = String.Empty;
                            if (ds.Tables.Count != 0)
                            {
                                for (int i=0; i<ds.Tables[0].Rows.Count;i++)
                                {
                                    if (cellAll != String.Empty)
                                        cellAll += SEPARATOR_CHAR;
                                    // Add tabs
                                    cellAll += String.Join("\t", ds.Tables[0].Rows[i].ItemArray.Select(p => p.ToString()).ToArray());
                                    // Trim away double tabs
                                    if (cellAll.EndsWith("\t"))
                                        cellAll = cellAll.TrimEnd('\t');
                                }

                            }
                            ((DataElabItem)App.ResourceData["TextFileCell"]).Text = cellAll;
                        }
                    }
                }
                else
                {
                    ((DataElabItem)App.ResourceData["TextFileCell"]).Text = File.ReadAllText(_textFile).Replace(';','\t').Replace("\n", SEPARATOR_CHAR);
                }

            }
            catch (FileNotFoundException)
            {
            }
            catch (FileLoadException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Renames are subscribed to but cause no reread.
        /// </summary>
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true when the file opens for reading. It returns false at once when the file is
        /// missing, and after a 100 ms pause when opening throws.
        /// </summary>
        private Boolean CheckFileHasCopied(String filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    using (File.OpenRead(filePath))
                    { return true; }
                }
                else
                    return false;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                return false;
            }
        }


    }
}
