/*
 * Runs a database backup in a window with two progress bars. One BackgroundWorker is used twice.
 * In the first pass it issues a SQL BACKUP for each database, optionally zips the results, prunes
 * old backups, copies to a second folder and sends a notification email. In the second pass,
 * started from the first pass's completed handler, it looks at that outcome: on error or
 * cancellation it deletes every file recorded in paths. Whether the window has an Owner decides
 * between interactive message boxes and unattended handling, where errors are rethrown into
 * notifications or auto-closing boxes. Failures that don't stop the run are recorded in
 * Config.MinorExceptions and reported at the end.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;

namespace DBackup
{
    /// <summary>
    /// Interaction logic for Progress.xaml
    /// </summary>
    public partial class Progress : Window
    {
        /// <summary>
        /// If this is still null when the work starts, DoWork loads it from App.ConfigPath on the
        /// worker thread. Load errors then reach the completion pass as the worker's Error.
        /// </summary>
        public Config Config { get; set; }

        /// <summary>
        /// The pending result of the current BACKUP command, polled until the server finishes.
        /// </summary>
        private IAsyncResult iAsyncResult;

        /// <summary>
        /// Shared by both passes. Window_Closing sets its cancellation flag, and every long step in
        /// DoWork checks that flag.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        /// <summary>
        /// Every file this run created: the .bak files, the archive, and the copies in the
        /// additional destination. On error or cancellation the completion pass deletes them all.
        /// </summary>
        private ObservableCollection<string> paths = new ObservableCollection<string>();

        public Progress()
        {
            InitializeComponent();
        }

        #region EVENT HANDLERS

        /// <summary>
        /// While a pass is running, closing is always vetoed. If the user confirms, only
        /// cancellation is requested, and the window closes once the completion pass assigns
        /// DialogResult. The prompt is skipped once a cancellation is already pending.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (backgroundWorker.IsBusy)
            {
                if (!backgroundWorker.CancellationPending && MessageBox.Show(this, "Naozaj chcete ukončiť zálohovanie?", "Ukončiť zálohovanie", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // IsBusy is checked again because the worker may have finished while the
                    // dialog was open.
                    if (backgroundWorker.IsBusy)
                        backgroundWorker.CancelAsync();
                }

                e.Cancel = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            backgroundWorker.DoWork += Backup_BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += Backup_BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += Backup_BackgroundWorker_RunWorkerCompleted;

            // Owner is read here on the UI thread, so the worker thread only gets a bool telling
            // it whether to run interactively.
            backgroundWorker.RunWorkerAsync(Owner != null);
        }

        #endregion

        #region BACKUP BACKGROUND WORKER

        /// <summary>
        /// The first pass, in order: back up databases, compress, prune old files, copy to the
        /// additional destination, notify. The progress "percentage" is used as the bar's raw value
        /// against the Maximum sent in the same report. Status bar values 1 to 7 mark the stages.
        /// </summary>
        private void Backup_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool hasOwner = (bool)e.Argument;

            if (Config == null)
            {
                backgroundWorker.ReportProgress(1, new ProgressReport(nameof(Status_ProgressBar), "Prebieha načítavanie nastavení..."));
                backgroundWorker.ReportProgress(1, new ProgressReport(nameof(Task_ProgressBar), 2.0, "Načítava sa DBackup.settings..."));

                Config = Config.LoadConfig(App.ConfigPath);
            }

            int progressValue = 0;

            backgroundWorker.ReportProgress(2, new ProgressReport(nameof(Status_ProgressBar), "Prebieha zálohovanie databáz..."));
            // The task bar's maximum is the database count plus one. For example, with 3 databases
            // the maximum is 4 and the bar steps through values 1 to 3.
            backgroundWorker.ReportProgress(0, new ProgressReport(nameof(Task_ProgressBar), Config.Databases.Count + 1.0, "Inicializuje sa zálohovanie..."));
            // One timestamp, down to the second, is shared by every .bak file and the archive of
            // this run, so their names match.
            string date = DateTime.Now.ToString("yyyyMMddHHmmss");
            string cmd = "BACKUP DATABASE [{0}] TO DISK='{1}'";
            // Formatting with the literal "{0}" leaves a placeholder for the database name to be
            // filled in later. For example, with Destination C:\B and database Sales, the file is
            // C:\B\db_Sales_<stamp>.bak.
            string path = Path.Combine(Config.Destination, String.Format("db_{0}_{1}.bak", "{0}", date));

            using (SqlConnection con = new SqlConnection(Config.AsyncConnectionString()))
            {
                using (SqlCommand sc = new SqlCommand(cmd, con))
                {
                    con.Open();
                    // Each BACKUP may run for up to 1200 seconds before SqlClient times it out.
                    sc.CommandTimeout = 1200;

                    foreach (string database in Config.Databases)
                    {
                        backgroundWorker.ReportProgress(++progressValue, new ProgressReport(nameof(Task_ProgressBar), $"Zálohuje sa databáza {database}..."));
                        // A ']' in the name is doubled to escape it inside the bracketed
                        // identifier, so a]b becomes [a]]b]. A quote in the path is doubled for
                        // the T-SQL string literal.
                        sc.CommandText = String.Format(cmd, database?.Replace("]", "]]"), String.Format(path, database).Replace("'", "''"));

                        iAsyncResult = sc.BeginExecuteNonQuery();

                        // Spins without sleeping until the command completes. On cancellation it
                        // asks the server to stop, then keeps looping until the command reports
                        // completion.
                        while (!iAsyncResult.IsCompleted)
                        {
                            if (backgroundWorker.CancellationPending)
                            {
                                sc.Cancel();
                            }
                        }

                        // Setting e.Cancel makes the completion pass see Cancelled and clean up
                        // the files recorded so far.
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // EndExecuteNonQuery rethrows server errors, so a file is recorded only
                        // after its backup succeeded.
                        sc.EndExecuteNonQuery(iAsyncResult);
                        paths.Add(String.Format(path, database));
                    }
                }
            }

            // Any compression failure is caught and recorded as a minor exception, so the backup
            // itself still counts as done.
            if (Config.Compression != null)
            {
                backgroundWorker.ReportProgress(3, new ProgressReport(nameof(Status_ProgressBar), "Prebieha komprimácia záloh..."));

                try
                {
                    string destination = null;

                    switch (Config.Compression.CompressionType)
                    {
                        case CompressionType.NetZip:
                            backgroundWorker.ReportProgress(2, new ProgressReport(nameof(Task_ProgressBar), "Komprimujú sa zálohy..."));
                            // One archive per run, named db_<stamp>.zip. Each .bak file is stored
                            // under its bare file name.
                            destination = $"{Config.Destination}\\db_{date}.zip";

                            using (ZipArchive archive = ZipFile.Open(destination, ZipArchiveMode.Create))
                            {
                                foreach (string file in paths)
                                {
                                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                                }
                            }

                            // Recorded after the archive is closed, so the copy step and cleanup
                            // both include it.
                            paths.Add(destination);
                            break;
                        case CompressionType.SevenZip:
                            // Task bar maximum 3: value 1 while extracting, value 2 while
                            // compressing.
                            backgroundWorker.ReportProgress(1, new ProgressReport(nameof(Task_ProgressBar), 3.0, "Extraktuje sa komprimačná aplikácia..."));

                            byte[] bytes;
                            string zip = "Zip.exe";
                            string destinationPath = Path.Combine(Path.GetTempPath(), zip);

                            // The embedded DBackup.Resources.Zip.exe is written to the temp
                            // folder, overwriting any existing copy.
                            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"DBackup.Resources.{zip}"))
                            {
                                bytes = new byte[resourceStream.Length];
                                resourceStream.Read(bytes, 0, bytes.Length);

                                using (FileStream resourceFile = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                                    resourceFile.Write(bytes, 0, bytes.Length);
                            }

                            if (File.Exists(destinationPath))
                            {
                                backgroundWorker.ReportProgress(2, new ProgressReport(nameof(Task_ProgressBar), "Komprimujú sa zálohy..."));
                                string arguments = String.Empty;

                                foreach (string file in paths)
                                {
                                    // Each path is quoted and separated by a space, so paths with
                                    // spaces stay whole arguments.
                                    arguments = $"{arguments}\"{file}\" ";
                                }

                                destination = $"{Config.Destination}\\db_{date}.zip";
                                // Uses 7-Zip syntax: "a" adds files to the archive and -tzip
                                // selects zip format. For example: a "C:\B\db_<stamp>.zip"
                                // "C:\B\db_Sales_<stamp>.bak"  -tzip.
                                string command = $"a \"{destination}\" {arguments} -tzip";

                                if (!String.IsNullOrEmpty(Config.Compression.Password))
                                {
                                    // The password is wrapped in quotes on the command line, so a
                                    // quote inside it is rejected. The exception lands in the
                                    // catch below as a Compression minor exception.
                                    if (Config.Compression.Password.Contains("\""))
                                        throw new ArgumentException("Heslo pre 7-Zip nemôže obsahovať úvodzovky.");

                                    command = $"{command} \"-p{Config.Compression.Password}\"";
                                }

                                // Recorded before the process starts, so a partly written archive
                                // is still deleted if the run fails or is cancelled.
                                paths.Add(destination);

                                using (Process process = new Process())
                                {
                                    process.StartInfo.Arguments = command;
                                    process.StartInfo.FileName = destinationPath; //Zip.exe
                                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    process.Start();
                                    // Set after Start because a priority can only be applied to a
                                    // running process.
                                    process.PriorityClass = ProcessPriorityClass.BelowNormal;

                                    // Checks once a second. On cancellation it kills the process,
                                    // and the loop ends once the exit is observed.
                                    while (!process.HasExited)
                                    {
                                        System.Threading.Thread.Sleep(1000);

                                        if (backgroundWorker.CancellationPending)
                                        {
                                            process.Kill();
                                        }
                                    }

                                    // A killed process exits with a non-zero code, so that code is
                                    // ignored when the run was cancelled.
                                    if (process.ExitCode != 0 && !backgroundWorker.CancellationPending)
                                        throw new Exception($"Komprimačná aplikácia skončila s chybovým kódom {process.ExitCode}.");
                                }
                            }
                            else
                            {
                                throw new FileNotFoundException("Nepodarilo sa extraktovať archivovací modul.");
                            }

                            break;
                    }

                    if (backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Once the archive exists, the separate .bak files are deleted and only the
                    // archive is kept. They stay in paths, and the later steps skip them through
                    // File.Exists.
                    foreach (string file in paths)
                    {
                        if (file != destination && File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The Type string is what the notification body and the final summary match
                    // on.
                    Config.MinorExceptions.Add(new MinorException(ex.Message) { Type = "Compression" });
                }
            }

            // Count is nullable. A null value compares false here, so pruning is skipped.
            if (Config.Count > 0)
            {
                backgroundWorker.ReportProgress(4, new ProgressReport(nameof(Status_ProgressBar), "Prebieha odstranovanie starších záloh..."));

                DirectoryInfo dir = new DirectoryInfo(Config.Destination);
                FileInfo[] files = null;

                if (Config.Compression == null)
                {
                    // Without compression, each run leaves one .bak per database, so the retention
                    // count is scaled. For example, keeping 3 runs of 2 databases keeps 6 files.
                    // This changes Config.Count itself.
                    Config.Count = Config.Count * Config.Databases.Count;

                    files = dir.GetFiles("db_*.bak");
                }
                else
                {
                    switch (Config.Compression.CompressionType)
                    {
                        case CompressionType.NetZip:
                        case CompressionType.SevenZip:
                            // Each run produces one archive, so Count is used as it is.
                            files = dir.GetFiles("db_*.zip");
                            break;
                    }
                }

                if (files != null && files.Length > Config.Count)
                {
                    progressValue = 0;

                    // Deletes the oldest files by creation time. For example, with 8 files and
                    // Count 6, two files are deleted and the bar maximum is 8 - 6 + 1 = 3.
                    foreach (FileInfo file in files.OrderBy(file => file.CreationTime).Take(files.Length - Config.Count.Value))
                    {
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        backgroundWorker.ReportProgress(++progressValue, new ProgressReport(nameof(Task_ProgressBar), files.Length - Config.Count.Value + 1, String.Format("Odstranuje sa záloha {0}...", file.Name)));
                        file.Delete();
                    }
                }
            }

            // Runs only when an additional destination is set and differs from the main one.
            if (Config.AdvancedSettings != null && !String.IsNullOrEmpty(Config.AdvancedSettings.Destination) && Config.Destination != Config.AdvancedSettings.Destination)
            {
                backgroundWorker.ReportProgress(5, new ProgressReport(nameof(Status_ProgressBar), "Prebieha dodatočné zálohovanie..."));

                try
                {
                    // A snapshot is enumerated because the loop adds the copied paths to paths.
                    // Changing a collection while enumerating it throws.
                    ObservableCollection<string> copiedPaths = new ObservableCollection<string>(paths);
                    progressValue = 0;
                    // Counts only files that still exist, because .bak files deleted after
                    // compression are skipped below.
                    int progressMaximum = copiedPaths.Count(file => File.Exists(file)) + 1;

                    foreach (string file in copiedPaths)
                    {
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        if (File.Exists(file))
                        {
                            backgroundWorker.ReportProgress(++progressValue, new ProgressReport(nameof(Task_ProgressBar), progressMaximum, $"Kopíruje sa záloha {Path.GetFileName(file)}..."));
                            string additionalPath = Path.Combine(Config.AdvancedSettings.Destination, Path.GetFileName(file));

                            // Recorded before copying, so a partial copy is also removed during
                            // cleanup.
                            paths.Add(additionalPath);
                            File.Copy(file, additionalPath, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Config.MinorExceptions.Add(new MinorException(ex.Message) { Type = "Additional" });
                }
            }

            // Only unattended runs send mail. NotificationsType.All always sends;
            // NotificationsType.Exceptions sends only when a minor exception was recorded.
            if (!hasOwner && Config.AdvancedSettings != null && Config.AdvancedSettings.Notifications != null)
            {
                if (Config.AdvancedSettings.Notifications.NotificationsType == NotificationsType.All || (Config.AdvancedSettings.Notifications.NotificationsType == NotificationsType.Exceptions && Config.MinorExceptions.Count > 0))
                {
                    backgroundWorker.ReportProgress(6, new ProgressReport(nameof(Status_ProgressBar), "Prebieha odosielanie notifikácie..."));
                    backgroundWorker.ReportProgress(1, new ProgressReport(nameof(Task_ProgressBar), 2.0, "Odosiela sa notifikačný email..."));

                    try
                    {
                        string body = $"Toto je notifikačný email.{Environment.NewLine}{Environment.NewLine}Databázy:{Environment.NewLine}";

                        foreach (string database in Config.Databases)
                        {
                            body = $"{body}{database}{Environment.NewLine}";
                        }

                        body = $"{body}{Environment.NewLine}boli úspešne zálohované.";

                        // Minor exceptions with any other Type add nothing to the body.
                        foreach (MinorException minorException in Config.MinorExceptions)
                        {
                            switch (minorException.Type)
                            {
                                case "Compression":
                                    body = $"{body}{Environment.NewLine}{Environment.NewLine}(Chyba) Pri komprimácií záloh nastala chyba:{Environment.NewLine}{minorException.Message}";
                                    break;
                                case "Additional":
                                    body = $"{body}{Environment.NewLine}{Environment.NewLine}(Chyba) Pri dodatočnom zálohovaní nastala chyba:{Environment.NewLine}{minorException.Message}";
                                    break;
                            }
                        }

                        body = $"{body}{Environment.NewLine}{Environment.NewLine}Na tento email prosím neodpovedajte";
                        // The second argument says whether the run had minor exceptions.
                        Config.AdvancedSettings.Notifications.Send(body, Config.MinorExceptions.Count > 0);
                    }
                    catch (Exception ex)
                    {
                        // "{{0}}" produces a literal "{0}", which is then filled with a summary
                        // line depending on whether errors occurred.
                        string message = $"{{0}}{Environment.NewLine}{Environment.NewLine}Pri odosielaní notifikácie nastala chyba:{Environment.NewLine}{ex.Message}";

                        if (Config.MinorExceptions.Count > 0)
                        {
                            message = String.Format(message, "Zálohovanie databáz bolo dokončené s chybami.");
                        }
                        else
                        {
                            message = String.Format(message, "Zálohovanie databáz prebehlo úspešne.");
                        }

                        AutoClosingMessageBox.Show(message, "Odosielanie notifikácie", 10000, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            }

            e.Result = Config;
        }

        #endregion

        #region COMPLETED BACKGROUND WORKER

        /// <summary>
        /// Runs on the UI thread. The bar is found by the name carried in the report, and its text
        /// goes into Tag. A report without a Maximum keeps the bar's previous maximum.
        /// </summary>
        private void Backup_BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is ProgressReport report)
            {
                if (FindName(report.Name) is ProgressBar progressBar)
                {
                    if (report.Maximum != null)
                        progressBar.Maximum = report.Maximum.Value;

                    progressBar.Tag = report.Text;
                    progressBar.Value = e.ProgressPercentage;
                }
            }
        }

        /// <summary>
        /// Swaps only the DoWork and completed handlers, so ProgressChanged keeps driving the same
        /// bars in the second pass. The first pass's event args are passed along as the argument.
        /// Disabling the window also disables its Cancel button.
        /// </summary>
        private void Backup_BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            backgroundWorker.DoWork -= Backup_BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted -= Backup_BackgroundWorker_RunWorkerCompleted;

            backgroundWorker.DoWork += Completed_BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += Completed_BackgroundWorker_RunWorkerCompleted;

            IsEnabled = false;
            backgroundWorker.RunWorkerAsync(new object[] { Owner != null, e });
        }

        /// <summary>
        /// Produces true when the first pass succeeded. On error or cancellation it deletes the
        /// recorded files. For unattended runs it then turns the outcome into an exception that the
        /// catches below report.
        /// </summary>
        private void Completed_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = e.Argument as object[];
            bool hasOwner = (bool)args[0];
            RunWorkerCompletedEventArgs runWorkerCompletedEventArgs = args[1] as RunWorkerCompletedEventArgs;

            try
            {
                if (runWorkerCompletedEventArgs.Error == null && !runWorkerCompletedEventArgs.Cancelled)
                {
                    e.Result = true;
                    return;
                }

                if (runWorkerCompletedEventArgs.Error != null)
                {
                    // In interactive mode the error is shown right away, and cleanup still
                    // follows.
                    if (hasOwner)
                        MessageBox.Show(runWorkerCompletedEventArgs.Error.Message, "Zálohovanie databáz", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    else
                    {
                        // A settings validation error skips cleanup and goes straight to its own
                        // catch below.
                        if (runWorkerCompletedEventArgs.Error is XmlSchemaValidationException)
                        {
                            throw runWorkerCompletedEventArgs.Error;
                        }
                    }
                }

                Exception exception = null;

                try
                {
                    int progressValue = 0;

                    backgroundWorker.ReportProgress(7, new ProgressReport(nameof(Status_ProgressBar), "Prebieha ukončovanie zálohovania..."));
                    // The task bar maximum is the number of recorded files plus one.
                    backgroundWorker.ReportProgress(0, new ProgressReport(nameof(Task_ProgressBar), paths.Count + 1.0, "Inicializuje sa odstranovanie záloh..."));

                    // Deletes the main files, the archive and the additional copies alike. The
                    // first failure stops the loop and is kept so it can be reported.
                    foreach (string file in paths)
                    {
                        backgroundWorker.ReportProgress(++progressValue, new ProgressReport(nameof(Task_ProgressBar), paths.Count + 1.0, "Odstranujú sa zálohy..."));

                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // In unattended mode, the original error or the cancellation is rethrown, with any
                // cleanup error appended, so the outer catch can notify about it.
                if (!hasOwner)
                {
                    if (runWorkerCompletedEventArgs.Error != null)
                    {
                        if (exception == null)
                            throw runWorkerCompletedEventArgs.Error;

                        throw new Exception($"{runWorkerCompletedEventArgs.Error.Message}{Environment.NewLine}{Environment.NewLine}Pri odstranovaní záloh nastala chyba:{Environment.NewLine}{exception.Message}");
                    }

                    if (runWorkerCompletedEventArgs.Cancelled)
                    {
                        if (exception == null)
                            throw new OperationCanceledException("Zálohovanie databáz bolo manuálne prerušené.");

                        throw new OperationCanceledException($"Zálohovanie databáz bolo manuálne prerušené.{Environment.NewLine}{Environment.NewLine}Pri odstranovaní záloh nastala chyba:{Environment.NewLine}{exception.Message}");
                    }
                }
                else
                {
                    if (exception != null)
                    {
                        MessageBox.Show(exception.Message, "Odstranovanie záloh", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }

                    // Interactive error or cancellation: the window closes with a false
                    // DialogResult.
                    e.Result = false;
                }
            }
            catch (XmlSchemaValidationException ex)
            {
                AutoClosingMessageBox.Show(ex.Message, "Validácia nastavení", 10000, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                e.Result = false;
            }
            catch (Exception ex)
            {
                if (hasOwner)
                {
                    MessageBox.Show(ex.Message, "Ukončovanie zálohovania", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    if (Config != null && Config.AdvancedSettings != null && Config.AdvancedSettings.Notifications != null)
                    {
                        try
                        {
                            backgroundWorker.ReportProgress(7, new ProgressReport(nameof(Status_ProgressBar), "Prebieha odosielanie notifikácie..."));
                            backgroundWorker.ReportProgress(1, new ProgressReport(nameof(Task_ProgressBar), 2.0, "Odosiela sa notifikačný email..."));
                            
                            string body = $"Toto je notifikačný email.{Environment.NewLine}{Environment.NewLine}";
                            
                            // Exact type match: a cancellation message is sent as it is, without
                            // the error prefix.
                            if (ex.GetType() == typeof(OperationCanceledException))
                            {
                                body = $"{body}{ex.Message}";
                            }
                            else
                            {
                                body = $"{body}Pri zálohovaní databáz nastala chyba:{Environment.NewLine}{ex.Message}";
                            }

                            body = $"{body}{Environment.NewLine}{Environment.NewLine}Na tento email prosím neodpovedajte";
                            Config.AdvancedSettings.Notifications.Send(body, true);
                        }
                        catch (Exception notificationException)
                        {
                            string message = $"Pri odosielaní notifikácie nastala chyba:{Environment.NewLine}{notificationException.Message}";
                            message = $"{message}{Environment.NewLine}{Environment.NewLine}Obsah notifikácie:{Environment.NewLine}{ex.Message}";

                            AutoClosingMessageBox.Show(message, "Odosielanie notifikácie", 10000, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                    else
                    {
                        // A user cancellation without notification settings closes silently.
                        if (!runWorkerCompletedEventArgs.Cancelled)
                            AutoClosingMessageBox.Show(ex.Message, "Zálohovanie databáz", 10000, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }

                e.Result = false;
            }
        }

        /// <summary>
        /// Shows the end-of-run summary and closes the window through DialogResult.
        /// </summary>
        private void Completed_BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result stays null only if the completion pass threw past its own catches. In that
            // case DialogResult is not assigned.
            if (e.Result != null)
            {
                if ((bool)e.Result)
                {
                    if (Config.MinorExceptions.Count > 0)
                    {
                        string message = "Zálohovanie databáz bolo dokončené s chybami.";

                        foreach (MinorException minorException in Config.MinorExceptions)
                        {
                            switch (minorException.Type)
                            {
                                case "Compression":
                                    message = $"{message}{Environment.NewLine}{Environment.NewLine}Pri komprimácií záloh nastala chyba:{Environment.NewLine}{minorException.Message}";
                                    break;
                                case "Additional":
                                    message = $"{message}{Environment.NewLine}{Environment.NewLine}Pri dodatočnom zálohovaní nastala chyba:{Environment.NewLine}{minorException.Message}";
                                    break;
                            }
                        }

                        // Unattended runs show the summary only when no notification could have
                        // carried it.
                        if (Owner == null)
                        {
                            if (Config.AdvancedSettings == null || Config.AdvancedSettings.Notifications == null || Config.AdvancedSettings.Notifications.NotificationsType == NotificationsType.None)
                            {
                                AutoClosingMessageBox.Show(message, "Zálohovanie databáz", 10000, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            }
                        }
                        else
                        {
                            MessageBox.Show(message, "Zálohovanie databáz", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        }
                    }
                    else if (Owner != null)
                    {
                        MessageBox.Show("Zálohovanie databáz prebehlo úspešne.", "Zálohovanie databáz", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    }
                }

                DialogResult = (bool)e.Result;
            }
        }

        #endregion

        #region BUTTON CLICKS

        /// <summary>
        /// Close goes through Window_Closing, which asks for confirmation while a pass is running.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
