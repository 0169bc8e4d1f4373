/// <summary>
/// Plain record of a library list's id, name, downloaded book ids and sample product ids.
/// </summary>
public class RDLibraryList
{
	// Notice data
	public string libraryListId;
	public string name;
	public string[] ownedAndDownloadedBookIds;
	public string[] sampleProductIds;
}
