// The start: plays the Unity player's part. It points the game at the backend and the data
// folder, registers the scene builders, runs frames in real time and carries out typed commands.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class GameHost
{
    /// <summary>
    /// Target rate. RunFor sleeps for whatever is left of each 1/60 s slot, so frames run no faster
    /// than this, but a slow frame is not made up.
    /// </summary>
    public const int FramesPerSecond = 60;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock reading, in seconds, at the start of the previous frame. It starts at 0, so the first
    /// frame's delta is the whole time since the host was built, which the 0.1 s cap in RunFor
    /// clips.
    /// </summary>
    private double last;

    /// <summary>
    /// Set only by the quit command; nothing in this class reads it.
    /// </summary>
    public bool Quit { get; private set; }

    /// <summary>
    /// The data folder is made absolute and created before anything else runs. Engine.Reset comes
    /// before Scenes.Register, and the Init scene is loaded last, once the builders are registered.
    /// </summary>
    public GameHost(string api, string dataFolder)
    {
        // Both base URLs take the same api value.
        APIs.Base_Url_Product = api;
        APIs.Base_Url = api;
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(Application.persistentDataPath);
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(SceneList.Init);
    }

    /// <summary>Runs frames in real time, about sixty a second.</summary>
    public void RunFor(double seconds)
    {
        // RunFor(0) still runs exactly one frame: end equals the current time, and the do-while
        // body runs before the test. "wait 0.5" runs about 30 frames.
        double end = clock.Elapsed.TotalSeconds + seconds;
        do
        {
            double now = clock.Elapsed.TotalSeconds;
            // The delta handed to the frame is capped at 0.1 s. After a 2 s pause between
            // commands, the next frame advances by 0.1 s and not 2 s.
            Engine.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            // Sleeps what remains of this frame's 1/60 s slot, counted from its start. If the
            // frame took 5 ms, about 11.7 ms are slept; a frame longer than the slot gives a
            // negative value and no sleep.
            double sleep = last + 1.0 / FramesPerSecond - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        } while (clock.Elapsed.TotalSeconds < end);
    }

    /// <summary>Carries out one typed command and returns what it prints.</summary>
    public string Execute(string line)
    {
        // At most three words: the command, a name and the rest, which keeps its inner spaces. So
        // "type chatInput hello there" sets chatInput to "hello there". A blank line prints
        // nothing.
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string name = words.Length > 1 ? words[1] : "";
        string rest = words.Length > 2 ? words[2] : "";
        // Everything after the command word, for commands whose single argument may hold spaces,
        // such as a button label or the axis name "Mouse X".
        string all = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "show": return Show();
            case "type":
                var field = Named<TMP_InputField>(name);
                if (field == null) return $"no input field {name}\n";
                field.text = rest;
                return "";
            case "click":
                // The checks run in this order: found, interactable, not covered by a later
                // full-stretch image. Only then is onClick invoked, directly and with no frame
                // run.
                var button = FindButton(all);
                if (button == null) return $"no button {all}\n";
                if (!button.interactable) return $"button {all} is not interactable\n";
                if (Covered(button)) return $"button {all} is covered\n";
                button.onClick.Invoke();
                return "";
            case "choose":
                var dropdown = Named<TMP_Dropdown>(name);
                if (dropdown == null || !int.TryParse(rest, out int index)) return $"no dropdown {name}, or no index\n";
                dropdown.value = index;
                return "";
            case "key":
                // The third word picks the form. "down" only presses, "up" only releases, and
                // "tap" presses, runs one frame and releases. Any other third word, or none,
                // presses and releases with no frame in between.
                if (!Enum.TryParse(name, out KeyCode key)) return $"no key {name}\n";
                if (rest != "up") Input.SetKey(key, true);
                if (rest == "tap") RunFor(0);
                if (rest != "down") Input.SetKey(key, false);
                return "";
            case "axis":
                // The mouse axes ("Mouse X", "Mouse Y", "Mouse ScrollWheel") hold a value for one frame.
                int cut = all.LastIndexOf(' ');
                // The value is split off at the last space, so "axis Mouse X 0.5" sets "Mouse X"
                // to 0.5. The number is read with the invariant culture, so it needs a decimal
                // point whatever the machine's locale.
                if (cut < 0 || !float.TryParse(all.Substring(cut + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                    return "axis takes a name and a value\n";
                // An axis name that SetAxis rejects is reported as the exception's message instead
                // of being thrown. Otherwise one frame runs, so the one-frame value is seen.
                try { Input.SetAxis(all.Substring(0, cut), value); }
                catch (ArgumentException e) { return e.Message + "\n"; }
                RunFor(0);
                return "";
            case "press":
                var target = GameObject.Find(name);
                if (target == null) return $"no object {name}\n";
                // A bare event with no EventSystem. Every pointer-down handler on the object and
                // its children gets it, one frame runs, then every pointer-up handler gets the
                // same event.
                var pointer = new PointerEventData(null);
                foreach (var handler in target.GetComponentsInChildren<IPointerDownHandler>()) handler.OnPointerDown(pointer);
                RunFor(0);
                foreach (var handler in target.GetComponentsInChildren<IPointerUpHandler>()) handler.OnPointerUp(pointer);
                return "";
            case "wait":
                if (!double.TryParse(name, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds)) return "wait takes seconds\n";
                RunFor(seconds);
                return "";
            case "quit":
                Quit = true;
                return "";
            default:
                return $"unknown command {words[0]}\n";
        }
    }

    /// <summary>
    /// Returns the first object in Engine.Objects order that has this name and carries a T.
    /// Same-named objects without a T are skipped; if none matches, the result is null.
    /// </summary>
    private static T Named<T>(string name) where T : Component =>
        Engine.Objects.Where(g => g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    /// <summary>
    /// A button by object name (a clone's too, without "(Clone)"), or else by the text on it.
    /// "ROW/NAME" takes the one nearest to an object named ROW or holding the text ROW (one row of a
    /// list of like rows); "NAME#N" takes the Nth of those that match, in the order `show` lists them.
    /// </summary>
    private static Button FindButton(string what)
    {
        // A button whose object name is the whole string wins first, so even a name holding "/" or
        // "#" can be clicked directly.
        var exact = Named<Button>(what);
        if (exact != null) return exact;
        int nth = 1;
        var numbered = System.Text.RegularExpressions.Regex.Match(what, @"^(.+)#(\d+)$");
        if (numbered.Success)
        {
            what = numbered.Groups[1].Value;
            // "Buy#2" becomes name "Buy" with nth 2. Without a suffix, nth stays 1, the first
            // match.
            nth = int.Parse(numbered.Groups[2].Value);
        }
        int slash = what.IndexOf('/');
        // With no slash, slash is -1, row is null and the name is the whole string. "Shop/Buy"
        // gives row "Shop" and name "Buy".
        string row = slash < 0 ? null : what.Substring(0, slash), name = what.Substring(slash + 1);
        var buttons = Engine.Objects.Select(g => g.GetComponent<Button>()).Where(b => b != null).ToList();
        var found = buttons.Where(b => b.name == name || b.name == name + "(Clone)").ToList();
        // Button text is tried only when no object name matches, so a name match always beats a
        // label match.
        if (found.Count == 0) found = buttons.Where(b => Label(b) == name).ToList();
        if (row != null)
        {
            // Buttons with no matching ancestor (distance -1) are dropped. Of the rest, only those
            // at the smallest distance are kept, ties included. If none is near, the list is empty
            // and the result is null.
            var near = found.Select(b => (button: b, distance: RowDistance(b.transform, row))).Where(p => p.distance >= 0).ToList();
            found = near.Where(p => p.distance == near.Min(q => q.distance)).Select(p => p.button).ToList();
        }
        // nth counts from 1. A value of 0, or a number past the count, gives null and so the "no
        // button" message.
        return nth >= 1 && nth <= found.Count ? found[nth - 1] : null;
    }

    /// <summary>How many parents up from the button the object named row, or holding the text row, is; -1 if none.</summary>
    private static int RowDistance(Transform button, string row)
    {
        // Counting starts at 0 for the direct parent. The text test searches every descendant of
        // each ancestor, so a row label in a sibling of the button is found at their shared
        // parent.
        int distance = 0;
        for (var t = button.parent; t != null; t = t.parent, distance++)
            if (t.name == row || t.name == row + "(Clone)" || t.GetComponentsInChildren<TMP_Text>().Any(l => l.text == row)) return distance;
        return -1;
    }

    /// <summary>
    /// True when a shown image stretched over the whole box of the button's parent (or of one of its
    /// parents) is drawn after it, so a pointer cannot reach the button.
    /// </summary>
    private static bool Covered(Button button)
    {
        // At each level up, only siblings later in the parent's child order are checked. UI
        // children are drawn in that order, so later ones sit on top; earlier siblings never
        // count.
        for (var t = button.transform; t.parent != null; t = t.parent)
        {
            bool after = false;
            for (int i = 0; i < t.parent.childCount; i++)
            {
                var sibling = t.parent.GetChild(i);
                if (sibling == t) after = true;
                else if (after && sibling.gameObject.activeInHierarchy && sibling is RectTransform box
                    && box.anchorMin == Vector2.zero && box.anchorMax == Vector2.one && sibling.GetComponent<Graphic>() is Graphic g && g.enabled)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Text of the first TMP_Text on the control or under it, or "" when there is none.
    /// </summary>
    private static string Label(Component control) => control.GetComponentInChildren<TMP_Text>()?.text ?? "";

    private static string Show()
    {
        var text = new StringBuilder($"scene {SceneManager.GetActiveScene().name}\n");
        foreach (var go in Engine.Objects)
        {
            // Each object is listed once, under the first kind it carries, in this order: button,
            // input field, dropdown, text. Texts under a control are left out, because the
            // control's own line shows them.
            if (go.GetComponent<Button>() is Button button) text.Append($"button {go.name}: {Label(button)}{(button.interactable ? "" : " (not interactable)")}\n");
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField field) text.Append($"input {go.name}: {field.text}\n");
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) text.Append($"dropdown {go.name}: {Label(dropdown)}\n");
            else if (go.GetComponent<TMP_Text>() is TMP_Text label && !InControl(go)) text.Append($"text {go.name}{ColorName(label.color)}: {label.text}\n");
        }
        if (SceneManager.GetActiveScene().name == SceneList.PlayerMovement && GameManager.Instance != null) text.Append(Match(GameManager.Instance));
        return text.ToString();
    }

    /// <summary>
    /// The match: each player and tower with its client id, team, position and health (a player also when its renderers
    /// are hidden, a tower when its map icon is highlighted), each loot, each shot, mine and bullet, each minimap blip,
    /// and the interact key while it is shown.
    /// </summary>
    private static string Match(GameManager game)
    {
        var text = new StringBuilder();
        // Players are sorted by client id so the order is stable between calls. "invisible" needs
        // every renderer, inactive ones included, to be disabled; a player with no renderers also
        // reads as invisible.
        foreach (var player in game.GetAllPlayerList().Values.Where(p => p != null).OrderBy(p => p.GetPlayerInfo().clientId))
            text.Append($"player {player.GetPlayerInfo().clientId} {player.GetPlayerTeam()} {Place(player.transform)} health {Number(player.GetHealth())}{(player.IsDead() ? " dead" : "")}{(player.GetComponentsInChildren<Renderer>(true).All(r => !r.enabled) ? " invisible" : "")}\n");
        // Private fields are read by reflection through their names. If selectedObj, isCollected
        // or activeBlips were renamed, GetField would return null here, and the GetValue call on
        // it would throw.
        var highlight = typeof(LocationIcon).GetField("selectedObj", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        foreach (var tower in game.GetTowers().Values.Where(t => t != null).OrderBy(t => t.GetClientId()))
            text.Append($"tower {tower.GetClientId()} {tower.GetTowerType()} {tower.GetTeam()} {Place(tower.transform)} health {Number(tower.GetHealth())}{(tower.mapIcon != null && ((GameObject)highlight.GetValue(tower.mapIcon)).activeSelf ? " selected on the map" : "")}\n");
        var collected = typeof(Loot).GetField("isCollected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        foreach (var loot in game.GetLoots().Where(l => l != null))
            text.Append($"loot {loot.GetClientID()} {Place(loot.transform)} value {loot.GetValue()}{((bool)collected.GetValue(loot) ? " collected" : "")}\n");
        foreach (var go in Engine.Objects)
        {
            // Each object lists at most once, as the first of these six components it carries,
            // printed under that component's type name.
            Component shot = new Component[] { go.GetComponent<CrossbowProjectile>(), go.GetComponent<ChakramProjectile>(), go.GetComponent<AbilityChakramProjectile>(),
                go.GetComponent<ArrowRainProjectile>(), go.GetComponent<Landmine>(), go.GetComponent<Bullet>() }.FirstOrDefault(c => c != null);
            if (shot != null) text.Append($"{shot.GetType().Name} {Place(go.transform)}\n");
        }
        var blips = typeof(MinimapManager).GetField("activeBlips", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // Blips whose owner or image is gone are skipped. A colour with no name prints its
        // components, so (0.2, 0.4, 1) reads " (rgb 0.2, 0.4, 1)".
        foreach (var (owner, blip) in (System.Collections.Generic.Dictionary<GameObject, RectTransform>)blips.GetValue(MinimapManager.Instance))
        {
            if (owner == null || blip == null) continue;
            Color color = blip.GetComponent<Image>().color;
            string what = owner.GetComponent<PlayerController>() is PlayerController p ? $"player {p.GetPlayerInfo().clientId}"
                : owner.GetComponent<Loot>() is Loot l ? $"loot {l.GetClientID()}" : owner.name;
            text.Append($"minimap {what}{(ColorName(color) is string name && name != "" ? name : $" (rgb {Number(color.r)}, {Number(color.g)}, {Number(color.b)})")} {Coordinates(blip.anchoredPosition.x, blip.anchoredPosition.y)}\n");
        }
        // The indicator starts hidden in the scene, so this line appears only after something
        // activates it.
        if (AndroidInputSystem.Instance.InteractKeyIndicator.gameObject.activeSelf) text.Append("interact key shown\n");
        return text.ToString();
    }

    // Rounded first, so that a value just below zero reads 0.0 and not -0.0.
    private static string Place(Transform t) => Coordinates(t.position.x, t.position.y, t.position.z);

    /// <summary>
    /// Each value is rounded to one decimal, then 0.0 is added to turn a negative zero into zero.
    /// So -0.04 rounds to -0, becomes 0, and prints "0.0".
    /// </summary>
    private static string Coordinates(params float[] values) =>
        "(" + string.Join(", ", values.Select(v => (Math.Round(v, 1) + 0.0).ToString("F1", System.Globalization.CultureInfo.InvariantCulture))) + ")";

    /// <summary>
    /// Up to two decimals, with trailing zeros dropped: 100 prints "100", 87.5 prints "87.5",
    /// 33.333 prints "33.33".
    /// </summary>
    private static string Number(float value) => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// True when any ancestor is a Selectable, such as a Button or an input field. The object
    /// itself is not checked.
    /// </summary>
    private static bool InControl(GameObject go)
    {
        for (var t = go.transform.parent; t != null; t = t.parent)
            if (t.GetComponent<Selectable>() != null) return true;
        return false;
    }

    /// <summary>
    /// Names only these five Unity colours, with a leading space so the result can follow an object
    /// name. Any other colour, the team colours among them, gives "".
    /// </summary>
    private static string ColorName(Color color) =>
        color == Color.red ? " (red)" : color == Color.green ? " (green)" : color == Color.yellow ? " (yellow)"
        : color == Color.blue ? " (blue)" : color == Color.black ? " (black)" : "";
}
