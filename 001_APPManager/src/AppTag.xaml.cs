/*
 * Shows up to ten tag images for one app, each in a named Image slot with the tag name as its
 * tooltip. StartLoadTag builds a per-app cache folder, then walks the tag array on the UI
 * dispatcher. A cached PNG is shown at once; otherwise StartDownloadTagImage fetches the image
 * through AppScreen on a background STA thread. The completion handler returns to the dispatcher,
 * writes the image into the cache folder and fills the same slot, using the index and name carried
 * on the AppScreen instance. appid must be set before StartLoadTag, because dirPath is built from
 * it and later read by the completion handler.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using APPManager.Download;
using System.Windows.Threading;
using System.IO;

namespace APPManager
{
    /// <summary>
    /// AppTag.xaml 的互動邏輯
    /// </summary>
    public partial class AppTag : UserControl
    {
        /// <summary>
        /// Must be set before StartLoadTag; an empty value makes that call return without doing
        /// anything.
        /// </summary>
        public string appid = "";
        /// <summary>
        /// Cache folder for this app's tag images, rebuilt by StartLoadTag as AppTagsPath plus
        /// appid plus a backslash. Both the cache lookup and the save in appScreen_OnCompletedEvent
        /// append file names directly, so it must keep its trailing separator.
        /// </summary>
        public string dirPath = "";

        public AppTag()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// With a null array, only the cache folder is prepared and the slots keep their current
        /// content. Each entry is read for "id", "name" and "url1", and url1 is used as the cache
        /// file name.
        /// </summary>
        public void StartLoadTag(JArray jarray_tag = null)
        {
            try
            {
                if(appid == "")
                {
                    return;
                }

                this.dirPath = this.dirPath = MainContent.AppTagsPath + appid + "\\";
                if (!Directory.Exists(this.dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }


                if (jarray_tag != null)
                {
                    // Slot updates are posted to the dispatcher at ContextIdle, so the caller
                    // returns before any image is read or shown.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            int index = 0;
                            foreach (JObject jt_tag in jarray_tag)
                            {
                                // Indexes 0 to 9 map to the ten slots image0 to image9; the
                                // eleventh tag and any after it are ignored.
                                if(index > 9)
                                {
                                    break;
                                }

                                string id = "";
                                string name = "";
                                string imgName = "";
                                if (jt_tag["id"] != null)
                                {
                                    id = jt_tag["id"].ToString();
                                }

                                if (jt_tag["name"] != null)
                                {
                                    name = jt_tag["name"].ToString();
                                }

                                if (jt_tag["url1"] != null)
                                {
                                    imgName = jt_tag["url1"].ToString();
                                }

                                if (id == "" || name == "" || imgName == "")
                                {
                                    return;
                                }

                                // A missing cache file starts a download that fills slot index
                                // later; an existing file is shown right away.
                                if (!File.Exists(this.dirPath + imgName))
                                {
                                    StartDownloadTagImage(imgName,false, index, name,false);
                                }
                                else
                                {
                                    ImageSource source = Func.GetImageFromFile(this, this.dirPath + imgName, System.Drawing.Imaging.ImageFormat.Png, true);
                                    this.AddTagImage(source, index, name);
                                }
                               
                                index++;
                            }

                            // Clears the image and tooltip of the slots after the last tag. With 3
                            // tags, slots image3 to image9 are emptied, so images left from an
                            // earlier load disappear.
                            for (int i = jarray_tag.Count; i < 10; i++)
                            {
                                Image image = FindName("image" + i.ToString()) as System.Windows.Controls.Image;
                                if (image != null)
                                {
                                    image.Source = null;
                                    image.ToolTip = "";
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Runs one STA thread per image so the download does not block the UI. index and name
        /// travel on the AppScreen instance so the completion handler knows which slot to fill. An
        /// empty file name starts nothing.
        /// </summary>
        private void StartDownloadTagImage(string fileName,bool isReview, int index, string name, bool showLoading = true)
        {
            
            if (fileName != "")
            {
                Thread thdDownloadReport = new Thread(() =>
                {
                    try
                    {
                        AppScreen appScreen = new AppScreen()
                        {
                            index = index,
                            name = name
                        };

                        // The handlers are attached before Download is called, so a completion or
                        // failure raised during that call still reaches them.
                        appScreen.OnCompletedEvent += new AppScreen.DownloadCompletedDelegate(this.appScreen_OnCompletedEvent);
                        appScreen.OnFailedEvent += new AppScreen.DownloadFailedDelegate(this.appScreen_OnFailedEvent);
                        appScreen.Download("APPManager", isReview, fileName);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });
                thdDownloadReport.SetApartmentState(ApartmentState.STA);
                thdDownloadReport.Start();
            }
        }
        /// <summary>
        /// Logs the Data of a failed download; event arguments of any other type are ignored, and
        /// the slot keeps whatever it showed before.
        /// </summary>
        private void appScreen_OnFailedEvent(object sender, EventArgs e)
        {
            I4EventArgs I4e;
            I4e = e as I4EventArgs;
            if (I4e == null)
            {
                return;
            }

            I4EventArgs ie = I4e as I4EventArgs; ;
            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ie.Data.ToString() });
        }
        /// <summary>
        /// This can be raised on the download thread, so all work is posted to the dispatcher
        /// before the UI is touched.
        /// </summary>
        private void appScreen_OnCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    AppScreen appScreen = sender as AppScreen;
                    if (appScreen == null)
                    {
                        return;
                    }

                    int index = appScreen.index;
                    string name = appScreen.name;
                    string imgName = appScreen.imageFileName;
                    // Saves the downloaded image as PNG under its file name, so the next
                    // StartLoadTag for this app finds it in the cache and skips the download.
                    System.Drawing.Image.FromStream(appScreen.ImageMemStream).Save(this.dirPath + imgName, System.Drawing.Imaging.ImageFormat.Png);
                    ImageSource source = Func.ImageFromBuffer(appScreen.ImageMemStream.GetBuffer());
                    this.AddTagImage(source, index, name);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Resolves the XAML element named image0 to image9 from index; if no element has that
        /// name, nothing happens.
        /// </summary>
        private void AddTagImage(ImageSource source,int index,string name)
        {
            try
            {
                Image image = FindName("image" + index.ToString()) as System.Windows.Controls.Image;
                if (image != null)
                {
                    image.Source = source;
                    image.ToolTip = name;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
