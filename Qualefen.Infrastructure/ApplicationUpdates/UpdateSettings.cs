/*
 * Reads and writes single string values in the per-user configuration file, under a userSettings
 * section named after this class's full type name. Each access opens the configuration anew, so
 * nothing is cached between calls. The getter returns null when the group, section or setting is
 * missing. The setter creates the group and section as needed and then saves the file.
 */
using System;
using System.Configuration;
using System.Xml;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
	/// <remarks>
	///		User-scoped application settings are not always properly read or stored to disk, so this class reads and writes the user configuration file XML manually.
	/// </remarks>
	internal sealed class UpdateSettings
	{

		private static readonly string s_sectionName = typeof(UpdateSettings).FullName;
		private const string s_userSetings = "userSettings";
		private const string s_value = "value";

		public static UpdateSettings Instance { get; } = new UpdateSettings();

		public string this[string propertyName]
		{
			get
			{
				string returnValue = null;
				UserSettingsGroup userSection = (UserSettingsGroup)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).SectionGroups[s_userSetings];
				if (userSection != null)
				{
					ClientSettingsSection section = (ClientSettingsSection)userSection.Sections[s_sectionName];
					if (section != null)
					{
						SettingElement setting = section.Settings.Get(propertyName);
						if (setting != null)
							returnValue = setting.Value.ValueXml.InnerText;
					}
				}
				return returnValue;
			}

			set
			{
				Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
				UserSettingsGroup userSection = (UserSettingsGroup)configuration.SectionGroups[s_userSetings];
				if (userSection == null)
				{
					userSection = new UserSettingsGroup();
					configuration.SectionGroups.Add(s_userSetings, userSection);
				}
				ClientSettingsSection section = (ClientSettingsSection)userSection.Sections[s_sectionName];
				if (section == null)
				{
					section = new ClientSettingsSection();
					// MachineToLocalUser allows this section to be defined in the user-level file
					// that this setter saves.
					section.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
					userSection.Sections.Add(s_sectionName, section);
				}
				XmlElement element = new XmlDocument().CreateElement(s_value);
				element.InnerText = value;
				// The value goes in as the inner text of a value element, which is exactly what
				// the getter reads back through ValueXml.InnerText.
				SettingElement setting = new SettingElement(propertyName, SettingsSerializeAs.String);
				setting.Value.ValueXml = element;
				section.Settings.Add(setting);
				configuration.Save();
			}
		}
	}
}
