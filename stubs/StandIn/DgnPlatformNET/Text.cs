// Stand-in for the host's API (Bentley.DgnPlatformNET and Bentley.DgnPlatformNET.Elements): text
// styles, text blocks and text elements in the in-memory design file. Not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace Bentley.DgnPlatformNET
{
    public enum TextStyleProperty { FixedWidth, Font, FontId, Height, Width }

    /// <summary>
    /// A text style object. One read from the file is a copy: setting its properties changes the
    /// object, not the file's style. Heights and widths are in UORs.
    /// </summary>
    public class DgnTextStyle
    {
        internal readonly TextStyleDef Def;

        public DgnTextStyle(string name, DgnFile file) { Def = new TextStyleDef { Name = name }; }

        private DgnTextStyle(TextStyleDef def) { Def = def; }

        public static DgnTextStyle GetByName(string name, DgnFile file)
        {
            var stored = file.TextStyles.FirstOrDefault(s => s.Name == name);
            return stored == null ? null : new DgnTextStyle(Copy(stored));
        }

        /// <summary>Adds a copy of the style to the file; a style of that name already there stays and this fails.</summary>
        public StatusInt Add(DgnFile file)
        {
            if (file.TextStyles.Any(s => s.Name == Def.Name)) { return StatusInt.Error; }
            file.TextStyles.Add(Copy(Def));
            return StatusInt.Success;
        }

        public StatusInt GetProperty(TextStyleProperty property, out double value)
        {
            bool found = Def.Values.TryGetValue(property, out value);
            return found ? StatusInt.Success : StatusInt.Error;
        }

        public StatusInt SetProperty(TextStyleProperty property, double value)
        {
            Def.Values[property] = value;
            return StatusInt.Success;
        }

        public StatusInt SetProperty(TextStyleProperty property, uint value) => SetProperty(property, (double)value);

        private static TextStyleDef Copy(TextStyleDef source)
        {
            var copy = new TextStyleDef { Name = source.Name };
            foreach (var pair in source.Values) { copy.Values[pair.Key] = pair.Value; }
            return copy;
        }
    }

    /// <summary>Text being laid out: the style's height and width, an origin, an orientation and the characters.</summary>
    public class TextBlock
    {
        internal readonly DgnModel Model;
        internal readonly double Height;
        internal readonly double Width;
        internal DPoint3d Origin;
        internal DMatrix3d Orientation = DMatrix3d.Identity;
        internal readonly StringBuilder Text = new StringBuilder();

        public TextBlock(DgnTextStyle style, DgnModelRef modelRef)
        {
            Model = modelRef?.Target;
            style.GetProperty(TextStyleProperty.Height, out Height);
            style.GetProperty(TextStyleProperty.Width, out Width);
        }

        public void AppendText(string text) { Text.Append(text); }
        public void SetOrientation(DMatrix3d orientation) { Orientation = orientation; }
        public void SetUserOrigin(DPoint3d origin) { Origin = origin; }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>
    /// A text element. Points[0] is its origin, the lower left of the text box; the box runs
    /// Width per character along the orientation's x column and Height along its y column.
    /// Design-file record (sizes in master units, like the points):
    ///   text … text="…" height=H width=W rot=m00,m01,m02,m10,m11,m12,m20,m21,m22 : x,y,z
    /// where rot is the orientation matrix row by row (its columns are the text's x, y, z axes;
    /// the identity when absent).
    /// </summary>
    [DesignKind("text")]
    public class TextHandlerBase : DisplayableElement
    {
        internal string Text = "";
        internal double Height;
        internal double Width;
        internal DMatrix3d Orientation = DMatrix3d.Identity;

        internal TextHandlerBase() { }

        public static TextHandlerBase CreateElement(Element template, TextBlock textBlock)
        {
            var text = new TextHandlerBase
            {
                Text = textBlock.Text.ToString(),
                Height = textBlock.Height,
                Width = textBlock.Width,
                Orientation = textBlock.Orientation
            };
            Assign(text, textBlock.Model ?? template?.Model, template);
            text.Points.Add(textBlock.Origin);
            return text;
        }

        internal override string Kind => "text";
        internal override MSElementType Type => MSElementType.Text;
        public override string Description => Text;

        /// <summary>The corners of the text box, closed.</summary>
        internal override IEnumerable<DPoint3d> ShapePoints()
        {
            var origin = Points.Count > 0 ? Points[0] : DPoint3d.Zero;
            var along = Orientation.Column(0) * (Width * Text.Length);
            var up = Orientation.Column(1) * Height;
            return new[] { origin, origin + along, origin + along + up, origin + up, origin };
        }

        internal override double DistanceXY(DPoint3d point)
        {
            var box = ShapePoints().ToList();
            return Geometry2d.InsideXY(point, box) ? 0 : base.DistanceXY(point);
        }

        /// <summary>Moves the origin; the axes turn with the transform and their stretch goes into width and height.</summary>
        internal override void TransformBy(DTransform3d transform)
        {
            base.TransformBy(transform);
            var x = transform.MultiplyVector(Orientation.Column(0));
            var y = transform.MultiplyVector(Orientation.Column(1));
            var z = transform.MultiplyVector(Orientation.Column(2));
            Width *= x.Magnitude;
            Height *= y.Magnitude;
            if (x.TryNormalize(out var ux) && y.TryNormalize(out var uy) && z.TryNormalize(out var uz))
            {
                Orientation = DMatrix3d.FromColumns(ux, uy, uz);
            }
        }

        internal override void WriteData(DesignRecord record)
        {
            record.Set("text", Text);
            record.Set("height", Height / record.Uor);
            record.Set("width", Width / record.Uor);
            var c = new[] { Orientation.Column(0), Orientation.Column(1), Orientation.Column(2) };
            var rows = new[] { c[0].X, c[1].X, c[2].X, c[0].Y, c[1].Y, c[2].Y, c[0].Z, c[1].Z, c[2].Z };
            record.Set("rot", string.Join(",", rows.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
        }

        internal override void ReadData(DesignRecord record)
        {
            Text = record.Get("text") ?? "";
            Height = record.GetDouble("height") * record.Uor;
            Width = record.GetDouble("width") * record.Uor;
            if (record.Get("rot") is string rot)
            {
                var m = rot.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                if (m.Length != 9) { throw new FormatException("text: rot needs 9 numbers"); }
                Orientation = new DMatrix3d(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8]);
            }
        }
    }
}
