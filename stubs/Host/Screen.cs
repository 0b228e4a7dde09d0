// Stands in for the phone's screen and the user's finger: Run performs one command and returns what the screen shows.
using System.Reflection;
using System.Text;
using Telerik.Maui.Controls;

namespace TelviRia.Host;

public sealed partial class Phone
{
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
    readonly Dictionary<(object list, object item), View> _rows = [];

    // Commands: show | click TEXT | tap N | longpress N | type TEXT into NAME|PLACEHOLDER|N | back | gps LAT LON [COURSE [SPEED]]
    // | offline | online | photo PATH | wait SECONDS | deny-permission | grant-permission | cancel-signin
    public string Run(string command)
    {
        var parts = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "show";
        var rest = parts.Length > 1 ? parts[1].Trim() : "";
        Settle();
        if (verb == "wait") Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
        else Ui.Invoke(() =>
        {
            try { Do(verb, rest); }
            catch (Exception e) { Log(e is InvalidOperationException or FormatException or IndexOutOfRangeException ? "! " + e.Message : "CRASH " + e); }
            return 0;
        });
        Settle();
        return Show();
    }

    // The screen as it is now, without waiting for the app to settle.
    public string Show() => Ui.Invoke(Render);

    void Do(string verb, string rest)
    {
        switch (verb)
        {
            case "show": break;
            case "click": Press(Find(rest) ?? throw new InvalidOperationException($"nothing to click named \"{rest}\""), false); break;
            // Row numbers count item rows only, not group headers, across every list the finger
            // can reach, in drawing order. Rows for all items are built at once, without the
            // recycling a CollectionView does on a device.
            case "tap" or "longpress": Press(Row(int.Parse(rest)), verb == "longpress"); break;
            case "type": TypeInto(rest); break;
            case "back": Back(); break;
            case "gps":
                var ll = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Gps.Fix(ll[0], ll[1], ll.Length > 2 ? ll[2] : null, ll.Length > 3 ? ll[3] : null);
                break;
            case "offline" or "online": Device.SetOnline(verb == "online"); break;
            case "photo": Device.Photos.Enqueue(Path.GetFullPath(rest)); break;
            case "deny-permission" or "grant-permission": Options.DenyPermissions = verb == "deny-permission"; break;
            case "cancel-signin": SignIn.CancelNext = true; break;
            default: throw new InvalidOperationException("unknown command: " + verb);
        }
    }

    Shell? ShellPage => Window.Page as Shell;
    View? TitleBar(Page page) => ShellPage is { } s && Shell.GetNavBarIsVisible(page) ? Shell.GetTitleView(page) ?? Shell.GetTitleView(s) : null;
    Page? Modal => Window.Navigation.ModalStack.LastOrDefault();
    Page? Current => ShellPage is not { } s ? Window.Page : s.CurrentItem?.CurrentItem is not { } section ? null
        : section.Stack.Count > 1 ? section.Stack[^1] : (section.CurrentItem as IShellContentController)?.Page;

    // After each navigation Shell's current content is realised, as the platform's shell renderer would.
    bool Present()
    {
        if (ShellPage?.CurrentItem?.CurrentItem?.CurrentItem is not IShellContentController { Page: null } content) return false;
        content.GetOrCreateContent();
        return true;
    }

    void Back()
    {
        if (Modal is { } modal)
        {
            if (!modal.SendBackButtonPressed()) _ = Window.Navigation.PopModalAsync();
        }
        else if (Window.Page?.SendBackButtonPressed() != true) Log("back: the app would close");
    }

    // --- the screen ---

