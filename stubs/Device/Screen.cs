// Stand-in for the phone's screen (the renderers): which pages show, what each visible element shows, and what a
// touch on an element does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public partial class TextPhone
    {
        static readonly Dictionary<string, string> ColorNames = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color) && f.Name != nameof(Color.Default))
            .GroupBy(f => ((Color)f.GetValue(null)).ToHex()).ToDictionary(g => g.Key, g => g.First().Name);

        /// <summary>The pages on screen, outermost first: the main page, or the top modal page, down to the shown child.</summary>
        List<Page> Chain()
        {
            var chain = new List<Page>();
            var modals = App?.MainPage?.Navigation.ModalStack;
            var page = modals?.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;
            while (page != null)
            {
                chain.Add(page);
                page = page is NavigationPage navigation ? navigation.CurrentPage
                    : page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail)
                    : page is MultiPage<Page> tabs ? tabs.CurrentPage
                    : page is Shell shell ? shell.CurrentPage
                    : null;
            }
            return chain;
        }

        /// <summary>Rg.Plugins.Popup's stack, bottom first.</summary>
        static List<Page> Popups() => PopupNavigation.Instance.PopupStack.Cast<Page>().ToList();

        /// <summary>Pages that came on screen appear, pages that left it disappear, as their renderers attach and detach.</summary>
        bool SyncPages()
        {
            var shown = Chain().Concat(Popups()).ToList();
            var changed = false;
            foreach (var gone in _appeared.Where(p => !shown.Contains(p)).Reverse().ToList())
            {
                gone.SendDisappearing();
                changed = true;
            }
            // The pages fill the phone's screen and their views have renderers: Forms lays them out (and their layouts
            // raise LayoutChanged) as on a phone.
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            foreach (var page in shown)
            {
                Attach(page);
                if (page.Bounds != screen)
                    page.Layout(screen);
                if (!_appeared.Contains(page))
                {
                    page.SendAppearing();
                    changed = true;
                }
            }
            _appeared = shown;
            return changed;
        }

        /// <summary>The element and the views below it get their renderers (IsPlatformEnabled), as Forms' platform gives them.</summary>
        static void Attach(Element element)
        {
            if (element is VisualElement visual)
                PlatformEnabled.SetValue(visual, true);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Attach(child);
        }

        string Render(bool consume)
        {
            var screen = new StringBuilder();
            _targets.Clear();
            _rows.Clear();
            var popups = Popups();
            var page = Chain().LastOrDefault();
            if (popups.Count > 0)
            {
                screen.AppendLine($"=== popup {Name(popups[popups.Count - 1])} === (over {Name(page)})");
                WalkPage(popups[popups.Count - 1], screen, consume);
            }
            else if (page != null)
            {
                screen.AppendLine($"=== {Name(page)} ===");
                WalkPage(page, screen, consume);
            }
            else
                screen.AppendLine("=== (no app on screen) ===");
            if (_dialogs.Count > 0)
            {
                var dialog = _dialogs[_dialogs.Count - 1];
                screen.AppendLine($"+-- dialog: {Text(dialog.Title)}");
                if (!string.IsNullOrEmpty(dialog.Message))
                    screen.AppendLine($"|  {Text(dialog.Message)}");
                if (dialog.Input != null)
                    screen.AppendLine($"|  input: \"{Text(dialog.Input)}\" (type prompt <text>)");
                screen.AppendLine("|  " + string.Join("  ", dialog.Buttons.Select(b => $"[{Text(b)}]")));
                screen.AppendLine("+--");
            }
            return screen.ToString();
        }

        static string Name(Page page) =>
            page == null ? "nothing" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{Text(page.Title)}\"");

        void WalkPage(Page page, StringBuilder screen, bool consume)
        {
            if (page.Parent is MultiPage<Page> tabs)
            {
                screen.AppendLine("  Tabs: " + string.Join("  ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"*{Text(t.Title)}*" : $"[{Text(t.Title)}]")));
                _targets.AddRange(tabs.Children.Select(t => ((Element)t, t.Title)));
            }
            foreach (var item in page.ToolbarItems)
            {
                screen.AppendLine($"  ToolbarItem{Id(item)} \"{Text(item.Text)}\"");
                _targets.Add((item, item.Text));
            }
            foreach (var child in ((IElementController)page).LogicalChildren)
                Walk(child, 1, screen, consume);
        }

        void Walk(Element element, int depth, StringBuilder screen, bool consume)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is VisualElement shown)
                PlatformEnabled.SetValue(shown, true);
            if (element is WebView webView)
                Attach(webView);
            var line = Describe(element);
            if (line != null)
            {
                screen.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            _targets.Add((element, TextOf(element)));
            if (element is WebView view && _webViews.TryGetValue(view, out var scripts))
            {
                foreach (var script in scripts)
                    screen.Append(' ', depth * 2).AppendLine("js> " + Text(script.Length > 160 ? script.Substring(0, 120) + $"...({script.Length} chars)" : script));
                if (consume)
                    scripts.Clear();
            }
            switch (element)
            {
                case ListView list:
                    WalkList(list, depth, screen, consume);
                    return;
                case ItemsView items:
                    WalkItems(items, depth, screen, consume);
                    return;
                case TableView table:
                    foreach (var cell in table.Root.SelectMany(section => section))
                        Walk(cell, depth, screen, consume);
                    return;
                case ViewCell cell:
                    if (cell.View != null)
                        Walk(cell.View, depth, screen, consume);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, depth, screen, consume);
        }

        /// <summary>Rows whose view was built: the renderer raises ItemAppearing once when a row first comes on screen.</summary>
        readonly ConditionalWeakTable<Cell, object> _rowsShown = new ConditionalWeakTable<Cell, object>();

        void WalkList(ListView list, int depth, StringBuilder screen, bool consume)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, depth, screen, consume);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            void Row(ITemplatedItemsList<Cell> group, int g, int i)
            {
                var cell = group[i];
                _rows[cell] = (g, i);
                if (!_rowsShown.TryGetValue(cell, out _))
                {
                    _rowsShown.Add(cell, null);
                    controller.SendCellAppearing(cell);
                }
                screen.Append(' ', depth * 2).AppendLine("Item" + (list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext) ? " (selected)" : ""));
                Walk(cell, depth + 1, screen, consume);
            }
            // Every row is built and walked at once, however long the list, so ItemAppearing fires
            // for all rows on the first render, where a phone's list builds only the rows that fit
            // on screen.
            if (list.IsGroupingEnabled)
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    if (group.HeaderContent != null)
                        Walk(group.HeaderContent, depth, screen, consume);
                    for (var i = 0; i < group.Count; i++)
                        Row(group, g, i);
                }
            else
                for (var i = 0; i < rows.Count; i++)
                    Row(rows, 0, i);
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, depth, screen, consume);
        }

        /// <summary>A CollectionView's items, each built from its template as the renderer would, kept while the item stays.</summary>
        void WalkItems(ItemsView items, int depth, StringBuilder screen, bool consume)
        {
            var built = _itemViews.GetOrCreateValue(items);
            var keep = new Dictionary<object, View>();
            View Build(object item, DataTemplate template)
            {
                if (built.TryGetValue(item, out var view))
                    return keep[item] = view;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, items);
                var content = template?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                items.AddLogicalChild(view);
                return keep[item] = view;
            }
            var selectable = items as SelectableItemsView;
            var groupable = items as GroupableItemsView;
            var any = false;
            // Every item is built from its template at once, where a phone's CollectionView builds
            // only the items in view.
            foreach (var entry in items.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (entry == null)
                    continue;
                var members = groupable?.IsGrouped == true && entry is IEnumerable group ? group.Cast<object>() : new[] { entry };
                if (groupable?.IsGrouped == true && groupable.GroupHeaderTemplate != null)
                    Walk(Build(entry, groupable.GroupHeaderTemplate), depth, screen, consume);
                foreach (var item in members.Where(m => m != null))
                {
                    any = true;
                    var selected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true);
                    screen.Append(' ', depth * 2).AppendLine("Item" + (selected ? " (selected)" : ""));
                    Walk(Build(item, items.ItemTemplate), depth + 1, screen, consume);
                }
            }
            foreach (var gone in built.Where(b => !keep.ContainsKey(b.Key)))
                items.RemoveLogicalChild(gone.Value);
            built.Clear();
            foreach (var pair in keep)
                built[pair.Key] = pair.Value;
            if (!any && items.EmptyView is View emptyView)
                Walk(emptyView, depth, screen, consume);
            else if (!any && items.EmptyView != null)
                screen.Append(' ', depth * 2).AppendLine($"EmptyView \"{Text(items.EmptyView.ToString())}\"");
        }

        /// <summary>A web view's renderer: it loads the source, reports the navigation and takes the scripts run on it.</summary>
        void Attach(WebView webView)
        {
            if (_webViews.TryGetValue(webView, out _))
                return;
            var scripts = new List<string>();
            _webViews.Add(webView, scripts);
            _attached = true;
            webView.EvaluateJavaScriptRequested += script =>
            {
                scripts.Add(script);
                // Every script gives back the string "null" without being run, where a phone's web
                // view runs it and returns its result.
                return Task.FromResult("null");
            };
            // Navigated always reports Success for the current source, with no Navigating event
            // before it and no page loaded, unlike a phone's web view renderer, which loads the
            // page and can report a failure.
            void Load() => DeviceHost.MainThread.Enqueue(() =>
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, Url(webView), WebNavigationResult.Success)));
            webView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Load();
            };
            Load();
        }

        static string Url(WebView webView) =>
            webView.Source is UrlWebViewSource url ? url.Url
            : webView.Source is HtmlWebViewSource html ? $"html ({html.Html?.Length ?? 0} chars)"
            : webView.GetType().GetProperty("Uri")?.GetValue(webView) as string;

        static string Id(Element element)
        {
            var id = element.AutomationId ?? element.StyleId;
            return id == null ? "" : $" [{id}]";
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Button button: return button.Text;
                case InputView input when input.GetValue(InputView.TextProperty) is string text: return text;
                case TextCell cell: return cell.Text;
                case SwitchCell cell: return cell.Text;
                case EntryCell cell: return cell.Label;
                case RadioButton radio: return radio.Content?.ToString();
                default: return null;
            }
        }

        static string Describe(Element element)
        {
            var kind = element.GetType().Name + Id(element);
            string Quoted(string s) => $"\"{Text(s)}\"";
            switch (element)
            {
                case Label label: return $"{kind} {Quoted(TextOf(label))}";
                case Button button: return $"{kind} {Quoted(button.Text)}{Paint("color", button.TextColor)}{Disabled(button)}";
                case ImageButton button: return $"{kind} {Source(button.Source)}{Disabled(button)}";
                case Entry entry: return $"{kind} {Quoted(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{Hint(entry.Text, entry.Placeholder)}{Disabled(entry)}";
                case Editor editor: return $"{kind} {Quoted(editor.Text)}{Hint(editor.Text, editor.Placeholder)}{Disabled(editor)}";
                case SearchBar search: return $"{kind} {Quoted(search.Text)}{Hint(search.Text, search.Placeholder)}";
                case Switch toggle: return $"{kind} {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}";
                case CheckBox check: return $"{kind} {(check.IsChecked ? "checked" : "unchecked")}{Disabled(check)}";
                case RadioButton radio: return $"{kind} {Quoted(TextOf(radio))} {(radio.IsChecked ? "(x)" : "( )")}";
                case Picker picker:
                    return $"{kind} " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quoted(picker.Items[picker.SelectedIndex]) : $"(none) {Quoted(picker.Title)}");
                case DatePicker date: return $"{kind} {date.Date.ToString(date.Format, CultureInfo.CurrentCulture)}";
                case TimePicker time: return $"{kind} {DateTime.Today.Add(time.Time).ToString(time.Format, CultureInfo.CurrentCulture)}";
                case Slider slider: return $"{kind} {slider.Value.ToString(CultureInfo.InvariantCulture)}";
                case Stepper stepper: return $"{kind} {stepper.Value.ToString(CultureInfo.InvariantCulture)}";
                case ProgressBar progress: return $"{kind} {progress.Progress:P0}";
                case ActivityIndicator busy: return busy.IsRunning ? $"{kind} busy" : null;
                case Image image: return $"{kind} {Source(image.Source)}";
                case WebView web: return $"{kind} {Url(web)}";
                case SignaturePad.Forms.SignaturePadView pad: return $"{kind} strokes: {pad.Strokes.Count()}";
                case Xamarin.Forms.GoogleMaps.Map map: return $"{kind} pins: {string.Join(", ", map.Pins.Where(p => p.IsVisible).Select(p => Quoted(p.Label)))}";
                case TextCell cell: return $"{kind} {Quoted(cell.Text)}" + (string.IsNullOrEmpty(cell.Detail) ? "" : $" {Quoted(cell.Detail)}");
                case SwitchCell cell: return $"{kind} {Quoted(cell.Text)} {(cell.On ? "on" : "off")}";
                case EntryCell cell: return $"{kind} {Quoted(cell.Label)} {Quoted(cell.Text)}";
                case BoxView box when Id(box) != "": return $"{kind}{Paint("color", box.Color)}";
                case Frame frame when Id(frame) != "" || Tappable(frame): return $"{kind}{Paint("border", frame.BorderColor)}{(Tappable(frame) ? " (tap)" : "")}";
                case View view when Id(view) != "" || Tappable(view): return kind + (Tappable(view) ? " (tap)" : "");
                default: return null;
            }
        }

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string Hint(string text, string placeholder) =>
            string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder) ? $" (hint \"{Text(placeholder)}\")" : "";

        static string Paint(string name, Color color) =>
            color == Color.Default ? "" : $" {name}={(ColorNames.TryGetValue(color.ToHex(), out var known) ? known : color.ToHex())}";

        static string Source(ImageSource source) =>
            source is FileImageSource file ? file.File
            : source is UriImageSource uri ? uri.Uri?.ToString()
            : source is FontImageSource font ? $"glyph \"{Text(font.Glyph)}\""
            : source == null ? "(no image)" : source.GetType().Name;

        /// <summary>Text as shown, with icon-font glyphs and control characters written as escapes.</summary>
        static string Text(string s) =>
            s == null ? "" : string.Concat(s.Select(c => c == '\n' ? "\\n" : char.IsControl(c) || (c >= '\uE000' && c <= '\uF8FF') ? $"\\u{(int)c:X4}" : c.ToString()));
    }
}
