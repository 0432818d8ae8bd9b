// Stand-in for Dalamud's ImGui bindings and ImRaii: a renderer that paints nothing. It records each frame as lines
// of text per window (text, widgets with their state, what the draw list writes over them, tooltips) and hands the
// user's input to one widget of the next frame (see StandIn.Renderer).
using System.Globalization;
using System.Numerics;
using System.Text;
using StandIn;

namespace Dalamud.Bindings.ImGui
{
    public enum ImGuiCol { Text, WindowBg, FrameBg, Button, ButtonHovered, ButtonActive, CheckMark }

    public enum ImGuiStyleVar { Alpha, WindowPadding, WindowRounding, FrameRounding, ItemSpacing }

    [Flags] public enum ImGuiTableFlags { None = 0, RowBg = 1, SizingStretchProp = 2, ScrollY = 4 }

    [Flags] public enum ImGuiTableColumnFlags { None = 0, WidthFixed = 1, WidthStretch = 2 }

    public enum ImGuiTableBgTarget { None, RowBg0 }

    [Flags] public enum ImGuiColorEditFlags { None = 0, NoInputs = 1, AlphaBar = 2, AlphaPreviewHalf = 4 }

    public readonly record struct ImTextureID(nint Handle)
    {
        public bool IsNull => Handle == 0;
    }

    public readonly struct ImGuiStylePtr
    {
        public Vector2 WindowPadding => Renderer.Var(ImGuiStyleVar.WindowPadding, new Vector2(8f, 8f));
        public Vector2 ItemSpacing => Renderer.Var(ImGuiStyleVar.ItemSpacing, new Vector2(8f, 4f));
    }

    /// <summary>The draw list keeps only the text it is given, on the item drawn last.</summary>
    public readonly struct ImDrawListPtr
    {
        /// <summary>
        /// AddText only appends its text to the item drawn last, so the text shows in the recorded
        /// frame; the shape and image calls below draw nothing. A real draw list paints each of
        /// them at the given position and colour.
        /// </summary>
        public void AddText(Vector2 pos, uint col, string text) => Renderer.Drawn(text);
        public void AddRectFilled(Vector2 min, Vector2 max, uint col, float rounding = 0f) { }
        public void AddRect(Vector2 min, Vector2 max, uint col, float rounding = 0f, float thickness = 1f) { }
        public void AddImage(ImTextureID texture, Vector2 min, Vector2 max) { }
        public void AddCircleFilled(Vector2 center, float radius, uint col) { }
        public void AddCircle(Vector2 center, float radius, uint col, int segments = 0, float thickness = 1f) { }
    }

    public static class ImGui
    {
        private const float LineHeight = 16f;

        public static void Begin(string name) => Renderer.Begin(name);
        public static void End() => Renderer.End();

        public static void TextUnformatted(string text) => Renderer.Add("text", text);
        public static void TextColored(Vector4 col, string text) => Renderer.Add("text", text);
        public static void TextDisabled(string text) => Renderer.Add("text", text);

        /// <summary>
        /// Returns true only when input aimed through Renderer.Aim clicks this item in the current
        /// frame, not on a mouse click as in ImGui. The size is ignored.
        /// </summary>
        public static bool Button(string label, Vector2 size = default) => Renderer.Add("button", label).Clicked;
        public static bool SmallButton(string label) => Button(label);
        public static bool InvisibleButton(string id, Vector2 size) => Renderer.Add("button", id).Clicked;

        public static bool Checkbox(string label, ref bool v)
        {
            var item = Renderer.Add("checkbox", label);
            var changed = item.Clicked || item.Value != null;
            if (changed) v = item.Value is { } s ? bool.Parse(s) : !v;
            item.Shown = $"[{(v ? "x" : " ")}] {item.Visible}";
            return changed;
        }

        public static bool CollapsingHeader(string label)
        {
            var item = Renderer.Add("header", label);
            var open = Renderer.Toggle(item.Id, item.Clicked);
            item.Shown = $"{(open ? "v" : ">")} {item.Visible}";
            return open;
        }

        public static bool ColorEdit4(string label, ref Vector4 col, ImGuiColorEditFlags flags = ImGuiColorEditFlags.None)
        {
            var item = Renderer.Add("value", label);
            if (item.Value is { } s) col = Renderer.ParseColor(s);
            item.Shown = $"{item.Visible} = {Renderer.Hex(col)}";
            return item.Value != null;
        }

