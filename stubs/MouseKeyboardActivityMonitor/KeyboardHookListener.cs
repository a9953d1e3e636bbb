// Stand-in for the MouseKeyboardActivityMonitor library (an outside keyboard-hook library), not the library
// itself: KeyboardHookListener raises KeyUp for the keys released while it is enabled, through a Windows
// keyboard hook that the given Hooker installs (AppHooker: the calling thread's keyboard messages).
using System;
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class KeyboardHookListener : IDisposable
    {
        private readonly Hooker hooker;
        private bool enabled;

        /// <summary>Raised for each key released while enabled; setting Handled swallows the key.</summary>
        public event KeyEventHandler KeyUp;

        public KeyboardHookListener(Hooker hooker)
        {
            if (hooker == null)
                throw new ArgumentNullException("hooker");
            this.hooker = hooker;
        }

        /// <summary>Installs the hook when set to true, removes it when set to false.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                    return;
                if (value)
                    hooker.Subscribe(OnKey);
                else
                    hooker.Unsubscribe();
                enabled = value;
            }
        }

        /// <summary>Called by the hook for each key message; returns true when the key is to be swallowed.</summary>
        private bool OnKey(Keys keyCode, bool keyUp)
        {
            KeyEventHandler handler = KeyUp;
            if (!keyUp || handler == null)
                return false;
            KeyEventArgs e = new KeyEventArgs(keyCode | Control.ModifierKeys);
            handler(this, e);
            return e.Handled;
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
