namespace MovieMaker.Models
{
    /// <summary>
    /// A media file used by the project.
    /// </summary>
    public class MaterialModel
    {
        public string SourceFileAddress { get; set; }

        /// <summary>
        /// Set when the file was not found where SourceFileAddress says.
        /// </summary>
        public bool IsNotFound { get; set; }
    }
}