    string Render()
    {
        Present();
        var sb = new StringBuilder();
        if (Current is { } page)
        {
            sb.AppendLine($"== {page.GetType().Name} \"{page.Title}\"");
            if (TitleBar(page) is { } titleView)
                sb.AppendLine("title: " + string.Join(" | ", Texts(titleView)));
            if (page.ToolbarItems.Count > 0)
                sb.AppendLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{ItemText(t)}]" + (t.IsEnabled ? "" : " (disabled)"))));
            Draw(sb, page, "");
        }
        foreach (var modal in Window.Navigation.ModalStack)
        {
            sb.AppendLine($"== modal {modal.GetType().Name}");
            Draw(sb, modal, "  ");
        }
        lock (_log) { foreach (var line in _log) sb.AppendLine("> " + line); _log.Clear(); }
        return sb.ToString().TrimEnd();
    }

    static string ItemText(ToolbarItem t) => t.Text is { Length: > 0 } text ? text
        : t.IconImageSource switch { FileImageSource f => f.File, FontImageSource f => Glyphs(f.Glyph)!, _ => "?" };

    void Draw(StringBuilder sb, Element e, string indent)
    {
        if (Visit(e) is not { } children) return;
        if (Line(e) is { Length: > 0 } line) sb.AppendLine(indent + line);
        if (e is RadPopup) sb.AppendLine(indent + "sheet:");
        if (e is ItemsView list)
        {
            sb.AppendLine(indent + "list:");
            var numbers = Rows().Where(r => r.list == list).ToDictionary(r => r.row, r => r.n);
            foreach (var (item, row) in ListRows(list))
                sb.AppendLine($"{indent}  {(item == null ? "#" : numbers.TryGetValue(row, out var n) ? n + "." : "-")} {string.Join(" | ", Texts(row))}");
        }
        foreach (var child in children) Draw(sb, child, e is RadPopup ? indent + "  " : indent);
    }

    static string? Line(Element e) => e switch
    {
        Label l => Glyphs(l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text)?.Trim(),
        Button b => $"[{Glyphs(b.Text)}]" + (Enabled(b) ? "" : " (disabled)"),
        InputView i => $"entry \"{i.Text}\"" + (string.IsNullOrEmpty(i.Placeholder) ? "" : $" ({i.Placeholder})"),
        Switch s => s.IsToggled ? "(on)" : "(off)",
        Picker p => $"picker {p.Title}: {p.SelectedItem}",
        ActivityIndicator { IsRunning: true } => "(busy)",
        RadComboBox c => $"combo: {c.Text}",
        RadDateTimePicker d => $"date: {d.Date:yyyy-MM-dd HH:mm}",
        _ => null,
    };

    List<string> Texts(Element e) => All([e]).Select(Line).OfType<string>().Where(t => t.Length > 0).ToList();

    static string Shown(RadComboBox c, object item) => (c.DisplayMemberPath == null ? item : item.GetType().GetProperty(c.DisplayMemberPath)?.GetValue(item))?.ToString() ?? "";

    // Icon-font glyphs (private use area) are shown by their code.
    static string? Glyphs(string? text) => text == null ? null : string.Concat(text.Select(c => c is >= '\uE000' and <= '\uF8FF' ? $"<{(int)c:X4}>" : c.ToString()));

    // The visible children of an element (null if it is not shown); gives it a handler on the way, as a platform would.
    // A hidden element gives its handler up, so nothing off screen keeps animating.
    Element[]? Visit(Element e)
    {
        if (e is VisualElement { IsVisible: false } hidden)
        {
            if (hidden.Handler != null) hidden.Handler = null;
            return null;
        }
        if (e is VisualElement v && v.Handler == null) v.Handler = new Handler(Window.Handler!.MauiContext!);
        return e is ItemsView ? [] : ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToArray();
    }

    // --- lists: each row realised from the list's ItemTemplate with its item as BindingContext ---

    IEnumerable<(ItemsView list, View row, int n)> Rows()
    {
        var n = 0;
        foreach (var list in All(Layer()).OfType<ItemsView>())
            foreach (var (item, row) in ListRows(list))
                if (item != null) yield return (list, row, ++n);
    }

    // A list's rows: its items (a carousel only its current one), or for a grouped list each group's header
    // (item null) followed by the group's items.
    IEnumerable<(object? item, View row)> ListRows(ItemsView list)
    {
        var source = list.ItemsSource?.Cast<object>() ?? [];
        if (list is GroupableItemsView { IsGrouped: true } grouped)
            foreach (var group in source)
            {
                if (grouped.GroupHeaderTemplate != null) yield return (null, RowView(list, group, grouped.GroupHeaderTemplate));
                foreach (var item in (System.Collections.IEnumerable)group) yield return (item, RowView(list, item, list.ItemTemplate));
            }
        else
            foreach (var item in list is CarouselView c ? source.Skip(c.Position).Take(1) : source)
                yield return (item, RowView(list, item, list.ItemTemplate));
    }

    View RowView(ItemsView list, object item, DataTemplate? template)
    {
        // Rows are cached per list and item for the life of the phone and are never recycled or
        // released, unlike a device's CollectionView, so a row keeps its state between screens.
        if (_rows.TryGetValue((list, item), out var row)) return row;
        row = (template is DataTemplateSelector s ? s.SelectTemplate(item, list) : template)?.CreateContent() as View ?? new Label { Text = item.ToString() };
        // The item becomes the row's context before the row joins the list, unless the row binds its own from it.
        if (row.IsSet(BindableObject.BindingContextProperty))
        {
            row.Parent = list;
            BindableObject.SetInheritedBindingContext(row, item);
        }
        else
        {
            row.BindingContext = item;
            row.Parent = list;
        }
        return _rows[(list, item)] = row;
    }

    View Row(int n) => Rows().FirstOrDefault(r => r.n == n).row ?? throw new InvalidOperationException($"no row {n}");

    // --- finding and pressing ---

    // What the finger can reach: the top modal page, else an open sheet, else the page with its toolbar and title bar.
    Element[] Layer()
    {
        if (Modal is { } modal) return [modal];
        if (Current is not { } page) return [];
        var sheets = All([page]).OfType<RadPopup>().ToArray<Element>();
        return sheets.Length > 0 ? sheets : TitleBar(page) is { } bar ? [page, bar] : [page];
    }

    IEnumerable<Element> All(IEnumerable<Element> roots)
    {
        foreach (var root in roots)
        {
            if (Visit(root) is not { } children) continue;
            yield return root;
            foreach (var e in All(children)) yield return e;
            if (root is ItemsView list)
                foreach (var e in All(ListRows(list).Select(r => r.row))) yield return e;
        }
    }

    static bool Pressable(Element e) => e is IButton or Switch
        || e is View v && (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || v.Behaviors.Any(LongPressable));

    static bool LongPressable(Behavior b) => b.GetType().GetMethod("LongPress", System.Type.EmptyTypes) != null;

    Element? Find(string text)
    {
        var candidates = All(Layer()).Where(Pressable).Select(e => (e, text: string.Join(" ", Texts(e is Switch ? e.Parent : e))))
            .Concat((Layer().Contains(Current) ? Current!.ToolbarItems : []).Select(t => (e: (Element)t, text: ItemText(t))))
            .ToList();
        return candidates.Where(c => c.text.Equals(text, StringComparison.OrdinalIgnoreCase))
            .Concat(candidates.Where(c => c.text.Contains(text, StringComparison.OrdinalIgnoreCase)).OrderBy(c => c.text.Length)
                .ThenByDescending(c => Depth(c.e)))
            .Select(c => c.e).FirstOrDefault();
    }

    // Of two matches alike, the finger lands on the one drawn on top (a button inside a tappable row).
    static int Depth(Element e) => e.Parent is { } parent ? 1 + Depth(parent) : 0;

    static bool Enabled(Element e) => e is not VisualElement v || (v.IsEnabled && (v.Parent == null || Enabled(v.Parent)));

    void Press(Element e, bool longPress)
    {
        if (!Enabled(e)) { Log("not enabled"); return; }
        var target = All([e]).FirstOrDefault(Pressable) ?? e;
        if (longPress)
        {
            if (All([e]).OfType<View>().SelectMany(v => v.Behaviors).FirstOrDefault(LongPressable) is { } behavior)
                behavior.GetType().GetMethod("LongPress", System.Type.EmptyTypes)!.Invoke(behavior, null);
            else Log("nothing happens");
            return;
        }
        switch (target)
        {
            case ToolbarItem t: ((IMenuItemController)t).Activate(); break;
            case IButton b: b.Pressed(); b.Released(); b.Clicked(); break;
            case Switch s: s.IsToggled = !s.IsToggled; break;
            case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap:
                // The tap is sent with no position function, so a handler asking the tap's
                // position gets null, unlike a tap on a device.
                SendTapped.Invoke(tap, [view, null]);
                break;
            default:
                if (_rows.FirstOrDefault(r => r.Value == e).Key is { list: SelectableItemsView { SelectionMode: not SelectionMode.None } list, item: var item })
                    list.SelectedItem = item;
                else Log("nothing happens");
                break;
        }
    }

    // type TEXT into TARGET: TARGET is an x:Name, a placeholder, or N for the Nth entry on screen.
    void TypeInto(string rest)
    {
        var at = rest.LastIndexOf(" into ", StringComparison.OrdinalIgnoreCase);
        if (at < 0) throw new InvalidOperationException("type TEXT into NAME|PLACEHOLDER|N");
        var (text, target) = (rest[..at], rest[(at + 6)..].Trim());
        var inputs = All(Layer()).Where(e => e is InputView or Picker or RadComboBox or RadDateTimePicker).ToList();
        var named = (Modal ?? Current) is { } page ? Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(page)?.FindByName(target) as Element : null;
        var field = int.TryParse(target, out var n) ? inputs.ElementAtOrDefault(n - 1)
            : inputs.FirstOrDefault(i => i == named || i is InputView iv && string.Equals(iv.Placeholder, target, StringComparison.OrdinalIgnoreCase) || i.AutomationId == target);
        switch (field)
        {
            case null: throw new InvalidOperationException($"no entry \"{target}\"");
            case InputView i: i.Focus(); i.Text = text; i.Unfocus(); break;
            case Picker p: p.SelectedIndex = p.Items.IndexOf(p.Items.First(x => x.Equals(text, StringComparison.OrdinalIgnoreCase))); break;
            case RadDateTimePicker d: d.Date = DateTime.Parse(text); break;
            case RadComboBox c: c.SelectedItem = c.ItemsSource!.Cast<object>().First(x => Shown(c, x).Equals(text, StringComparison.OrdinalIgnoreCase)); break;
        }
    }
}
