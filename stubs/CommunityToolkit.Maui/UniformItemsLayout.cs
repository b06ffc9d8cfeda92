// Stand-in for CommunityToolkit.Maui.Layouts.UniformItemsLayout: lays its children out in a grid of equal cells, as
// many per row as the width allows, each cell as large as the largest child.
using Microsoft.Maui.Layouts;

namespace CommunityToolkit.Maui.Layouts;

/// <summary>
/// Unlike the toolkit's UniformItemsLayout, this stub has no MaxRows or MaxColumns properties, so
/// the column count comes only from the available width.
/// </summary>
public class UniformItemsLayout : Layout
{
    protected override ILayoutManager CreateLayoutManager() => new UniformItemsLayoutManager(this);

    private sealed class UniformItemsLayoutManager(UniformItemsLayout layout) : LayoutManager(layout)
    {
        private Size _cell;
        private int _columns = 1;

        public override Size Measure(double widthConstraint, double heightConstraint)
        {
            var visible = layout.Where(v => v.Visibility != Visibility.Collapsed).ToList();
            _cell = Size.Zero;
            foreach (var child in visible)
            {
                var size = child.Measure(widthConstraint, heightConstraint);
                _cell = new Size(Math.Max(_cell.Width, size.Width), Math.Max(_cell.Height, size.Height));
            }

            _columns = visible.Count == 0 ? 1
                : Math.Clamp(_cell.Width > 0 && !double.IsInfinity(widthConstraint) ? (int)(widthConstraint / _cell.Width) : visible.Count, 1, visible.Count);
            var rows = (visible.Count + _columns - 1) / _columns;
            return new Size(_columns * _cell.Width, rows * _cell.Height);
        }

        public override Size ArrangeChildren(Rect bounds)
        {
            var index = 0;
            var width = _columns > 0 ? Math.Max(_cell.Width, bounds.Width / _columns) : _cell.Width;
            foreach (var child in layout.Where(v => v.Visibility != Visibility.Collapsed))
            {
                child.Arrange(new Rect(bounds.X + index % _columns * width, bounds.Y + index / _columns * _cell.Height, width, _cell.Height));
                index++;
            }

            return bounds.Size;
        }
    }
}
