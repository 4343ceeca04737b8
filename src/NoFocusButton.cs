/*
 * A button that never takes focus nor draws focus cues, so the O, S, L and Enter keys reach the
 * form's KeyDown handler.
 */
using System.Windows.Forms;

internal class NoFocusButton : Button
{
    public NoFocusButton()
    {
        SetStyle(ControlStyles.Selectable, false);
    }

    protected override bool ShowFocusCues => false;
}
