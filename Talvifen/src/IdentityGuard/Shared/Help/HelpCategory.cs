// ReSharper disable once CheckNamespace
namespace Talvifen.IdentityGuard.Shared.Help
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a non-leaf item that can provide help.
    /// This is a category that can also have sub-categories and topics of its own.
    /// </summary>
    public class HelpCategory : HelpItem
    {
        /// <summary>
        /// Gets the items contained within this category.
        /// </summary>
        public List<HelpItem> Items { get; set; }

        /// <summary>
        /// Reads the nested items of this category and then its common fields from a parameter bag.
        /// </summary>
        /// <param name="info">The object to parse.</param>
        /// <exception cref="HelpException">Thrown if the object cannot be parsed.</exception>
        protected override void Parse(IDictionary<string, object> info)
        {
            // Require a values list
            if (info.ContainsKey("value") && info["value"] is IList<object>)
            {
                // Any IList<object> is accepted here, unlike the top level, which needs a
                // List<object>. An empty list gives an empty category.
                IList<object> values = info["value"] as IList<object>;

                // Create items
                this.Items = new List<HelpItem>();
                foreach (object item in values)
                {
                    // Children are parsed depth-first, with one level of recursion per nesting
                    // level. If a child throws, this category's name, id and type are never set.
                    HelpItem helpItem = FromObject(item);
                    // The parent link is set only after the child is fully parsed, so Category is
                    // still null during the child's own Parse.
                    helpItem.Category = this;
                    this.Items.Add(helpItem);
                }

                // Parse common fields
                base.Parse(info);
            }
            else
            {
                throw new HelpException("Invalid help item format.");
            }
        }
    }
}
