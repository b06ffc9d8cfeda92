// Stands in for the screen and the mouse of the MAUI platform: prints the current page (title and its view model's
// public values), alerts, action sheets, prompts, popups and file dialogs, and takes their answers from the lines the
// user types (a line answers the oldest open question; with none open it is a command, see Host).
using System.Collections;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;

namespace HeadlessHost;

static class Screen
{
    /// <summary>An open question; Answer takes a typed line and says whether the question is done.</summary>
    sealed record Question(Func<string> Text, Func<string, bool> Answer);

    static readonly List<Question> Questions = [];
    static readonly Lock Gate = new();

    public static void Say(string text)
    {
        lock (Gate) Console.WriteLine(text);
    }

    public static void Error(Exception ex) => Say($"[error] {ex.GetType().Name}: {ex.Message}");

    /// <summary>Only the oldest open question is on the screen; the next one shows when it closes.</summary>
    static void Open(Question question)
    {
        bool first;
        lock (Gate)
        {
            Questions.Add(question);
            first = Questions.Count == 1;
            _asked.TrySetResult();
        }
        if (first) Say(question.Text());
    }

    static void Close(Question question)
    {
        Question? next = null;
        lock (Gate)
        {
            if (Questions.IndexOf(question) == 0 && Questions.Count > 1) next = Questions[1];
            Questions.Remove(question);
        }
        if (next is not null) Say(next.Text());
    }

    /// <summary>Gives the line to the oldest open question; false when none is open.</summary>
    public static bool TryAnswer(string line)
    {
        Question? question;
        lock (Gate) question = Questions.FirstOrDefault();
        if (question is null) return false;
        if (question.Answer(line)) Close(question);
        else if (IsOpen(question)) Say(question.Text());
        return true;
    }

    static TaskCompletionSource _asked = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Completes once a question is open.</summary>
    public static Task Asked()
    {
        lock (Gate)
        {
            if (Questions.Count > 0) return Task.CompletedTask;
            if (_asked.Task.IsCompleted) _asked = new(TaskCreationOptions.RunContinuationsAsynchronously);
            return _asked.Task;
        }
    }

    static bool IsOpen(Question question)
    {
        lock (Gate) return Questions.Contains(question);
    }

    /// <summary>Asks until an answer passes the check.</summary>
    public static Task<string> Ask(string text, Func<string, bool> valid)
    {
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        Open(new Question(() => text, line => valid(line) && answer.TrySetResult(line)));
        return answer.Task;
    }

