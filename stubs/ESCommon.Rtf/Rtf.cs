// Stand-in for the outside library ESCommon.Rtf, which no registry serves: an RTF document model
// and writer with only the members that DiffRTF in src/ uses.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace ESCommon.Rtf
{
    public enum RtfCharacterFormatting { Regular = 0 }

    public class RtfFont
    {
        public string Name { get; private set; }

        public RtfFont(string name)
        {
            Name = name;
        }
    }

    public class RtfColor
    {
        public Color Color { get; private set; }

        public RtfColor(Color color)
        {
            Color = color;
        }
    }

    /// <summary>Colours are numbered from 1 in the order added; 0 is the automatic colour.</summary>
    public class RtfColorCollection : List<RtfColor> { }

    public class RtfDocument
    {
        /// <summary>Fonts are numbered from 1 in the order added.</summary>
        public List<RtfFont> FontTable { get; private set; }
        public RtfColorCollection ColorTable { get; private set; }
        public int DefaultFont { get; set; }
        public List<RtfParagraph> Contents { get; private set; }

        public RtfDocument()
        {
            FontTable = new List<RtfFont>();
            ColorTable = new RtfColorCollection();
            DefaultFont = 1;
            Contents = new List<RtfParagraph>();
        }
    }

    public class RtfText
    {
        public string Text { get; protected set; }

        public RtfText(string text)
        {
            Text = text;
        }
    }

    /// <summary>A run of text in one colour; colour index 0 is the automatic colour.</summary>
    public class RtfFormattedText : RtfText
    {
        public int ColorIndex { get; private set; }

        /// <summary>
        /// This stub drops the formatting argument and never writes it, so every run carries only
        /// its colour, unlike the ESCommon.Rtf library, which keeps the formatting and applies it
        /// to the run.
        /// </summary>
        public RtfFormattedText(string text, RtfCharacterFormatting formatting, int colorIndex) : base(text)
        {
            ColorIndex = colorIndex;
        }

        public RtfFormattedText(RtfCharacterFormatting formatting, int colorIndex) : this(string.Empty, formatting, colorIndex) { }
        public RtfFormattedText(string text, int colorIndex) : this(text, RtfCharacterFormatting.Regular, colorIndex) { }
        public RtfFormattedText(string text, RtfCharacterFormatting formatting) : this(text, formatting, 0) { }
        public RtfFormattedText(string text) : this(text, RtfCharacterFormatting.Regular, 0) { }

        public void AppendText(string text)
        {
            Text += text;
        }
    }

    public class RtfParagraphContentsCollection : List<RtfText> { }

    public class RtfParagraph
    {
        public RtfParagraphContentsCollection Contents { get; private set; }

        public RtfParagraph()
        {
            Contents = new RtfParagraphContentsCollection();
        }

        public void AppendText(string text)
        {
            Contents.Add(new RtfText(text));
        }

        public void AppendText(RtfFormattedText text)
        {
            Contents.Add(text);
        }
    }

    public class RtfFormattedParagraph : RtfParagraph { }

    public class RtfWriter
    {
        public void Write(TextWriter writer, RtfDocument document)
        {
            writer.Write(@"{\rtf1\ansi\deff" + document.DefaultFont + @"{\fonttbl");
            for (int i = 0; i < document.FontTable.Count; i++)
                writer.Write(@"{\f" + (i + 1) + @"\fnil " + Escape(document.FontTable[i].Name) + ";}");
            writer.Write(@"}{\colortbl;");
            foreach (RtfColor color in document.ColorTable)
                writer.Write(@"\red" + color.Color.R + @"\green" + color.Color.G + @"\blue" + color.Color.B + ";");
            writer.WriteLine("}");
            foreach (RtfParagraph paragraph in document.Contents)
            {
                writer.Write(@"\pard ");
                foreach (RtfText item in paragraph.Contents)
                {
                    RtfFormattedText run = item as RtfFormattedText;
                    if (run == null)
                        writer.Write(Escape(item.Text));
                    else
                        writer.Write(@"{\cf" + run.ColorIndex + " " + Escape(run.Text) + "}");
                }
                writer.WriteLine(@"\par");
            }
            writer.WriteLine("}");
        }

        private static string Escape(string text)
        {
            StringBuilder rtf = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch == '\\' || ch == '{' || ch == '}')
                    rtf.Append('\\').Append(ch);
                else if (ch > 127)
                    rtf.Append(@"\u").Append((short)ch).Append('?');
                else
                    rtf.Append(ch);
            }
            return rtf.ToString();
        }
    }
}
