/*
 * Names the kinds of journal entry; Notebook shares Note's value.
 */
namespace MIVEREX.Journal
{
	public enum JournalItemType
	{
		Photo,
		Note,
		Notebook = Note
	}
}
