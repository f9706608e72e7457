/*
 * Shows an exception's message in a modal message box, using the public caption, button and icon
 * fields, which callers may change before publishing.
 */
using System;
using System.Windows.Forms;
namespace ZenleZa.GT.Errors
{
	public class MsgBoxPublisher : IExceptionPublisher
	{
    #region Attributes
    public string				Caption = "Błąd.";
    public MessageBoxButtons	Buttons = MessageBoxButtons.OK;
    public MessageBoxIcon		Icon = MessageBoxIcon.Warning;
    #endregion
    #region Operations
    public void Publish(Exception exc)
    {
      MessageBox.Show(exc.Message, Caption, Buttons, Icon );
    }
    #endregion
	}
}