    /// <summary>Offers the buttons by number; the answer is the chosen button's text (its number or its text typed).</summary>
    static async Task<string> Choose(string text, IEnumerable<string?> offered)
    {
        var buttons = offered.OfType<string>().ToArray();
        int Index(string line) => int.TryParse(line, out var n) && n >= 1 && n <= buttons.Length ? n - 1
            : Array.FindIndex(buttons, b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase));
        var line = await Ask($"{text}\n  {string.Join("  ", buttons.Select((b, i) => $"{i + 1}) {b}"))}", l => Index(l) >= 0);
        Say($"  -> {buttons[Index(line)]}");
        return buttons[Index(line)];
    }

    /// <summary>True for the accept button; an alert with only a cancel button answers false.</summary>
    public static async Task<bool> Alert(AlertArguments a)
        => await Choose($"[alert] {a.Title}\n  {a.Message}", [a.Accept, a.Cancel]) is var chosen && a.Accept is not null && chosen == a.Accept;

    public static Task<string> ActionSheet(ActionSheetArguments a)
        => Choose($"[action sheet] {a.Title}", [.. a.Buttons, a.Destruction, a.Cancel]);

    /// <summary>The typed text is the answer (OK); a lone "!" is Cancel, which answers null.</summary>
    public static async Task<string> Prompt(PromptArguments a)
    {
        var limit = a.MaxLength > 0 ? $", at most {a.MaxLength} characters" : "";
        var line = await Ask($"[prompt] {a.Title}\n  {a.Message?.Trim()}\n  type the text for {a.Accept}{limit}; ! = {a.Cancel}",
            l => l == "!" || a.MaxLength <= 0 || l.Length <= a.MaxLength);
        return line == "!" ? null! : line;
    }

    #region Popups

    /// <summary>
    /// A popup is a modal page: while it is open, a line "n" presses, ticks or taps its control n and "n text"
    /// types into its entry n; it closes when the app closes it.
    /// </summary>
    public static void ShowPopup(Page popup, UiThread ui)
    {
        var question = new Question(() => ui.Run(() => DescribePopup(popup)), line =>
        {
            var parts = line.Split(' ', 2);
            ui.Run(() =>
            {
                if (int.TryParse(parts[0], out var n) && Controls(popup).ElementAtOrDefault(n - 1) is { } control)
                    Use(control, parts.Length > 1 ? parts[1] : null);
                else Say("  (no such control)");
            });
            return false;
        });
        EventHandler<ModalPoppedEventArgs>? popped = null;
        popped = (_, e) =>
        {
            if (e.Modal != popup) return;
            Application.Current!.ModalPopped -= popped;
            Close(question);
        };
        Application.Current!.ModalPopped += popped;
        Open(question);
    }

    static IEnumerable<Element> Tree(Element element)
    {
        if (element is VisualElement { IsVisible: false }) yield break;
        yield return element;
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Tree))
            yield return child;
    }

    static bool IsTappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static IEnumerable<Element> Controls(Page popup)
        => Tree(popup).Where(e => e is Button or ImageButton or InputView or CheckBox or Switch || IsTappable(e));

    static string Text(Label label)
        => label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text;

    /// <summary>What a label or an image shows: its text, or its file.</summary>
    static string? Shown(Element e) => e switch { Label l => Text(l), Image { Source: FileImageSource f } => f.File, _ => null };

    static string DescribePopup(Page popup)
    {
        var controls = Controls(popup).ToList();
        var lines = Tree(popup).Select(e =>
        {
            var n = controls.IndexOf(e) + 1;
            var text = e switch
            {
                Button b => $"[{b.Text}]{(b.IsEnabled ? "" : " (disabled)")}",
                ImageButton b => $"[{b.Source}]",
                InputView i => $"[entry: {i.Text}] {i.Placeholder}",
                CheckBox c => c.IsChecked ? "[x]" : "[ ]",
                Switch s => s.IsToggled ? "[on]" : "[off]",
                Label l => Text(l),
                _ => n > 0 ? "[tap]" : null
            };
            return string.IsNullOrWhiteSpace(text) ? null : n > 0 ? $"  {n}) {text}" : $"  {text}";
        });
        return "[popup]\n" + string.Join("\n", lines.Where(l => l is not null));
    }

    /// <summary>
    /// A tap on the page: the control showing <paramref name="text"/>, the first control inside the view with that
    /// title (a file picker's button), or the tappable view that holds it (the live result banner).
    /// </summary>
    public static void Tap(Page page, string text)
    {
        bool Shows(Element e) => new[] { "Text", "Title" }.Any(name =>
            string.Equals(e.GetType().GetProperty(name, typeof(string))?.GetValue(e) as string, text, StringComparison.OrdinalIgnoreCase))
            || string.Equals(Shown(e), text, StringComparison.OrdinalIgnoreCase);
        static IEnumerable<Element> Holders(Element e) { for (var p = e.Parent; p is not null; p = p.Parent) yield return p; }
        var shown = Tree(page).Where(Shows).ToList();
        var control = shown.SelectMany(Tree).FirstOrDefault(e => e is Button or ImageButton or CheckBox or Switch || IsTappable(e))
            ?? shown.SelectMany(Holders).FirstOrDefault(IsTappable);
        if (control is null) Say("  (no such control)");
        else Use(control, null);
    }

    static void Use(Element control, string? text)
    {
        switch (control)
        {
            case InputView input: input.Text = text ?? ""; break;
            case CheckBox box: box.IsChecked = !box.IsChecked; break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case Button { IsEnabled: true } button: button.SendClicked(); break;
            case ImageButton { IsEnabled: true } button: ((IButtonController)button).SendClicked(); break;
            case View view when IsTappable(view):
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                        .Invoke(tap, [view, null]);
                break;
            default: Say("  (disabled)"); break;
        }
    }

    #endregion

    #region Pages

    /// <summary>The page title, its view model's public values, and its commands (* = cannot run now).</summary>
    public static string Describe(Page page)
    {
        var vm = page.BindingContext;
        var lines = new List<string> { $"== {page.Title} ({page.GetType().Name}) ==" };
        // A page without a view model of its own (it inherits the shell's) shows its fixed texts.
        if (vm is null || vm == page.Parent?.BindingContext)
            return string.Join("\n", [.. lines, .. Tree(page).OfType<Label>().Select(l => $"  {Text(l)}"), "  commands:"]);
        var props = vm.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0);
        var commands = new List<string>();
        foreach (var p in props.OrderBy(p => p.Name))
        {
            object? value;
            try { value = p.GetValue(vm); }
            catch (Exception ex) { value = $"({ex.GetBaseException().GetType().Name})"; }
            if (value is ICommand command)
                commands.Add(p.Name.Replace("Command", "") + (command.CanExecute(null) || IsGeneric(command) ? "" : "*"));
            else if (!p.PropertyType.IsInterface || value is IEnumerable)
                lines.Add($"  {p.Name} = {Format(value, 1)}");
        }
        // What the page's template shows beside its content (the live result banner): its texts and images.
        if (page is ContentPage { ControlTemplate: not null } templated)
        {
            var content = templated.Content is { } c ? Tree(c).ToHashSet() : [];
            lines.AddRange(Tree(page).Where(e => !content.Contains(e) && !string.IsNullOrEmpty(Shown(e)))
                .Select(e => e is Image ? $"  [{Shown(e)}]" : $"  {Shown(e)}"));
        }
        lines.Add($"  commands: {string.Join(", ", commands)}");
        return string.Join("\n", lines);
    }

    static bool IsGeneric(ICommand command) => command.GetType().IsGenericType;

    static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
        || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid) || t.Namespace?.StartsWith("Microsoft.Maui") == true;

    /// <summary>Simple values as text; lists item by item; other objects as their public values, one level deep.</summary>
    public static string Format(object? value, int depth) => value switch
    {
        null => "null",
        _ when IsSimple(value.GetType()) => value.ToString() ?? "",
        IEnumerable items when Snapshot(items) is var list => list.All(i => i is null || IsSimple(i.GetType()))
            ? $"[{string.Join(", ", list.Take(64))}]"
            : $"[{list.Count}]" + string.Concat(list.Take(50).Select((item, i) => $"\n{new string(' ', 4 * depth + 2)}{i}: {Format(item, depth + 1)}")),
        _ when depth > 3 => value.ToString() ?? "",
        _ => "{" + string.Join(", ", value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.GetIndexParameters().Length == 0 && (IsSimple(p.PropertyType) || depth < 2))
            .Select(p => $"{p.Name}={TryFormat(p, value, depth + 1)}")) + "}"
    };

    /// <summary>The items of a list, which the app may be changing on another thread: read again until a read completes.</summary>
    static List<object> Snapshot(IEnumerable items)
    {
        while (true)
        {
            try { return items.Cast<object>().ToList(); }
            catch (InvalidOperationException) { }
        }
    }

    static string TryFormat(PropertyInfo p, object owner, int depth)
    {
        try { return Format(p.GetValue(owner), depth); }
        catch (Exception ex) { return $"({ex.GetBaseException().GetType().Name})"; }
    }

    #endregion
}
