using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;

namespace pelneza.UserController
{
    /// <summary>
    /// 提供给外部的控件数据
    /// </summary>
    public class ModelMarkUserControlCallBack : EventArgs
    {
        /// <summary>
        /// Parmers stays null when built with the type-only constructor, so hosts must check it
        /// before reading.
        /// </summary>
        public int ActionType;
        public object[] Parmers;
        public ModelMarkUserControlCallBack(int type)
        {
            ActionType = type;
        }

        public ModelMarkUserControlCallBack(int type, object[] parmers)
        {
            ActionType = type;
            Parmers = parmers;
        }
    }
}
