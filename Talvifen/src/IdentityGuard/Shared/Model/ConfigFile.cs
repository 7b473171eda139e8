/*
 * Reads a JSON string into four settings: a colour, a transaction URL stored as StsUrl, a label
 * and a logo URL. The label and logo entries are objects keyed by culture, and
 * GetProperCultureEntry picks one by full culture name, then by two-letter language, then by
 * "default". For the logo, the current identity image width picks a size name, and GetSizedUrlFor
 * returns a PNG URL for that size or a smaller one. A key that is missing, or JSON that parses to
 * null, leaves the matching properties null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Serialization;

namespace Talvifen.IdentityGuard.Shared.Model
{
	/// <summary>
	/// What is persisted in the phone's config file
	/// </summary>
	internal class ConfigFile
	{
		public string StsUrl { get; set; }
		public string Color { get; set; }
		public string Label { get; set; }
		public string LogoUrl { get; set; }

		public ConfigFile(string json)
		{
			IDictionary<string, object> configStrings = JsonParser.FromJson(json);
			if (configStrings == null)
			{
				// Every property stays null when the JSON yields no dictionary.
				return;
			}

			if (configStrings.ContainsKey("color"))
			{
				Color = (string)configStrings["color"];
			}
			if (configStrings.ContainsKey("transactionurl"))
			{
				StsUrl = (string)configStrings["transactionurl"];
			}
			if (configStrings.ContainsKey("label"))
			{
				var labelStrings = (IDictionary<string, object>)configStrings["label"];
				// Label is null when no entry matches the culture and there is no "default" entry.
				Label = (string)GetProperCultureEntry(labelStrings);
			}
			if (configStrings.ContainsKey("logo"))
			{
				var logoUrls = (IDictionary<string, object>) configStrings["logo"];
				var logoUrl =
					(IDictionary<string, object>) GetProperCultureEntry(logoUrls);

				if (logoUrl == null)
				{
					// Leaving the constructor here skips nothing else, because the logo is the
					// last key handled, and LogoUrl stays null.
					return;
				}

				String size = null;
				// A width of 240 gives "medium", and any width not listed, such as 480, falls back
				// to "small".
				switch (DimensionSet.Current.IdentityImageWidth)
				{
					case 112:
						size = "small";
						break;
					case 240:
						size = "medium";
						break;
					case 336:
						size = "large";
						break;
					case 420:
						size = "xlarge";
						break;
					default:
						size = "small";
						break;
				}
				LogoUrl = GetSizedUrlFor(logoUrl, size);
			}
		}

		private static object GetProperCultureEntry(IDictionary<string, object> dict)
		{
			// For the culture "fr-CA", the keys tried are "fr-CA", then "fr", then "default".
			if (dict.ContainsKey(CultureInfo.CurrentCulture.Name))
			{
				return dict[CultureInfo.CurrentCulture.Name];
			}
			if (dict.ContainsKey(CultureInfo.CurrentCulture.TwoLetterISOLanguageName))
			{
				return dict[CultureInfo.CurrentCulture.TwoLetterISOLanguageName];
			}
			if (dict.ContainsKey("default"))
			{
				return dict["default"];
			}
			return null;
		}

		/// <summary>
		/// A missing size steps down through xlarge, large, medium and small, and a missing small
		/// gives null. Only a non-empty URL ending in ".png", in any case, is returned; anything
		/// else gives null.
		/// </summary>
		private static string GetSizedUrlFor(IDictionary<string, object> dict, String size)
		{
			if (!dict.ContainsKey(size))
			{
				if (size.Equals("xlarge"))
				{
					return GetSizedUrlFor(dict, "large");
				}
				if (size.Equals("large"))
				{
					return GetSizedUrlFor(dict, "medium");
				}
				if (size.Equals("medium"))
				{
					return GetSizedUrlFor(dict, "small");
				}
				// A size name not in the step-down chain also ends here with null.
				return null;
			}
			var url = (string)dict[size];
			// The ".png" check ignores case, so "Logo.PNG" passes.
			if (!string.IsNullOrEmpty(url) && url.ToLower().EndsWith(".png"))
			{
				return url;
			}
			return null;
		}
	}
}
