namespace Teldetia.Client.Managers
{
    /// <summary>
    /// The kind of a required file, and the Type that FileServices.GetFile takes: 1 a content file,
    /// 2 a layout.
    /// </summary>
    public enum PlaylistContentType { Content = 1, Playlist = 2 }
}
