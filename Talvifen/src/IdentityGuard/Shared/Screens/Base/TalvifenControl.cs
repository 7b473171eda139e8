/*
 * Base user control that handles the soft input panel on Pocket PC. Only on that platform does the
 * constructor create an InputPanel and pass its enabled changes to the static SoftKeyboardChanged
 * event, with the visible desktop, the keyboard bounds and whether it is shown. HandleSIP hooks a
 * text box so that gaining focus calls ShowSIP. ShowSIP picks the input method with the fixed
 * class id and then enables the panel through FireAndForget. EnableKeyboard and DisableKeyboard
 * send themselves to the control's thread with Invoke before touching the panel.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Talvifen.IdentityGuard.Shared.Extensions;

namespace Talvifen.IdentityGuard.Shared.Screens.Base
{
	public class TalvifenControl : UserControl
	{
		//for some reason, the system sometimes stops responding to the InputMeonthod() and simply
		//pops up the default keyboard.  -	Basically, the keyboard fails to load.
		private const string QWERTY_CLASS_ID = "42429667-ae04-11d0-a4f8-00aa00a749b9";
		private readonly InputPanel _keyboard;
		/// <summary>
		/// The event is static, so subscribers hear changes from every instance, and the raising
		/// control is the sender.
		/// </summary>
		public static event EventHandler<SoftKeyboardEventArgs> SoftKeyboardChanged;

		public void OnSoftKeyboardChanged(SoftKeyboardEventArgs e)
		{
			var handler = SoftKeyboardChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public TalvifenControl()
		{
			if (SystemSettings.Platform == WinCEPlatform.PocketPC)
			{
				this._keyboard = new InputPanel();
				this._keyboard.EnabledChanged += this.KeyboardEnabledChanged;
			}
		}

		private void KeyboardEnabledChanged(object sender, EventArgs e)
		{
			var args = new SoftKeyboardEventArgs
			{
				ScreenBounds = this._keyboard.VisibleDesktop, KeyboardVisible = this._keyboard.Enabled, KeyboardBounds = this._keyboard.Bounds
			};
			this.OnSoftKeyboardChanged(args);
		}

		public void HandleSIP(TextBox textBox, InputMode inputMode)
		{
			textBox.GotFocus += this.ShowSIP;
			// The text box also gets the given input mode, which takes effect whenever the panel
			// is shown for it.
			InputModeEditor.SetInputMode(textBox, inputMode);
		}

		protected void ShowSIP(object sender, EventArgs e)
		{
			if (SystemSettings.Platform == WinCEPlatform.PocketPC)
			{
				for (int i = 0; i < this._keyboard.InputMethods.Count; i++)
				{
					InputMethod im = this._keyboard.InputMethods[i];
					// If no installed method has this class id, the current input method stays as
					// it is.
					if (im.Clsid.Equals(new Guid(QWERTY_CLASS_ID)))
					{
						this._keyboard.CurrentInputMethod = im;
						break;
					}
				}
				// The enable goes through FireAndForget, so EnableKeyboard handles being called
				// off the control's thread.
				Action action = () => EnableKeyboard();
				action.FireAndForget();
			}
		}

		// control the keyboard's behavour
		protected void EnableKeyboard()
		{
			if (this.InvokeRequired)
			{
				// The call runs again on the control's thread, and the return stops the panel from
				// being changed on the calling thread.
				EnableKeyboardDelegate enableKeyboard = this.EnableKeyboard;
				this.Invoke(enableKeyboard);
				return;
			}
			if (!this._keyboard.Enabled)
			{
				this._keyboard.Enabled = true;
			}
		}

		protected void DisableKeyboard()
		{
			if (this.InvokeRequired)
			{
				EnableKeyboardDelegate disableKeyboard = this.DisableKeyboard;
				this.Invoke(disableKeyboard);
				return;
			}
			if (this._keyboard.Enabled)
			{
				this._keyboard.Enabled = false;
			}
		}

		// Hide the SIP (i.e. disable keyboard)
		protected void HideSIP(object sender, EventArgs e)
		{
			if (SystemSettings.Platform == WinCEPlatform.PocketPC)
			{
				DisableKeyboard();
			}
		}

		/// <summary>
		/// The same parameterless delegate type serves both the enable call and the disable call
		/// when they go through Invoke.
		/// </summary>
		private delegate void EnableKeyboardDelegate();

	}

}
