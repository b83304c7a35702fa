/*
 * A Grid that can build its only child from ContentTemplate. BuildContent runs whenever the
 * template or the BindingContext changes, clears the children and inflates a fresh view bound to
 * the same BindingContext.
 */
using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts
{
    /// <summary>
    /// The app's grid: a Grid with a hover flag and an optional ContentTemplate that builds its
    /// single child from its BindingContext (a DataTemplateSelector picks by that object).
    /// </summary>
    public class ForceGrid : Grid
    {
        public static readonly BindableProperty HasHoverEffectProperty = BindableProperty.Create(nameof(HasHoverEffect), typeof(bool), typeof(ForceGrid), false);

        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(ForceGrid),
            propertyChanged: (b, o, n) => ((ForceGrid)b).BuildContent());

        public bool HasHoverEffect
        {
            get => (bool)GetValue(HasHoverEffectProperty);
            set => SetValue(HasHoverEffectProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BuildContent();
        }

        private void BuildContent()
        {
            // Without a template the children are left untouched, so the grid behaves as a plain
            // Grid with whatever children it was given.
            if (ContentTemplate == null)
                return;

            // With a template set, a null BindingContext leaves the grid empty.
            Children.Clear();
            if (BindingContext == null)
                return;

            // A selector chooses by the current BindingContext, so a new context can switch to a
            // different template.
            var template = ContentTemplate is DataTemplateSelector selector ? selector.SelectTemplate(BindingContext, this) : ContentTemplate;
            var content = template?.CreateContent();
            // Templates may produce a View or a ViewCell, whose View is taken. Any other result
            // leaves the grid empty.
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null)
                return;

            view.BindingContext = BindingContext;
            Children.Add(view);
        }
    }
}