        public static bool DragFloat(string label, ref float v, float speed, float min, float max, string format)
        {
            var item = Renderer.Add("value", label);
            if (item.Value is { } s) v = Math.Clamp(float.Parse(s, CultureInfo.InvariantCulture), min, max);
            item.Shown = $"{item.Visible} = {v.ToString("0.##", CultureInfo.InvariantCulture)}";
            return item.Value != null;
        }

        public static bool DragFloat2(string label, ref Vector2 v, float speed, float min, float max, string format)
        {
            var item = Renderer.Add("value", label);
            if (item.Value is { } s)
            {
                var xy = s.Split(',').Select(p => Math.Clamp(float.Parse(p, CultureInfo.InvariantCulture), min, max)).ToArray();
                v = new Vector2(xy[0], xy[1]);
            }
            item.Shown = $"{item.Visible} = {v.X.ToString(CultureInfo.InvariantCulture)},{v.Y.ToString(CultureInfo.InvariantCulture)}";
            return item.Value != null;
        }

        public static bool InputInt(string label, ref int v, int step = 1, int stepFast = 100)
        {
            var item = Renderer.Add("value", label);
            if (item.Value is { } s) v = int.Parse(s, CultureInfo.InvariantCulture);
            item.Shown = $"{item.Visible} = {v}".TrimStart();
            return item.Value != null;
        }

        /// <summary>
        /// Images and dummies take no space here and show only the text the draw list later writes
        /// over them.
        /// </summary>
        public static void Image(ImTextureID texture, Vector2 size) => Renderer.Add("image", string.Empty);
        public static void Dummy(Vector2 size) => Renderer.Add("dummy", string.Empty);
        public static void Separator() => Renderer.Add("text", "----");
        /// <summary>
        /// Spacing, Indent and Unindent do nothing here, while ImGui moves the cursor down or
        /// sideways.
        /// </summary>
        public static void Spacing() { }
        public static void Indent() { }
        public static void Unindent() { }
        /// <summary>
        /// Both arguments are ignored, and the next item is joined to this line with a single
        /// space.
        /// </summary>
        public static void SameLine(float offsetFromStartX = 0f, float spacing = -1f) => Renderer.SameLine(" ");
        public static void SetNextItemWidth(float width) { }

        public static bool IsItemHovered() => Renderer.Last?.Hovered ?? false;
        public static bool IsItemClicked() => Renderer.Last?.Clicked ?? false;
        public static void SetTooltip(string text) => Renderer.Tooltip(text);

        /// <summary>
        /// The item rectangle is fixed at 32 by 16 from the origin whatever was drawn, where ImGui
        /// returns the last item's screen rectangle.
        /// </summary>
        public static Vector2 GetItemRectMin() => Vector2.Zero;
        public static Vector2 GetItemRectMax() => new(LineHeight * 2f, LineHeight);
        public static ImDrawListPtr GetWindowDrawList() => default;
        public static ImGuiStylePtr GetStyle() => default;

        /// <summary>
        /// Packs red into the low byte as ImGui does, but leaves out ImGui's scaling of alpha by
        /// the pushed Alpha style. For example, (1, 0, 0, 1) gives 0xFF0000FF.
        /// </summary>
        public static uint GetColorU32(Vector4 col)
        {
            static uint C(float f) => (uint)(Math.Clamp(f, 0f, 1f) * 255f + 0.5f);
            return C(col.X) | C(col.Y) << 8 | C(col.Z) << 16 | C(col.W) << 24;
        }

        public static float GetTextLineHeight() => LineHeight;
        public static float GetTextLineHeightWithSpacing() => LineHeight + 4f;
        public static float GetFrameHeight() => LineHeight + 4f;
        public static float GetFrameHeightWithSpacing() => LineHeight + 8f;
        /// <summary>
        /// Text is a fixed 7 units wide per character, and the sizes below are constants. ImGui
        /// measures the font and the current window instead.
        /// </summary>
        public static Vector2 CalcTextSize(string text) => new(7f * text.Length, LineHeight);
        public static Vector2 GetContentRegionAvail() => new(440f, 300f);
        public static float GetWindowWidth() => 460f;
        public static float GetCursorPosX() => 8f;
        public static float GetCursorPosY() => Renderer.CursorY;
        public static void SetCursorPosY(float y) => Renderer.CursorY = y;

