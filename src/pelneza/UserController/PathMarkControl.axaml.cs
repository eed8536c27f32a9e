/*
 * Shows a PathMark as a Path shape. Setting PathMarkInfo copies its stroke width and parses its
 * path data into the view. Setting Data parses it again and writes it back into the PathMark, so
 * the view and the model stay in step. pathView is looked up once, after the XAML loads.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using pelneza.Models;

namespace pelneza.UserController
{
    public class PathMarkControl : UserControl
    {
        private PathMark pathMarkInfo;
        private string data;
        private Path pathView;

        /// <summary>
        /// 获取/设置 线条信息
        /// </summary>
        public PathMark PathMarkInfo
        {
            get { return pathMarkInfo; }
            set
            {
                pathMarkInfo = value;
                pathView.StrokeThickness = pathMarkInfo.StrokeWidth;
                pathView.Data = Geometry.Parse(pathMarkInfo.Data);
                Data = pathMarkInfo.Data;
            }
        }
        /// <summary>
        /// 获取/设置 数据
        /// </summary>
        public string Data
        {
            get { return data; }
            set
            {
                data = value;
                pathView.Data = Geometry.Parse(data);
                // This writes into PathMarkInfo, so PathMarkInfo has to be set before Data.
                PathMarkInfo.Data = data;
            }
        }
        public PathMarkControl()
        {
            this.InitializeComponent();
            pathView = this.Get<Path>("pathView");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
