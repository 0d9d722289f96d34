// Plays the start's scene for the tests: built and woken with a fixed seed, advanced by frames, and driven by
// pointer events at the objects' screen positions.
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Mask;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Game : IDisposable
    {
        public readonly Scene Scene;
        public readonly List<(string Text, LogType Type)> Log = new List<(string Text, LogType Type)>();

        public Game(int seed = 1)
        {
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            Application.logMessageReceived += Listen;
            Scene = Scene.Build();
            Engine.Wake();
            Engine.Frame();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Listen;
            Engine.Reset();
        }

        private void Listen(string condition, string stackTrace, LogType type) => Log.Add((condition, type));

        public bool Logged(string part, LogType type = LogType.Log) => Log.Any(line => line.Type == type && line.Text.Contains(part));

        public void Wait(float seconds) => Engine.Run(seconds);

        public void Click(Component target) => Click(target.transform.position);

        public void Click(Vector2 point) => Send(EventSystem.current.Click, point);
        public void Press(Vector2 point) => Send(EventSystem.current.Press, point);
        public void Move(Vector2 point) => Send(EventSystem.current.Move, point);
        public void Release(Vector2 point) => Send(EventSystem.current.Release, point);

        /// <summary>
        /// A pointer event, then the frame that follows it.
        /// </summary>
        private static void Send(Action<Vector2> pointer, Vector2 point)
        {
            pointer(point);
            Engine.Frame();
        }

        public void Drag(Vector2 from, Vector2 to)
        {
            Press(from);
            Move(to);
            Release(to);
        }

        /// <summary>
        /// New Game, and the first customer waiting for Continue.
        /// </summary>
        public void StartRound()
        {
            Click(Scene.NewGameButton);
            Wait(3f);
        }

        /// <summary>
        /// Continue from the customer to the workbench, with the new mask.
        /// </summary>
        public MaskObject ToWorkbench()
        {
            Click(Scene.ContinueButton);
            Wait(2f);
            return AttachmentManager.Instance.CurrentMask.value;
        }

        public static Transform Find(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }
            for (var i = 0; i < root.childCount; i++)
            {
                var found = Find(root.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static string Text(Transform root, string name) => Find(root, name).GetComponent<TextMeshProUGUI>().text;
    }
}
