/*
 * Holds one purchasable combo offer as bindable properties. It derives from ViewModelBase, and
 * every setter goes through ReactiveUI's RaiseAndSetIfChanged, so bound views are told of a change
 * only when the new value differs from the stored one. Apart from FlashSale, every value is kept
 * as a string, so prices, counts and durations are stored as text.
 */
using pelneza.ViewModels;
using ReactiveUI;
using System.Reactive;

namespace pelneza.Models
{
    public class PayComboInfo : ViewModelBase
    {
        private string count;
        private string duration;
        private string name;
        private string price;
        private string productId;
        private string remark;
        private string unlimited;           //不限量
        private string timeUnlimited;       //时间补偿
        private bool flashSale = false;     //秒杀
        private string comboId;
        private string label;

        /// <summary>
        /// Count starts as the literal text "Count" instead of null; writing the field directly
        /// here raises no change notification.
        /// </summary>
        public PayComboInfo()
        {
            count = "Count";
        }

        public string Count
        {
            get => count;
            set => this.RaiseAndSetIfChanged(ref count, value);
        }

        public string Duration
        {
            get => duration;
            set => this.RaiseAndSetIfChanged(ref duration, value);
        }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public string Price
        {
            get => price;
            set => this.RaiseAndSetIfChanged(ref price, value);
        }

        public string ProductId
        {
            get => productId;
            set => this.RaiseAndSetIfChanged(ref productId, value);
        }

        public string Remark
        {
            get => remark;
            set => this.RaiseAndSetIfChanged(ref remark, value);
        }

        public string Unlimited
        {
            get => unlimited;
            set => this.RaiseAndSetIfChanged(ref unlimited, value);
        }

        public string TimeUnlimited
        {
            get => timeUnlimited;
            set => this.RaiseAndSetIfChanged(ref timeUnlimited, value);
        }

        /// <summary>
        /// Defaults to false from the field initializer, so a change notification follows only when
        /// it is set to true or toggled back.
        /// </summary>
        public bool FlashSale
        {
            get => flashSale;
            set => this.RaiseAndSetIfChanged(ref flashSale, value);
        }

        public string ComboId
        {
            get => comboId;
            set => this.RaiseAndSetIfChanged(ref comboId, value);
        }

        public string Label
        {
            get => label;
            set => this.RaiseAndSetIfChanged(ref label, value);
        }
    }

}
