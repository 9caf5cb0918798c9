/// <summary>
/// A BundlesLoader whose Start and LoadChapter have empty bodies, so the callback is never invoked.
/// </summary>
public class ChaptersLoader : BundlesLoader
{
    void Start()
    {

    }

    public void LoadChapter(int chapterIndex, System.Action callback = null)
    {
    }
}
