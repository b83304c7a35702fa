using System;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// A FlowListView that picks its column count from the width it gets (one column per
    /// MinimumColumnWidth), unless DesiredColumnCount fixes it.
    /// </summary>
    public class ExtendedFlowListView : FlowListView.FlowListView
    {
        public static readonly BindableProperty MinimumColumnWidthProperty = BindableProperty.Create(nameof(MinimumColumnWidth), typeof(double), typeof(ExtendedFlowListView), 300d);

        public static readonly BindableProperty DesiredColumnCountProperty = BindableProperty.Create(nameof(DesiredColumnCount), typeof(int), typeof(ExtendedFlowListView), 0,
            propertyChanged: (b, o, n) => ((ExtendedFlowListView)b).UpdateColumnCount());

        public double MinimumColumnWidth
        {
            get => (double)GetValue(MinimumColumnWidthProperty);
            set => SetValue(MinimumColumnWidthProperty, value);
        }

        /// <summary>A fixed column count; 0 (the default) lets the width decide.</summary>
        public int DesiredColumnCount
        {
            get => (int)GetValue(DesiredColumnCountProperty);
            set => SetValue(DesiredColumnCountProperty, value);
        }

        /// <summary>The columns that fit into width: DesiredColumnCount when set, else at least one.</summary>
        public int CalculateColumnCount(double width, double height)
        {
            if (DesiredColumnCount > 0)
                return DesiredColumnCount;

            if (width <= 0 || MinimumColumnWidth <= 0)
                return 1;

            return Math.Max(1, (int)(width / MinimumColumnWidth));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateColumnCount();
        }

        private void UpdateColumnCount()
        {
            var count = CalculateColumnCount(Width, Height);
            if (count != FlowDesiredColumnCount)
                FlowDesiredColumnCount = count;
        }
    }
}
