/*
 * Adorner that shows one UIElement over the adorned element. The child is added as both a logical
 * and a visual child so it takes part in layout and rendering. The child is measured against the
 * given constraint, while the adorner reports the adorned element's RenderSize and then arranges
 * the child over the whole final size, so the child covers the element. There is exactly one
 * visual child, so GetVisualChild returns it for any index.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using System.Collections;
using System.Windows.Media;

namespace AndroidTransfer.AttachBehavior.ListViewSort
{
    public class UIElementAdorner : Adorner
    {
        private UIElement child;
        public UIElementAdorner(UIElement element, UIElement child)
            : base(element)
        {
            this.child = child;
            this.AddLogicalChild(child);
            this.AddVisualChild(child);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                ArrayList children = new ArrayList
                {
                    this.child
                };
                return children.GetEnumerator();
            }
        }

        public UIElement Child { get { return this.child; } }

    }

}
