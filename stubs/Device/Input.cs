// Stand-in for touch and keyboard input on the phone: taps on elements and dialog buttons, typing into fields.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Phone
{
    public partial class TextPhone
    {
        /// <summary>An element shown on screen by AutomationId, x:Name or visible text.</summary>
        Element Find(string key)
        {
            Render(false);
            return _targets.FirstOrDefault(t => t.Element.AutomationId == key).Element
                ?? _targets.FirstOrDefault(t => t.Element.StyleId == key).Element
                ?? _targets.FirstOrDefault(t => t.Text == key).Element
                ?? _targets.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase)).Element;
        }

        static bool Inside(Element element, Element container)
        {
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e == container)
                    return true;
            return false;
        }

        void Answer(string button)
        {
            var dialog = _dialogs[_dialogs.Count - 1];
            _dialogs.Remove(dialog);
            dialog.Answer(button);
        }

        /// <summary>tap (taps 1) or doubletap (taps 2) on an element or a dialog's button.</summary>
        bool Tap(string key, int taps = 1)
        {
            if (_dialogs.Count > 0)
            {
                var button = _dialogs[_dialogs.Count - 1].Buttons.FirstOrDefault(b => string.Equals(b, key, StringComparison.OrdinalIgnoreCase));
                if (button == null)
                {
                    _out.WriteLine($"the dialog has no button '{key}'");
                    return false;
                }
                Answer(button);
                return true;
            }
            var target = Find(key);
            if (target == null)
            {
                _out.WriteLine($"no element '{key}' on this screen");
                return false;
            }
            // A touch on a view that wraps a tappable content lands on that content.
            if (target is ContentView wrapper && !Tappable(wrapper) && wrapper.Content is View content && Tappable(content))
                target = content;
            for (var element = target; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                {
                    _out.WriteLine($"'{key}' is disabled");
                    return false;
                }
                switch (element)
                {
                    case MenuItem item:
                        ((IMenuItemController)item).Activate();
                        return true;
                    case Page tab when element == target && tab.Parent is MultiPage<Page> tabs:
                        tabs.CurrentPage = tab;
                        return true;
                    case IButtonController button:
                        button.SendClicked();
                        return true;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return true;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return true;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        return true;
                    case Picker picker:
                        _dialogs.Add(new Dialog(picker.Title, null, picker.Items.Concat(new[] { "Cancel" }), b =>
                        {
                            if (b != null && b != "Cancel")
                                picker.SelectedIndex = picker.Items.IndexOf(b);
                        }));
                        return true;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => Math.Max(g.NumberOfTapsRequired, 1) == taps):
                        foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => Math.Max(g.NumberOfTapsRequired, 1) == taps))
                            gesture.SendTapped(view);
                        return true;
                    case Cell cell when cell.Parent is ListView list && _rows.TryGetValue(cell, out var row):
                        list.NotifyRowTapped(row.Group, row.Index, cell);
                        return true;
                    case View item when item.Parent is SelectableItemsView items && item.BindingContext != null:
                        if (items.SelectionMode == SelectionMode.Single)
                            items.SelectedItem = item.BindingContext;
                        else if (items.SelectionMode == SelectionMode.Multiple && !items.SelectedItems.Remove(item.BindingContext))
                            items.SelectedItems.Add(item.BindingContext);
                        return true;
                    case Page _:
                        element = null;
                        break;
                }
                if (element == null)
                    break;
            }
            _out.WriteLine($"nothing happens on tapping '{key}'");
            return true;
        }

        /// <summary>A time picker's dialog: it opens (the picker focused), the time is chosen, it closes.</summary>
        static void PickTime(TimePicker picker, TimeSpan time)
        {
            var focused = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);
            ((IElementController)picker).SetValueFromRenderer(focused, true);
            picker.Time = time;
            ((IElementController)picker).SetValueFromRenderer(focused, false);
        }

        /// <summary>A field's label names its date or time picker: the first input after the label, when it is one.</summary>
        Element DateOrTimeOfField(Element label)
        {
            var next = _targets.Skip(_targets.FindIndex(t => t.Element == label) + 1).Select(t => t.Element)
                .FirstOrDefault(e => e is InputView || e is Picker || e is DatePicker || e is TimePicker);
            return next is DatePicker || next is TimePicker ? next : null;
        }

        /// <summary>pull &lt;id or text&gt;: a swipe down on the element pulls the refresh view holding it, which starts its refresh.</summary>
        bool Pull(string key)
        {
            var target = Find(key);
            var refresh = target as RefreshView;
            for (var element = target?.Parent; refresh == null && element != null; element = element.Parent)
                refresh = element as RefreshView;
            if (refresh == null)
            {
                _out.WriteLine(target == null ? $"no element '{key}' on this screen" : $"'{key}' is in no refresh view");
                return false;
            }
            if (!refresh.IsEnabled)
            {
                _out.WriteLine($"'{key}' is disabled");
                return false;
            }
            refresh.IsRefreshing = true;
            return true;
        }

        /// <summary>swipe &lt;left|right|up|down&gt; &lt;id or text&gt;: a swipe across the element draws on the signature pad holding it, else reaches the nearest view holding it that takes swipes that way.</summary>
        bool Swipe(string argument)
        {
            var space = argument.IndexOf(' ');
            if (space < 0 || !Enum.TryParse<SwipeDirection>(argument.Substring(0, space), true, out var direction))
            {
                _out.WriteLine("swipe takes a direction (left, right, up, down) and an element");
                return false;
            }
            var key = argument.Substring(space + 1);
            var target = Find(key);
            for (var element = target; element != null; element = element.Parent)
                if (element is SignaturePad.Forms.SignaturePadView pad)
                {
                    // A finger across a signature pad draws one stroke over it, side to side the swipe's way.
                    var (w, h) = (pad.Width > 0 ? pad.Width : 100, pad.Height > 0 ? pad.Height : 50);
                    // A pad on a phone records the finger's own touch points; here three fixed
                    // points at set fractions of the pad are added, on a 100 by 50 area when the
                    // pad has no size yet.
                    var across = direction == SwipeDirection.Right || direction == SwipeDirection.Left
                        ? new[] { new Point(w * .1, h * .5), new Point(w * .5, h * .3), new Point(w * .9, h * .6) }
                        : new[] { new Point(w * .5, h * .1), new Point(w * .3, h * .5), new Point(w * .6, h * .9) };
                    pad.AddStroke(direction == SwipeDirection.Left || direction == SwipeDirection.Up ? Enumerable.Reverse(across) : across);
                    return true;
                }
                else if (element is View view && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(g => g.Direction.HasFlag(direction)))
                {
                    foreach (var swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(direction)).ToList())
                        swipe.SendSwiped(view, direction);
                    return true;
                }
            _out.WriteLine(target == null ? $"no element '{key}' on this screen" : $"nothing takes a swipe {direction.ToString().ToLowerInvariant()} on '{key}'");
            return false;
        }

        /// <summary>type &lt;id&gt; &lt;text&gt;: the text into a field (then done), a picker's choice, a value, or a web page's message.</summary>
        bool TypeInto(string argument)
        {
            var space = argument.IndexOf(' ');
            // An id may hold spaces (a field's label): when the first word names nothing, the longest leading words that do.
            for (var cut = argument.LastIndexOf(' '); cut > space && Find(argument.Substring(0, space)) == null; cut = argument.LastIndexOf(' ', cut - 1))
                if (Find(argument.Substring(0, cut)) != null)
                    space = cut;
            var key = space < 0 ? argument : argument.Substring(0, space);
            var text = space < 0 ? "" : argument.Substring(space + 1);
            if (_dialogs.Count > 0 && _dialogs[_dialogs.Count - 1].Input != null)
            {
                _dialogs[_dialogs.Count - 1].Input = text;
                return true;
            }
            var target = Find(key);
            if (target == null)
            {
                _out.WriteLine($"no element '{key}' on this screen");
                return false;
            }
            // A composite control (a layout around its field): the text goes to the first input inside it.
            if (target is Layout)
                target = _targets.Select(t => t.Element).FirstOrDefault(e =>
                    (e is InputView || e is Picker || e is DatePicker || e is TimePicker) && Inside(e, target)) ?? target;
            if (target is Label)
                target = DateOrTimeOfField(target) ?? target;
            var number = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
            switch (target)
            {
                case Entry entry:
                    // The whole text replaces the entry's in one step and Completed follows at
                    // once, where a phone keyboard changes Text at each key and sends Completed
                    // only when the return key is pressed.
                    entry.Text = text;
                    ((IEntryController)entry).SendCompleted();
                    return true;
                case SearchBar search:
                    // The search button press is sent right away, where on a phone the search runs
                    // only when the user presses the key.
                    search.Text = text;
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return true;
                case Editor editor:
                    editor.Text = text;
                    return true;
                case Picker picker when picker.Items.Contains(text):
                    picker.SelectedIndex = picker.Items.IndexOf(text);
                    return true;
                case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    date.Date = day;
                    return true;
                case TimePicker time when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var at):
                    PickTime(time, at);
                    return true;
                case Slider slider when number:
                    slider.Value = value;
                    return true;
                case Stepper stepper when number:
                    stepper.Value = value;
                    return true;
                case Switch toggle:
                    toggle.IsToggled = text == "on" || text == "true";
                    return true;
                case CheckBox check:
                    check.IsChecked = text == "on" || text == "true";
                    return true;
                case WebView page:
                    // The page's answer through its JavaScript bridge: InvokeAction(message), or the view's Command.
                    var invoke = page.GetType().GetMethod("InvokeAction", new[] { typeof(string) });
                    if (invoke != null)
                        invoke.Invoke(page, new object[] { text });
                    else if (page.GetType().GetProperty("Command")?.GetValue(page) is ICommand command)
                        command.Execute(text);
                    else
                    {
                        _out.WriteLine($"the page in '{key}' sends no messages");
                        return false;
                    }
                    return true;
                default:
                    _out.WriteLine($"can't type '{text}' into {target.GetType().Name} '{key}'");
                    return false;
            }
        }
    }
}
