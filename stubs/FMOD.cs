// Stand-in for the FMOD Studio sound engine (FMOD.Studio, FMODUnity): event instances and buses
// keep their playback state and levels, and every event started, and every one still playing, is
// listed by path. No sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public class EventInstance
    {
        internal string path;
        internal PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void start()
        {
            // The state stays PLAYING until stop is called, so Playing keeps every unstopped
            // instance; FMOD stops a non-looping event once its sound has finished.
            state = PLAYBACK_STATE.PLAYING;
            FMODUnity.RuntimeManager.Started.Add(path);
        }

        public void stop(STOP_MODE mode) { state = PLAYBACK_STATE.STOPPED; }
        public void release() { }
        public void getPlaybackState(out PLAYBACK_STATE playbackState) { playbackState = state; }
        public void setParameterValue(string name, float value) { parameters[name] = value; }
    }

    public struct Bus
    {
        internal string path;

        internal class State { public float fader = 1; public bool paused; }
        internal static Dictionary<string, State> states = new Dictionary<string, State>();
        State Get() { if (!states.TryGetValue(path, out var s)) states[path] = s = new State(); return s; }

        public void getFaderLevel(out float volume) { volume = Get().fader; }
        public void setFaderLevel(float volume) { Get().fader = volume; }
        public void getPaused(out bool paused) { paused = Get().paused; }
        public void setPaused(bool paused) { Get().paused = paused; }

        public void stopAllEvents(STOP_MODE mode)
        {
            // Every instance is stopped, whatever its bus; FMOD stops only the events routed to
            // this bus.
            foreach (var e in FMODUnity.RuntimeManager.instances) e.stop(mode);
        }
    }

    public class StudioSystem
    {
        public void getBus(string path, out Bus bus) { bus = new Bus { path = path }; }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRef : Attribute { }

    public static class RuntimeManager
    {
        internal static List<EventInstance> instances = new List<EventInstance>();

        /// <summary>The path of every event started, in order.</summary>
        public static List<string> Started { get; } = new List<string>();
        /// <summary>The path of every event instance still playing.</summary>
        public static List<string> Playing
        {
            get { return instances.Where(e => e.state == PLAYBACK_STATE.PLAYING).Select(e => e.path).ToList(); }
        }
        public static StudioSystem StudioSystem { get; } = new StudioSystem();

        public static EventInstance CreateInstance(string path)
        {
            var e = new EventInstance { path = path };
            instances.Add(e);
            return e;
        }

        internal static void Reset() { instances.Clear(); Started.Clear(); Bus.states.Clear(); }
    }

    public class StudioEventEmitter : UnityEngine.MonoBehaviour
    {
        public string Event;
        EventInstance instance;

        public void Play()
        {
            instance = RuntimeManager.CreateInstance(Event);
            instance.start();
        }

        public void Stop() { if (instance != null) instance.stop(STOP_MODE.ALLOWFADEOUT); }
    }
}
