// ReSharper disable once CheckNamespace
namespace Talvifen.IdentityGuard.Shared.Help
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Talvifen.IdentityGuard.Shared.Serialization;

    /// <summary>
    /// Represents an item that can provide help.
    /// This is the base class.
    /// </summary>
    public abstract class HelpItem
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the context's unique id.
        /// </summary>
        public int ContextId { get; set; }

        /// <summary>
        /// Gets the type of item.
        /// </summary>
        public HelpItemType Type { get; protected set; }

        /// <summary>
        /// Gets the category that this item may belong to (if nested).
        /// </summary>
        public HelpCategory Category { get; set; }

        /// <summary>
        /// Creates a list of help items from JSON.
        /// This uses the current user interface culture to lookup items in the JSON.
        /// It falls back to the two-letter language name and then to "en-US".
        /// </summary>
        /// <param name="json">The json to examine.</param>
        /// <returns>A list of help items.</returns>
        /// <exception cref="HelpException">Thrown if a help item cannot be found or created.</exception>
        public static List<HelpItem> FromJson(string json)
        {
            // Parse JSON string for all matching items
            IDictionary<string, object> values = JsonParser.FromJson(json);

            // Determine the current culture/locale
            // Culture locale name: 'en-ca'
            // Culture language name: 'en', etc.
            CultureInfo culture = CultureInfo.CurrentUICulture;

            // Get all items by culture (for example, look for all 'en-ca' items)
            object items = new List<object>();
            // The first key found wins even if its value is not a list; later fallbacks are then
            // skipped and the check below throws.
            if (values.ContainsKey(culture.Name))
            {
                // Default to specific culture by name that matched
                items = values[culture.Name];
            }
            else if (values.ContainsKey(culture.TwoLetterISOLanguageName.ToLower()))
            {
                // Default to two-letter iso language name (guaranteed lower case)
                items = values[culture.TwoLetterISOLanguageName.ToLower()];
            }
            else if (values.ContainsKey("en-US"))
            {
                // Default to last-resort en-US culture
                items = values["en-US"];
            }

            // If no key matched, items is still the empty list created above, so the result is an
            // empty list and nothing is thrown. The value must be a List<object>; other list types
            // are rejected here.
            List<object> itemsList = items as List<object>;

            // Only lists are allowed under culture name element [required]
            if (itemsList == null)
            {
                throw new HelpException("Unable to locate suitable locale.");
            }

            // Create list of help items
            List<HelpItem> toReturn = new List<HelpItem>();
            foreach (object item in itemsList)
            {
                // One invalid entry throws out of the whole load, so no partial list is returned.
                toReturn.Add(FromObject(item));
            }

            return toReturn;
        }

        /// <summary>
        /// Reads the context id, type and name of this item from a parameter bag.
        /// </summary>
        /// <param name="info">The object to parse.</param>
        /// <exception cref="HelpException">Thrown if the object cannot be parsed.</exception>
        protected virtual void Parse(IDictionary<string, object> info)
        {
            // A missing or null ContextID gives 0. Convert.ToInt32 rounds a fractional number half
            // to even, so 12.5 becomes 12. A non-numeric string throws FormatException, not
            // HelpException.
            this.ContextId = info.ContainsKey("ContextID") ? Convert.ToInt32(info["ContextID"]) : 0;
            this.Type = GetHelpItemType(info);
            // The name key must be present. A null or non-string value becomes an empty string.
            this.Name = (info["name"] as string) ?? string.Empty;
        }

        /// <summary>
        /// Creates a help item from an object.
        /// Commonly, this is used for parsing JSON and other intermediary formats.
        /// </summary>
        /// <param name="obj">The object derived from parsing the source material.</param>
        /// <returns>A help item.</returns>
        /// <exception cref="HelpException">Thrown if the object cannot be parsed.</exception>
        protected static HelpItem FromObject(object obj)
        {
            // A non-dictionary entry gives null here, which GetHelpItemType rejects with
            // HelpException.
            var info = obj as IDictionary<string, object>;

            // If 'type' is 'category', mark as category
            HelpItemType type = GetHelpItemType(info);

            // The type is read before construction so that the concrete class matches it. Parse
            // then reads the same key again to set Type.
            return type == HelpItemType.Category ? (HelpItem)CategoryFromDictionary(info) : TopicFromDictionary(info);
        }

        /// <summary>
        /// Creates a help category from a dictionary.
        /// </summary>
        /// <param name="info">The dictionary.</param>
        /// <returns>A help category.</returns>
        private static HelpCategory CategoryFromDictionary(IDictionary<string, object> info)
        {
            var item = new HelpCategory();
            item.Parse(info);
            return item;
        }

        /// <summary>
        /// Creates a help topic from a dictionary.
        /// </summary>
        /// <param name="info">The dictionary.</param>
        /// <returns>A help topic.</returns>
        private static HelpTopic TopicFromDictionary(IDictionary<string, object> info)
        {
            var topic = new HelpTopic();
            topic.Parse(info);
            return topic;
        }

        /// <summary>
        /// Gets the <see cref="HelpItemType"/> from a parameter bag.
        /// </summary>
        /// <param name="item">The parameter bag.</param>
        /// <returns>A <see cref="HelpItemType"/>.</returns>
        private static HelpItemType GetHelpItemType(IDictionary<string, object> item)
        {
            // Ignore null
            if (item != null)
            {
                // If 'type' is 'category', mark as category
                string type = (item.ContainsKey("type") ? item["type"] as string : null) ?? string.Empty;

                // Matching ignores case, so "Category" and "CATEGORY" both count. Any other value,
                // including an empty one, reaches the throw below.
                if (type.Equals("category", StringComparison.OrdinalIgnoreCase))
                {
                    return HelpItemType.Category;
                }

                if (type.Equals("topic", StringComparison.OrdinalIgnoreCase))
                {
                    return HelpItemType.Topic;
                }
            }

            throw new HelpException("Invalid help item type.");
        }
    }
}
