namespace ValriLia.Web.Models
{
    /// <summary>
    /// The data of a second-level category (SclassHomeData is one kind).
    /// </summary>
    public interface ISclassData
    {
    }
}
