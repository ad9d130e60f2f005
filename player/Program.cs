// The start: makes the first scene's objects, runs the frame loop and reads the player's actions as typed lines.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    private const float FrameSeconds = 1f / 30f;

    public static void Main()
    {
        SetDefault("GAME_SAVE_DIR", Path.Combine(Directory.GetCurrentDirectory(), "save"));
        SetDefault("PLAYFAB_DATA_DIR", Path.Combine(Environment.GetEnvironmentVariable("GAME_SAVE_DIR"), "server"));

        StartGame();

        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            try
            {
                Run(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + words[0] + ": " + (e.InnerException ?? e).Message);
            }
        }
        EngineHost.Pause(true);
        EngineHost.Quit();
        EngineHost.RunFrame(FrameSeconds);
    }

    // The first scene: a main camera and the object that the engine starts the game with.
    public static void StartGame()
    {
        EngineHost.buildScene = BuildScene;
        MakeMainCamera();
        new GameObject("LoadManager").AddComponent<Evrivik.RCTM.Social.LoadManager>();
        EngineHost.RunFrame(FrameSeconds);
    }

    // Scenes are not written: the host makes the objects that a loaded scene holds.
    private static void BuildScene(string sceneName)
    {
        if (sceneName == "Park")
        {
            MakeMainCamera().AddComponent<ParkCamera>();
            new GameObject("Park").AddComponent<Park>();
            new GameObject("CardOpeningParent").AddComponent<Evrivik.RCTM.Cardulum.CardOpening>();
            new GameObject("CelebrationFX").AddComponent<CelebrationFXManager>();
        }
    }

    private static GameObject MakeMainCamera()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        return camera;
    }

    private static void SetDefault(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    private static void Run(string[] words)
    {
        switch (words[0])
        {
            case "frames":
                Frames(int.Parse(words[1]));
                break;
            case "wait":
                Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "touch":
                Finger(Point(words, 1), Point(words, 1), 1);
                break;
            case "hold":
                Finger(Point(words, 1), Point(words, 1), 45);
                break;
            case "drag":
                Finger(Point(words, 1), Point(words, words[1].StartsWith("@") ? 2 : 3), 15);
                break;
            case "pinch":
                TwoFingers(Point(words, 1), Number(words[words.Length - 2]), Number(words[words.Length - 1]), 0f);
                break;
            case "twist":
                TwoFingers(Point(words, 1), 400f, 400f, Number(words[words.Length - 1]));
                break;
            case "call":
                Call(words);
                break;
            case "click":
                Interactable(Find(words[1])).GetComponent<Button>().onClick.Invoke();
                Frames(1);
                break;
            case "back":
                EngineHost.PressBack();
                Frames(1);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("! unknown command " + words[0]);
                break;
        }
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count && !EngineHost.quitRequested; i++)
        {
            EngineHost.RunFrame(FrameSeconds);
        }
    }

    // Frames run for a span of the machine's clock, which the game's clock follows (times its factor).
    private static void Wait(double seconds)
    {
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds && !EngineHost.quitRequested)
        {
            EngineHost.RunFrame(FrameSeconds);
        }
    }

    // A point is "X Y" in screen pixels, or "@NAME": the finger on the UI object of that name, at its own screen
    // point (a UI object's position on a screen-space canvas).
    private static Vector2 Point(string[] words, int index)
    {
        if (words[index].StartsWith("@"))
        {
            EngineHost.pointerTarget = Find(words[index].Substring(1));
            return EngineHost.pointerTarget.transform.position;
        }
        return new Vector2(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture));
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    // The finger goes down at from, moves to to over the given frames, and lifts.
    private static void Finger(Vector2 from, Vector2 to, int frames)
    {
        EngineHost.QueueTouch(from, TouchPhase.Began);
        for (int i = 1; i <= frames; i++)
        {
            Vector2 at = Vector3.Lerp(from, to, (float)i / frames);
            EngineHost.QueueTouch(at, at == from ? TouchPhase.Stationary : TouchPhase.Moved);
        }
        EngineHost.QueueTouch(to, TouchPhase.Ended);
        Frames(frames + 2);
        EngineHost.pointerTarget = null;
        Frames(1);
    }

    // Two fingers go down about center, fromDistance pixels apart, move over 15 frames until they are toDistance apart
    // and turned by degrees (counter-clockwise), and lift, the second one first.
    private static void TwoFingers(Vector2 center, float fromDistance, float toDistance, float degrees)
    {
        const int frames = 15;
        Vector2 half = Vector2.zero;
        for (int i = 0; i <= frames; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            half = Quaternion.Euler(0f, 0f, degrees * i / frames) * new Vector3(Mathf.Lerp(fromDistance, toDistance, (float)i / frames) / 2f, 0f, 0f);
            EngineHost.QueueTouch(center - half, phase, center + half, phase);
        }
        EngineHost.QueueTouch(center - half, TouchPhase.Stationary, center + half, TouchPhase.Ended);
        EngineHost.QueueTouch(center - half, TouchPhase.Ended);
        Frames(frames + 3);
        EngineHost.pointerTarget = null;
        Frames(1);
    }

    private static GameObject Find(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found == null)
        {
            throw new ArgumentException("no live object named " + name);
        }
        return found;
    }

    // A finger can't press a button that is greyed out.
    private static GameObject Interactable(GameObject target)
    {
        Button button = target.GetComponent<Button>();
        if (button != null && !button.interactable)
        {
            throw new ArgumentException(target.name + " is not interactable");
        }
        return target;
    }

    // What a button's click does where the scene wires it: the public method on the live component.
    private static void Call(string[] words)
    {
        GameObject target = Interactable(Find(words[1]));
        string[] args = words.Skip(3).ToArray();
        foreach (Component component in target.GetComponents<Component>())
        {
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == words[2] && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
            if (method != null)
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : Type.Missing;
                }
                method.Invoke(component, values);
                Frames(1);
                return;
            }
        }
        throw new ArgumentException("no public method " + words[2] + " on " + words[1]);
    }

    private static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, text);
        }
        if (type == typeof(string) || type == typeof(object))
        {
            return text;
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // The views that are open (the active views under the view canvas's layers) and the texts they show.
    private static void Show()
    {
        GameObject canvas = GameObject.Find("ViewCanvas");
        if (canvas == null)
        {
            return;
        }
        foreach (Transform layer in canvas.transform)
        {
            foreach (Transform view in layer)
            {
                if (!view.gameObject.activeInHierarchy || view.GetComponent<Evrivik.RCTM.Views.BaseView>() == null)
                {
                    continue;
                }
                Console.WriteLine("[" + view.GetComponent<Evrivik.RCTM.Views.BaseView>().GetType().Name + "]");
                foreach (Text text in view.GetComponentsInChildren<Text>(false))
                {
                    if (!string.IsNullOrEmpty(text.text))
                    {
                        Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", "\n    "));
                    }
                }
            }
        }
    }
}
