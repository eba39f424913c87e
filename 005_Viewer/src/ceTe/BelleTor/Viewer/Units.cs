namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Specifies the measurement units used in PdfViewer Control methods and properties.
    /// </summary>
    public enum Units : int
    {
        /// <summary>Picas</summary>
        Picas = 0, 
        /// <summary>Centimeters</summary>
        Centimeters = 1, 
        /// <summary>Millimeters</summary>
        Millimeters = 2, 
        /// <summary>Inches</summary>
        Inches = 3, 
        /// <summary>Pdf Points</summary>
        PdfPoints = 4
    }
}
