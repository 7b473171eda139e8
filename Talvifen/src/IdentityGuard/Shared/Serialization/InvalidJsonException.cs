/*
 * Exception that only passes its message to the base exception.
 */
using System;

namespace Talvifen.IdentityGuard.Shared.Serialization
{
    public class InvalidJsonException : System.Exception
    {
        public InvalidJsonException(string message) : base(message)
        {
        }
    }
}
