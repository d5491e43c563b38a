/*
 * Lays out items of one fixed size in rows and realizes containers only for the rows that meet the
 * viewport. MeasureOverride works out items per row, the extent and the viewport from the
 * available size. It then generates or reuses containers for the visible index range and removes
 * every other one; ArrangeOverride places each realized child by its item index. Scrolling is
 * vertical only: SetVerticalOffset clamps the offset, shifts the panel with a TranslateTransform
 * and requests a new measure, which realizes the new range. _extent, _viewport and _offset are the
 * state shared between the layout passes and the IScrollInfo members.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace AndroidTransfer.VirutalPanel
{
    /// <summary>
    /// Wrap panel that realizes only the rows in view (so its Children are the visible containers),
    /// with all items of ItemWidth x ItemHeight; it scrolls by itself through IScrollInfo.
    /// </summary>
    public class VirtualWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Changing either size triggers a new measure, so the row count and the realized range
        /// follow it.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(VirtualWrapPanel),
                new FrameworkPropertyMetadata(120d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(VirtualWrapPanel),
                new FrameworkPropertyMetadata(120d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Scrolling moves the whole panel through this transform instead of rearranging its
        /// children.
        /// </summary>
        private readonly TranslateTransform _trans = new TranslateTransform();
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);
        private Point _offset;

        public VirtualWrapPanel()
        {
            this.RenderTransform = this._trans;
        }

        public double ItemWidth
        {
            get { return (double)this.GetValue(ItemWidthProperty); }
            set { this.SetValue(ItemWidthProperty, value); }
        }

        public double ItemHeight
        {
            get { return (double)this.GetValue(ItemHeightProperty); }
            set { this.SetValue(ItemHeightProperty, value); }
        }

        private int GetItemsPerRow(Size availableSize)
        {
            // An unbounded width or a non-positive ItemWidth gives one item per row; otherwise a
            // width of 500 with ItemWidth 120 gives 4, and any width below 120 still gives 1.
            if (double.IsInfinity(availableSize.Width) || this.ItemWidth <= 0)
            {
                return 1;
            }
            return Math.Max(1, (int)(availableSize.Width / this.ItemWidth));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            int itemCount = owner == null ? 0 : owner.Items.Count;
            int perRow = this.GetItemsPerRow(availableSize);
            // Ceiling division: 10 items at 4 per row need 3 rows.
            int rows = (itemCount + perRow - 1) / perRow;
            Size extent = new Size(perRow * this.ItemWidth, rows * this.ItemHeight);
            // An infinite dimension falls back to the extent, so the returned size is always
            // finite.
            Size viewport = new Size(double.IsInfinity(availableSize.Width) ? extent.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? extent.Height : availableSize.Height);
            // Only a real change re-clamps the offset and notifies the ScrollViewer, so an
            // unchanged layout does not keep calling InvalidateScrollInfo.
            if (extent != this._extent || viewport != this._viewport)
            {
                this._extent = extent;
                this._viewport = viewport;
                // Re-clamps the offset against the new extent, for example when items were removed
                // and the content got shorter.
                this.SetVerticalOffset(this._offset.Y);
                this.ScrollOwner?.InvalidateScrollInfo();
            }

            int firstIndex = 0;
            int lastIndex = -1;
            if (itemCount > 0 && this.ItemHeight > 0)
            {
                // With ItemHeight 120, 4 per row, offset 250 and viewport height 300: firstIndex
                // is (int)(250/120) = 2 rows, so 8. lastIndex is ceil(550/120) = 5 rows, so 5*4-1
                // = 19. Both are capped at itemCount-1.
                firstIndex = Math.Min(itemCount - 1, (int)(this._offset.Y / this.ItemHeight) * perRow);
                lastIndex = Math.Min(itemCount - 1, (int)Math.Ceiling((this._offset.Y + viewport.Height) / this.ItemHeight) * perRow - 1);
            }

            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator != null && lastIndex >= firstIndex)
            {
                GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstIndex);
                // A realized item has Offset 0 and sits at child slot Index; an unrealized one
                // follows the nearest realized child, at Index + 1.
                int childIndex = startPos.Offset == 0 ? startPos.Index : startPos.Index + 1;
                // Passing true lets the generator start at, and hand back, containers that are
                // already realized.
                using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    for (int itemIndex = firstIndex; itemIndex <= lastIndex; itemIndex++, childIndex++)
                    {
                        bool newlyRealized;
                        UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                        if (child == null)
                        {
                            break;
                        }
                        if (newlyRealized)
                        {
                            // New containers go to their slot so InternalChildren stays in item
                            // order, which CleanUpItems and ArrangeOverride rely on when they map
                            // child slots to item indexes.
                            if (childIndex >= this.InternalChildren.Count)
                            {
                                this.AddInternalChild(child);
                            }
                            else
                            {
                                this.InsertInternalChild(childIndex, child);
                            }
                            // Prepared after joining the panel, so the container gets its item's
                            // data and template.
                            generator.PrepareItemContainer(child);
                        }
                        // Every child is measured at the fixed item size, whatever its content
                        // wants.
                        child.Measure(new Size(this.ItemWidth, this.ItemHeight));
                    }
                }
            }
            // Runs after generation so that only containers outside the new range are removed.
            this.CleanUpItems(firstIndex, lastIndex);
            return viewport;
        }

        private void CleanUpItems(int firstIndex, int lastIndex)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }
            // Walks backwards so removing a child does not shift the slots still to be visited.
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childPos);
                if (itemIndex < firstIndex || itemIndex > lastIndex)
                {
                    // The generator releases the container first, then the visual child is removed
                    // at the same slot.
                    generator.Remove(childPos, 1);
                    this.RemoveInternalChildRange(i, 1);
                }
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            int perRow = this.GetItemsPerRow(finalSize);
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                // The generator maps each child slot back to its item index, which decides the row
                // and column.
                int itemIndex = generator == null ? i : generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                int row = itemIndex / perRow;
                int column = itemIndex % perRow;
                this.InternalChildren[i].Arrange(new Rect(column * this.ItemWidth, row * this.ItemHeight, this.ItemWidth, this.ItemHeight));
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            // For removed, replaced or moved items, the children at the reported position are
            // removed so the panel stays aligned with the generator's realized containers.
            if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace || args.Action == NotifyCollectionChangedAction.Move)
            {
                this.RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
            }
            else if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset scrolls back to the top.
                this.SetVerticalOffset(0);
            }
            base.OnItemsChanged(sender, args);
        }

        #region IScrollInfo
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth { get { return this._extent.Width; } }
        public double ExtentHeight { get { return this._extent.Height; } }
        public double ViewportWidth { get { return this._viewport.Width; } }
        public double ViewportHeight { get { return this._viewport.Height; } }
        public double HorizontalOffset { get { return this._offset.X; } }
        public double VerticalOffset { get { return this._offset.Y; } }
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// A line is 20 pixels, a page is one viewport height, and a wheel notch is half an item.
        /// </summary>
        public void LineUp() { this.SetVerticalOffset(this.VerticalOffset - 20); }
        public void LineDown() { this.SetVerticalOffset(this.VerticalOffset + 20); }
        public void PageUp() { this.SetVerticalOffset(this.VerticalOffset - this._viewport.Height); }
        public void PageDown() { this.SetVerticalOffset(this.VerticalOffset + this._viewport.Height); }
        public void MouseWheelUp() { this.SetVerticalOffset(this.VerticalOffset - this.ItemHeight / 2); }
        public void MouseWheelDown() { this.SetVerticalOffset(this.VerticalOffset + this.ItemHeight / 2); }
        /// <summary>
        /// Horizontal scrolling is not supported, so these members do nothing.
        /// </summary>
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            // Clamped to the range from 0 to extent minus viewport; an extent of 1,000 with a
            // viewport of 300 allows 0 to 700, and content shorter than the viewport leaves only
            // 0.
            offset = Math.Max(0, Math.Min(offset, this._extent.Height - this._viewport.Height));
            if (offset != this._offset.Y)
            {
                this._offset.Y = offset;
                this._trans.Y = -offset;
                this.ScrollOwner?.InvalidateScrollInfo();
                // The new measure realizes the rows now in view.
                this.InvalidateMeasure();
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // The rectangle is returned unchanged, so bringing an item into view never scrolls the
            // panel.
            return rectangle;
        }
        #endregion
    }
}
