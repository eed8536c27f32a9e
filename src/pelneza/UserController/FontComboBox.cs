using Avalonia.Controls;
using pelneza.Models;
using System;

namespace pelneza.UserController
{
    /// <summary>
    /// 字体选择框: lists the bundled fonts by their FontAssetsName key.
    /// </summary>
    public class FontComboBox : ComboBox
    {
        protected override Type StyleKeyOverride => typeof(ComboBox);

        public FontComboBox()
        {
            foreach (var name in Enum.GetNames(typeof(FontAssetsName)))
            {
                Items.Add(name);
            }
            SelectedIndex = 0;
        }

        /// <summary>
        /// 获取/设置 当前字体名; a name not in the list is added, so it still shows.
        /// </summary>
        public string CurrentFontName
        {
            get { return SelectedItem as string; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SelectedIndex = 0;
                    return;
                }
                if (!Items.Contains(value))
                {
                    Items.Add(value);
                }
                SelectedItem = value;
            }
        }
    }
}
