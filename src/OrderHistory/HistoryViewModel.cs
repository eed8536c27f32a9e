/*
 * Loads the order history asynchronously and shows it in pages of 12. LoadOrders sets exactly one
 * of four state flags for the view: loading, failed, empty or has orders. On success it sets
 * PageCount, fills Pages and sets CurrentPage to 0. The CurrentPage setter slices the stored full
 * list into HistoryOrders, so it must only be set after LoadOrders has filled that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using pelneza.Communication;
using pelneza.Models;
using pelneza.ViewModels;
using PageEvents;
using ReactiveUI;

namespace OrderHistory
{
    class HistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Full fetched list that every page is sliced from; stays null until LoadOrders has run.
        /// </summary>
        private List<HistoryOrderInfo> informaitons;
        /// <summary>
        /// Invoked from the PageCount setter with PageIndex 0 and the new page count boxed as Data.
        /// </summary>
        public EventHandler<PageCountChangedEventArgs> PageCountChanged;
        private bool m_Loading;
        private bool m_NullOrder;
        private bool m_FailInit;
        private bool m_HaveOrder;
        private int m_PageCount;
        private int m_CurrentPage;
        private ObservableCollection<HistoryOrderInfo> historyOrders;
        private HistoryOrderInfo currentSelectedOrder;
        private int currentSelectOrderIndex;
        private ObservableCollection<int> pages;
        public HistoryViewModel()
        {
            Loading = true;
        }
        /// <summary>
        /// 是否显示加载界面
        /// </summary>
        public bool Loading
        {
            get => m_Loading;
            set => this.RaiseAndSetIfChanged(ref m_Loading, value);
        }
        /// <summary>
        /// 是否为空单
        /// </summary>
        public bool NullOrder
        {
            get => m_NullOrder;
            set => this.RaiseAndSetIfChanged(ref m_NullOrder, value);
        }
        /// <summary>
        /// 是否启动失败
        /// </summary>
        public bool FailInit
        {
            get => m_FailInit;
            set => this.RaiseAndSetIfChanged(ref m_FailInit, value);
        }
        /// <summary>
        /// 是否有报单
        /// </summary>
        public bool HaveOrders
        {
            get => m_HaveOrder;
            set => this.RaiseAndSetIfChanged(ref m_HaveOrder, value);
        }
        /// <summary>
        /// 页数量
        /// </summary>
        public int PageCount
        {
            get => m_PageCount;
            set
            {
                this.RaiseAndSetIfChanged(ref m_PageCount, value);
                // Raised on every assignment, even when the count did not change.
                PageCountChanged?.Invoke(this, new PageCountChangedEventArgs(0, m_PageCount));
            }
        }
        /// <summary>
        /// 当前页
        /// 下标0开始
        /// </summary>
        public int CurrentPage
        {
            get => m_CurrentPage;
            set
            {
                this.RaiseAndSetIfChanged(ref m_CurrentPage, value);
                // A negative index only stores the value and leaves HistoryOrders unchanged.
                if (m_CurrentPage < 0)
                    return;
                // Pages before the last take exactly 12 items; the last page uses Skip to take
                // whatever remains. For example, with 30 orders and 3 pages, page 2 skips 24 and
                // shows 6.
                if (m_CurrentPage < m_PageCount - 1)
                    HistoryOrders =
                        new ObservableCollection<HistoryOrderInfo>(informaitons.GetRange(m_CurrentPage * 12, 12));
                else
                    HistoryOrders =
                        new ObservableCollection<HistoryOrderInfo>(
                            informaitons.Skip(m_CurrentPage * 12));
            }
        }

        /// <summary>
        /// 历史报单集合
        /// </summary>
        public ObservableCollection<HistoryOrderInfo> HistoryOrders
        {
            get => historyOrders;
            set => this.RaiseAndSetIfChanged(ref historyOrders, value);
        }

        /// <summary>
        /// 当前选择的报单
        /// </summary>
        public HistoryOrderInfo CurrentSelectedOrder
        {
            get => currentSelectedOrder;
            set => this.RaiseAndSetIfChanged(ref currentSelectedOrder, value);
        }

        public int CurrentSelectedOrderIndex
        {
            get => currentSelectOrderIndex;
            set => this.RaiseAndSetIfChanged(ref currentSelectOrderIndex, value);
        }

        /// <summary>
        /// 页码集合
        /// </summary>
        public ObservableCollection<int> Pages
        {
            get => pages;
            set => this.RaiseAndSetIfChanged(ref pages, value);
        }
        /// <summary>
        /// 加载历史报单
        /// </summary>
        public async void LoadOrders()
        {
            try
            {
                // Resets all flags first, so a reload never shows a leftover state.
                Loading = true;
                FailInit = false;
                NullOrder = false;
                HaveOrders = false;
                //拿到历史报单
                informaitons = await NetCommunication.netCommunication.GetOrderList();
                // A null result is treated as a failed load, the same as an exception.
                if (informaitons == null)
                {
                    Loading = false;
                    FailInit = true;
                }
                else if(informaitons.Count==0)
                {
                    Loading = false;
                    NullOrder = true;
                }
                else
                {
                    // Ceiling division: 30 orders give 30 / 12 = 2 with remainder 6, so 3 pages.
                    PageCount = informaitons.Count % 12 == 0 ? informaitons.Count / 12 : informaitons.Count / 12 + 1;
                    // Page numbers are 1-based for display, while CurrentPage is 0-based.
                    Pages = new ObservableCollection<int>();
                    for (int i = 1; i <= PageCount; i++)
                        Pages.Add(i);
                    // Must come after PageCount, because the setter uses it to find the last page.
                    // The slice runs even if the value is already 0.
                    CurrentPage = 0;
                    Loading = false;
                    HaveOrders = true;
                }
            }
            catch (Exception)
            {
                // Any exception during the fetch ends in the same failed state.
                Loading = false;
                FailInit = true;
            }
        }
    }
}
