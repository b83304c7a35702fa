namespace VelbeRa.Controls.Mvvm
{
    /// <summary>Base of the page view models: a BaseViewModel that tells its page when it is busy.</summary>
    public class BasePageViewModel : BaseViewModel
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
    }
}
