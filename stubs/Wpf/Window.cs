// Stand-in for a WPF window (PresentationFramework), which Mono lacks: the members the error reporting uses. It draws
// nothing; ShowDialog closes it at once, as a user dismissing the dialog would.
using System.Windows.Threading;

namespace System.Windows
{
    public class Window
    {
        public Window()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event EventHandler Closed;

        public object DataContext { get; set; }

        public Dispatcher Dispatcher { get; private set; }

        public bool? ShowDialog()
        {
            Close();
            return false;
        }

        public void Close()
        {
            EventHandler lClosed = Closed;
            if (lClosed != null)
                lClosed(this, EventArgs.Empty);
        }
    }
}
