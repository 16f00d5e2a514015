/*
 * Thin static wrapper over the Helpshift Android SDK that shows the FAQ screen on the
 * application's main activity, sets the user identifier and reads the notification count. ShowFAQs
 * turns the managed metadata, tags and option dictionaries into one JavaDictionary of SDK options.
 */
using System.Collections.Generic;
using Android.Content;
using SyraLin.Application;
using SyraLin.Base;
using Android.Runtime;

namespace SyraLin.CustomerSupport.Helpshift
{
	public static class Helpshift
	{
		/// <summary>
		/// Displays the Helpshift Help Center
		/// </summary>
		[MergerForceUpdate]
		public static void ShowFAQs(Dictionary<string, string> metadata = null, Dictionary<string, string> options = null, List<string> tags = null)
		{
			// Only when all three arguments are null is the option-less overload used; an empty
			// but non-null dictionary still goes down the options path.
			if ((null == metadata) && (null == options) && (null == tags))
			{
				Com.Helpshift.Helpshift.showFAQs(Application.Application.Current.MainActivity);
			}
			else
			{
				JavaDictionary helpshiftOptions = new JavaDictionary();

				if (null != metadata)
				{
					JavaDictionary m = new JavaDictionary(metadata);

					// Tags are added only inside the metadata branch, so tags passed with null
					// metadata are not sent.
					if ((null != tags) && (tags.Count > 0))
					{
						helpshiftOptions.Add("hs-tags", tags.ToArray());
					}

					helpshiftOptions.Add("hs-custom-metadata", m);
				}

				if (null != options)
				{
					foreach (KeyValuePair<string, string> pair in options)
					{
						switch (pair.Key)
						{
							case "enableContactUs":
								// Only these three exact strings map to SDK enum values; any other
								// value adds no enableContactUs entry at all.
								switch (pair.Value)
								{
									case "AFTER_VIEWING_FAQS":
										helpshiftOptions.Add("enableContactUs", Com.Helpshift.Helpshift.ENABLE_CONTACT_US.AfterViewingFaqs);
										break;

									case "ALWAYS":
										helpshiftOptions.Add("enableContactUs", Com.Helpshift.Helpshift.ENABLE_CONTACT_US.Always);
										break;

									case "NEVER":
										helpshiftOptions.Add("enableContactUs", Com.Helpshift.Helpshift.ENABLE_CONTACT_US.Never);
										break;

									default:
										break;
								}
								break;

							default:
								// Any other key is passed through with its string value unchanged.
								helpshiftOptions.Add(pair.Key, pair.Value);
								break;
						}
					}
				}

				Com.Helpshift.Helpshift.showFAQs(Application.Application.Current.MainActivity, helpshiftOptions);
			}
		}

		/// <summary>
		/// Sets the Identifier for reports
		/// </summary>
		[MergerForceUpdate]
		public static void SetUserIdentifier(string id)
		{
			Com.Helpshift.Helpshift.setUserIdentifier(id);
		}

		/// <summary>
		/// Property for the current badge counter
		/// </summary>
		[MergerForceUpdate]
		public static int BadgeCounter
		{
			[MergerForceUpdate]
			get
			{
				return (int) Com.Helpshift.Helpshift.notificationCount; 
			}
		}
	}
}
