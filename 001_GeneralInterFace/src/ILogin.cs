namespace LoginInterFace
{
    /// <summary>
    /// The sign-in status control that the application hands to the image editor
    /// (ImageEditor.Login); the application's LoginStatus implements it.
    /// </summary>
    public interface ILogin
    {
    }
}
