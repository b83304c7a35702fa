// Stands in for Lottie.Forms AnimationView (3.x API): no frames are drawn, but playback is timed from the animation
// file's in/out points and frame rate ("ip", "op", "fr"), so OnPlay/OnPause/OnFinish and looping happen as on a device.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null,
            propertyChanged: (b, o, n) => ((AnimationView)b).OnAnimationChanged((string)n));
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false);
        public static readonly BindableProperty SpeedProperty = BindableProperty.Create(nameof(Speed), typeof(float), typeof(AnimationView), 1f);
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AnimationView), false,
            propertyChanged: (b, o, n) => ((AnimationView)b).OnIsPlayingChanged((bool)n));

        private CancellationTokenSource _playback;
        private bool _ended;

        /// <summary>Where animation files named by a relative path are looked up (the app's assets).</summary>
        public static string AssetsFolder { get; set; } = AppContext.BaseDirectory;

        /// <summary>The animation file (e.g. "splash.json"), relative to AssetsFolder or absolute.</summary>
        public string Animation { get => (string)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public float Speed { get => (float)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
        public bool IsPlaying { get => (bool)GetValue(IsPlayingProperty); set => SetValue(IsPlayingProperty, value); }

        /// <summary>One run of the animation; zero when the file is missing or unreadable.</summary>
        public TimeSpan Duration { get; private set; }

        public event EventHandler OnPlay;
        public event EventHandler OnPause;
        public event EventHandler OnFinish;

        public void Play() => IsPlaying = true;

        public void Pause() => IsPlaying = false;

        private void OnAnimationChanged(string animation)
        {
            Duration = ReadDuration(animation);
            // A new animation while playing starts over with the new timing.
            if (IsPlaying)
            {
                _playback?.Cancel();
                _playback = new CancellationTokenSource();
                _ = RunAsync(_playback.Token);
            }
        }

        private void OnIsPlayingChanged(bool playing)
        {
            _playback?.Cancel();
            _playback = null;
            if (!playing)
            {
                if (!_ended) OnPause?.Invoke(this, EventArgs.Empty);
                return;
            }
            OnPlay?.Invoke(this, EventArgs.Empty);
            // Without an animation yet, playback starts when one is set.
            if (Animation == null) return;
            _playback = new CancellationTokenSource();
            _ = RunAsync(_playback.Token);
        }

        /// <summary>Raises OnFinish at the end of each run; loops while Loop is set (an empty animation plays once).</summary>
        private async Task RunAsync(CancellationToken token)
        {
            do
            {
                try
                {
                    await Task.Delay(TimeSpan.FromTicks((long)(Duration.Ticks / Math.Max(Speed, 0.01f))), token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                OnFinish?.Invoke(this, EventArgs.Empty);
            }
            while (Loop && Duration > TimeSpan.Zero && !token.IsCancellationRequested);

            if (!token.IsCancellationRequested)
            {
                _ended = true;
                IsPlaying = false;
                _ended = false;
            }
        }

        private static TimeSpan ReadDuration(string animation)
        {
            try
            {
                var path = Path.IsPathRooted(animation) ? animation : Path.Combine(AssetsFolder, animation);
                var json = JObject.Parse(File.ReadAllText(path));
                var frames = (double)json["op"] - (double)json["ip"];
                return TimeSpan.FromSeconds(frames / (double)json["fr"]);
            }
            catch (Exception)
            {
                return TimeSpan.Zero;
            }
        }
    }
}
