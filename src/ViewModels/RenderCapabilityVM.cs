/*
 * Exposes the WPF rendering tier of the current machine as a bindable integer, read once when the
 * view model is created.
 */
using PrideTo.IPRecord.Main.Commands;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class RenderCapabilityVM : ViewModelBaseNoDisposable
    {
       public RenderCapabilityVM()
        {
            // RenderCapability.Tier keeps the tier in its high-order word, so shifting right by 16
            // gives 0, 1 or 2. For example, 0x00020000 becomes 2.
            _renderingTier = (System.Windows.Media.RenderCapability.Tier >> 16);
        }

        private int _renderingTier;
        public int RenderingTier
        {
            get => _renderingTier;
            set
            {
                if (_renderingTier == value) return;
                _renderingTier = value;
                OnPropertyChanged(nameof(RenderingTier));
            }
        }
    }
}
