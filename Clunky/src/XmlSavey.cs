/*
 * Writes an indented XML file element by element, keeping open elements on a stack of TagBlock
 * handles. Open or Open_NoVersionControl creates the stream and the XmlWriter, and WriteBeginTag
 * pushes a block and returns it. WriteText writes only into the innermost block, and WriteEndTag
 * closes a block together with anything still open inside it. Close ends any remaining elements,
 * releases the writer and stream, and commits through FileSystem when the file was opened with
 * version control. Failures are recorded in lastError and foundErrors rather than thrown, and once
 * an error is recorded no further end tags are written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Clunky
{
    public class XmlSavey
    {
        public bool Open(string contentRelLocation)
        {
            return OpenInternal(contentRelLocation, true, false);
        }

        public bool Open_NoVersionControl(string contentRelLocation, bool isLocationProcessRelative = false)
        {
            return OpenInternal(contentRelLocation, false, isLocationProcessRelative);
        }

        protected bool OpenInternal(string contentRelLocation, bool _useVersionControl, bool isLocationProcessRelative = false)
        {
            // Close runs before the fields are reset, so a file that is already open is finished
            // and committed under its own location and version-control flag.
            Close();
            fileLocation = contentRelLocation;
            tagStack.Clear();
            lastError = "";
            lastWarning = "";
            foundErrors = false;

            useVersionControl = _useVersionControl;
            string fullLocation = "";
            stream = useVersionControl ? FileSystem.OpenContentStreamForSave(contentRelLocation, out fullLocation) : FileSystem.OpenContentStreamForSave_NoVersionControl(contentRelLocation, out fullLocation, isLocationProcessRelative);
            if (stream == null)
            {
                Error("failed to open file for write (" + fullLocation + ")");
                return false;
            }
            writer = XmlWriter.Create(stream);
            if (writer == null)
            {
                Error("failed to create xml writer");
                return false;
            }
            Newline();
            return true;
        }

        public void Close()
        {
            if (tagStack.Count > 0)
            {
                Warning("Closed before completed writing tags");
                // Leftover tags are ended innermost first, one per pass. The loop stops once an
                // error is recorded, because WriteEndTag can then write nothing.
                while (tagStack.Count > 0 && !HasFoundError())
                    WriteEndTag(CurrentTagBlock);
            }
            bool success = false;
            if (writer != null)
            {
                writer.Close();
                writer = null;
                success = true;
            }
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
            // The commit depends only on a writer having been open and on the version-control
            // flag.
            if (success && useVersionControl)
            {
                FileSystem.CommitSaveContent(fileLocation);
            }
        }

        public bool IsOpen()
        {
            return writer != null;
        }

        public bool HasFoundError()
        {
            return foundErrors;
        }

        public bool GetError(out string message)
        {
            if (foundErrors)
            {
                message = lastError;
                return true;
            }
            message = "";
            return false;
        }

        public string FileLocation
        {
            get { return fileLocation; }
        }

        public class TagBlock
        {
            public bool wroteEnd = false;
            public readonly string name = "";

            public TagBlock(string myName)
            {
                name = myName;
            }
        }

        public TagBlock CurrentTagBlock
        {
            get
            {
                // A Stack enumerates from the top, so the first element is the innermost open
                // block, or null when no block is open.
                return tagStack.FirstOrDefault();
            }
        }

        public TagBlock WriteBeginTag(string name)
        {
            TagBlock tag = new TagBlock(name);
            // Pushing before Indent indents the element one step for each open tag, itself
            // included.
            tagStack.Push(tag);

            Indent();
            writer.WriteStartElement(name);
            Newline();

            return tag;
        }

        public void WriteEndTag(TagBlock block)
        {
            // depth is the block's distance from the bottom of the stack, and popping continues
            // until only depth entries remain. With A, B and C open and A passed, C and B are
            // closed with warnings and then A, which leaves the stack empty.
            int depth = 0;
            if (!IsWritingTagBlock(block, out depth))
            {
                Error("Attempting to write unmatched end tag " + block.name);
            }
            else
            {
                do
                {
                    // Indent runs before Pop, so the end tag lines up with its start tag.
                    Indent();
                    TagBlock topBlock = tagStack.Pop();
                    writer.WriteEndElement();
                    MarkWroteEnd(topBlock);
                    Newline();

                    if (topBlock != block)
                    {
                        Warning("Failed to call WriteEndTag for nested tag block " + topBlock.name + " before writing end tag for outer tag block " + block.name + ". Nested block end tags will be written automatically.");
                    }
                } while (tagStack.Count - 1 >= depth);
            }
        }

        public bool IsWritingTagBlock(TagBlock tag)
        {
            int depth = 0;
            return IsWritingTagBlock(tag, out depth);
        }

        public bool IsWritingTagBlock(TagBlock tag, out int depth)
        {
            // After any recorded error every block reads as not open, which stops WriteEndTag and
            // Close from writing more.
            if (foundErrors)
            {
                depth = -1;
                return false;
            }
            for (int i = 0; i < tagStack.Count; ++i)
            {
                if (tagStack.ElementAt(i) == tag)
                {
                    // Index 0 is the top of the stack, so Count - 1 - i gives the position counted
                    // from the bottom.
                    depth = tagStack.Count - 1 - i;
                    return true;
                }
            }
            depth = -1;
            return false;
        }

        public bool WriteText(TagBlock block, string text)
        {
            // Text may go only into the innermost open block, so it can never land while a nested
            // element is still open.
            if (block != CurrentTagBlock)
            {
                Error("Failed trying to write contents for block " + block.name + " because it is not the current deepest block.");
                return false;
            }
            else
                writer.WriteString(text);
            Newline();
            return true;
        }

        private void Warning(string message)
        {
            // Only the latest warning is kept, and warnings do not set foundErrors.
            string warnMsg = "warning writing " + fileLocation + " : " + message + "\n";
            if (warnMsg != lastWarning)
            {
                lastWarning = warnMsg;
            }
        }

        private void Error(string message)
        {
            // Setting foundErrors makes IsWritingTagBlock report false from then on; only the
            // newest message is kept.
            foundErrors = true;

            string errMsg = "error writing " + fileLocation + " : " + message + "\n";
            if (errMsg != lastError)
            {
                lastError = errMsg;
            }
        }

        private void MarkWroteEnd(TagBlock tag)
        {
            if (tag.wroteEnd)
            {
                Error("Internal error writing end tag " + tag.name + ", somehow wrote the same end tag twice!");
            }
            tag.wroteEnd = true;
        }

        private void Indent()
        {
            // Two spaces for each open tag.
            for (int i = 0; i < tagStack.Count; ++i)
            {
                writer.WriteWhitespace("  ");
            }
        }

        private void Newline()
        {
            writer.WriteWhitespace("\n");
        }

        private string fileLocation = "";
        private XmlWriter writer;
        private Stream stream;
        private Stack<TagBlock> tagStack = new Stack<TagBlock>();
        private bool foundErrors;
        private string lastError = "";
        private string lastWarning = "";
        private bool useVersionControl = true;

    }
}
