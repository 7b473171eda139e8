using System.Drawing;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    /// <summary>
    /// The OTP screen: the identity's logo, or its name when it has none, over the flip clock that
    /// shows the code and its countdown. Updates may come from a timer thread and are passed to
    /// the UI thread.
    /// </summary>
    public class Otp : TalvifenControl
    {
        private readonly LogoPanel _logoPanel;
        private readonly FlipClock _flipClock;

        /// <summary>
        /// The code last shown, which Copy OTP puts on the clipboard.
        /// </summary>
        public string CurrentOtp { get; private set; }

        public Otp(Identity identity)
        {
            _logoPanel = new LogoPanel();
            _logoPanel.PrePaint();
            _flipClock = new FlipClock { Location = new Point(0, _logoPanel.Height) };
            Controls.Add(_logoPanel);
            Controls.Add(_flipClock);
            // The flip clock must have a code before its first paint: the placeholder until an
            // identity's code arrives.
            UpdateOtp("00000000", FlipClock.OTP_TIME_INTERVAL, false);
            if (identity != null)
            {
                UpdateIdentity(identity);
            }
        }

        public void UpdateIdentity(Identity identity)
        {
            _logoPanel.LogoImage = App.Context.ImageFactory.GetIdentityLogoImage(identity);
            _logoPanel.Text = identity.Name;
            _logoPanel.Invalidate();
        }

        public void UpdateOtp(string otp, int seconds, bool animated)
        {
            if (InvokeRequired)
            {
                Invoke(() => UpdateOtp(otp, seconds, animated));
                return;
            }
            CurrentOtp = otp;
            _flipClock.UpdateOtp(otp, seconds, animated);
        }

        public void UpdateTime(int seconds, bool animated)
        {
            if (InvokeRequired)
            {
                Invoke(() => UpdateTime(seconds, animated));
                return;
            }
            _flipClock.UpdateTime(seconds, animated);
        }
    }
}
