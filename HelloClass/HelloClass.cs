/*
 * Builds a one-page PDF with the FastPDFGen library: options are set before start opens the output
 * file, then a page from a template file gets text in its named fields and an image, and endPage
 * and finish close it.
 */
using MIDATRO;

class HelloClass
{
    static void Main()
    {
        FastPDFGen pdf = new FastPDFGen(
            "<LICENSE-KEY>" );
        pdf.compressField();
        pdf.setCryptMode("", "", true, false, false, false);
        pdf.start("pdfgensample1_r.pdf");
        // Each field and image call below sits between startPage and endPage.
        pdf.startPage("pdfgensample1.pdf.tpl");
        pdf.setPageFieldData("f1", "漢字ABC");
        pdf.setPageFieldData("f2", "abcdefghi");
        pdf.setPageFieldData("f3", "12,345,678");
        // The text holds a newline character between its two alphabets.
        pdf.setPageFieldData("f4", "abcdefghijklmnopqrstuvwxyz\nabcdefghijklmnopqrstuvwxyz");
        pdf.setPageFieldDataWithAttribute("f5", "By introducing conceptions borrowed from the Quantum Theory as established by Planck, which had gradually come to occupy a prominent position in the science of theoretical physics, he succeeded in working out and presenting a picture of atomic structure that, with later improvements (mainly as a result of Heisenberg's ideas in 1925), still fitly serves as an elucidation of the physical and chemical properties of the elements.",
            10.5f, 8, 3368601, null, 1, -5);
        pdf.setPageFieldData("f6", "1000131-3-2-503DDDD9");
        pdf.setPageImageData("PM9PDFGen.jpg", 200, 500, 0.6f);
        pdf.endPage();
        // Called after endPage, so the page is closed first.
        pdf.finish();
        pdf = null;
    }
}
