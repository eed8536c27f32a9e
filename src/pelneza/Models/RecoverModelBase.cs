/*
 * Stores undo records for controls on a canvas. Each RecoverModelBase pairs an operand with a
 * RecoverType and a matching RecoverDataBase subclass: Position uses RecoverPosition, Property
 * uses RecoverProperty, and Creat and Delete use RecoverCreatOrDelete. Recover casts the data to
 * the class its type expects and applies it, by moving the control, setting a property by
 * reflection, removing it from its Canvas or putting it back. CompareObject tells whether two
 * records would restore the same state.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Collections.Generic;

namespace pelneza.Models
{
    /// <summary>
    /// 恢复类型
    /// </summary>
    public enum RecoverType
    {
        /// <summary>
        /// Values start at 1, so default(RecoverType), which is 0, matches no member and Recover
        /// does nothing for it.
        /// </summary>
        Position = 1,
        Property,
        Creat,
        Delete,
    }

    /// <summary>
    /// 恢复模型基类
    /// </summary>
    public class RecoverModelBase
    {
        //隐式引用操作者，这里的操作者只可能是 Control 类型
        private object operand;
        //恢复类型
        private RecoverType rType;
        //恢复参数
        private RecoverDataBase recoverDataBase;

        /// <summary>
        /// Set only in the constructor; Recover casts it to Control for Position, Creat and Delete,
        /// while the Property case writes to it by reflection, so there any object with a matching
        /// property works.
        /// </summary>
        public object Operand 
        { 
            get 
            {
                return operand;
            }
            private set 
            {
                operand = value;
            }
        }

        public RecoverType RType 
        { 
            get 
            {
                return rType;
            }
            private set 
            {
                rType = value;
            }
        }

        public RecoverDataBase RecoverDataBase
        {
            get
            {
                return recoverDataBase;
            }
            private set
            {
                recoverDataBase = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="operand">操作者</param>
        /// <param name="type">恢复类型</param>
        /// <param name="Data">恢复参数</param>
        public RecoverModelBase(object operand, RecoverType type, RecoverDataBase Data)
        {
            Operand = operand;
            RType = type;
            RecoverDataBase = Data;
        }

        /// <summary>
        /// Each branch casts Operand and RecoverDataBase with as, so the data object must be the
        /// subclass that RType expects; a type with no branch falls through and changes nothing.
        /// </summary>
        public void Recover()
        {
            switch (RType)
            {
                //改变位置
                case RecoverType.Position:
                    var ch = Operand as Control;
                    var dt = RecoverDataBase as RecoverPosition;
                    // Restores the stored top-left as Canvas.Left and Canvas.Top, then puts the
                    // stored ZIndex back on the control.
                    Canvas.SetLeft(ch, dt.LeftTop.X);
                    Canvas.SetTop(ch, dt.LeftTop.Y);
                    ch.ZIndex = dt.ZIndex;
                    break;
                //已经改变的属性层面（默认都是图形元素）
                case RecoverType.Property:
                    var dts = RecoverDataBase as RecoverProperty;
                    // Looks up a public property named dts.Name on the operand's runtime type and
                    // writes CurrentValue into it; the value must be assignable to that property's
                    // type.
                    Operand.GetType().GetProperty(dts.Name).SetValue(Operand, dts.CurrentValue);
                    break;
                //撤销新建
                case RecoverType.Creat:
                    var dtCreat = RecoverDataBase as RecoverCreatOrDelete;
                    // If the stored parent is not a Canvas, the undo is skipped and the control
                    // stays where it is.
                    var prCreat = dtCreat.Parent as Canvas;
                    if (prCreat == null)
                    {
                        break;
                    }
                    var chCreat = Operand as Control;
                    prCreat.Children.Remove(chCreat);
                    break;
                //撤销删除
                case RecoverType.Delete:
                    var dtDel = RecoverDataBase as RecoverCreatOrDelete;
                    var prDel = dtDel.Parent as Canvas;
                    if (prDel == null)
                    {
                        break;
                    }
                    var chDel = Operand as Control;
                    // Re-adding places the control at the end of Children; its saved position is
                    // applied afterwards.
                    prDel.Children.Add(chDel);
                    Canvas.SetLeft(chDel, dtDel.Positon.X);
                    Canvas.SetTop(chDel, dtDel.Positon.Y);
                    break;
            }
        }

        /// <summary>
        /// 对比两个恢复实体是否相等
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool CompareObject(RecoverModelBase obj1, RecoverModelBase obj2)
        {
            if (obj1 == null || obj2 == null)
            {
                return false;
            }
            //先验证最表面
            if (obj1.Operand != obj2.Operand)
            {
                return false;
            }
            if (obj1.RType != obj2.RType)
            {
                return false;
            }
            var type1 = obj1.RecoverDataBase.GetType();
            var type2 = obj2.RecoverDataBase.GetType();
            if (type1 != type2)
            {
                return false;
            }
            // Example: two Position records for one control, both at (10, 20) with ZIndex 0,
            // compare equal; if one has ZIndex 1 they do not.
            if (type1 == typeof(RecoverPosition))
            {
                var r1 = obj1.RecoverDataBase as RecoverPosition;
                var r2 = obj2.RecoverDataBase as RecoverPosition;
                if (r1.LeftTop != r2.LeftTop || r1.ZIndex != r2.ZIndex)
                {
                    return false;
                }
            }
            else if (type1 == typeof(RecoverProperty))
            {
                var r1 = obj1.RecoverDataBase as RecoverProperty;
                var r2 = obj2.RecoverDataBase as RecoverProperty;
                // Property records match only for the same property name; string != compares the
                // text, not the references.
                if (r1.Name != r2.Name)
                {
                    return false;
                }
                // ModelMark values use their own Equals. Other values use object.Equals, which
                // takes two null values as equal.
                if (r1.CurrentValue is ModelMark)
                {
                    if (!(r1.CurrentValue as ModelMark).Equals(r2.CurrentValue as ModelMark))
                    {
                        return false;
                    }
                }
                else if (!Equals(r1.CurrentValue, r2.CurrentValue))
                {
                    return false;
                }
            }
            else
            {
                // RecoverCreatOrDelete data, or any other class, ends up here, so Creat and Delete
                // records never compare equal, not even a record with itself.
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 恢复数据基类
    /// </summary>
    public abstract class RecoverDataBase
    {

    }

    /// <summary>
    /// 恢复位置，由于该应用程序不涉及到缩放等操作，所以只需存储左上角位置这个关键点
    /// </summary>
    public class RecoverPosition : RecoverDataBase
    {
        private Avalonia.Point leftTop;
        private int zIndex;
        public Avalonia.Point LeftTop
        {
            get
            {
                return leftTop;
            }
            private set 
            {
                leftTop = value;
            }
        }

        public int ZIndex 
        { 
            get 
            {
                return zIndex;
            }
            private set 
            {
                zIndex = value;
            }
        }

        /// <summary>
        /// zIndex defaults to 0, so callers that omit it restore a ZIndex of 0 when a Position
        /// record is recovered.
        /// </summary>
        public RecoverPosition(Avalonia.Point leftTop, int zIndex = 0)
        {
            LeftTop = leftTop;
            ZIndex = zIndex;
        }
    }

    /// <summary>
    /// 恢复已经改变的属性，此时存储其属性名称和修改前的值
    /// </summary>
    public class RecoverProperty : RecoverDataBase
    {
        private string name;
        private object currentValue;
        public string Name 
        { 
            get 
            {
                return name;
            }
            private set 
            {
                name = value;
            }
        }

        public object CurrentValue 
        { 
            get 
            {
                return currentValue;
            }
            private set 
            {
                currentValue = value;
            }
        }

        public RecoverProperty(string name, object value)
        {
            Name = name;
            CurrentValue = value;
        }
    }

    /// <summary>
    /// 恢复新建或者被删除
    /// </summary>
    public class RecoverCreatOrDelete : RecoverDataBase
    {
        private Control parent;
        private Avalonia.Point position;
        public Control Parent 
        { 
            get 
            {
                return parent;
            }
            set 
            {
                parent = value;
            }
        }

        public Avalonia.Point Positon 
        { 
            get 
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// The same data serves both undo directions: for Creat only Parent is read, for Delete
        /// both Parent and the saved top-left are used.
        /// </summary>
        public RecoverCreatOrDelete(Control parent, Avalonia.Point leftTop)
        {
            Parent = parent;
            Positon = leftTop;
        }
    }
}
