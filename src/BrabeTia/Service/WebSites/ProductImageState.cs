namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// The picture shown large on a product page; the thumbnails change it.
    /// </summary>
    public class ProductImageState
    {
        public string ImgString { get; private set; } = "";
        public string ImgAlt { get; private set; } = "";
        public event Action OnChange;

        public void SetPath(string path, string alt)
        {
            ImgString = path;
            ImgAlt = alt;
            OnChange?.Invoke();
        }
    }
}
