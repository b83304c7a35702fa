/*
 * Wraps a Lottie animation so playback can be awaited: PlayAsync starts it and returns a task that
 * completes when the finish event fires.
 */
using Lottie.Forms;
using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class VelberaAnimationView : AnimationView
    {
        private TaskCompletionSource<bool> _source;

        public VelberaAnimationView()
        {
        }

        /// <summary>
        /// Must run before PlayAsync, because without this subscription the returned task never
        /// completes.
        /// </summary>
        public void Init()
        {
            OnFinish += OnAnimationFinish;
        }

        public Task PlayAsync()
        {
            _source = new TaskCompletionSource<bool>();

            Play();

            return _source.Task;
        }

        private void OnAnimationFinish(object sender, System.EventArgs e)
        {
            _source.TrySetResult(true);
        }
    }
}