        public static void PushStyleColor(ImGuiCol idx, Vector4 col) => Renderer.Colors.Add((idx, col));
        public static Vector4 ColorConvertU32ToFloat4(uint col)
            => new Vector4(col & 0xFF, (col >> 8) & 0xFF, (col >> 16) & 0xFF, col >> 24) / 255f;
        public static void PopStyleColor(int count = 1) => Renderer.Colors.RemoveRange(Renderer.Colors.Count - count, count);
        public static void PushStyleVar(ImGuiStyleVar idx, float val) => Renderer.Vars.Add((idx, val));
        public static void PushStyleVar(ImGuiStyleVar idx, Vector2 val) => Renderer.Vars.Add((idx, val));
        public static void PopStyleVar(int count = 1) => Renderer.Vars.RemoveRange(Renderer.Vars.Count - count, count);

        public static void PushID(string id) => Renderer.Ids.Add(id);
        public static void PopID() => Renderer.Ids.RemoveAt(Renderer.Ids.Count - 1);

        /// <summary>
        /// Column setup and row background colours are ignored, since a table is recorded only as
        /// lines of text.
        /// </summary>
        public static void TableSetupColumn(string label, ImGuiTableColumnFlags flags = ImGuiTableColumnFlags.None, float width = 0f) { }
        public static void TableNextRow() => Renderer.SameLine(null);
        /// <summary>
        /// Always reports the column as visible, where ImGui returns false for a clipped column. It
        /// only puts " | " before every column but the first.
        /// </summary>
        public static bool TableSetColumnIndex(int column)
        {
            Renderer.SameLine(column == 0 ? null : " | ");
            return true;
        }
        public static void TableSetBgColor(ImGuiTableBgTarget target, uint color) { }

        internal static bool IsDisabled => Renderer.Disabled > 0;
    }
}

namespace Dalamud.Interface.Utility.Raii
{
    using Dalamud.Bindings.ImGui;

    public static class ImRaii
    {
        public sealed class EndObject(bool success, Action end) : IDisposable
        {
            private bool ended;
            public bool Success => success;
            public static implicit operator bool(EndObject o) => o.Success;
            public static bool operator !(EndObject o) => !o.Success;

            public void Dispose()
            {
                if (ended) return;
                ended = true;
                end();
            }
        }

        public sealed class Color : IDisposable
        {
            private int count;

            public Color Push(ImGuiCol idx, Vector4 color, bool active = true)
            {
                if (!active) return this;
                ImGui.PushStyleColor(idx, color);
                count++;
                return this;
            }

            public Color Push(ImGuiCol idx, uint color, bool active = true) => Push(idx, ImGui.ColorConvertU32ToFloat4(color), active);

            public void Dispose()
            {
                ImGui.PopStyleColor(count);
                count = 0;
            }
        }

        public sealed class Style : IDisposable
        {
            private int count;

            public Style Push(ImGuiStyleVar idx, float value, bool active = true)
            {
                if (!active) return this;
                ImGui.PushStyleVar(idx, value);
                count++;
                return this;
            }

            public void Dispose()
            {
                ImGui.PopStyleVar(count);
                count = 0;
            }
        }

        public static Color PushColor(ImGuiCol idx, Vector4 color, bool active = true) => new Color().Push(idx, color, active);
        public static Color PushColor(ImGuiCol idx, uint color, bool active = true) => new Color().Push(idx, color, active);
        public static Style PushStyle(ImGuiStyleVar idx, float value, bool active = true) => new Style().Push(idx, value, active);

        public static EndObject PushId(int id) => PushId(id.ToString(CultureInfo.InvariantCulture));

        public static EndObject PushId(string id)
        {
            ImGui.PushID(id);
            return new EndObject(true, ImGui.PopID);
        }

        /// <summary>
        /// Always succeeds and begins no child region, so its items stay in the enclosing window.
        /// </summary>
        public static EndObject Child(string id, Vector2 size = default, bool border = false) => new(true, () => { });
        public static EndObject Table(string id, int columns, ImGuiTableFlags flags = ImGuiTableFlags.None, Vector2 outerSize = default)
            => new(true, () => Renderer.SameLine(null));

