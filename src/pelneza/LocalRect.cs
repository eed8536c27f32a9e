/*
 * A plain holder for two Avalonia points that mark a rectangle's corners. No check ensures
 * StartPoint is above and to the left of EndPoint.
 */
using Avalonia;

namespace pelneza
{
    public class LocalRect
    {
        Point startPoint;
        Point endPoint;

        /// <summary>
        /// 左上角点
        /// </summary>
        public Point StartPoint
        {
            get => startPoint;
            set => startPoint = value;
        }

        /// <summary>
        /// 右下角点
        /// </summary>
        public Point EndPoint
        {
            get => endPoint;
            set => endPoint = value;
        }

        public LocalRect()
        {
        }
    }
}
