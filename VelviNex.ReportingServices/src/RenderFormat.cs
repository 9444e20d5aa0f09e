/*
 * Gives shared render format instances, each created once when the class is first used, so callers
 * can pass RenderFormat.Pdf and similar without building their own. The fields are readonly
 * references to these objects. MHtml is backed by the web archive format class.
 */
using VelviNex.ReportingServices.RenderFormats;

namespace VelviNex.ReportingServices
{
    public static class RenderFormat
    {
        public static readonly IRenderFormat Atom = new AtomRenderFormat();
        public static readonly IRenderFormat Csv = new CsvRenderFormat();
        public static readonly IRenderFormat Excel = new ExcelRenderFormat();
        public static readonly IRenderFormat Html = new HtmlRenderFormat();
        public static readonly IRenderFormat Image = new ImageRenderFormat();
        public static readonly IRenderFormat MHtml = new WebArchiveRenderFormat();
        public static readonly IRenderFormat Pdf = new PdfRenderFormat();
        public static readonly IRenderFormat PowerPoint = new PowerPointRenderFormat();
        public static readonly IRenderFormat Xml = new XmlRenderFormat();
        public static readonly IRenderFormat Word = new WordRenderFormat();
        public static readonly IRenderFormat Rgdi = new RgdiRenderFormat();
    }
}
