// The start: does what Unity would, and no more. It builds the scenes (Scenes.cs), loads the main scene
// and runs frames; typed lines stand in for the devices:
//   wait <seconds>   let time pass          click <name>    point the mouse at a button and click it
//   key <KeyCode>    press a key            choose <file>   pick a file in the open file chooser
//   magnet           pull the cardboard magnet trigger      quit            close the program
// End of input quits too. The persistent data folder may be given as the only argument.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CurvedUI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const float FrameTime = 0.05f;

    public static int Main(string[] args)
    {
        if (args.Length > 0)
        {
            Application.persistentDataPath = Path.GetFullPath(args[0]);
        }
        Start();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Do(line);
        }
        return 0;
    }

    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("main");
    }

    public static void Do(string line)
    {
        string[] parts = line.Trim().Split(' ', 2);
        string argument = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait":
                Run(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(argument);
                break;
            case "key":
                Host.Press(Enum.Parse<KeyCode>(argument, true));
                Run(FrameTime);
                break;
            case "choose":
                FileChooser chooser = UnityEngine.Object.FindObjectOfType<FileChooser>();
                if (chooser == null)
                {
                    Console.WriteLine("no file chooser is open");
                    break;
                }
                Host.Raise(chooser.callbackYes, Path.GetFullPath(argument));
                Run(FrameTime);
                break;
            case "magnet":
                CardboardMagnetSensor.Trigger();
                Run(FrameTime);
                break;
            case "quit":
                Host.QuitRequested = true;
                break;
            case "":
                break;
            default:
                Console.WriteLine("commands: wait <seconds>, click <name>, key <KeyCode>, choose <file>, magnet, quit");
                break;
        }
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 0.001f && !Host.QuitRequested; t += FrameTime)
        {
            Host.Frame(FrameTime);
        }
    }

    // The mouse goes over the button (by its name or its text), its button is pressed and released, then it
    // moves to the screen's corner, off the buttons.
    static void Click(string name)
    {
        RectTransform target = UnityEngine.Object.FindObjectsOfType<RectTransform>().FirstOrDefault(rt =>
            rt.GetComponent<iVrGui>() != null && (rt.name == name || rt.GetComponentInChildren<TMP_Text>()?.text == name));
        if (target?.GetComponentInParent<CurvedUIRaycaster>() == null)
        {
            Console.WriteLine("nothing to click: " + name);
            return;
        }
        Point(target);
        Run(FrameTime);
        Host.Button("Fire1", true);
        Run(FrameTime);
        Host.Button("Fire1", false);
        Run(FrameTime);
        Host.MousePosition = Vector3.zero; // the hand moves away: nothing is gazed under the resting mouse
        Run(0.25f);
    }

    // The mouse over a UI object: screen pixels map onto its canvas, the screen's centre at the canvas origin.
    public static void Point(Transform target)
    {
        Vector3 local = target.GetComponentInParent<CurvedUIRaycaster>().transform.InverseTransformPoint(target.position);
        Host.MousePosition = new Vector3(local.x + Screen.width / 2f, local.y + Screen.height / 2f, 0);
    }
}
