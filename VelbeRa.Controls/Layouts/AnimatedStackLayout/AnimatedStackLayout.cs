using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts.AnimatedStackLayout
{
    /// <summary>How a loading placeholder pulses: opacity from StartOpacity to EndOpacity and back, over AnimationDuration ms.</summary>
    public interface ILoadingLayout
    {
        float StartOpacity { get; set; }

        float EndOpacity { get; set; }

        long AnimationDuration { get; set; }
    }

    /// <summary>Pulses one view's opacity as its LoadingInfo says, from Start until Stop.</summary>
    public class AnimatedFadeIn
    {
        private const string AnimationName = "AnimatedFadeIn";
        private readonly VisualElement _view;
        private bool _isRunning;

        public AnimatedFadeIn(VisualElement view)
        {
            _view = view;
        }

        public ILoadingLayout LoadingInfo { get; set; }

        public bool IsRunning => _isRunning;

        public void Start()
        {
            if (_isRunning || _view == null)
                return;

            _isRunning = true;
            var start = LoadingInfo?.StartOpacity ?? 1f;
            var end = LoadingInfo?.EndOpacity ?? 0.3f;
            var duration = (uint)(LoadingInfo?.AnimationDuration ?? 1000);
            new Animation
            {
                { 0, 0.5, new Animation(v => _view.Opacity = v, start, end) },
                { 0.5, 1, new Animation(v => _view.Opacity = v, end, start) }
            }.Commit(_view, AnimationName, length: duration, repeat: () => _isRunning);
        }

        public void Stop()
        {
            if (!_isRunning)
                return;

            _isRunning = false;
            _view.AbortAnimation(AnimationName);
            _view.Opacity = LoadingInfo?.StartOpacity ?? 1;
        }
    }

    /// <summary>
    /// A StackLayout of loading placeholders: each child whose BindingContext is an
    /// ILoadingLayout pulses as it says, until Destroy.
    /// </summary>
    public class AnimatedStackLayout : StackLayout
    {
        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            view.BindingContextChanged += (s, e) => Animate(view);
            Animate(view);
        }

        protected override void OnRemoved(View view)
        {
            base.OnRemoved(view);
            view.AbortAnimation("AnimatedFadeIn");
        }

        /// <summary>Stops every child's animation.</summary>
        public void Destroy()
        {
            foreach (var child in Children)
                child.AbortAnimation("AnimatedFadeIn");
        }

        private static void Animate(View view)
        {
            if (view.BindingContext is ILoadingLayout info)
                new AnimatedFadeIn(view) { LoadingInfo = info }.Start();
        }
    }
}
