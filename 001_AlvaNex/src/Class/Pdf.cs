/*
 * Writes a PDF of A4 pages with images centred on grid positions. PdfRender holds one current
 * page: AddPage must run before AddImage, which draws on the most recently added page, and Save
 * writes the document to the path given at construction.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace AlvaNex.Class {
    class PdfParams {
        public PdfOrientation Orientation { get; set; } = PdfOrientation.PORTRAIT;

        // monter dans descendre attention ecriture inverse de l'axe y
        public int Column = 2;
        public int Row = 5;            // compris entre 1 et 9
        public bool NewPage { get; set; } = true;

    }

    class PdfRender {
        private readonly PdfDocument document;
        private readonly string filepath;
        private PdfPage page;

        public PdfRender(string file, string title) {
            filepath = file;
            document = new PdfDocument();
            document.Info.Title = title;
        }

        public void AddPage(PdfParams param) {
            page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            if (param.Orientation == PdfOrientation.LANDSCAPE) {
                page.Orientation = PdfSharp.PageOrientation.Landscape;
            }
        }

        public void Save() {
            document.Save(filepath);
        }

        internal void AddImage(XImage xImage, PdfParams param) {
            var graph = XGraphics.FromPdfPage(page);
            // Column/4 and Row/10 give the image centre as a fraction of the page size, and
            // pixels*72/DPI converts the image size to points. For example, Column 2 on a
            // 595-point-wide page gives 297.5; a 300-pixel image at 96 DPI is 225 points wide, so
            // its left edge lands at 185.
            var horizontalPos = page.Width.Point * param.Column / 4 - (xImage.PixelWidth * 72 / xImage.HorizontalResolution / 2);
            var verticalPos = page.Height.Point * param.Row / 10 - (xImage.PixelHeight * 72 / xImage.VerticalResolution / 2);
            graph.DrawImage(xImage, horizontalPos, verticalPos);
            graph.Dispose();
        }
    }
}
