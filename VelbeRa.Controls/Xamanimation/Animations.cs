using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeRa.Controls.Xamanimation.Animations
{
    /// <summary>An animation of one element (Target), over Duration ms.</summary>
    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty TargetProperty = BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase));

        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(AnimationBase), "250");

        public VisualElement Target { get => (VisualElement)GetValue(TargetProperty); set => SetValue(TargetProperty, value); }

        /// <summary>Milliseconds, as text (XAML writes Duration="100").</summary>
        public string Duration { get => (string)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }

        protected uint DurationMs => uint.TryParse(Duration, out var ms) ? ms : 250u;

        public Task Begin() => Target == null ? Task.CompletedTask : BeginAnimation(Target);

        /// <summary>Runs the animation on target.</summary>
        public abstract Task BeginAnimation(VisualElement target);
    }

    /// <summary>Scales the target to Scale.</summary>
    public class ScaleToAnimation : AnimationBase
    {
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(ScaleToAnimation), 1d);

        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

        public override Task BeginAnimation(VisualElement target) => target.ScaleTo(Scale, DurationMs);
    }

    /// <summary>Runs its animations one after another on the same target.</summary>
    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        public override async Task BeginAnimation(VisualElement target)
        {
            foreach (var animation in Animations)
                await animation.BeginAnimation(animation.Target ?? target);
        }
    }
}

namespace VelbeRa.Controls.Xamanimation.Triggers
{
    using VelbeRa.Controls.Xamanimation.Animations;

    /// <summary>Trigger action that starts Animation on the element whose trigger fired (or on the animation's own Target).</summary>
    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override async void Invoke(VisualElement sender)
        {
            if (Animation != null)
                await Animation.BeginAnimation(Animation.Target ?? sender);
        }
    }
}
