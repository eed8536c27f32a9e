/*
 * Records one rectangle mark: its top-left point and size, its ordinal Index, and the scroll
 * offsets in place when it was made. Index and the scroll offsets can be set only by the
 * constructor, while Updata can later move or resize the rectangle without touching them.
 * DeepClone and Equals work from the same five values, though Equals leaves Index out.
 */
using Avalonia;
using System;

namespace pelneza.Models
{
    public class RecMark
    {
        private Avalonia.Point leftTop;
        private Avalonia.Size size;
        private double scrolx;                //记录滚动条的位置
        private double scroly;
        private int index;                    //第几个矩形
        public Avalonia.Point LeftTop 
        { 
            get 
            { 
                return leftTop;
            }
            set
            {
                leftTop = value;
            }
        }

       

        public Avalonia.Size Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public double ScrolX 
        { 
            get 
            {
                return scrolx;
            }
            private set
            {
                scrolx = value;
            }
        }

        public double ScrolY 
        { 
            get 
            {
                return scroly;
            }
            private set 
            {
                scroly = value;
            }
        }

        public int Index 
        { 
            get 
            {
                return index;
            }

            private set 
            {
                index = value;
            }
        }

        public RecMark(Avalonia.Point leftTop,Avalonia.Size size, int index, double scrolx, double scroly)
        {
            Size = size;
            Index = index;
            LeftTop = leftTop;
            ScrolX = scrolx;
            ScrolY = scroly;
        }

        /// <summary>
        /// Writes the backing fields directly, replacing only position and size; Index, ScrolX and
        /// ScrolY keep their constructor values.
        /// </summary>
        public void Updata(Avalonia.Point leftTop, Avalonia.Size size)
        {
            this.leftTop = leftTop;
            this.size = size;
        }

        //深度克隆
        public static RecMark DeepClone(RecMark org)
        {
            // Every member passed here is a value type, so the clone shares no state with the
            // source.
            return new RecMark(org.LeftTop,org.Size, org.Index, org.ScrolX, org.ScrolY);
        }

        /// <summary>
        /// A null or non-RecMark argument returns false. Index is not compared, so rectangles with
        /// Index 1 and Index 2 but identical LeftTop, Size, ScrolX and ScrolY count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RecMark))
            {
                return false;
            }
            var rec = obj as RecMark;
            if (!LeftTop.Equals(rec.LeftTop))
            {
                return false;
            }
            if (!Size.Equals(rec.Size))
            {
                return false;
            }
            if (!ScrolX.Equals(rec.ScrolX))
            {
                return false;
            }
            if (!ScrolY.Equals(rec.ScrolY))
            {
                return false;
            }
            return true;
        }
    }
}
