using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using pelneza.Models;
using System;

namespace pelneza.UserController
{
    /// <summary>
    /// 矩形标记控件: a rectangle mark on the rectangle canvas. The canvas's pointer handlers move
    /// and resize it after this control reports which part was pressed.
    /// </summary>
    public class MaskRecangleControl : UserControl
    {
        /// <summary>
        /// ActionType: 0 delete, 1 move, 2 left edge, 3 right edge, 4 top edge, 5 bottom edge,
        /// 10 drag ended.
        /// </summary>
        public class SignMaskRecMoveREsultArgs : EventArgs
        {
            public int ActionType { get; set; }

            public SignMaskRecMoveREsultArgs(int type)
            {
                ActionType = type;
            }
        }

        public EventHandler<SignMaskRecMoveREsultArgs> MaskRecangleEvent;
        private RecMark recMarkInfo;

        /// <summary>
        /// 获取/设置 矩形信息. Undo hands back a copy: its values go into the mark already held by
        /// the mark collection, so that collection stays in step with the control.
        /// </summary>
        public RecMark RecMarkInfo
        {
            get { return recMarkInfo; }
            set
            {
                if (recMarkInfo == null)
                {
                    recMarkInfo = value;
                }
                else
                {
                    recMarkInfo.Updata(value.LeftTop, value.Size);
                }
                Canvas.SetLeft(this, recMarkInfo.LeftTop.X);
                Canvas.SetTop(this, recMarkInfo.LeftTop.Y);
                Width = recMarkInfo.Size.Width;
                Height = recMarkInfo.Size.Height;
            }
        }

        public double RecWidth
        {
            get { return Width; }
            set
            {
                Width = Math.Max(value, 0);
                recMarkInfo.Updata(recMarkInfo.LeftTop, new Size(Width, Height));
            }
        }

        public double RectHeight
        {
            get { return Height; }
            set
            {
                Height = Math.Max(value, 0);
                recMarkInfo.Updata(recMarkInfo.LeftTop, new Size(Width, Height));
            }
        }

        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set
            {
                Canvas.SetLeft(this, value);
                recMarkInfo.Updata(new Point(value, Top), recMarkInfo.Size);
            }
        }

        public double Top
        {
            get { return Canvas.GetTop(this); }
            set
            {
                Canvas.SetTop(this, value);
                recMarkInfo.Updata(new Point(Left, value), recMarkInfo.Size);
            }
        }

        public MaskRecangleControl()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        // The press is left unhandled so the canvas's own handler still records the start point.
        private void OnRecPointerPressed(object sender, PointerPressedEventArgs e)
        {
            MaskRecangleEvent?.Invoke(this, new SignMaskRecMoveREsultArgs(Convert.ToInt32((sender as Control).Tag)));
        }

        private void OnRecPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            MaskRecangleEvent?.Invoke(this, new SignMaskRecMoveREsultArgs(10));
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            MaskRecangleEvent?.Invoke(this, new SignMaskRecMoveREsultArgs(0));
        }
    }
}
