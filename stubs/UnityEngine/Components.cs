// Stand-in for the Unity engine and TextMeshPro, written for this project: sprites, sound, particles, animators, events and texts.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Sprite can be made with new here, whereas Unity gives it no public constructor and creates
    /// sprites through Sprite.Create.
    /// </summary>
    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Once set, isPlaying stays true in this stub, unlike Unity, where it turns false when the
        /// clip ends.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _parameters = new();
        private readonly List<ClipEvent> _events = new();
        public float speed = 1;

        public void SetBool(string name, bool value)
        {
            _parameters[name] = value ? 1 : 0;
        }

        public bool GetBool(string name)
        {
            return GetFloat(name) != 0;
        }

        public void SetFloat(string name, float value)
        {
            _parameters[name] = value;
        }

        public float GetFloat(string name)
        {
            return _parameters.GetValueOrDefault(name);
        }

        public void SetTrigger(string name)
        {
            _parameters[name] = 1;
            _events.FindAll(e => e.Trigger == name).ForEach(e => e.Armed = true);
        }

        // What a scene's clips do: call functionName by name, once a set time after the trigger,
        // again and again while the float parameter is above 0, or again and again always.
        public void AddEvent(string functionName, float time, string trigger = null, string whileAbove = null)
        {
            _events.Add(new ClipEvent { Function = functionName, Time = time, Trigger = trigger, Parameter = whileAbove });
        }

        internal void Play()
        {
            foreach (var clip in _events)
            {
                bool running = clip.Trigger != null ? clip.Armed : clip.Parameter == null || GetFloat(clip.Parameter) > 0;
                clip.Elapsed = running ? clip.Elapsed + Time.deltaTime * speed : 0;
                if (running && clip.Elapsed + 0.0001f >= clip.Time)
                {
                    clip.Elapsed = 0;
                    clip.Armed = false;
                    gameObject.SendMessage(clip.Function);
                }
            }
        }

        private class ClipEvent
        {
            public string Function;
            public float Time;
            public string Trigger;
            public string Parameter;
            public float Elapsed;
            public bool Armed;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction _listeners;

        public void AddListener(UnityAction call)
        {
            _listeners += call;
        }

        public void Invoke()
        {
            _listeners?.Invoke();
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
