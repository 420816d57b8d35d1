// Stand-in for the Spine runtime (spine-csharp, spine-unity): animations play for their duration, fire
// the events their placeholder skeleton data names, then Complete. No skeleton is drawn.
//
// Placeholder skeleton data (*_SkeletonData.asset): one animation a line, "name seconds [event@seconds ...]",
// e.g. "attack 0.8 attack_event@0.4".
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class EventData { public string Name { get; internal set; } }
    public class Event
    {
        public EventData Data { get; internal set; }
        internal float time;
    }

    public class Animation
    {
        public string name;
        internal float duration;
        internal List<Event> events = new List<Event>();
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public float EndTime { get; set; }
        public float lastTime;
        internal bool loop;
        internal float time;
        internal int loops;
        public event AnimationState.CompleteDelegate Complete;
        internal void OnComplete(AnimationState state, int track) { if (Complete != null) Complete(state, track, loops); }
    }

    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public event CompleteDelegate Complete;
        public event EventDelegate Event;

        readonly Unity.SkeletonDataAsset data;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        internal AnimationState(Unity.SkeletonDataAsset data) { this.data = data; }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry e;
            return tracks.TryGetValue(trackIndex, out e) ? e : null;
        }
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation a = data.Find(animationName);
            if (a == null) throw new ArgumentException("Animation not found: " + animationName);
            var e = new TrackEntry { Animation = a, loop = loop, EndTime = a.duration, lastTime = -1 };
            tracks[trackIndex] = e;
            return e;
        }
        public void ClearTracks() { tracks.Clear(); }

        internal void Update(float delta)
        {
            foreach (var kv in new List<KeyValuePair<int, TrackEntry>>(tracks))
            {
                TrackEntry e = kv.Value;
                if (!e.loop && e.loops > 0) continue;
                float from = e.time;
                e.time += delta;
                foreach (Event ev in e.Animation.events)
                    if (from <= ev.time && ev.time < e.time && Event != null) Event(this, kv.Key, ev);
                if (e.time < e.EndTime) continue;
                e.loops++;
                if (e.loop) e.time -= Math.Max(e.EndTime, 1e-3f);
                e.OnComplete(this, kv.Key);
                if (Complete != null) Complete(this, kv.Key, e.loops);
            }
        }

        /// <summary>Names of the animations playing, as Spine prints them.</summary>
        public override string ToString()
        {
            // Only track 0 is named in this stub, while Spine lists the animation of every track,
            // separated by commas.
            TrackEntry e = GetCurrent(0);
            return e == null ? "<none>" : e.Animation.name;
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object, ITextLoadedAsset
    {
        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        void ITextLoadedAsset.LoadText(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) continue;
                var a = new Animation { name = parts[0], duration = float.Parse(parts[1], CultureInfo.InvariantCulture) };
                for (int i = 2; i < parts.Length; i++)
                {
                    string[] ev = parts[i].Split('@');
                    a.events.Add(new Event { Data = new EventData { Name = ev[0] }, time = float.Parse(ev[1], CultureInfo.InvariantCulture) });
                }
                animations[a.name] = a;
            }
        }
        internal Animation Find(string name)
        {
            Animation a;
            return animations.TryGetValue(name, out a) ? a : null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : Attribute
    {
        /// <summary>
        /// Both arguments are dropped in this stub; spine-unity keeps them for its inspector.
        /// </summary>
        public SpineAnimation(string startsWith = "", string dataField = "") { }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;
        [SerializeField] string _animationName;
        public AnimationState state { get; private set; }

        public string AnimationName
        {
            get { return _animationName; }
            set
            {
                if (_animationName == value) return;
                _animationName = value;
                // An empty name clears every track in this stub, while spine-unity clears only
                // track 0.
                if (string.IsNullOrEmpty(value)) state.ClearTracks();
                else state.SetAnimation(0, value, loop);
            }
        }

        void Awake()
        {
            state = new AnimationState(skeletonDataAsset);
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }
        void Update() { state.Update(Time.deltaTime); }
    }

    public class SkeletonGraphic : Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string startingAnimation;
        public bool startingLoop;
        public AnimationState AnimationState { get; private set; }

        void Awake() { if (skeletonDataAsset) Initialize(false); }
        public void Initialize(bool overwrite)
        {
            if (AnimationState != null && !overwrite) return;
            AnimationState = new AnimationState(skeletonDataAsset);
            if (!string.IsNullOrEmpty(startingAnimation)) AnimationState.SetAnimation(0, startingAnimation, startingLoop);
        }
        void Update() { if (AnimationState != null) AnimationState.Update(Time.deltaTime); }
    }
}

namespace Spine.Unity.MeshGeneration
{
    /// <summary>Mesh generation is not stood in for; the namespace is imported by SkeletonGraphicRestoreTool.</summary>
    internal static class NoMeshes { }
}
