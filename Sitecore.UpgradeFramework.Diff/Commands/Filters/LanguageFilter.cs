/*
 * Keeps only the listed languages in content commands. For an added item, it deletes the
 * serialized versions whose language is not listed. For a changed item, it deletes add, change and
 * delete version subcommands for unlisted languages. The command is changed in place and the same
 * instance is returned; every other command type passes through untouched.
 */
using System.Collections;

using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Commands.Filters
{
	public class LanguageFilter : ICommandFilter
	{
		/// <summary>
		/// Holds language names compared case-sensitively; an empty list removes every version.
		/// </summary>
		private readonly ArrayList languages;

		public LanguageFilter()
		{
			this.languages = new ArrayList();
		}

		public ArrayList Languages
		{
			get { return this.languages; }
		}

		public ICommand FilterCommand(ICommand command)
		{
			if (command is ChangeItemCommand || command is AddItemCommand)
			{
				if (command is AddItemCommand)
				{
					AddItemCommand newCommand = command as AddItemCommand;

					if (newCommand != null)
					{
						Sitecore.Data.Serialization.ObjectModel.SyncItem item = newCommand.AddedItem;

						// Walks backwards so that RemoveAt does not shift indexes that have not
						// been visited yet.
						for (int x = item.Versions.Count - 1; x >= 0; x--)
						{
							if (RemoveCommand(item.Versions[x].Language))
							{
								item.Versions.RemoveAt(x);
							}
						}
					}
				}
				else if (command is ChangeItemCommand)
				{
					ChangeItemCommand newCommand = command as ChangeItemCommand;

					for (int x = newCommand.Commands.Count - 1; x >= 0; x--)
					{
						string language = string.Empty;

						if (newCommand.Commands[x] is AddVersionCommand)
						{
							AddVersionCommand versionCommand = newCommand.Commands[x] as AddVersionCommand;

							if (versionCommand != null)
							{
								language = versionCommand.Language;
							}
						}
						else if (newCommand.Commands[x] is ChangeVersionCommand)
						{
							ChangeVersionCommand versionCommand = newCommand.Commands[x] as ChangeVersionCommand;

							if (versionCommand != null)
							{
								language = versionCommand.Language;
							}
						}
						else if (newCommand.Commands[x] is DeleteVersionCommand)
						{
							DeleteVersionCommand versionCommand = newCommand.Commands[x] as DeleteVersionCommand;

							if (versionCommand != null)
							{
								language = versionCommand.Language;
							}
						}

						// Subcommands that are not version commands leave language empty and are
						// always kept. With languages {"en"}, [AddVersion "da", a field change,
						// ChangeVersion "en"] loses only the AddVersion.
						if (!string.IsNullOrEmpty(language) && RemoveCommand(language))
						{
							newCommand.Commands.RemoveAt(x);
						}
					}
				}

			}

			return command;
		}

		public ICommandFilter Clone()
		{
			// The clone gets its own list, so languages added to it later do not affect this
			// filter.
			LanguageFilter filter = new LanguageFilter();

			for (int i = 0; i < this.languages.Count;i++ )
			{
				string language = this.languages[i] as string;
				filter.languages.Add(language != null ? language.Clone() : language);

			}

			return filter;

		}

		/// <summary>
		/// Returns true, meaning drop, when the language matches no listed entry; for languages
		/// {"en"}, "en" is kept and "EN" is dropped.
		/// </summary>
		protected bool RemoveCommand(string language)
		{
			foreach (string lang in this.languages)
			{
				if (string.Compare(language, lang, false) == 0)
					return false;
			}

			return true;
		}
	}
}
