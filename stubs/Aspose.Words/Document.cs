// Stand-in for the Aspose.Words package, not the real package: only the members the back end calls.
// Documents are Word 2007+ (.docx, OOXML) files read and written by NPOI XWPF; a legacy binary .doc
// template cannot be opened. Save writes OOXML whatever the extension (Word opens a ".doc" holding OOXML);
// there is no renderer, so saving as ".pdf" is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace Aspose.Words
{
    public enum ImportFormatMode { UseDestinationStyles, KeepSourceFormatting }

    public class Document
    {
        internal XWPFDocument Doc;

        public Document() { Doc = new XWPFDocument(); }

        public Document(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var head = new byte[2];
                fs.Read(head, 0, 2);
                if (head[0] != (byte)'P' || head[1] != (byte)'K')
                    throw new NotSupportedException("the Aspose.Words stand-in opens only .docx (OOXML) documents: " + fileName);
                fs.Position = 0;
                Doc = new XWPFDocument(fs);
            }
        }

        private CT_Body Body => Doc.Document.body;

        /// <summary>Empties the body (paragraphs and tables); the page setup stays.</summary>
        public void RemoveAllChildren()
        {
            while (Doc.BodyElements.Count > 0) Doc.RemoveBodyElement(0);
            Body.Items.Clear();
            Body.ItemsElementName.Clear();
        }

        /// <summary>
        /// Appends the source's body on a new page. Into an empty document the source is taken whole
        /// (styles, page setup, headers and footers included); later sources bring their body and pictures,
        /// and use this document's styles and page setup.
        /// </summary>
        public void AppendDocument(Document source, ImportFormatMode mode)
        {
            var copy = new MemoryStream();
            source.Doc.Write(copy);
            var src = new XWPFDocument(new MemoryStream(copy.ToArray()));
            if (Body.Items.Count == 0) { Doc = src; return; }

            foreach (XWPFParagraph p in Paragraphs(src))
                foreach (XWPFRun r in p.Runs)
                    foreach (XWPFPicture pic in r.GetEmbeddedPictures())
                    {
                        XWPFPictureData data = pic.GetPictureData();
                        if (data != null) pic.GetCTPicture().blipFill.blip.embed = Doc.AddPictureData(data.Data, (int)data.GetPictureType());
                    }

            CT_P pageBreak = new CT_P();
            pageBreak.AddNewR().AddNewBr().type = ST_BrType.page;
            Body.Items.Add(pageBreak);
            Body.ItemsElementName.Add(DocumentBodyItemChoiceType.p);
            CT_Body from = src.Document.body;
            for (int i = 0; i < from.Items.Count; i++) { Body.Items.Add(from.Items[i]); Body.ItemsElementName.Add(from.ItemsElementName[i]); }
        }

        /// <summary>Every paragraph: body, table cells (nested too), headers and footers.</summary>
        internal static IEnumerable<XWPFParagraph> Paragraphs(XWPFDocument doc)
        {
            IEnumerable<IBodyElement> all = doc.BodyElements
                .Concat(doc.HeaderList.SelectMany(h => h.BodyElements)).Concat(doc.FooterList.SelectMany(f => f.BodyElements));
            return all.SelectMany(Flatten);
        }

        private static IEnumerable<XWPFParagraph> Flatten(IBodyElement e)
        {
            if (e is XWPFParagraph p) return new[] { p };
            if (e is XWPFTable t) return t.Rows.SelectMany(r => r.GetTableCells()).SelectMany(c => c.BodyElements).SelectMany(Flatten);
            return Enumerable.Empty<XWPFParagraph>();
        }

        public void Save(string fileName)
        {
            if (Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("the Aspose.Words stand-in has no PDF renderer");
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write)) Doc.Write(fs);
        }
    }

    public class DocumentBuilder
    {
        private readonly Document document;
        private CT_P paragraph;   // the cursor: before item 'index' of this paragraph
        private int index;

        /// <summary>The cursor starts at the beginning of the first paragraph.</summary>
        public DocumentBuilder(Document doc)
        {
            document = doc;
            paragraph = Document.Paragraphs(doc.Doc).FirstOrDefault()?.GetCTP();
        }

        public Document Document => document;

        /// <summary>Puts the cursor just after the start of the named bookmark; false (cursor unchanged) when there is none.</summary>
        public bool MoveToBookmark(string bookmarkName)
        {
            foreach (XWPFParagraph p in Document.Paragraphs(document.Doc))
            {
                CT_P ctp = p.GetCTP();
                for (int i = 0; i < ctp.Items.Count; i++)
                    if (ctp.ItemsElementName[i] == ParagraphItemsChoiceType.bookmarkStart && (ctp.Items[i] as CT_Bookmark)?.name == bookmarkName)
                    {
                        paragraph = ctp; index = i + 1;
                        return true;
                    }
            }
            return false;
        }

        /// <summary>Inserts the text at the cursor in the formatting of the nearest run; "\n" becomes a line break.</summary>
        public void Write(string text)
        {
            if (paragraph == null) { paragraph = document.Doc.CreateParagraph().GetCTP(); index = 0; }
            var run = new CT_R();
            CT_R near = paragraph.Items.Cast<object>().Skip(index).OfType<CT_R>().FirstOrDefault()
                ?? paragraph.Items.Cast<object>().Take(index).OfType<CT_R>().LastOrDefault();
            if (near?.rPr != null) run.rPr = near.rPr;
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AddNewBr();
                CT_Text t = run.AddNewT();
                t.Value = lines[i];
                t.space = "preserve";
            }
            paragraph.Items.Insert(index, run);
            paragraph.ItemsElementName.Insert(index, ParagraphItemsChoiceType.r);
            index++;
        }
    }
}

namespace Aspose.Words.Tables { internal static class Placeholder { } }    // only imported by the back end
namespace Aspose.Words.Saving { internal static class Placeholder { } }    // only imported by the back end
namespace Aspose.Words.Rendering { internal static class Placeholder { } } // only imported by the back end
namespace Aspose.Words.Lists { internal static class Placeholder { } }     // only imported by the back end
namespace Aspose.Words.Fonts { internal static class Placeholder { } }     // only imported by the back end
namespace Aspose.Words.Drawing { internal static class Placeholder { } }   // only imported by the back end
