/*
 * Base form for the setup dialogs; its constructor subscribes a KeyDown handler that every derived
 * form inherits.
 */
using System.Windows.Forms;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public class BaseForm : Form
    {
        public BaseForm()
        {
            KeyDown += BaseFormKeyDown;
        }

        public void BaseFormKeyDown(object sender, KeyEventArgs e)
        {
            // Control, Shift and Alt must all be held; then TestException is thrown out of the
            // event handler.
            if (e.Modifiers.HasFlag(Keys.Shift) && e.Modifiers.HasFlag(Keys.Control) && e.Modifiers.HasFlag(Keys.Alt) && e.KeyCode == Keys.E)
            {
                throw new TestException();
            }
        }
    }
}
