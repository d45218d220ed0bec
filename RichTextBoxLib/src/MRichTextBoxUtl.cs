/*
 * Converts the editor content to a JsonFormatList and back again. The insert methods put image,
 * file and emoji controls inline at the selection end, or a divider as its own block between
 * paragraphs, and then move the caret past what they added; setJsonStringValue replays a list by
 * calling them in order. getJsonFormatList walks the document or selection with a TextPointer,
 * gathering text and emoji names in a buffer that is flushed as a text item whenever an image,
 * file or divider item is appended. Double-clicks on image and file controls raise onImageClick
 * and onFileClick with the control's filepath.
 */
using Emoji;
using RichTextBoxLib.contentBox;
using RichTextBoxLib.model;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RichTextBoxLib
{
    public class MRichTextBoxUtl : MRichTextBoxBase
    {
        /// <summary>
        /// Raised only on a double-click, with the filepath of the clicked control.
        /// </summary>
        public event imageOnDbClick? onImageClick;
        public event imageOnDbClick? onFileClick;

        public MRichTextBoxUtl(RichTextBox richTextBox) : base(richTextBox)
        {
            FlowDocument flowDoc = richTextBox.Document;
            // Keyed by type, this style applies to every Paragraph in the document that has no
            // explicit style, removing WPF's default spacing between paragraphs.
            Style s1 = new Style(typeof(System.Windows.Documents.Paragraph));
            s1.Setters.Add(new Setter(System.Windows.Documents.Block.MarginProperty, new Thickness(0.0)));
            flowDoc.Resources[typeof(System.Windows.Documents.Paragraph)] = s1;

            // Set style for all "List" elements to not use margins
            Style s2 = new Style(typeof(System.Windows.Documents.List));
            s2.Setters.Add(new Setter(System.Windows.Documents.Block.MarginProperty, new Thickness(0.0)));
            flowDoc.Resources[typeof(System.Windows.Documents.List)] = s2;

        }
        public void insert_image(string path)
        {
            // A missing file is ignored: nothing is inserted and no event is raised.
            if (File.Exists(path) == false)
            {
                return;
            }
            try
            {
                image rs = new image();
                rs.install(path);

                // Passing a TextPointer to the InlineUIContainer constructor inserts it at that
                // position; Selection.End puts the image after any selected text instead of
                // replacing it.
                var inlUIContainer = new InlineUIContainer(rs, richTextBox.Selection.End);

                // Set the CaretPosition to the textbox so when we add the next element it is after the one we just added
                richTextBox.CaretPosition = inlUIContainer.ContentEnd;
                TextPointer runPos = richTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
                richTextBox.CaretPosition = runPos;
                richTextBox.Focus();
                // handledEventsToo is true so the handler still runs when the RichTextBox or the
                // control has already marked MouseDown as handled.
                rs.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(image_click), true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void insert_emoji(string emoji_name)
        {
            // Names EmojiSource does not recognise are dropped without feedback.
            if (EmojiSource.isEmoji(emoji_name) == true)
            {
                var e = new emoji_();
                e.install(emoji_name);
                var inlUIContainer = new InlineUIContainer(e, richTextBox.Selection.End);
                // Center alignment keeps the emoji vertically centred on the text line instead of
                // resting on the baseline.
                inlUIContainer.BaselineAlignment = BaselineAlignment.Center;
                richTextBox.CaretPosition = inlUIContainer.ContentEnd;
                TextPointer runPos = richTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
                richTextBox.CaretPosition = runPos;
                richTextBox.Focus();
            }
        }
        public void insert_split()
        {
            split rs = new split();
            insetBlock(rs);
        }

        /// <summary>
        /// Puts a block element after the caret's paragraph, among that paragraph's own siblings (the
        /// document, a list item or a table cell), and adds an empty paragraph after it, so typing
        /// can continue below the block. When the caret is not inside any paragraph, a
        /// new empty one is appended at the document end to anchor the insert.
        /// </summary>
        private void insetBlock(UIElement control)
        {
            //在exbox中添加自定义的控件
            RichTextBox tb = this.richTextBox;
            FlowDocument fd = tb.Document;

            // BeginChange and EndChange group these edits into one change block, so undo treats
            // the block and its trailing paragraph as a single step; finally closes the block even
            // if an insert throws.
            tb.BeginChange();
            try
            {
                Paragraph p = tb.CaretPosition.Paragraph;
                if (p == null)
                {
                    p = new Paragraph();
                    p.Margin = new Thickness(0);
                    p.Tag = "*";
                    fd.Blocks.Add(p);
                }
                tb.CaretPosition = p.ContentEnd;//将光标移动到插入点末尾
                BlockUIContainer blockUI = new BlockUIContainer(control);
                blockUI.Margin = new Thickness(0);
                p.SiblingBlocks.InsertAfter(p, blockUI);
                Paragraph rp = new Paragraph();
                rp.Margin = new Thickness(0);
                rp.Tag = "*";
                p.SiblingBlocks.InsertAfter(blockUI, rp);
                tb.CaretPosition = rp.ContentStart;
            }
            finally
            {
                tb.EndChange();
            }
            tb.Focus();
        }
        public void insert_file(string filePath, string? file_name = null)
        {
            file rs = new file();
            rs.install(filePath, file_name);

            var inlUIContainer = new InlineUIContainer(rs, richTextBox.Selection.End);

            // Set the CaretPosition to the textbox so when we add the next element it is after the one we just added
            richTextBox.CaretPosition = inlUIContainer.ContentEnd;
            TextPointer runPos = richTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            richTextBox.CaretPosition = runPos;
            richTextBox.Focus();
            // Same double-click wiring as images, but routed to file_click and onFileClick.
            rs.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(file_click), true);
        }

        private void file_click(object? sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 picks out double-clicks; single clicks do nothing here.
            if (e.ClickCount != 2)
            {
                return;
            }
            // The handler is attached only to file controls in insert_file, so sender is always a
            // file.
            var path = ((file)sender!).filepath;
            onFileClick?.Invoke(path);
        }

        private void image_click(object? sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
            {
                return;
            }
            var path = ((image)sender!).filepath;
            onImageClick?.Invoke(path);
        }

        /// <summary>
        /// ASCII text takes a fast path and is inserted in one call. Other text is split into text
        /// elements (grapheme clusters), so an emoji made of several UTF-16 code units stays whole;
        /// each emoji element becomes a control, and the plain text before it is inserted first.
        /// Example: "ab😀c" inserts "ab", then an emoji control, then "c".
        /// </summary>
        public void insert_text(string str)
        {
            if (IsBasicAsciiText(str))
            {
                insert_text_(str);
                return;
            }
            TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(str);
            string tempstr = "";
            while (enumerator.MoveNext())
            {
                string s = enumerator.Current?.ToString() ?? "";
                if (s != "")
                {
                    if (EmojiSource.isEmoji(s) == true)
                    {
                        insert_text_(tempstr);
                        tempstr = "";
                        insert_emoji(s);
                    }
                    else
                    {
                        tempstr += s;
                    }
                }
            }
            if (tempstr.Length > 0)
            {
                insert_text_(tempstr);
            }
        }

        /// <summary>
        /// Null or empty counts as ASCII; any char above 127, or a control char other than CR, LF
        /// and tab, sends the text through the emoji-aware path.
        /// </summary>
        private bool IsBasicAsciiText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (ch > 127)
                {
                    return false;
                }

                if (ch < 32 && ch != '\r' && ch != '\n' && ch != '\t')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With isselect true and a non-empty selection only the selection is walked; an empty
        /// selection, or isselect false, covers the whole document. When start is not before end an
        /// empty list is returned.
        /// </summary>
        public JsonFormatList getJsonFormatList(bool isselect = false)
        {
            var result = new JsonFormatList();
            var sb = new StringBuilder();

            void FlushText()
            {
                if (sb.Length > 0)
                {
                    result.appendText(sb.ToString());
                    sb.Clear();
                }
            }

            var start = !isselect ? richTextBox.Document.ContentStart
                : richTextBox.Selection?.IsEmpty == false ? richTextBox.Selection.Start : richTextBox.Document.ContentStart;
            var end = !isselect ? richTextBox.Document.ContentEnd
                : richTextBox.Selection?.IsEmpty == false ? richTextBox.Selection.End : richTextBox.Document.ContentEnd;
            if (start == null || end == null || start.CompareTo(end) >= 0)
            {
                return result;
            }

            var current = start;
            while (current != null && current.CompareTo(end) < 0)
            {
                var context = current.GetPointerContext(LogicalDirection.Forward);
                switch (context)
                {
                    case TextPointerContext.Text:
                        var runText = current.GetTextInRun(LogicalDirection.Forward) ?? string.Empty;
                        // Only the part of the run before end is taken: remainingOffset counts
                        // symbols to end, so with run "hello" and end two symbols ahead, take is 2
                        // and "he" is appended.
                        var remainingOffset = current.GetOffsetToPosition(end);
                        var take = runText.Length;
                        if (remainingOffset >= 0 && remainingOffset < take)
                        {
                            take = remainingOffset;
                        }

                        if (take > 0)
                        {
                            sb.Append(runText.AsSpan(0, take));
                        }

                        current = current.GetPositionAtOffset(take, LogicalDirection.Forward);
                        // continue skips the generic step at the loop bottom, because current has
                        // already moved past the text it took.
                        continue;
                    // Emoji names go into the text buffer, so an emoji stays inside the
                    // surrounding text item, while an image or file flushes the buffer and becomes
                    // its own item. The pointer then steps one symbol forward, into the element,
                    // so any content inside it is still visited. The element here is the
                    // InlineUIContainer, so the control is its child.
                    case TextPointerContext.ElementStart:
                        var element = current.GetAdjacentElement(LogicalDirection.Forward);
                        if (element is InlineUIContainer inline) element = inline.Child;
                        if (element is emoji_ emojiControl)
                        {
                            sb.Append(emojiControl.emojiName);
                        }
                        else if (element is image imageControl)
                        {
                            FlushText();
                            result.appendImage(imageControl.filepath);
                        }
                        else if (element is file fileControl)
                        {
                            FlushText();
                            result.appendFile(fileControl.filepath);
                        }

                        current = current.GetPositionAtOffset(1, LogicalDirection.Forward);
                        continue;
                    case TextPointerContext.ElementEnd:
                        // A newline is added at a paragraph end only when more content follows
                        // inside the range, the paragraph is not the last block, it is not
                        // followed by a divider block, and it is not the empty paragraph that
                        // insetBlock places after a divider. Without these checks the paragraphs
                        // added around dividers would produce extra blank lines. Example:
                        // paragraphs "a" and "b" give "a\nb".
                        if (current.Parent is Paragraph paragraph)
                        {
                            var nextContext = current.GetNextContextPosition(LogicalDirection.Forward);
                            var hasNextContent = nextContext != null && nextContext.CompareTo(end) < 0;
                            var isLastParagraph = paragraph.NextBlock == null;
                            var nextIsBlockContainer = paragraph.NextBlock is BlockUIContainer;
                            var emptyAfterSplit = paragraph.Inlines.Count == 0 && paragraph.PreviousBlock is BlockUIContainer;
                            if (hasNextContent && !isLastParagraph && !nextIsBlockContainer && !emptyAfterSplit)
                            {
                                sb.Append('\n');
                            }
                        }
                        break;
                    case TextPointerContext.EmbeddedElement:
                        // The adjacent element here is the control itself, so its container is
                        // the parent. Any BlockUIContainer flushes the buffer so the text before
                        // it stays a separate item, but only a split child adds a divider item.
                        if (current.Parent is BlockUIContainer container)
                        {
                            FlushText();
                            if (container.Child is split)
                            {
                                result.appendSplitLine();
                            }
                        }
                        break;
                }

                current = current.GetNextContextPosition(LogicalDirection.Forward);
            }

            // Collects any text after the last image, file or divider.
            FlushText();

            return result;
        }

        private void insert_text_(string str)
        {
            // A forward-direction copy of the caret is taken before the insert, and the caret is
            // set to it afterwards; when that copy is null the caret goes to the document end.
            TextPointer runPos = richTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            richTextBox.CaretPosition.InsertTextInRun(str);
            if (runPos != null)
            {
                richTextBox.CaretPosition = runPos;
                richTextBox.Focus();
            }
            else
            {
                richTextBox.CaretPosition = richTextBox.CaretPosition.DocumentEnd;
                richTextBox.Focus();
            }
        }

        /// <summary>
        /// Items are inserted at the caret in list order, and each insert moves the caret past
        /// itself, so the result follows the list. Text goes through insert_text, which turns emoji
        /// names back into controls and reverses what getJsonFormatList did. Items of other types
        /// are skipped.
        /// </summary>
        public void setJsonStringValue(JsonFormatList jsonFormats)
        {
            foreach (var item in jsonFormats)
            {
                if (item.type == ClipboardFormatType.text)
                {
                    insert_text(item.value);
                }
                if (item.type == ClipboardFormatType.splitLine)
                {
                    insert_split();
                }
                if (item.type == ClipboardFormatType.file)
                {
                    insert_file(item.value, item.name);
                }
                if (item.type == ClipboardFormatType.image)
                {
                    insert_image(item.value);
                }
            }

        }
    }
}
