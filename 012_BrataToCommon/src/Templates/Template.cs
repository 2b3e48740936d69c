/*
 * Holds plain data: a template's text and full text, plus a list of words, each paired with an
 * integer location.
 */
using System.Collections.Generic;

namespace BrataTo.Common.Templates
{
    public class TemplateWord
    {
        public string Text { get; set; }
        public int Location { get; set; }
    }

    public class Template
    {
        public List<TemplateWord> TemplateWords { get; set; }
        public string Text { get; set; }
        public string FullText { get; set; }
    }
}
