// Stand-in for Xceed.Wpf.Toolkit.Core.Input.KeyModifierCollection: the modifiers that must be down for a gesture.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Core.Input
{
    public class KeyModifierCollection : Collection<KeyModifier>
    {
        // None asks for no modifier key down, Ctrl for Ctrl down, and Blocked turns the gesture off.
        public bool AreActive
        {
            get
            {
                var keys = Keyboard.Modifiers;
                return !Contains(KeyModifier.Blocked) && this.All(k => k == KeyModifier.None ? keys == ModifierKeys.None : (keys & ModifierKeys.Control) != 0);
            }
        }
    }
}
