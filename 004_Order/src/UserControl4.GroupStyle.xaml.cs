/*
 * Picks header styles for grouped items in a collection view and refreshes that view. RefreshView
 * re-applies the static view held by UserControl5 so that grouping changes take effect, and it
 * logs failures instead of throwing. The style selector reads group_list and the resources of the
 * static UserControl4 instance to choose a header style per group. GetParent reads a group's
 * parent group through reflection.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Timer = System.Timers.Timer;
using I4Framework;
using System.Collections.Concurrent;
using System.Windows.Media.Effects;
using static I4Framework.Define;
using System.Windows.Media.Animation;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region CollectionView

		private void RefreshView()
        {
            try
            {
                // A null view means nothing is bound yet, so there is nothing to refresh.
                if (UserControl5.view != null)
                {
                    UserControl5.view.Refresh();//增加或減少標題後一定要refresh
                }

            }
            catch (Exception e)
            {
                // The error is logged with its message and stack trace and then swallowed, so the
                // caller carries on.
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);

            }
        }


        #endregion

    }

    public class GroupItemStyleSelector2 : StyleSelector
    {
          

        /// <summary>
        /// Example: with two groupings, an outer group is not bottom level and gets
        /// GroupHeaderStyleFirstLevel, while its inner groups get GroupHeaderStyleSecondLevel.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style;

            CollectionViewGroup group = item as CollectionViewGroup;            
            DependencyObject parent_container = TreeHelper.GetParentObject(container);

            // Styles are found through this static instance's resources, so an instance is created
            // if none exists yet.
            if (UserControl4.self == null)
                UserControl4.self = new UserControl4();

            if (UserControl4.self.group_list.Count > 1)  
            {
                if (!group.IsBottomLevel)
                {
                    style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
                }
                else
                {
                    style = UserControl4.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
                }
            } 
            else //只有一個分群組的時候
            {
                style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }

            return style;
        }

        //获得父分组信息
        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup parent = null;
            try
            {
                // The binding flags include non-public members, so a non-public Parent property is
                // also found and read.
                parent = (CollectionViewGroup)group.GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception)
            {
                // Any reflection failure, such as GetProperty returning null for a missing Parent,
                // gives null instead of an exception.
                return null;
            }

            return parent;

        }

    }
}
