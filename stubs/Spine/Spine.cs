// Stand-in for the Spine runtime (namespace Spine): skeleton data, animations with their event keys, the animation state and the skeleton pose values.
// Skeleton data is read from a text asset in Spine's JSON export form ({"animations":{"Name":{"events":[{"time":t,"name":"E"}], ...}}});
// an animation lasts until its last key. The state is advanced by SkeletonAnimation each frame.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Spine
{
    public class EventData { public string Name; public EventData(string name) { Name = name; } }

    public class Event
    {
        public EventData Data;
        public float Time;
        public Event(float time, EventData data) { Time = time; Data = data; }
    }

    public class Timeline { }

    public class EventTimeline : Timeline
    {
        public Event[] Events;
        public EventTimeline(Event[] events) { Events = events; }
    }

    public class Animation
    {
        public string Name;
        public List<Timeline> Timelines = new List<Timeline>();
        public float Duration;
        public Animation(string name, List<Timeline> timelines, float duration) { Name = name; Timelines = timelines; Duration = duration; }
    }

    public class SkeletonData
    {
        public List<Animation> Animations = new List<Animation>();

        public Animation FindAnimation(string name) => Animations.Find(a => a.Name == name);

        /// <summary>Reads the animations of a Spine JSON export: each one's event keys, and its duration as the latest key of any timeline.</summary>
        public static SkeletonData FromJson(string json)
        {
            var data = new SkeletonData();
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("animations", out var anims)) return data;
            foreach (var anim in anims.EnumerateObject())
            {
                float duration = 0f;
                var events = new List<Event>();
                var timelines = new List<Timeline>();
                foreach (var part in anim.Value.EnumerateObject())
                {
                    if (part.Name == "events")
                        foreach (var e in part.Value.EnumerateArray())
                            events.Add(new Event(KeyTime(e), new EventData(e.GetProperty("name").GetString())));
                    MaxKeyTime(part.Value, ref duration);
                }
                if (events.Count > 0) timelines.Add(new EventTimeline(events.ToArray()));
                data.Animations.Add(new Animation(anim.Name, timelines, duration));
            }
            return data;
        }

        static float KeyTime(JsonElement key) => key.TryGetProperty("time", out var t) ? t.GetSingle() : 0f;

        static void MaxKeyTime(JsonElement e, ref float max)
        {
            if (e.ValueKind == JsonValueKind.Array)
                foreach (var k in e.EnumerateArray()) { if (k.ValueKind == JsonValueKind.Object && k.TryGetProperty("time", out _)) max = Math.Max(max, KeyTime(k)); else MaxKeyTime(k, ref max); }
            else if (e.ValueKind == JsonValueKind.Object)
                foreach (var p in e.EnumerateObject()) MaxKeyTime(p.Value, ref max);
        }
    }

    public class AnimationStateData
    {
        public SkeletonData SkeletonData;
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
    }

    public class TrackEntry
    {
        public int TrackIndex;
        public Animation Animation;
        public bool Loop;
        public float TrackTime;
        internal bool done;
    }

    public class Skeleton
    {
        public SkeletonData Data;
        public bool FlipX;
        public string Skin;
        public Color Color = Color.white;
        public Skeleton(SkeletonData data) { Data = data; }

        public void SetColor(Color color) { Color = color; }
        public void SetSkin(string skinName) { Skin = skinName; }
        /// <summary>Drops the pose a state applied; the next Apply poses it again.</summary>
        public void SetToSetupPose() { Pose = null; }
        /// <summary>Animation and time the skeleton was last posed with (null: setup pose).</summary>
        public TrackEntry Pose;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public event EventDelegate Event;
        public event TrackEntryDelegate Start, Complete, End;

        public AnimationStateData Data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data; }

        /// <summary>Plays the animation from its start on the track, ending the one there. An unknown name plays as an empty animation (no keys, no length).</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var anim = Data.SkeletonData.FindAnimation(animationName) ?? new Animation(animationName, new List<Timeline>(), 0f);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var old = tracks[trackIndex];
            var entry = new TrackEntry { TrackIndex = trackIndex, Animation = anim, Loop = loop };
            tracks[trackIndex] = entry;
            if (old != null) End?.Invoke(old);
            Start?.Invoke(entry);
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public void ClearTracks()
        {
            var old = tracks.ToArray();
            tracks.Clear();
            foreach (var t in old) if (t != null) End?.Invoke(t);
        }

        /// <summary>Advances every track by delta seconds: fires the event keys passed, and Complete at each end of the animation (each loop for looping ones; a finished one-shot holds its last pose).</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null || entry.done || delta <= 0f) continue;
                float dur = entry.Animation.Duration, from = entry.TrackTime, to = from + delta;
                entry.TrackTime = to;
                if (!entry.Loop)
                {
                    bool ends = to >= dur;
                    if (!Fire(entry, 0f, from, ends ? dur : to, ends)) continue;
                    if (ends) { entry.done = true; Complete?.Invoke(entry); }
                    continue;
                }
                if (dur <= 0f) { Complete?.Invoke(entry); continue; }
                for (float k = (float)Math.Floor(from / dur); k * dur < to; k++)
                {
                    if (!Fire(entry, k * dur, from, to, false)) break;
                    if ((k + 1) * dur <= to) { Complete?.Invoke(entry); if (tracks[i] != entry) break; }
                }
            }
        }

        /// <summary>Raises the entry's event keys that fall in from..to (to included if toIncluded); false once a listener replaced the entry.</summary>
        bool Fire(TrackEntry entry, float offset, float from, float to, bool toIncluded)
        {
            foreach (var tl in entry.Animation.Timelines)
                if (tl is EventTimeline et)
                    foreach (var e in et.Events)
                    {
                        float at = offset + e.Time;
                        if (at >= from && (at < to || toIncluded && at <= to)) Event?.Invoke(this, entry.TrackIndex, e);
                        if (GetCurrent(entry.TrackIndex) != entry) return false;
                    }
            return true;
        }

        /// <summary>Poses the skeleton with track 0's animation at its current time.</summary>
        public bool Apply(Skeleton skeleton)
        {
            skeleton.Pose = GetCurrent(0);
            return skeleton.Pose != null;
        }
    }
}
