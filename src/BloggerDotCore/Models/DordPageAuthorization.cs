namespace BloggerDotCore.Models
{
    /// <summary>
    /// The custom page rule, read from the DordPageRole setting.
    /// </summary>
    public class DordPageAuthorization : CustomPageAuthorization
    {
        protected override string RoleKey => "DordPageRole";
    }
}