        public static EndObject Tooltip()
        {
            var last = Renderer.Last;
            Renderer.InTooltip++;
            return new EndObject(true, () => (Renderer.InTooltip, Renderer.Last) = (Renderer.InTooltip - 1, last));
        }

        /// <summary>
        /// Disabled blocks nest by counting, and items added inside take no aimed click or set. A
        /// false argument pushes nothing.
        /// </summary>
        public static EndObject Disabled(bool disabled = true)
        {
            if (!disabled) return new EndObject(true, () => { });
            Renderer.Disabled++;
            return new EndObject(true, () => Renderer.Disabled--);
        }
    }
}

namespace StandIn
{
    using Dalamud.Bindings.ImGui;

    /// <summary>One item of a recorded frame: a text, a widget, or a dummy the draw list writes over.</summary>
    internal sealed class FrameItem
    {
        public required string Kind { get; init; }
        public required string Label { get; init; }
        /// <summary>The ids pushed around the item joined with '/', then its label.</summary>
        public required string Path { get; init; }
        public required int Occurrence { get; init; }
        public string? Join { get; init; }
        public bool Disabled { get; init; }
        public bool InTooltip { get; init; }
        public List<string> Drawn { get; } = [];
        public bool Clicked { get; set; }
        public bool Hovered { get; set; }
        public string? Value { get; set; }
        public string? Shown { get; set; }

        /// <summary>The label before "##".</summary>
        public string Visible => Label.Split("##")[0];

        /// <summary>ImGui's id: the part from "###" on, else the whole path.</summary>
        public string Id => Label.Contains("###") ? Label[Label.IndexOf("###", StringComparison.Ordinal)..] : Path;

        public bool Answers(string name)
            => name == Label || name == Path || (name.Length > 0 && (name == Visible || Drawn.Contains(name)));

        public string Render()
        {
            var drawn = string.Join(" ", Drawn.Where((t, i) => i == 0 || t != Drawn[i - 1]));
            return Kind switch
            {
                "button" => $"[{string.Join(" ", new[] { Visible, drawn }.Where(s => s.Length > 0))}]"
                    + (Disabled ? " (disabled)" : "")
                    + (Label.StartsWith("##") && Path != Label ? $" @{Path}" : ""),
                "dummy" or "image" => drawn.Length > 0 ? $"({drawn})" : "",
                "text" => drawn.Length > 0 ? $"{Label} {drawn}" : Label,
                _ => Shown ?? Label,
            };
        }
    }

    /// <summary>
    /// The frame recorder behind the ImGui stand-in. <see cref="Aim"/> looks a name up in the last frame (a widget's
    /// label, its id path, or a piece of its visible text) and hands the input to that widget in the next frame.
    /// </summary>
    public static class Renderer
    {
        private sealed record Input(string Window, string Path, int Occurrence, string Kind, string? Value);

        private sealed class Window(string title, string style)
        {
            public string Title => title;
            public string Style => style;
            public List<FrameItem> Items { get; } = [];
        }

        private static readonly List<Window> frame = [];
        private static readonly Dictionary<string, bool> openHeaders = [];
        private static Window? window;
        private static string? nextJoin;
        private static List<Input> pending = [];
        private static List<Input> active = [];

        internal static List<(ImGuiCol Col, Vector4 Value)> Colors { get; } = [];
        internal static List<(ImGuiStyleVar Var, object Value)> Vars { get; } = [];
        internal static List<string> Ids { get; } = [];
        internal static int Disabled { get; set; }
        internal static int InTooltip { get; set; }
        internal static float CursorY { get; set; }
        internal static FrameItem? Last { get; set; }

        /// <summary>The windows of the last frame: title, then one line a row.</summary>
        public static List<(string Title, string Text)> LastFrame { get; private set; } = [];

        public static void NewFrame()
        {
            frame.Clear();
            (active, pending) = (pending, []);
            Colors.Clear();
            Vars.Clear();
            Ids.Clear();
            Disabled = InTooltip = 0;
        }

        public static void EndFrame()
        {
            LastFrame = frame.Select(w => (w.Title, Render(w))).ToList();
            active = [];
        }

