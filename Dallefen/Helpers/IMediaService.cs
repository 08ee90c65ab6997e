namespace Dallefen.Helpers
{
    /// <summary>
    /// Implemented by each platform head: puts a copy of the photo at path into the device's public
    /// gallery under filename.
    /// </summary>
    public interface IMediaService
    {
        void SaveImageFromByte(string path, string filename);
    }
}
