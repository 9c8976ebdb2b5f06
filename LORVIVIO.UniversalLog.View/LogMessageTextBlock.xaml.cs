/*
 * Rebuilds the inner TextBlock's inlines whenever the text changes, turning URL matches into
 * clickable hyperlinks and matches of the highlight expression into spans colored from the
 * control's highlight properties. OnTextChanged picks a path by which kinds of matches exist:
 * plain text, highlight-only through GenerateInlines, URL-only through GenerateUrlInlines, or the
 * combined path. The combined path first cuts the text into segments at URL boundaries, then
 * splits those segments at each highlight match, and finally turns each segment into a Run or
 * Hyperlink.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.UniversalLog.View
{
    /// <summary>
    /// Text block that displays a log message with clickable urls and highlighted matches.
    /// </summary>
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class LogMessageTextBlock : RsHighlightTextBlock
    {
        #region Fields
        /// <summary>
        /// Matches an http, https or ftp address: a dotted host ending in two or three letters, an
        /// optional port, then any run of the listed path characters.
        /// </summary>
        private readonly Regex _urlRegex = new Regex(@"(http|https|ftp)\://[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*");
        #endregion // Fields

        #region Methods
        /// <summary>
        /// Called when the Text Property Changes
        /// </summary>
        protected override void OnTextChanged()
        {
            // TextBlock is the template part, so it is null until the template is applied and
            // there is nowhere to put inlines yet.
            if (TextBlock == null)
            {
                return;
            }

            // Clearing first keeps inlines from an earlier text from piling up under every path
            // below, including the null-text case.
            TextBlock.Inlines.Clear();

            if (Text == null)
            { 
                TextBlock.Text = this.Text;
                return;
            }

            MatchCollection urlMatchCollection = _urlRegex.Matches(Text);
            MatchCollection highlightMatchCollection = null;

            if (this.HighlightExpression != null)
            {
                highlightMatchCollection = this.HighlightExpression.Matches(Text);
            }

            // With neither kind of match, plain Text assignment is enough and no inlines are
            // built.
            if (urlMatchCollection.Count == 0)
            {
                if (highlightMatchCollection == null || highlightMatchCollection.Count == 0)
                {
                    this.TextBlock.Text = this.Text;
                    return;
                }
            }

            // At least one collection is non-empty here, so no URLs means highlight matches exist.
            if (urlMatchCollection.Count == 0)
            {
                GenerateInlines(highlightMatchCollection);
                return;
            }

            if (highlightMatchCollection == null || highlightMatchCollection.Count == 0)
            {
                GenerateUrlInlines(urlMatchCollection);
                return;
            }

            GenerateCombinedInlines(urlMatchCollection, highlightMatchCollection);
        }

        /// <summary>
        /// Generates the inlines for the provided url matches.
        /// </summary>
        private void GenerateUrlInlines(MatchCollection matches)
        {
            // last is the index just past the previous URL, so the gap before the next match
            // starts there.
            int last = 0;
            foreach (Match match in matches)
            {
                // Adds the plain text between the previous URL and this one; only a URL at index 0
                // has no preceding gap.
                if (match.Index != 0)
                {
                    Run run = new Run();
                    run.Text = this.Text.Substring(last, match.Index - last);
                    this.TextBlock.Inlines.Add(run);
                }

                try
                {
                    Hyperlink hyperlink = new Hyperlink();
                    hyperlink.Inlines.Add(new Run(match.Value));
                    // new Uri throws UriFormatException when the matched text is not a valid
                    // absolute URI, and the catch then falls back to a plain Run with the same
                    // text.
                    hyperlink.NavigateUri = new Uri(match.Value);
                    // A Hyperlink outside a navigation host does not navigate by itself, so the
                    // handler opens the address through Process.Start and marks the event handled.
                    hyperlink.RequestNavigate += ((s, e) => 
                    { 
                        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)); 
                        e.Handled = true; 
                    });
                    this.TextBlock.Inlines.Add(hyperlink);
                }
                catch (UriFormatException)
                {
                    Run run = new Run(match.Value);
                    this.TextBlock.Inlines.Add(run);
                }

                last = match.Index + match.Length;
            }

            // Adds whatever text follows the last URL.
            if (last < this.Text.Length)
            {
                Run run = new Run();
                run.Text = this.Text.Substring(last);
                this.TextBlock.Inlines.Add(run);
            }
        }

        /// <summary>
        /// Generates the inlines that are combined from a url and a highlight inline
        /// </summary>
        private void GenerateCombinedInlines(
            MatchCollection urlMatchCollection,
            MatchCollection highlightMatchCollection)
        {
            // The segments come back sorted by start index and cover the whole text, so
            // concatenating them in order reproduces Text.
            IList<InlineInfo> inlineInfos = GenerateInlineInfos(urlMatchCollection, highlightMatchCollection);
            foreach (InlineInfo inlineInfo in inlineInfos)
            {
                string inlineText = Text.Substring(inlineInfo.StartIndex, inlineInfo.Length);
                Inline inline;
                if (inlineInfo.Url != null)
                {
                    try
                    {
                        Hyperlink hyperlink = new Hyperlink();
                        hyperlink.Inlines.Add(new Run(inlineText));
                        // The Uri uses the full matched address rather than this segment's text,
                        // so every piece of a link split by highlighting still opens the whole
                        // address.
                        hyperlink.NavigateUri = new Uri(inlineInfo.Url);
                        hyperlink.RequestNavigate += ((s, e) =>
                        {
                            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                            e.Handled = true;
                        });
                        inline = hyperlink;
                    }
                    catch (UriFormatException)
                    {
                        inline = new Run(inlineText);
                    }
                }
                else
                {
                    inline = new Run(inlineText);
                }

                if (inlineInfo.Highlight)
                {
                    // Bindings rather than fixed values let highlighted segments follow later
                    // changes to HighlightBackground and HighlightForeground.
                    PropertyPath highlightBackgroundPath = new PropertyPath(HighlightBackgroundProperty);
                    inline.SetBinding(TextElement.BackgroundProperty, new Binding { Source = this, Path = highlightBackgroundPath });

                    PropertyPath highlightForegroundPath = new PropertyPath(HighlightForegroundProperty);
                    // When HighlightForeground is null, the binding falls back to the control's
                    // Foreground as it was when the binding was created.
                    inline.SetBinding(TextElement.ForegroundProperty, 
                        new Binding 
                        { 
                            Source = this, 
                            Path = highlightForegroundPath,
                            TargetNullValue = Foreground
                        });
                }

                TextBlock.Inlines.Add(inline);
            }
        }

        /// <summary>
        /// Generates the inline information for the provided matches.
        /// </summary>
        private IList<InlineInfo> GenerateInlineInfos(
            MatchCollection urlMatches,
            MatchCollection highlightMatches)
        {
            // The first pass fills lookup with back-to-back segments: plain gaps and URL segments
            // carrying their matched address.
            IList<InlineInfo> lookup = new List<InlineInfo>();
            int last = 0;
            foreach (Match match in urlMatches)
            {
                if (match.Index != 0)
                {
                    lookup.Add(
                        new InlineInfo()
                        {
                            StartIndex = last,
                            EndIndex = match.Index,
                        });
                }

                lookup.Add(
                    new InlineInfo()
                    {
                        StartIndex = match.Index,
                        EndIndex = match.Index + match.Value.Length,
                        Url = match.Value
                    });
                last = match.Index + match.Length;
            }

            if (last < this.Text.Length)
            {
                lookup.Add(
                    new InlineInfo()
                    {
                        StartIndex = last,
                        EndIndex = this.Text.Length
                    });
            }

            // The second pass splits segments at each highlight match; new pieces go into toAdd
            // because adding to lookup while enumerating it would throw.
            foreach (Match currentMatch in highlightMatches)
            {
                int startIndex = currentMatch.Index;
                int endIndex = currentMatch.Index + currentMatch.Value.Length;
                IList<InlineInfo> toAdd = new List<InlineInfo>();
                foreach (InlineInfo current in lookup)
                {
                    // The highlight covers the whole segment, so only the flag changes.
                    if (startIndex <= current.StartIndex && endIndex >= current.EndIndex)
                    {
                        current.Highlight = true;
                    }
                    else if (startIndex >= current.StartIndex && endIndex <= current.EndIndex)
                    {
                        // The highlight lies inside this segment: it shrinks to the highlighted
                        // range and the parts before and after become unhighlighted pieces with
                        // the same Url. For example, segment 0–20 and highlight 5–9 give 0–5,
                        // highlighted 5–9 and 9–20.
                        if (startIndex > current.StartIndex)
                        {
                            InlineInfo newInfo = new InlineInfo()
                            {
                                StartIndex = current.StartIndex,
                                EndIndex = startIndex,
                                Highlight = false,
                                Url = current.Url
                            };
                            toAdd.Add(newInfo);
                        }

                        if (endIndex < current.EndIndex)
                        {
                            InlineInfo newInfo = new InlineInfo()
                            {
                                StartIndex = endIndex,
                                EndIndex = current.EndIndex,
                                Highlight = false,
                                Url = current.Url
                            };
                            toAdd.Add(newInfo);
                        }


                        current.StartIndex = startIndex;
                        current.EndIndex = endIndex;
                        current.Highlight = true;
                    }
                    else if (endIndex > current.StartIndex && endIndex < current.EndIndex)
                    {
                        // The highlight starts before this segment and ends inside it: the head up
                        // to endIndex becomes a highlighted piece and current keeps the tail. For
                        // example, segment 10–30 and highlight 4–15 give highlighted 10–15 and
                        // current 15–30.
                        InlineInfo updateInfo = new InlineInfo()
                        {
                            StartIndex = current.StartIndex,
                            EndIndex = endIndex,
                            Highlight = true,
                            Url = current.Url
                        };

                        toAdd.Add(updateInfo);
                        current.StartIndex = endIndex;
                    }
                    else if (startIndex < current.EndIndex && startIndex > current.StartIndex)
                    {
                        // The highlight starts inside this segment and runs past its end: the tail
                        // from startIndex becomes a highlighted piece and current is cut back to
                        // startIndex.
                        InlineInfo updateInfo = new InlineInfo()
                        {
                            StartIndex = startIndex,
                            EndIndex = current.EndIndex,
                            Highlight = true,
                            Url = current.Url
                        };

                        toAdd.Add(updateInfo);
                        current.EndIndex = startIndex;
                    }
                }

                lookup.AddRange(toAdd);
            }

            // Split pieces were appended at the end of the list, so sorting restores text order
            // for GenerateCombinedInlines.
            return lookup.OrderBy(item => item.StartIndex).ToList();
        }
        #endregion // Methods

        #region Classes
        /// <summary>
        /// Describes a single section of the text and how it is displayed.
        /// </summary>
        private class InlineInfo
        {
            /// <summary>
            /// Segments are half-open ranges: StartIndex is included and EndIndex is not, so Length
            /// is EndIndex minus StartIndex.
            /// </summary>
            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public int Length
            {
                get { return EndIndex - StartIndex; }
            }

            /// <summary>
            /// Holds the full matched address of the URL this segment came from, or null for plain
            /// text.
            /// </summary>
            public string Url { get; set; }

            public bool Highlight { get; set; }
        }
        #endregion // Classes
    } // LORVIVIO.UniversalLog.View.LogMessageTextBlock {Class}
} // LORVIVIO.UniversalLog.View {Namespace}
