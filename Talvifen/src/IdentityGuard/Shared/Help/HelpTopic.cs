using System;
using System.Collections.Generic;

namespace Talvifen.IdentityGuard.Shared.Help
{
    /// <summary>
    /// Represents a help item.
    /// </summary>
    public class HelpTopic : HelpItem
    {

        /// <summary>
        /// Gets the value of this help item.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Parses this help item's properties.
        /// </summary>
        protected override void Parse(IDictionary<string, object> item)
        {
            // A missing key or a null or non-string value throws instead of defaulting to empty.
            if (item.ContainsKey("value") && item["value"] is string)
            {
                Value = item["value"] as string ?? string.Empty;
                // Turns the literal characters \\n into a newline and \/ into /, so a\\nb becomes
                // a, newline, b.
                Value = Value.Replace(@"\\n", "\n").Replace(@"\/", "/");
                base.Parse(item);
                return;
            }
            throw new HelpException("Invalid help item format.");
        }

        #region Constructors

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        public HelpTopic() : base() { }

        #endregion

    }
}
