/*
 * A tile control for one strategy. On its first Loaded event it picks a button style from the
 * app-wide "Strategys" property and loads a PNG named after its Tag into the template's
 * "NormalImage". For the "Dark" theme it tries the themed folder first and falls back to the
 * default folder. Mouse movement opens a floating popup beside the control, and leaving either the
 * control or the popup closes it. Framework message groups collapse the selection border or show
 * it when the message matches this control's Tag.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace OptionTrader
{
    public partial class StrategyItemContainer : UserControl
    {
        /// <summary>
        /// Tag text captured at first load; it becomes the suffix of the image file name, e.g. Tag
        /// "3" gives "StrategyContainer3.png".
        /// </summary>
        private string type = "";
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag keeps the
        /// style and image setup to a single run.
        /// </summary>
        private bool isFirstLoaded = true;
        public StrategyItemContainer()
        {
            InitializeComponent();
            this.Loaded += StrategyItemContainer_Loaded;
            this.MouseMove += ScenarioItemContainer_MouseMove;
            this.MouseLeave += ScenarioItemContainer_MouseLeave;
            this.floatingTip.MouseLeave += floatingTip_MouseLeave;
            // Subscribes to the two groups that OnFrameworkMessageEx tests by name; the group
            // strings must match exactly.
            Func.RegisterMessage(this, "OptionTrader_DisableSelectScenario", false);
            Func.RegisterMessage(this, "OptionTrader_SelectScenarioContainer", false);
            this.floatingTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            this.floatingTip.PlacementTarget = this;
            // The same "2:101" substring test picks ScenarioContainerStyle2 in the Loaded handler,
            // so popup offset and width change together with the button style.
            if (Func.GetAppCommonProperty("Strategys", "").ToString().Contains("2:101"))
            {
                this.floatingTip.HorizontalOffset = -3;
                this.floatingTip.MaxWidth = 700;
            }
        }
        /// <summary>
        /// Closing on the popup's own MouseLeave covers the case where the pointer moved from the
        /// control onto the popup and then away.
        /// </summary>
        void floatingTip_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.floatingTip.IsOpen = false;
        }
        void ScenarioItemContainer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.floatingTip.IsOpen = false;
        }
        /// <summary>
        /// Opens the popup only when it is closed, but broadcasts the close message on every mouse
        /// move, including moves while the popup is already open.
        /// </summary>
        void ScenarioItemContainer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.floatingTip.IsOpen)
            {
                this.floatingTip.IsOpen = true;
            }
            Func.SendMessage(this, Define.MessageType.WndMessage, null, "OptionTrader_CloseAlgoGalaxyStrategy");
        }
        private void StrategyItemContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Later Loaded events return here, leaving the style and image set by the first
                // run in place.
                if (!this.isFirstLoaded)
                {
                    return;
                }
                this.isFirstLoaded = false;
                // With no Tag there is no file name to build, so the default style and image stay
                // unchanged.
                if (this.Tag != null)
                {
                    this.type = this.Tag.ToString();
                    System.Windows.Style style;
                    if (Func.GetAppCommonProperty("Strategys", "").ToString().Contains("2:101"))
                    {
                        style = (Func.GetResource("ScenarioContainerStyle2", null) as System.Windows.Style);
                    }
                    else
                    {
                        style = (Func.GetResource("ScenarioContainerStyle1", null) as System.Windows.Style);
                    }
                    this.btn.Style = style;
                    // Applying the template first makes its named parts exist, so FindName can
                    // locate "NormalImage" right after the style swap.
                    this.btn.ApplyTemplate();
                    Image image = this.btn.Template.FindName("NormalImage", this.btn) as System.Windows.Controls.Image;
                    // A style whose template has no Image named "NormalImage" skips image loading
                    // entirely.
                    if (image != null)
                    {
                        if (Common.strAppExtendedResources != "Dark")
                        {
                            // Light path: AppDictionariesAPath is used as a prefix, so it must end
                            // with a separator for "Images/..." to land inside it.
                            string text = Prop.AppDictionariesAPath + "Images/StrategyContainer" + this.type + ".png";
                            if (System.IO.File.Exists(text))
                            {
                                System.Windows.Media.Imaging.BitmapImage imageFromFile = Func.GetImageFromFile(this, text, System.Drawing.Imaging.ImageFormat.Png, true);
                                // A null from Func.GetImageFromFile triggers a second attempt
                                // through Common.GetImageFromFile, queued at ContextIdle so it
                                // runs after pending higher-priority dispatcher work.
                                if (imageFromFile == null)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                                    {
                                        // The queued lambda runs after the outer try has finished,
                                        // so it needs its own catch to log failures.
                                        try
                                        {
                                            image.Source = Common.GetImageFromFile(text, System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                        catch (Exception ex2)
                                        {
                                            Func.SystemLogger(Define.LogStatus.Error, this, new string[]
                                        {
                                            ex2.Message + Environment.NewLine + ex2.StackTrace
                                        });
                                        }
                                    }));
                                }
                                else
                                {
                                    image.Source = imageFromFile;
                                }
                            }
                            else
                            {
                                // A missing file is only logged; the template's existing image
                                // source stays.
                                Func.SystemLogger(Define.LogStatus.Warnning, this, new string[]
                                {
                                    "image file not found!! " + text
                                });
                            }
                        }
                        else
                        {
                            string text2 = Prop.AppDictionariesAPath;
                            // Drops the last character of the dictionary path and appends the
                            // theme name, e.g. "Res/A/" with "Dark" gives
                            // "Res/ADark/Images/StrategyContainer3.png".
                            string text = text2.Substring(0, text2.Length - 1) + Common.strAppExtendedResources + "/Images/StrategyContainer" + this.type + ".png";
                            if (System.IO.File.Exists(text))
                            {
                                System.Windows.Media.Imaging.BitmapImage imageFromFile2 = Func.GetImageFromFile(this, text, System.Drawing.Imaging.ImageFormat.Png, true);
                                if (imageFromFile2 == null)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                                    {
                                        try
                                        {
                                            image.Source = Common.GetImageFromFile(text, System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                        catch (Exception ex3)
                                        {
                                            Func.SystemLogger(Define.LogStatus.Error, this, new string[]
                                        {
                                            ex3.Message + Environment.NewLine + ex3.StackTrace
                                        });
                                        }
                                    }));
                                }
                                else
                                {
                                    image.Source = imageFromFile2;
                                }
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.Warnning, this, new string[]
                                {
                                    "image file not found!! " + text
                                });
                                // Falls back to the light-theme path, reusing text, so the
                                // deferred lambda below and the warning at the end both see this
                                // fallback path.
                                text = Prop.AppDictionariesAPath + "Images/StrategyContainer" + this.type + ".png";
                                if (System.IO.File.Exists(text))
                                {
                                    System.Windows.Media.Imaging.BitmapImage imageFromFile3 = Func.GetImageFromFile(this, text, System.Drawing.Imaging.ImageFormat.Png, true);
                                    if (imageFromFile3 == null)
                                    {
                                        // Same deferred second attempt as the light path, here on
                                        // the fallback file.
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                                        {
                                            try
                                            {
                                                image.Source = Common.GetImageFromFile(text, System.Drawing.Imaging.ImageFormat.Png);
                                            }
                                            catch (Exception ex4)
                                            {
                                                Func.SystemLogger(Define.LogStatus.Error, this, new string[]
                                            {
                                            ex4.Message + Environment.NewLine + ex4.StackTrace
                                            });
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        image.Source = imageFromFile3;
                                    }
                                }
                                else
                                {
                                    // Reached only when neither the themed file nor the default
                                    // file exists; the logged path is the default one.
                                    Func.SystemLogger(Define.LogStatus.Warnning, this, new string[]
                                    {
                                        "image file not found!! " + text
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from resource lookup or image loading is logged, and the control
                // stays with whatever style and image were already applied.
                Func.SystemLogger(Define.LogStatus.Error, null, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Comparisons use ToString, so Group and MsgData only need to render as the expected
        /// strings. A null Group, MsgData or Tag throws inside the try and is only logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionTrader_DisableSelectScenario")
                {
                    // A disable message collapses the border on every subscribed container,
                    // whatever MsgData holds.
                    this.border.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OptionTrader_SelectScenarioContainer" && MsgData.ToString() == this.Tag.ToString())
                {
                    this.border.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }
    }
}
