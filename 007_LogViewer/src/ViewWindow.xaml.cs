/*
 * A WPF window that loads one text log file into a grid and filters its rows by log type and
 * keyword. The logType passed to the constructor picks the file and its line format: 1 reads a
 * bracketed application log, and 2 reads today's dated log in fixed-width columns, hiding the type
 * checkboxes and one grid column. Rows go into an ObservableCollection that the grid sees through
 * a ListCollectionView, so filtering hides rows without removing them. Loading runs when the
 * window loads and on reload; the filter is rebuilt on a checkbox click, the search button or
 * Enter, and closing the window empties the collection.
 */
using I4Framework;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LogViewer
{
    /// <summary>
    /// ViewWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ViewWindow : Window
    {
        /// <summary>
        /// Backing store for the grid; LoadLogs clears and refills it, and the view wraps it so
        /// filters never change its contents.
        /// </summary>
        private ObservableCollection<LogItem> logs = new ObservableCollection<LogItem>();
        private ListCollectionView view;
        /// <summary>
        /// Only 1 and 2 choose a file; any other value leaves both paths empty and makes SetFilter
        /// use the keyword-only branch.
        /// </summary>
        private int logType = 1;

        public ViewWindow(int logtype = 1)
        {
            InitializeComponent();
            logType = logtype;

            // The grid binds to the view, not to logs, so assigning view.Filter is enough to
            // change what is shown.
            view = new ListCollectionView(logs);
            myDataGrid.ItemsSource = view;

            Loaded += ViewWindow_Loaded;
            Closed += ViewWindow_Closed;

            checkBox_1.Click += checkBox_Click;
            checkBox_2.Click += checkBox_Click;
            checkBox_3.Click += checkBox_Click;
            checkBox_4.Click += checkBox_Click;
            checkBox_5.Click += checkBox_Click;
            btn_reload.Click += btn_reload_Click;
            btn_search.Click += btn_search_Click;
            btn_godir.Click += btn_godir_Click;

            textBox_key.KeyDown += TextBox_key_KeyDown;
        }

        private void btn_godir_Click(object sender, RoutedEventArgs e)
        {
            // For a logType other than 1 or 2 the path stays empty; otherwise the folder path is
            // handed to Process.Start, which opens it through the shell.
            string path = "";
            if(logType == 1)
            {
                path = Prop.AppRootPath + "Logs";
            }
            else if(logType == 2)
            {
                path = Prop.AppRootPath + "TCoreRelease\\Logs";
            }

            System.Diagnostics.Process.Start(path);
        }

        private void TextBox_key_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter applies the keyword, so typing alone does not filter.
            if(e.Key == System.Windows.Input.Key.Return)
            {
                SetFilter();
            }
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }


        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            LoadLogs();
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void SetFilter()
        {
            try
            {
                // The checkbox states and keyword are copied now, so the predicate keeps these
                // values until the next SetFilter call; an indeterminate checkbox makes .Value
                // throw, and the catch below logs it.
                bool isFramework = checkBox_1.IsChecked.Value;
                bool isInfo = checkBox_2.IsChecked.Value;
                bool isDebug = checkBox_3.IsChecked.Value;
                bool isError = checkBox_4.IsChecked.Value;
                bool isOther = checkBox_5.IsChecked.Value;
                string key = textBox_key.Text;

                // A row passes when its type's box is checked and its message contains the
                // keyword, both lowercased; an empty keyword matches every message. Example: Type
                // "INFO", Message "Start OK", key "ok", Info checked gives true.
                view.Filter = new Predicate<object>( (item)=> 
                {
                    LogItem log = item as LogItem;
                    if(log != null)
                    {
                        if(logType == 1)
                        {
                            if (isFramework)
                            {
                                if (log.Type.ToLower() == "framework" && log.Message.ToLower().Contains(key.ToLower())) return true;
                            }
                            if (isInfo)
                            {
                                if (log.Type.ToLower() == "info" && log.Message.ToLower().Contains(key.ToLower())) return true;
                            }
                            if (isDebug)
                            {
                                if (log.Type.ToLower() == "debug" && log.Message.ToLower().Contains(key.ToLower())) return true;
                            }
                            if (isError)
                            {
                                if (log.Type.ToLower() == "exception" && log.Message.ToLower().Contains(key.ToLower())) return true;
                            }
                            if (isOther)
                            {
                                // "Other" covers every type outside the four names, including the
                                // empty type given to lines that had no brackets.
                                if (log.Type.ToLower() != "framework" && log.Type.ToLower() != "info" && log.Type.ToLower() != "debug" && log.Type.ToLower() != "exception" && log.Message.ToLower().Contains(key.ToLower())) return true;
                            }
                        }
                        else
                        {
                            // Type 2 hides the checkboxes, so only the keyword decides.
                            if(log.Message.ToLower().Contains(key.ToLower())) return true;
                        }
                    }

                    // Rows matching no checked case, and items that are not LogItem, are hidden.
                    return false;

                });
                

            }
            catch (Exception ex)
            {
                // Errors are written to the framework logger instead of being shown.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ViewWindow_Closed(object sender, EventArgs e)
        {
            logs.Clear();
        }

        private void ViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Type-2 rows always have an empty Component, and the third grid column and the
            // checkbox panel are hidden here.
            if(logType == 2)
            {
                stackPanel.Visibility = Visibility.Collapsed;
                myDataGrid.Columns[2].Visibility = Visibility.Collapsed;
            }

            LoadLogs();
        }

        private void LoadLogs()
        {
            try
            { 
                // Clearing first makes a reload replace the rows rather than append to them.
                logs.Clear();

                string loadFilePath = "";
                if(logType == 1)
                {
                    // Prop.AppRootPath is joined without a separator, so it must end with one.
                    // Example: AppID "App" with serial 3 gives Logs\App.3.txt, and serial 1 gives
                    // Logs\App.txt.
                    loadFilePath = Prop.AppRootPath + "Logs\\" + Prop.AppID + (Prop.AppSerialNumber > 1 ? "." + Prop.AppSerialNumber : "") + ".txt";
                }
                else if(logType == 2)
                {
                    // Only today's file (eight-digit yyyyMMdd) is read; other days are not loaded.
                    string dateText = DateTime.Now.ToString("yyyyMMdd");
                    loadFilePath = Prop.AppRootPath + "TCoreRelease\\Logs\\TCoreLog_" + dateText + ".txt";
                }
                

                if (File.Exists(loadFilePath))
                {
                    // FileShare.ReadWrite allows opening a file that another process still holds
                    // open for writing.
                    FileStream fs = new FileStream(loadFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader reader = new StreamReader(fs);
                    string line = null;
                    while ((line = reader.ReadLine( )) != null)
                    {
                        try
                        {
                            if(logType == 1)
                            {
                                // Removing "[" and splitting on "]" turns "[12:00:01][Info][Main]
                                // started" into time, type, component and " started" (length 4,
                                // last branch). With no "]" the whole line becomes the message.
                                // With 2 or 3 parts, sp[3] throws and the inner catch skips the
                                // line.
                                string[] sp = line.Replace("[", "").Split(']');
                                if (sp.Length == 1)
                                {
                                    logs.Add(new LogItem("", "", "", sp[0].Trim()));
                                }
                                else if (sp.Length > 4)
                                {
                                    string message = "";
                                    // Extra "]" in the message split it further; the parts are
                                    // joined again with spaces, so those brackets are lost.
                                    for (int i = 3; i < sp.Length; i++)
                                    {
                                        message += sp[i] + " ";
                                    }
                                    logs.Add(new LogItem(sp[0], sp[1], sp[2], message.Trim()));
                                }
                                else
                                {
                                    logs.Add(new LogItem(sp[0], sp[1], sp[2], sp[3].Trim()));
                                }
                            }
                            else
                            {
                                // Fixed columns: 23 characters of time, 17 of type, then the
                                // message from index 41, skipping index 40. Lines shorter than 41
                                // characters throw and are skipped silently.
                                string time = line.Substring(0, 23);
                                string type = line.Substring(23, 17).Trim();
                                string message = line.Substring(41);

                                logs.Add(new LogItem(time, type, "", message));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    reader.Close();
                    fs.Close();
                }
                else
                {
                    // A missing file leaves the grid empty because logs was already cleared.
                    MessageBox.Show("File not exist! " + loadFilePath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Row model for the grid; the setters raise PropertyChanged with the property name, while the
    /// constructor sets fields directly without notifying.
    /// </summary>
    public class LogItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        private string _Time;
        private string _Type;
        private string _Component;
        private string _Message;

        public LogItem(string time, string type, string component, string message)
        {
            this._Time = time;
            this._Type = type;
            this._Component = component;
            this._Message = message;
        }

        /// <summary>
        /// Always empty; the setter discards its value.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public string Time
        {
            get { return _Time; }
            set
            {
                this._Time = value;
                Notify("Time");
            }
        }
        public string Type
        {
            get { return _Type; }
            set
            {
                this._Type = value;
                Notify("Type");
            }
        }
        public string Component
        {
            get { return _Component; }
            set
            {
                this._Component = value;
                Notify("Component");
            }
        }
        public string Message
        {
            get { return _Message; }
            set
            {
                this._Message = value;
                Notify("Message");
            }
        }
    }
}
