using Avalonia;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace pelneza.Models
{
    /// <summary>
    /// 模板: a template, or one part of it. The root holds the frame (ParentMarkPart) and its
    /// Children hold the parts the user edits (text, images, the user's own picture).
    /// </summary>
    public class ModelMark
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public MarkType MarkType { get; set; }
        public Size Size { get; set; }

        /// <summary>
        /// Top left inside the parent; (-1, -1) on a root lets the control place it.
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        /// True for a part the user edits; false for the frame.
        /// </summary>
        public bool Editable { get; set; }
        public MarkPart Part { get; set; }
        public List<ModelMark> Children { get; set; }

        public ModelMark(string id, string name, MarkType markType, Size size, Point position, bool editable, MarkPart part, List<ModelMark> children = null)
        {
            ID = id;
            Name = name;
            MarkType = markType;
            Size = size;
            Position = position;
            Editable = editable;
            Part = part;
            Children = children ?? new List<ModelMark>();
        }

        /// <summary>
        /// Copies the parts and every child, so edits of the copy leave this mark as it was.
        /// </summary>
        public ModelMark DeepClone()
        {
            return new ModelMark(ID, Name, MarkType, Size, Position, Editable, Part == null ? null : Part with { }, Children.Select(c => c.DeepClone()).ToList());
        }

        /// <summary>
        /// Equal when every value, the part and every child are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ModelMark m && ID == m.ID && Name == m.Name && MarkType == m.MarkType && Size == m.Size && Position == m.Position
                && Editable == m.Editable && Equals(Part, m.Part) && Children.SequenceEqual(m.Children);
        }

        public override int GetHashCode()
        {
            return (ID, Name, MarkType).GetHashCode();
        }
    }

    /// <summary>
    /// What a ModelMark shows; records, so copies and comparisons go by value.
    /// </summary>
    public abstract record MarkPart;

    /// <summary>
    /// The template's frame picture.
    /// </summary>
    public record ParentMarkPart(string Url, string Name) : MarkPart;

    /// <summary>
    /// The user's own picture; the scales are displayed size over pixel size of the edited picture.
    /// </summary>
    public record SelfImageMarkPart(string Path, double ScaleX, double ScaleY) : MarkPart;

    /// <summary>
    /// A fixed picture of the template.
    /// </summary>
    public record ImageMarkPart(string Url) : MarkPart;

    /// <summary>
    /// An editable text; Color is "#AARRGGBB".
    /// </summary>
    public record TextMarkPart : MarkPart
    {
        public string Text { get; set; }
        public string Color { get; set; }
        public TextAlignment Alignment { get; set; }
        public string FontName { get; set; }
        public double FontSize { get; set; }
    }
}
