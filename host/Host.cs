// The Unity player's part: registers the scenes and prefabs, calls the [RuntimeInitializeOnLoadMethod] methods,
// loads "Title" and runs frames; then plays the commands (show, tap, touch, release, type, slide, wait, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    public const float FrameTime = 1f / 30f;
    // After a command the game has answered once the screen stayed the same and no animation played for 0.8 s;
    // at most 60 s of game time are run.
    const int QuietFrames = 24;
    const int MaxFrames = 60 * 30;
    const int TouchFrames = 3;

    static bool registered;
    static Vector2 finger;

    // Starts the game at the Title (again, if it runs already).
    public static void Start()
    {
        if (!registered)
        {
            registered = true;
            Prefabs.Register();
            Scenes.Register();
            Engine.CallRuntimeInitializeMethods(typeof(GameInitializer).Assembly);
        }
        Input.SetTouch(false, finger);
        SceneManager.LoadScene("Title");
        Settle();
    }

    // One command; returns what it prints.
    public static string Run(string command)
    {
        string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "show":
                return Show();
            case "quit":
                return "";
            case "tap":
            case "touch":
                Button button = FindButton(argument);
                if (button == null) return "No button \"" + argument + "\" on the screen.\n";
                if (words[0] == "tap")
                {
                    Script(button.onClick.Invoke);
                    break;
                }
                // The middle of the rectangle that PressedButtonManager makes of the button.
                var rect = (RectTransform)button.transform;
                Vector3 scale = rect.root.localScale;
                finger = (Vector2)rect.position + new Vector2(rect.sizeDelta.x * scale.x, rect.sizeDelta.y * scale.y) / 2f;
                Input.SetTouch(true, finger);
                // The finger stays down: only a moment passes, so that `release` makes a short touch (one step)
                // and `wait` before it a long one.
                for (int i = 0; i < TouchFrames; i++) Engine.RunFrame(FrameTime);
                return "";
            case "release":
                Input.SetTouch(false, finger);
                break;
            case "type":
                string[] nameAndText = argument.Split(' ', 2);
                InputField field = Find<InputField>(nameAndText[0]);
                if (field == null) return "No input field \"" + nameAndText[0] + "\" on the screen.\n";
                field.text = nameAndText.Length > 1 ? nameAndText[1] : "";
                break;
            case "slide":
                string[] nameAndValue = argument.Split(' ', 2);
                Slider slider = Find<Slider>(nameAndValue[0]);
                if (slider == null) return "No slider \"" + nameAndValue[0] + "\" on the screen.\n";
                if (nameAndValue.Length < 2 || !float.TryParse(nameAndValue[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return "slide <slider> <value>\n";
                Script(() => slider.value = value);
                break;
            case "wait":
                if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "wait <seconds>\n";
                for (int i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++) Engine.RunFrame(FrameTime);
                break;
            default:
                return "Unknown command \"" + words[0] + "\" (show, tap, touch, release, type, slide, wait, quit).\n";
        }
        Settle();
        return "";
    }

    // What is on screen: every active Text, the buttons as [label], input fields as {name: text},
    // sliders as <name: value>, the dungeon's mini map, and the ad banners (one line each).
    public static string Show()
    {
        var screen = new StringBuilder("== " + SceneManager.GetActiveScene().name + " ==");
        AudioSource bgm = GlobalData.SoundManager.GetComponents<AudioSource>()[0];
        if (bgm.isPlaying) screen.Append(" BGM " + bgm.clip.name);
        screen.AppendLine();
        foreach (GameObject root in Engine.RootObjects()) Describe(root.transform, screen);
        if (Scenes.MiniMap != null && Scenes.MiniMap.gameObject.activeInHierarchy) DrawMap(screen);
        foreach (BannerView banner in BannerView.OnScreen) screen.AppendLine(banner.ToString());
        return screen.ToString();
    }

    static void Describe(Transform transform, StringBuilder screen)
    {
        GameObject go = transform.gameObject;
        if (!go.activeSelf || go.GetComponent<Fader>() != null && !Fading(go.GetComponent<Animator>())) return;
        if (go.GetComponent<Button>() != null)
        {
            screen.AppendLine("[" + Label(go.GetComponent<Button>()) + "]");
            return;
        }
        if (go.GetComponent<Text>() != null && go.GetComponent<Text>().text != "") screen.AppendLine(Shown(go.GetComponent<Text>()));
        if (go.GetComponent<InputField>() != null) screen.AppendLine("{" + go.name + ": " + go.GetComponent<InputField>().text + "}");
        if (go.GetComponent<Slider>() != null) screen.AppendLine("<" + go.name + ": " + go.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture) + ">");
        foreach (Transform child in transform) Describe(child, screen);
    }

    // A fade area is seen only while it fades: its idle state and the end of FadeIn are transparent.
    static bool Fading(Animator animator)
    {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        return state.fullPathHash == Animator.StringToHash("Base Layer.FadeOut")
            || state.fullPathHash == Animator.StringToHash("Base Layer.FadeIn") && state.normalizedTime < 1f;
    }

    // The button's active texts, else its name.
    static string Label(Button button)
    {
        string[] texts = Texts(button);
        return texts.Length > 0 ? string.Join(" / ", texts) : button.name;
    }

    static string[] Texts(Button button) => button.GetComponentsInChildren<Text>(false)
        .Select(text => Shown(text).Replace("\n", " ")).Where(text => text != "").ToArray();

    // A text as it is drawn: rich text tags are not shown.
    static string Shown(Text text) => Regex.Replace(text.text, "</?(color|b|i|size)(=[^>]*)?>", "");

    // The topmost (last drawn) active button with that name, label or label text.
    static Button FindButton(string name) => Object.FindObjectsOfType<Button>()
        .LastOrDefault(button => button.name == name || Label(button) == name || Texts(button).Contains(name));

    static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().LastOrDefault(component => component.name == name);

    // One character per map cell, from the texture's colours: @ you, > stairs or goal, ! item, ? changed item,
    // ^ trap, E enemy, . seen ground, blank unseen (rows and columns that are all blank are left out).
    static void DrawMap(StringBuilder screen)
    {
        Texture2D texture = Scenes.MiniMap.material.mainTexture;
        DungeonManager manager = Object.FindObjectsOfType<DungeonManager>().FirstOrDefault();
        if (texture == null || manager == null) return;
        // White is both the player and the stairs: the map tells which.
        var map = (DungeonMap)Ui.Field(typeof(DungeonManager), "dungeonMap").GetValue(manager);
        Vector2 at = ((Player)Ui.Field(typeof(DungeonManager), "player").GetValue(manager)).GetPosition();
        Color[] pixels = texture.GetPixels();
        var rows = new List<string>();
        for (int y = 0; y < texture.height; y++)
        {
            var row = new StringBuilder();
            for (int x = 0; x < texture.width; x++)
            {
                Color c = pixels[y * texture.width + x];
                bool stairs = map.GetOrnamentType(x, y) == Const.OrnamentType.DownStairs || map.GetOrnamentType(x, y) == Const.OrnamentType.Goal;
                row.Append(c.a == 0f ? ' '
                    : c == Color.white ? (stairs && new Vector2(x, y) != at ? '>' : '@')
                    : c == Color.red ? 'E'
                    : c == new Color(0, 1, 0, 1) ? '!'
                    : c == new Color(1f, 0.7f, 0.7f, 1f) ? '?'
                    : c == new Color(0.5f, 0.5f, 0.5f, 1f) ? '^'
                    : '.');
            }
            if (row.ToString().Trim() != "" || rows.Count > 0) rows.Add(row.ToString().TrimEnd());
        }
        while (rows.Count > 0 && rows[rows.Count - 1] == "") rows.RemoveAt(rows.Count - 1);
        int margin = rows.Where(row => row != "").Select(row => row.Length - row.TrimStart().Length).DefaultIfEmpty(0).Min();
        foreach (string row in rows) screen.AppendLine(row.Length > margin ? row.Substring(margin) : "");
    }

    // Frames until the game has answered.
    static void Settle()
    {
        string last = null;
        for (int frame = 0, quiet = 0; frame < MaxFrames && quiet < QuietFrames; frame++)
        {
            Engine.RunFrame(FrameTime);
            string screen = Show();
            quiet = screen == last && Object.FindObjectsOfType<Animator>().All(Settled) ? quiet + 1 : 0;
            last = screen;
        }
    }

    static bool Settled(Animator animator) => !animator.enabled || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;

    // A listener's exception is logged and the game goes on, as in Unity.
    static void Script(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }
}