        /// <summary>Aims input (click, hover or set) at the first widget of the last frame that answers to the name;
        /// false when there is none. All input aimed before a frame reaches it.</summary>
        public static bool Aim(string kind, string name, string? value = null)
        {
            foreach (var w in frame)
                foreach (var item in w.Items.Where(i => i.Answers(name)))
                {
                    pending.Add(new Input(w.Title, item.Path, item.Occurrence, kind, value));
                    return true;
                }
            return false;
        }

        internal static void Begin(string name)
        {
            var pushedColors = Colors.GroupBy(c => c.Col).Select(g => $"{g.Key}={Hex(g.Last().Value)}");
            var pushedVars = Vars.GroupBy(v => v.Var).Select(g => $"{g.Key}={Format(g.Last().Value)}");
            var style = string.Join(" ", pushedColors.Concat(pushedVars));
            window = new Window(name.Split("##")[0], style);
            frame.Add(window);
            nextJoin = null;
        }

        internal static void End() => window = null;

        internal static void SameLine(string? join) => nextJoin = join;

        internal static FrameItem Add(string kind, string label)
        {
            var w = window ?? throw new InvalidOperationException("ImGui item outside a window");
            var path = string.Join("/", Ids.Append(label));
            var item = new FrameItem
            {
                Kind = kind, Label = label, Path = path,
                Occurrence = w.Items.Count(i => i.Path == path),
                Join = nextJoin, Disabled = Disabled > 0, InTooltip = InTooltip > 0,
            };
            nextJoin = null;
            if (active.Find(i => i.Window == w.Title && i.Path == path && i.Occurrence == item.Occurrence) is { } a)
            {
                active.Remove(a);
                item.Hovered = true;
                item.Clicked = a.Kind == "click" && !item.Disabled;
                item.Value = a.Kind == "set" && !item.Disabled ? a.Value : null;
            }
            w.Items.Add(item);
            Last = item;
            return item;
        }

        internal static void Drawn(string text) => Last?.Drawn.Add(text);

        internal static void Tooltip(string text)
        {
            var last = Last;
            InTooltip++;
            Add("text", text);
            (InTooltip, Last) = (InTooltip - 1, last);
        }

        internal static bool Toggle(string id, bool clicked)
        {
            openHeaders.TryGetValue(id, out var open);
            return openHeaders[id] = open ^ clicked;
        }

        internal static Vector2 Var(ImGuiStyleVar var, Vector2 fallback)
            => Vars.LastOrDefault(v => v.Var == var).Value is Vector2 v ? v : fallback;

        internal static string Hex(Vector4 c)
            => $"{ImGui.GetColorU32(new Vector4(c.W, c.Z, c.Y, c.X)):X8}";

        internal static Vector4 ParseColor(string hex)
        {
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            return new Vector4(v >> 24, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF) / 255f;
        }

        private static string Format(object value) => value switch
        {
            Vector2 v => $"{v.X.ToString(CultureInfo.InvariantCulture)},{v.Y.ToString(CultureInfo.InvariantCulture)}",
            float f => f.ToString("0.##", CultureInfo.InvariantCulture),
            _ => value.ToString() ?? "",
        };

        private static string Render(Window w)
        {
            var sb = new StringBuilder($"== {w.Title}");
            if (w.Style.Length > 0) sb.Append($" {{{w.Style}}}");
            var line = new StringBuilder();
            var tip = new List<string>();
            void Flush()
            {
                if (line.Length > 0) sb.Append('\n').Append(line);
                foreach (var t in tip) sb.Append("\n  ? ").Append(t.Replace("\n", "\n  ? "));
                line.Clear();
                tip.Clear();
            }
            foreach (var item in w.Items)
            {
                var text = item.Render();
                if (item.InTooltip)
                {
                    if (text.Length == 0) continue;
                    if (item.Join != null && tip.Count > 0) tip[^1] += item.Join + text;
                    else tip.Add(text);
                    continue;
                }
                if (item.Join == null || tip.Count > 0) Flush();
                if (text.Length == 0) continue;
                if (line.Length > 0) line.Append(item.Join);
                line.Append(text);
            }
            Flush();
            return sb.ToString();
        }
    }
}
