/*
 * Exception that carries only a message, handed straight to Exception.
 */
using System;

namespace Talvifen.IdentityGuard.Shared.Help
{
    public class HelpException : Exception
    {
        public HelpException(string message) : base(message) { }
    }
}
