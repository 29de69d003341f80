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
    public const int FramesPerSecond = 60;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private double last;

    public bool Quit { get; private set; }

    public GameHost(string api, string dataFolder)
    {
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
        double end = clock.Elapsed.TotalSeconds + seconds;
        do
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            double sleep = last + 1.0 / FramesPerSecond - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        } while (clock.Elapsed.TotalSeconds < end);
    }

    /// <summary>Carries out one typed command and returns what it prints.</summary>
    public string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string name = words.Length > 1 ? words[1] : "";
        string rest = words.Length > 2 ? words[2] : "";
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
                // By object name, or else by the text on the button.
                var button = Named<Button>(all) ?? Engine.Objects.Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null && Label(b) == all);
                if (button == null) return $"no button {all}\n";
                if (!button.interactable) return $"button {all} is not interactable\n";
                button.onClick.Invoke();
                return "";
            case "choose":
                var dropdown = Named<TMP_Dropdown>(name);
                if (dropdown == null || !int.TryParse(rest, out int index)) return $"no dropdown {name}, or no index\n";
                dropdown.value = index;
                return "";
            case "key":
                if (!Enum.TryParse(name, out KeyCode key)) return $"no key {name}\n";
                if (rest != "up") Input.SetKey(key, true);
                if (rest == "tap") RunFor(0);
                if (rest != "down") Input.SetKey(key, false);
                return "";
            case "press":
                var target = GameObject.Find(name);
                if (target == null) return $"no object {name}\n";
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

    private static T Named<T>(string name) where T : Component =>
        Engine.Objects.Where(g => g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    private static string Label(Component control) => control.GetComponentInChildren<TMP_Text>()?.text ?? "";

    private static string Show()
    {
        var text = new StringBuilder($"scene {SceneManager.GetActiveScene().name}\n");
        foreach (var go in Engine.Objects)
        {
            if (go.GetComponent<Button>() is Button button) text.Append($"button {go.name}: {Label(button)}{(button.interactable ? "" : " (not interactable)")}\n");
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField field) text.Append($"input {go.name}: {field.text}\n");
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) text.Append($"dropdown {go.name}: {Label(dropdown)}\n");
            else if (go.GetComponent<TMP_Text>() is TMP_Text label && !InControl(go)) text.Append($"text {go.name}{ColorName(label.color)}: {label.text}\n");
        }
        return text.ToString();
    }

    private static bool InControl(GameObject go)
    {
        for (var t = go.transform.parent; t != null; t = t.parent)
            if (t.GetComponent<Selectable>() != null) return true;
        return false;
    }

    private static string ColorName(Color color) =>
        color == Color.red ? " (red)" : color == Color.green ? " (green)" : color == Color.yellow ? " (yellow)"
        : color == Color.blue ? " (blue)" : color == Color.black ? " (black)" : "";
}
