/*
 * Hosts a RegistrationCodeControl child that shows the code of whichever Identity is assigned, and
 * reports dismissal to its owner with that identity attached. Setting Identity copies its
 * RegistrationCode into the child and redraws it. Dismiss raises Dismissed with the current
 * identity, which is null if none was ever assigned.
 */
using System;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens.Base;
using Talvifen.IdentityGuard.Shared.Screens.Events;

namespace Talvifen.IdentityGuard.Shared.Screens
{
    /// <summary>
    /// Shows a newly activated identity's registration code until the user dismisses it.
    /// </summary>
    public class RegistrationCode : TalvifenControl
    {
        private readonly RegistrationCodeControl _codeControl;
        private Identity _identity;

        public event EventHandler<IdentityEventArgs> Dismissed;

        public RegistrationCode()
        {
            _codeControl = new RegistrationCodeControl();
            // The child is created once and kept for the screen's lifetime; both Identity and Code
            // work through it.
            Controls.Add(_codeControl);
        }

        public Identity Identity
        {
            get { return _identity; }
            set
            {
                _identity = value;
                // The value must not be null, since its RegistrationCode is read with no check.
                _codeControl.Code = value.RegistrationCode;
                _codeControl.Invalidate();
            }
        }

        public string Code
        {
            // Read back from the child, so this is the code of the last identity assigned.
            get { return _codeControl.Code; }
        }

        public void Dismiss()
        {
            // The local copy keeps the null check and the call on the same handler list.
            var handler = Dismissed;
            if (handler != null)
            {
                handler(this, new IdentityEventArgs(_identity));
            }
        }
    }
}
