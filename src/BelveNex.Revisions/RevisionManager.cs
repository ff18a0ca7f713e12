namespace BelveNex.Revisions
{
    /// <summary>
    /// Revisions (snapshots) of constructs; the server holds one. The files built so far call none of its members.
    /// </summary>
    public class RevisionManager
    {
    }
}
