/*
 * Describes one drawn path mark: its top-left point, its path data string, stroke width, the scale
 * recorded with it, and optionally the points behind it. Instances come from either constructor
 * and are copied with DeepClone. DeepClone keeps every value and gives the copy its own point
 * list, so edits to one list do not reach the other.
 */
using Avalonia;
using System.Collections.Generic;

namespace pelneza.Models
{
    public class PathMark
    {
        private Avalonia.Point _topLeft;
        private string _data;
        private List<Avalonia.Point> _listPoint;  
        private double _scral;      //记录引用控件的缩放比
        private double _strokeWidth;

        public Avalonia.Point TopLeft
        {
            get
            {
                return _topLeft;
            }
            set
            {
                _topLeft = value;
            }
        }
        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
        public List<Avalonia.Point> ListPoint
        {
            get
            {
                return _listPoint;
            }
            set
            {
                _listPoint = value;
            }
        }
        public double Scral 
        { 
            get
            {
                return _scral;
            }
            set
            {
                _scral = value;
            }
        }
        public double StrokeWidth 
        { 
            get 
            {
                return _strokeWidth;
            }
            set 
            {
                _strokeWidth = value;
            }
        }


        /// <summary>
        /// Leaves ListPoint null, so callers that need the points must use the other constructor or
        /// set ListPoint afterwards.
        /// </summary>
        public PathMark(Avalonia.Point topLeft, string data, double strokeWidth,double scral)
        {
            TopLeft = topLeft;
            Data = data;
            StrokeWidth = strokeWidth;
            Scral = scral;
        }

        /// <summary>
        /// Stores the given list by reference, so later changes made through the caller's list also
        /// show up in this mark.
        /// </summary>
        public PathMark(Avalonia.Point topLeft, string data, double strokeWidth, double scral, List<Avalonia.Point> listPoint)
        {
            Data = data;
            TopLeft = topLeft;
            ListPoint = listPoint;
            StrokeWidth = strokeWidth;
            Scral = scral;
        }

        /// <summary>
        /// 深度克隆
        /// </summary>
        /// <param name="org"></param>
        /// <returns></returns>
        public static PathMark DeepClone(PathMark org)
        {
            // The copy gets its own list of the source's points (null when the source has none).
            return new PathMark(org.TopLeft, org.Data, org.StrokeWidth, org.Scral, org.ListPoint == null ? null : new List<Avalonia.Point>(org.ListPoint));
        }
    }
}
