// The start: does the engine's part for the game's scripts. It builds the scene, wakes it, runs frames and turns
// typed commands (show, click, press, move, release, wait) into pointer events and game time.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var quit = false;
            Application.quitting += () => quit = true;
            Scene.Build();
            Engine.Wake();
            Engine.Frame();
            string line;
            while (!quit && (line = Console.ReadLine()) != null)
            {
                var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + string.Join(" ", words));
                Run(words);
                Engine.Frame();
            }
            Console.WriteLine(quit ? "The application quit." : "End of input.");
        }

        private static void Run(string[] words)
        {
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            Vector2 Point() => new Vector2(Number(1), Number(2));
            try
            {
                switch (words[0])
                {
                    case "show":
                        Show();
                        break;
                    case "click":
                        EventSystem.current.Click(Point());
                        break;
                    case "press":
                        EventSystem.current.Press(Point());
                        break;
                    case "move":
                        EventSystem.current.Move(Point());
                        break;
                    case "release":
                        EventSystem.current.Release(Point());
                        break;
                    case "wait":
                        Engine.Run(Number(1));
                        break;
                    default:
                        Console.WriteLine("Commands: show, click X Y, press X Y, move X Y, release X Y, wait S");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"{words[0]} takes numbers: click X Y, press X Y, move X Y, release X Y, wait S");
            }
        }

        /// <summary>
        /// What the screen holds now, bottom to top: images, texts and buttons with their centre and visible alpha, and what each audio source plays.
        /// </summary>
        private static void Show()
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "-- screen at {0:F2} s --", Engine.Time));
            foreach (var root in Engine.Roots)
            {
                Show(root.transform);
            }
        }

        private static void Show(Transform t)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null)
            {
                var alpha = graphic.color.a;
                for (var parent = t; parent != null; parent = parent.parent)
                {
                    alpha *= parent.GetComponent<CanvasGroup>()?.alpha ?? 1f;
                }
                var button = t.GetComponent<Button>();
                var kind = button == null ? "" : button.interactable ? "button " : "button (disabled) ";
                var look = graphic is TextMeshProUGUI text ? $"\"{text.text.Replace("\n", " / ")}\"" : "sprite " + ((Image)graphic).sprite?.name;
                var tint = graphic.color == Color.white ? "" : graphic.color == Color.red ? " red" : graphic.color == Color.green ? " green" : "";
                tint += t.rotation.z == 0f ? "" : string.Format(CultureInfo.InvariantCulture, " rotated {0:F0}", t.rotation.z);
                tint += t.localScale.x == 1f && t.localScale.y == 1f ? "" : string.Format(CultureInfo.InvariantCulture, " scaled {0:F2},{1:F2}", t.localScale.x, t.localScale.y);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} {2}{3} at {4:F0},{5:F0} size {6:F0}x{7:F0} alpha {8:F2}",
                    kind, t.name, look, tint, t.position.x, t.position.y, graphic.rectTransform.sizeDelta.x, graphic.rectTransform.sizeDelta.y, alpha));
            }
            var audio = t.GetComponent<AudioSource>();
            if (audio != null)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "audio {0}: {1} {2} at {3:F1} s",
                    t.name, audio.isPlaying ? "playing" : "not playing", audio.clip?.name ?? "no clip", audio.time));
            }
            for (var i = 0; i < t.childCount; i++)
            {
                Show(t.GetChild(i));
            }
        }
    }
}
