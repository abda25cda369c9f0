/*
 * Page orientation for PDF output; MainWindow's test screenshot uses LANDSCAPE.
 */
namespace AlvaNex.Class
{
	internal enum PdfOrientation
	{
		PORTRAIT,
		LANDSCAPE
	}
}
