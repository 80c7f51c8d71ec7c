/*
 * Reads and writes nested XML element files as a forward-only walk. XmlLoady wraps an XmlReader
 * and keeps a stack of TagBlocks for the elements it has entered. BeginReadingNextTagBlock steps
 * to the next child element and pushes it, ReadTagContents reads a leaf's text as a typed value,
 * and ReadToEndOfTagBlock consumes the rest of a block and pops it; foreach over a loady walks the
 * children of the current block with these calls. An error is sticky and fails the reading calls
 * until the next Open. XmlFiley runs one load or one save at a time for a fixed root tag,
 * extension and folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Clunky
{
    public class XmlLoady : IEnumerable<XmlLoady.TagBlock>
    {
        /// <summary>
        /// One element on the read stack. readPastBegin becomes true once reading moves inside its
        /// start tag, and readPastEnd once its end has been consumed. Each turns true at most once
        /// and only in that order, which MarkReadPastBegin and MarkReadPastEnd enforce.
        /// </summary>
        public class TagBlock
        {
            public readonly string name = "";
            public bool readPastBegin;
            public bool readPastEnd;
            public TagBlock(string myName)
            {
                this.name = myName;
            }
        }


        public enum Result
        {
            ShitsBroke = 0,
            ShitsOK = 1
        }

        /// <summary>
        /// Yields the child elements of the block on top of the stack. Each MoveNext first finishes
        /// the previously yielded child if the caller left it open, then begins the next one.
        /// Enumeration ends on the parent's end tag or on an error, leaving that end tag unread for
        /// ReadToEndOfTagBlock; check HasFoundError afterwards to tell the two apart.
        /// </summary>
        public class TagBlockEnumerator : IEnumerator<TagBlock>
        {
            TagBlock tagBlock;
            XmlLoady ownerLoady;
            public TagBlockEnumerator(XmlLoady loady)
            {
                this.ownerLoady = loady;
            }

            object IEnumerator.Current
            {
                get { return tagBlock; }
            }

            TagBlock IEnumerator<TagBlock>.Current
            {
                get { return tagBlock; }
            }

            public bool MoveNext()
            {
                // Skipping the rest of an unfinished child keeps the next Begin from descending
                // into it.
                if (tagBlock != null && !tagBlock.readPastEnd)
                {
                    ownerLoady.ReadToEndOfTagBlock(tagBlock);
                }
                ownerLoady.BeginReadingNextTagBlock(out tagBlock);
                return (tagBlock != null);
            }

            /// <summary>
            /// Does nothing; a new foreach continues from the reader's current position rather than
            /// from the first child.
            /// </summary>
            public void Reset()
            {
            }

            /// <summary>
            /// Drops references only; the loady stays open.
            /// </summary>
            public void Dispose()
            {
                this.ownerLoady = null;
                this.tagBlock = null;
            }
        }

        public IEnumerator<TagBlock> GetEnumerator()
        {
            return new TagBlockEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Closes any file already open and clears errors, warnings and the tag stack, so one loady
        /// can read several files in turn. Whitespace and comments are dropped by the reader
        /// settings, which is why the walk later treats them as errors.
        /// </summary>
        public Result Open(string contentRelLocation, bool isLocationProcessRelative = false)
        {
            Close();
            fileLocation = contentRelLocation;
            foundErrors = false;
            lastError = "";
            lastWarning = "";
            tagStack.Clear();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            string failMessage = "";
            stream = FileSystem.OpenContentStreamForLoad(contentRelLocation, out failMessage, isLocationProcessRelative);
            if (stream == null)
            {
                Error("failed to open file for read (" + failMessage + ")");
                return Result.ShitsBroke;
            }
            reader = XmlReader.Create(stream, settings);
            if (reader == null)
            {
                Error("failed to create xml reader");
                return Result.ShitsBroke;
            }

            // Read up to first element (?)
            try
            {
                // Leaves the reader on the root's start tag without pushing a TagBlock; the first
                // BeginReadingNextTagBlock pushes it. A file with no element runs to end of file
                // here and still returns ShitsOK.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            return Result.ShitsOK;
                        case XmlNodeType.None:
                            Warning("Found XmlNodeType.None after calling Read()");
                            break;
                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.Document:
                            break;
                        case XmlNodeType.DocumentType:
                            Warning("DOCTYPE tag ignored");
                            break;
                        case XmlNodeType.Attribute:
                            Warning("Ignored attribute " + reader.Name + " at beginning of document");
                            break;
                        default:
                            // Any other first node also ends the scan, leaving the reader on it.
                            return Result.ShitsOK;
                    }
                }
            }
            catch (Exception e)
            {
                Error("Exception reading file: " + e.Message);
                return Result.ShitsBroke;
            }
            return Result.ShitsOK;
        }

        /// <summary>
        /// Closes the reader before the stream; parts already closed are skipped, so calling it
        /// repeatedly does nothing more.
        /// </summary>
        public void Close()
        {
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }

        public bool IsOpen()
        {
            return (reader != null);
        }

        /// <summary>
        /// True after any error, when closed, or at end of input.
        /// </summary>
        public bool IsFinishedReading()
        {
            return foundErrors || reader == null || (reader.EOF);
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
            else
            {
                message = "";
                return false;
            }
        }

        public string FileLocation
        {
            get
            {
                return fileLocation;
            }
        }

        /// <summary>
        /// Stack enumeration starts at the top, so this is the innermost entered element, and
        /// ElementAt(1) below is its parent.
        /// </summary>
        public TagBlock CurrentTagBlock
        {
            get
            {
                return tagStack.FirstOrDefault();
            }
        }

        public TagBlock CurrentParentTagBlock
        {
            get
            {
                if (tagStack.Count > 1)
                {
                    return tagStack.ElementAt(1);
                }
                return null;
            }
        }

        /// <summary>
        /// Moves to the next element inside the current block and pushes it, leaving the reader on
        /// its start tag. If the current block was not yet entered, the reader must be on that
        /// block's start tag: an empty element gives ShitsOK with newTag null, otherwise the block
        /// is marked and entered. Attributes and text are skipped with warnings. Reaching the
        /// block's end tag gives ShitsOK with null and leaves that tag for ReadToEndOfTagBlock. For
        /// &lt;root&gt;&lt;a/&gt;&lt;/root&gt; after Open, the first call pushes root and the
        /// second enters root and pushes a.
        /// </summary>
        public Result BeginReadingNextTagBlock(out TagBlock newTag)
        {
            newTag = null;
            if (foundErrors)
            {
                return Result.ShitsBroke;
            }
            TagBlock oldTag = this.CurrentTagBlock;
            if (oldTag != null)
            {
                if (!oldTag.readPastBegin)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        Error("Internal error reading past begin tag " + oldTag.name);
                        return Result.ShitsBroke;
                    }
                    bool empty = reader.IsEmptyElement;
                    if (empty)
                    {
                        return Result.ShitsOK;
                    }
                    if (!MarkReadPastBegin(oldTag))
                    {
                        return Result.ShitsBroke;
                    }
                    reader.Read();
                }
            }
            else
            {
                // With no block open, end of file just means the whole document has been read.
                if (reader.EOF)
                {
                    return Result.ShitsOK;
                }
            }
            do
            {
                if (!ValidatCurrentNode())
                {
                    return Result.ShitsBroke;
                }
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        newTag = new TagBlock(reader.Name);
                        tagStack.Push(newTag);
                        return Result.ShitsOK;
                    case XmlNodeType.EndElement:
                        if (reader.Name != oldTag.name)
                        {
                            Error("Found unmatched end element " + reader.Name);
                            return Result.ShitsBroke;
                        }
                        else
                        {
                            return Result.ShitsOK;
                        }
                    case XmlNodeType.Attribute:
                        // ignore
                        Warning("Ignoring attribute " + reader.Name);
                        break;
                    case XmlNodeType.Text:
                        // ignore
                        Warning("Ignoring text \"" + reader.Value + "\"");
                        break;
                    default:
                        Error("Unhandled xml node type " + reader.NodeType.ToString());
                        return Result.ShitsBroke;
                }
            }
            while (reader.Read());
            // The input ran out, which is accepted only when no block is still open.
            if (tagStack.Count == 0)
            {
                return Result.ShitsOK;
            }
            Error("Reached end of file before end tag for element " + tagStack.First().name);
            return Result.ShitsBroke;
        }

        public bool IsReadingTagBlock(TagBlock tag)
        {
            int depth;
            return this.IsReadingTagBlock(tag, out depth);
        }

        /// <summary>
        /// Depth counts from the bottom of the stack: with a on top of root, root has depth 0 and a
        /// has depth 1. An error, or a tag not on the stack, gives false and -1.
        /// </summary>
        public bool IsReadingTagBlock(TagBlock tag, out int depth)
        {
            if (foundErrors)
            {
                depth = -1;
                return false;
            }
            for (int i = 0; i < tagStack.Count; ++i)
            {
                if (tagStack.ElementAt(i) == tag)
                {
                    depth = tagStack.Count - 1 - i;
                    return true;
                }
            }
            depth = -1;
            return false;
        }

        /// <summary>
        /// Consumes nodes until the given block's end, always working on the top of the stack so
        /// that inner blocks still open are closed first. A top block that was begun but not
        /// entered is marked, its whole element is skipped with ReadOuterXml, and it is popped;
        /// other elements are skipped whole with a warning. Example: with b on top of root and the
        /// reader on &lt;b&gt;1&lt;/b&gt;, b is marked begun and ended in one step and the reader
        /// moves past it.
        /// </summary>
        public Result ReadToEndOfTagBlock(TagBlock tag)
        {
            if (foundErrors)
            {
                return Result.ShitsBroke;
            }
            int myDepth = -1;
            if (!this.IsReadingTagBlock(tag, out myDepth))
            {
                Error("Internal error reading unmatched end tag " + tag.name);
                return Result.ShitsBroke;
            }
            while (!tag.readPastEnd)
            {
                if (!ValidatCurrentNode())
                {
                    return Result.ShitsBroke;
                }
                TagBlock poppableTag = tagStack.First();
                bool popTag = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == poppableTag.name && !poppableTag.readPastBegin)
                        {
                            if (!MarkReadPastBegin(poppableTag))
                            {
                                return Result.ShitsBroke;
                            }

                            if (!reader.IsEmptyElement)
                            {
                                Warning("Ignoring contents of tag " + poppableTag.name);
                            }
                            popTag = true;
                        }
                        else
                        {
                            // ignore
                            Warning("Ignoring tag " + reader.Name);
                        }
                        reader.ReadOuterXml();  // this automatically skips to the end of the tag, meaning the node type after this will be an enditem or item.  Awful name, must have been a C++ coder.
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name != poppableTag.name)
                        {
                            Error("Found unmatched end tag " + reader.Name);
                            return Result.ShitsBroke;
                        }
                        // The end tag is consumed before popping, so the reader moves to whatever
                        // follows the block.
                        reader.Read();
                        popTag = true;
                        break;
                    case XmlNodeType.Attribute:
                        // ignore
                        Warning("Ignoring attribute " + reader.Name);
                        reader.Read();
                        break;
                    case XmlNodeType.Text:
                        // ignore
                        Warning("Ignoring text \"" + reader.Value + "\"");
                        reader.Read();
                        break;
                    default:
                        Error("Unhandled xml node type " + reader.NodeType.ToString());
                        return Result.ShitsBroke;
                }
                if (popTag)
                {
                    TagBlock poppedTag = tagStack.Pop();
                    if (!MarkReadPastEnd(poppedTag))
                    {
                        return Result.ShitsBroke;
                    }
                    // Popping past the requested block's depth without popping the block itself
                    // means the end tags did not line up.
                    if (((tagStack.Count - 1) < myDepth) && (poppedTag != tag))
                    {
                        Error("Unmatched end tag for " + tag.name);
                        return Result.ShitsBroke;
                    }
                }
                // A reader depth below the stack size minus one means the reader has left a block
                // that is still on the stack, such as two open blocks with the reader at depth 0.
                if ((reader.Depth + 1) < tagStack.Count)
                {
                    Error("Unmatched end tag for " + tag.name);
                    return Result.ShitsBroke;
                }
            }
            return Result.ShitsOK;
        }

        /// <summary>
        /// Reads a leaf block's text as T through XmlReader.ReadContentAs, and tag must be the top
        /// of the stack. An empty start tag, or an end tag met before any text, gives ShitsOK with
        /// default(T). Text is converted and, for strings, trimmed, leaving the reader on the end
        /// tag, so follow with ReadToEndOfTagBlock to consume it and pop the block. Example:
        /// &lt;b&gt;1&lt;/b&gt; read as int gives 1 with the reader on &lt;/b&gt;. Any nested
        /// element is an error.
        /// </summary>
        public Result ReadTagContents<T>(TagBlock tag, out T result)
        {
            result = default(T);
            if (foundErrors)
            {
                return Result.ShitsBroke;
            }
            if (tag != null && (tagStack.First() != tag))
            {
                Error("Internal error, call to ReadContents is not between calls to BeginTag and EndTag for tag " + tag.name);
                return Result.ShitsBroke;
            }
            bool earlyOut = false;
            while (!earlyOut)
            {
                if (!ValidatCurrentNode())
                {
                    return Result.ShitsBroke;
                }
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only the block's own start tag may appear here, and only before it was
                        // entered.
                        if (tag.readPastBegin || (reader.Name != tag.name))
                        {
                            Error("Found nested tag " + reader.Name + " while trying to read text contents of " + tag.name);
                            return Result.ShitsBroke;
                        }
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();  // Skip the <tag> part
                            if (!MarkReadPastBegin(tag))
                            {
                                return Result.ShitsBroke;
                            }
                        }
                        else
                        {
                            earlyOut = true;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name != tag.name)
                        {
                            Error("Found unmatched end tag " + reader.Name + " while looking for content in tag " + tag.name);
                            return Result.ShitsBroke;
                        }
                        earlyOut = true;
                        break;
                    case XmlNodeType.Attribute:
                        // ignore
                        Warning("Ignoring attribute " + reader.Name);
                        reader.Read();
                        break;
                    case XmlNodeType.Text:
                        System.Object oResult = reader.ReadContentAs(typeof(T), null);
                        if (typeof(T) == typeof(string))
                        {
                            // As far as I can tell, there's a long-standing bug in XmlReader where string fields return a space for empty string tags (like "<tag></tag>").  While the issue is fixed as of .NET 4.0 [http://social.msdn.microsoft.com/Forums/en-US/Offline/thread/4eace227-692d-4071-8935-be04dcc6fa44], we'll use it as an excuse to hack in a string trim operation.
                            oResult = StringUtil.RemoveLeadingAndTrailingWhitespace((string)oResult);
                        }
                        result = (T)oResult;
                        earlyOut = true;
                        break;
                    default:
                        Error("Unhandled xml node type " + reader.NodeType.ToString());
                        return Result.ShitsBroke;
                }
            }
            return Result.ShitsOK;
        }

        /// <summary>
        /// Keeps only the latest warning, prefixed with the file location; warnings never stop
        /// reading.
        /// </summary>
        public void Warning(string message)
        {
            string combined = "warning reading " + fileLocation + " : " + message + "\n";
            if (combined != lastWarning)
            {
                lastWarning = combined;
            }
        }

        /// <summary>
        /// Sets the sticky error flag, which makes the reading calls return ShitsBroke until the
        /// next Open, and keeps only the latest error message.
        /// </summary>
        public void Error(string message)
        {
            foundErrors = true;
            string combined = "error reading " + fileLocation + " : " + message + "\n";
            if (combined != lastError)
            {
                lastError = combined;
            }
        }

        #region Internals

        /// <summary>
        /// Fails and records an error if the block was already entered or finished.
        /// </summary>
        bool MarkReadPastBegin(TagBlock tag)
        {
            if (tag.readPastBegin || tag.readPastEnd)
            {
                Error("Internal error reading past begin of tag " + tag.name);
                return false;
            }
            tag.readPastBegin = true;
            return true;
        }

        /// <summary>
        /// A block can only end after it began, and only once.
        /// </summary>
        bool MarkReadPastEnd(TagBlock tag)
        {
            if (!tag.readPastBegin || tag.readPastEnd)
            {
                Error("Internal error reading past end of tag " + tag.name);
                return false;
            }
            tag.readPastEnd = true;
            return true;
        }

        /// <summary>
        /// Checks that the reader is open, not at end of file, and on one of the four node types
        /// the walkers handle; any other type records an error. Comments and whitespace count as
        /// errors because Open's settings should have dropped them.
        /// </summary>
        bool ValidatCurrentNode()
        {
            if (reader == null)
            {
                Error("File not open, dumbass!");
                return false;
            }
            if (reader.EOF)
            {
                Error("Reached unexpected end of file.");
                return false;
            }
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                case XmlNodeType.Attribute:
                case XmlNodeType.Text:
                case XmlNodeType.EndElement:
                    return true;
                case XmlNodeType.None:
                case XmlNodeType.XmlDeclaration:
                case XmlNodeType.Document:
                case XmlNodeType.DocumentType:
                    Error("Found xml node type " + reader.NodeType.ToString() + " after beginning of document.");
                    return false;
                case XmlNodeType.Comment:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    Error("Found xml node type " + reader.NodeType.ToString() + " while ignoring comments/whitespace.");
                    return false;
                default:
                    Error("Found unsupported xml node type " + reader.NodeType.ToString());
                    return false;
            }
        }

        private string lastError = "";
        private string lastWarning = "";

        string fileLocation = "";
        System.IO.Stream stream = null;
        XmlReader reader = null;
        /// <summary>
        /// The top is the innermost entered element and the bottom is the root.
        /// </summary>
        Stack<TagBlock> tagStack = new Stack<TagBlock>();  // use stack to validate nesting
        bool foundErrors = false;

        #endregion
    }

    /// <summary>
    /// Pairs one file type (root tag, extension and content folder) with at most one open XmlLoady
    /// or XmlSavey. The Begin calls fail while either is open, and EndLoad or EndSave closes it and
    /// keeps its last error.
    /// </summary>
    public class XmlFiley
    {
        public XmlFiley(string aRootTagName, string aFileExtension, string aContentRelPath)
        {
            rootTagName = aRootTagName;
            fileExtension = aFileExtension;
            contentPath = aContentRelPath;
        }
        public string RootTagName
        {
            get { return rootTagName; }
        }
        public string FileExtension
        {
            get { return fileExtension; }
        }
        public string ContentPath
        {
            get { return contentPath; }
        }
        public string GetOpenFileLocation()
        {
            return openFileLocation;
        }
        public bool IsOpen()
        {
            return (loady != null || savey != null);
        }
        public XmlLoady Loady
        {
            get { return loady; }
        }
        public XmlSavey Savey
        {
            get { return savey; }
        }
        public string LastSaveError
        {
            get { return lastSaveError; }
        }
        public string LastLoadError
        {
            get { return lastLoadError; }
        }
        /// <summary>
        /// Joins the content folder and adds FileExtension only when the name has none: with folder
        /// "levels" and extension ".level", "town" becomes levels/town.level, while "town.bak"
        /// keeps its extension.
        /// </summary>
        public string GetFullFileLocation(string fileLocation)
        {
            string fullFile = Path.Combine(ContentPath, fileLocation);
            if (!Path.HasExtension(fileLocation))
            {
                fullFile = Path.ChangeExtension(fullFile, FileExtension);
            }
            return fullFile;
        }
        /// <summary>
        /// On success the loady is open with the root block pushed and the reader on the root start
        /// tag, so callers read children through Loady. On failure lastLoadError holds the reason,
        /// and openFileLocation has still been replaced.
        /// </summary>
        public bool BeginLoad(string aFileLocation)
        {
            if (IsOpen())
            {
                lastLoadError = "Cannot begin load, file still open";
                return false;
            }
            openFileLocation = aFileLocation;
            string fullFileLocation = GetFullFileLocation(openFileLocation);
            XmlLoady loady = new XmlLoady();
            loady.Open(fullFileLocation, false);
            if (!loady.IsOpen())
            {
                loady.GetError(out lastLoadError);
                return false;
            }
            XmlLoady.TagBlock rootBlock = null;
            loady.BeginReadingNextTagBlock(out rootBlock);
            // A missing or wrongly named root closes the file, so IsOpen stays false.
            if (rootBlock == null || rootBlock.name != RootTagName)
            {
                loady.Error("root tag " + RootTagName + " not found");
                loady.GetError(out lastLoadError);
                loady.Close();
                return false;
            }
            this.rootLoadBlock = rootBlock;
            this.loady = loady;
            lastLoadError = "";
            return true;
        }
        /// <summary>
        /// Clears the fields before closing so IsOpen turns false, then copies the loady's error,
        /// or empty text when there is none, into lastLoadError. The root end tag is not read.
        /// </summary>
        public void EndLoad()
        {
            if (loady != null)
            {
                XmlLoady oldloady = loady;
                loady = null;
                rootLoadBlock = null;
                oldloady.Close();
                oldloady.GetError(out lastLoadError);
            }
        }
        public bool BeginSave(string aFileLocation)
        {
            return BeginSaveInternal(aFileLocation, true);
        }
        public bool BeginSave_NoVersionControl(string aFileLocation)
        {
            return BeginSaveInternal(aFileLocation, false);
        }
        /// <summary>
        /// Opens through XmlSavey with or without version control and writes the root start tag at
        /// once, so an opened save always starts with the root element.
        /// </summary>
        protected bool BeginSaveInternal(string aFileLocation, bool useVersionControl)
        {
            if (IsOpen())
            {
                lastSaveError = "cannot begin save, file still open";
                return false;
            }
            openFileLocation = aFileLocation;
            string fullFileLocation = GetFullFileLocation(aFileLocation);
            XmlSavey savey = new XmlSavey();
            bool success = useVersionControl ? savey.Open(fullFileLocation) : savey.Open_NoVersionControl(fullFileLocation, false);
            if (!success)
            {
                savey.GetError(out lastSaveError);
                savey.Close();
                return false;
            }
            this.savey = savey;
            this.rootSaveBlock = savey.WriteBeginTag(RootTagName);
            lastSaveError = "";
            return true;
        }
        /// <summary>
        /// Writes the matching root end tag before closing, then stores the saver's error report in
        /// lastSaveError.
        /// </summary>
        public void EndSave()
        {
            if (savey != null)
            {
                XmlSavey oldsavey = savey;
                XmlSavey.TagBlock oldroot = rootSaveBlock;
                this.savey = null;
                this.rootSaveBlock = null;
                oldsavey.WriteEndTag(oldroot);
                oldsavey.Close();
                oldsavey.GetError(out lastSaveError);
            }
        }
        #region Internals
        XmlLoady loady = null;
        XmlSavey savey = null;
        XmlLoady.TagBlock rootLoadBlock = null;
        XmlSavey.TagBlock rootSaveBlock = null;
        string rootTagName = "";
        string fileExtension = "";  // ".level"
        string contentPath = "";
        string lastSaveError = "";
        string lastLoadError = "";
        string openFileLocation = "";
        #endregion
    }
}
