using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Presenters;
using System;
using Avalonia.Layout;
using Avalonia.Input;
using pelneza;
using System.Linq;
using OrderHistory;
using PageEvents;

namespace pelneza.Views
{
    /// <summary>
    /// 已完成订单列表
    /// </summary>
    public class HistoryOrderListView : UserControl
    {
        /// <summary>
        /// 回调事件
        /// </summary>
        public EventHandler<HistoryCallbackArgs> HistoryCallbackEventHandler;
        private HistoryViewModel HistoryViewModel;
        /// <summary>
        /// 左右滚动
        /// </summary>
        private int InitialRightScrollPage = 0;
        private int currentRightScrollPage = 0;

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            HistoryViewModel?.LoadOrders();
        }

        private void OnExitPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            //退出
            HistoryCallbackEventHandler?.Invoke(this, new HistoryCallbackArgs(0));
        }

        private void OnRefreshPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            //刷新
            HistoryViewModel?.LoadOrders();
        }

        private void OnExitClick(object sender, RoutedEvent e)
        {
            //退出
            HistoryCallbackEventHandler?.Invoke(this, new HistoryCallbackArgs(0));
        }

        private void OnScrollRightClick(object sender, RoutedEvent e)
        {
            //向右
            RightScrollPage++;
        }

        private void OnScrollLeftClick(object sender, RoutedEvent e)
        {
            //向左
            RightScrollPage--;
            var list = this.Get<DataGrid>("OrderList");
            // The column index is taken relative to the initial page.
            list.ScrollIntoView(currentRightScrollPage, list.Columns[RightScrollPage - InitialRightScrollPage]);
        }

        private void OnOrderListClick(object sender, RoutedEvent e)
        {
            this.Get<DataGrid>("OrderList");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void OnPageCountChanged(object e, PageCountChangedEventArgs m)
        {
            // Only page index 0 moves the grid, and only to a position past the initial page; Data
            // must hold a boxed int or the cast throws.
            if (m.PageIndex == 0 && (int)m.Data > InitialRightScrollPage)
            {
                RightScrollPage = (int)m.Data;
            }
        }

        /// <summary>
        /// Setting the page enables or disables the paging buttons and scrolls the grid, so assign
        /// through this property rather than the field.
        /// </summary>
        public int RightScrollPage { get => currentRightScrollPage; set {
                currentRightScrollPage = value;
                if (HistoryViewModel.HistoryOrders.Count < InitialRightScrollPage)
                    return;
                var btnLeft = this.Get<Button>("btnLeft");
                var btnRight = this.Get<Button>("btnRight");
                // The left button is enabled only while the page is past the initial page.
                if (currentRightScrollPage > InitialRightScrollPage)
                {
                    btnLeft.IsEnabled = true;
                }
                else
                {
                    btnLeft.IsEnabled = false;
                }
                // The right button stays enabled while the page is below the order count, e.g. 3
                // orders means pages 0 to 2.
                if (currentRightScrollPage < HistoryViewModel.HistoryOrders.Count)
                {
                    btnRight.IsEnabled = true;
                }
                else
                {
                    btnRight.IsEnabled = false;
                }
                var list = this.Get<DataGrid>("OrderList");
                // The page is used as both row index and column index, so it must be a valid
                // column index or the indexer throws.
                list.ScrollIntoView(currentRightScrollPage, list.Columns[RightScrollPage]);
            }
        
        }

        /// <summary>
        /// 初始化窗体
        /// </summary>
        public void InitWin()
        {
            // Does nothing until a view model is assigned.
            HistoryViewModel?.LoadOrders();
        }
    }
}
