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

        public HistoryOrderListView()
        {
            InitializeComponent();
            HistoryViewModel = new HistoryViewModel();
            HistoryViewModel.PageCountChanged += OnPageCountChanged;
            DataContext = HistoryViewModel;
        }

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

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            //退出
            HistoryCallbackEventHandler?.Invoke(this, new HistoryCallbackArgs(0));
        }

        private void OnScrollRightClick(object sender, RoutedEventArgs e)
        {
            //向右
            RightScrollPage++;
        }

        private void OnScrollLeftClick(object sender, RoutedEventArgs e)
        {
            //向左
            RightScrollPage--;
        }

        private void OnOrderListClick(object sender, RoutedEvent e)
        {
            this.Get<DataGrid>("OrderList");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void OnPageCountChanged(object sender, PageCountChangedEventArgs e)
        {
            // A new page count (boxed in Data) turns back to the initial page; Data must hold a
            // boxed int or the cast throws.
            if (e.PageIndex == 0 && (int)e.Data > InitialRightScrollPage)
            {
                RightScrollPage = InitialRightScrollPage;
            }
        }

        /// <summary>
        /// Setting the page enables or disables the paging buttons and shows that page, so assign
        /// through this property rather than the field.
        /// </summary>
        public int RightScrollPage { get => currentRightScrollPage; set {
                currentRightScrollPage = value;
                if (HistoryViewModel.PageCount < InitialRightScrollPage)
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
                // The right button stays enabled while a page follows, e.g. 3 pages means pages 0 to 2.
                if (currentRightScrollPage < HistoryViewModel.PageCount - 1)
                {
                    btnRight.IsEnabled = true;
                }
                else
                {
                    btnRight.IsEnabled = false;
                }
                HistoryViewModel.CurrentPage = currentRightScrollPage;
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
